/*
 * Registers the SplitBoard command, which asks for a minimum area and then a minimum spacing and
 * passes both values to BoardSplit.SplitBoard.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using IFoxCAD.Cad;

[assembly: CommandClass(typeof(MELROLOR.BoardSplit.BoardSplitCommand))]
namespace MELROLOR.BoardSplit
{
    /// <summary>
    /// 自动切图命令
    /// </summary>
    public class BoardSplitCommand
    {
        [CommandMethod("SplitBoard")]
        public static void SplitBoard()
        {
            PromptDoubleResult area = Env.Editor.GetDouble("\n请输入切图的最小面积");
            // Cancelling either prompt ends the command before any splitting; the values get no
            // range check here and are passed on as entered.
            if (area.Status != PromptStatus.OK)
                return;
            PromptDoubleResult width = Env.Editor.GetDouble("\n请输入切图的最小间距");
            if (width.Status != PromptStatus.OK)
                return;
            BoardSplit.SplitBoard(area.Value, width.Value);
        }
    }
}
