/*
 * Registers the HoleDropletPattern command. It prompts for each pattern setting in turn and offers
 * the current value of a new HoleDropletPattern as the default. It then writes the answers back
 * and adds a circle of the hole radius at each point the pattern generates. The prompts are
 * chained with ||, so the first one that fails stops the command before anything is drawn.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using IFoxCAD.Cad;

[assembly: CommandClass(typeof(MELROLOR.HoleDropletPattern.HoleDropletPatternCommand))]
namespace MELROLOR.HoleDropletPattern
{
    /// <summary>
    /// 滴流孔阵命令
    /// </summary>
    public class HoleDropletPatternCommand
    {
        [CommandMethod("HoleDropletPattern")]
        public static void DropletPattern()
        {
            HoleDropletPattern pattern = new HoleDropletPattern();
            int columns, rows, maxChain, minChain;
            double spacing, radius, breakProbability;
            // Thanks to short-circuiting, later prompts are not shown once one fails.
            if (!AskInteger("\n请输入列数", pattern.Columns, out columns)
                || !AskInteger("\n请输入行数", pattern.Rows, out rows)
                || !AskDouble("\n请输入孔间距", pattern.Spacing, out spacing)
                || !AskDouble("\n请输入孔半径", pattern.HoleRadius, out radius)
                || !AskInteger("\n请输入单列最大滴流长度", pattern.MaxChainLength, out maxChain)
                || !AskInteger("\n请输入单列最小滴流长度", pattern.MinChainLength, out minChain)
                || !AskDouble("\n请输入随机打断概率（0-1）", pattern.BreakProbability, out breakProbability))
                return;
            pattern.Columns = columns;
            pattern.Rows = rows;
            pattern.Spacing = spacing;
            pattern.HoleRadius = radius;
            pattern.MaxChainLength = maxChain;
            pattern.MinChainLength = minChain;
            pattern.BreakProbability = breakProbability;

            // All circles are added within one DBTrans scope.
            using (DBTrans tr = new DBTrans())
            {
                foreach (Point3d point in pattern.GenerateDropletPattern())
                {
                    // Each circle lies flat with a Z normal, and HoleRadius already holds the
                    // value just entered.
                    tr.CurrentSpace.AddEntity(new Circle(point, Vector3d.ZAxis, pattern.HoleRadius));
                }
            }
        }

        private static bool AskInteger(string message, int defaultValue, out int value)
        {
            PromptIntegerOptions opt = new PromptIntegerOptions(message) { DefaultValue = defaultValue, AllowNone = true };
            PromptIntegerResult res = Env.Editor.GetInteger(opt);
            // value is set on every path, as an out parameter must be, even when the prompt fails.
            value = res.Value;
            // Only OK counts as an answer; any other status returns false and stops the command.
            return res.Status == PromptStatus.OK;
        }

        private static bool AskDouble(string message, double defaultValue, out double value)
        {
            PromptDoubleOptions opt = new PromptDoubleOptions(message) { DefaultValue = defaultValue, AllowNone = true };
            PromptDoubleResult res = Env.Editor.GetDouble(opt);
            value = res.Value;
            return res.Status == PromptStatus.OK;
        }
    }
}
