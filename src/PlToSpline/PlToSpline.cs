/*
 * Prompts for path curves and eleven numeric settings, then passes them in order to
 * AdvancedPathBrush.GenerateStarCeilingNatural and reports how many stars it returned. Cancelling
 * or failing any prompt returns at once, before a transaction is opened, so nothing is drawn.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using MELROLOR;
using MELROLOR.StarlitSky;
using IFoxCAD.Cad;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;

[assembly: CommandClass(typeof(MELROLOR.PlToSpline.PlToSpline))]
namespace MELROLOR.PlToSpline
{
    internal class PlToSpline
    {
        /// <summary>
        /// 沿路径曲线生成星空吊顶
        /// </summary>
        [CommandMethod("GenerateStarCeilingNatural")]
        public static void GenerateStarCeilingNatural()
        {
            PromptSelectionOptions ppo = new PromptSelectionOptions() { MessageForAdding = "\n请选择路径曲线" };
            // The wildcard keeps any entity whose type name ends in LINE, plus arcs, circles and
            // ellipses.
            SelectionFilter filter = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "*line,arc,circle,ellipse") });
            PromptSelectionResult ss = Env.Editor.GetSelection(ppo, filter);
            if (ss.Status != PromptStatus.OK)
                return;
            string[] names = { "采样步长", "最小偏移距离", "最大偏移距离", "每个采样点生成的种子数量", "偏移衰减系数", "小星星半径", "大星星半径", "大星星比例", "首部渐变范围", "尾部衰减范围", "尾部散射衰减强度" };
            double[] v = new double[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // 种子数量为整数
                if (i == 3)
                {
                    // Index 3 is read as an integer because it becomes pointsPerSample; every
                    // other entry is read as a double.
                    PromptIntegerResult count = Env.Editor.GetInteger("\n请输入" + names[i]);
                    if (count.Status != PromptStatus.OK)
                        return;
                    v[i] = count.Value;
                    continue;
                }
                PromptDoubleResult res = Env.Editor.GetDouble("\n请输入" + names[i]);
                if (res.Status != PromptStatus.OK)
                    return;
                v[i] = res.Value;
            }
            List<ObjectId> stars;
            using (DBTrans tr = new DBTrans())
            {
                List<Curve> curves = ss.Value.GetEntities<Curve>().ToList();
                // Values are passed by position, so the order of names must match the parameter
                // order of GenerateStarCeilingNatural; inserting a name shifts every later
                // argument.
                stars = AdvancedPathBrush.GenerateStarCeilingNatural(curves, v[0], v[1], v[2], (int)v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10]);
            }
            Env.Editor.WriteMessage("\n共生成{0}颗星星", stars.Count);
        }
    }
}
