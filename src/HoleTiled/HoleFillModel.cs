/*
 * Provides selectBox, which prompts for a selection limited to circles and polylines and returns
 * the picked objects as Curve instances.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using IFoxCAD.Cad;

namespace MELROLOR.HoleTiled
{
    /// <summary>
    /// 分格边框选择
    /// </summary>
    public class HoleFillModel
    {
        /// <summary>
        /// 以 message 提示框选边框(圆或多段线), 取消时返回空表
        /// </summary>
        public static List<Curve> selectBox(string message)
        {
            List<Curve> curves = new List<Curve>();
            PromptSelectionOptions pso = new PromptSelectionOptions
            {
                MessageForAdding = "\n" + message,
            };
            // The filter ORs three DXF start names: POLYLINE covers old-style 2D and 3D polylines,
            // and LWPOLYLINE covers lightweight ones.
            SelectionFilter sf = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "CIRCLE"),
                new TypedValue((int)DxfCode.Start, "POLYLINE"),
                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });
            PromptSelectionResult psr = Env.Editor.GetSelection(pso, sf);
            if (psr.Status != PromptStatus.OK)
            {
                // Any non-OK status, including cancel, returns the empty list, so callers only see
                // that nothing was picked.
                return curves;
            }
            using (DBTrans tr = new DBTrans())
            {
                foreach (SelectedObject so in psr.Value)
                {
                    // Each selected id is opened as a Curve; the filter lets only curve types
                    // through.
                    curves.Add(tr.GetObject<Curve>(so.ObjectId));
                }
            }
            return curves;
        }
    }
}
