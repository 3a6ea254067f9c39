/*
 * Replaces each selected point with a circle of one user-given radius centred on the point's
 * position, then erases the point. Selection is filtered to POINT entities, the radius prompt
 * refuses zero and negative values, and all edits happen inside one DBTrans. Any exception is
 * caught and its message is written to the command line instead of propagating.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELROLOR;
using MELROLOR.BaseTools;
using IFoxCAD.Cad;
using System;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.PointToHole.PointToHole))]

namespace MELROLOR.PointToHole
{
    /// <summary>
    /// 点转圆形命令
    /// </summary>
    public class PointToHole
    {
        [Autodesk.AutoCAD.Runtime.CommandMethod("PTOC")]
        public void ConvertPointsToCircles()
        {
            try
            {
                // 选择要转换的点对象
                var selOptions = new Autodesk.AutoCAD.EditorInput.PromptSelectionOptions
                {
                    MessageForAdding = "\n选择要转换为圆的点对象: ",
                    AllowDuplicates = false
                };

                // 创建过滤器只选择点对象
                var filterValues = new Autodesk.AutoCAD.DatabaseServices.TypedValue[]
                {
                    new Autodesk.AutoCAD.DatabaseServices.TypedValue(
                        (int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start,
                        "POINT")
                };

                // Duplicates are disallowed, so picking the same point twice does not put it in
                // the set twice.
                var selResult = IFoxCAD.Cad.Env.Editor.GetSelection(selOptions, new Autodesk.AutoCAD.EditorInput.SelectionFilter(filterValues));

                if (selResult.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                    return;

                // 选择圆的大小（半径）
                var radiusOptions = new Autodesk.AutoCAD.EditorInput.PromptDoubleOptions("\n输入圆的半径: ")
                {
                    DefaultValue = 1.0,
                    AllowNegative = false,
                    AllowZero = false
                };

                var radiusResult = IFoxCAD.Cad.Env.Editor.GetDouble(radiusOptions);

                if (radiusResult.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                    return;

                double radius = radiusResult.Value;

                using (var tr = new DBTrans())
                {
                    foreach (Autodesk.AutoCAD.EditorInput.SelectedObject selObj in selResult.Value)
                    {
                        if (selObj == null)
                            continue;

                        // 打开点对象
                        var point = tr.GetObject<DBPoint>(selObj.ObjectId, OpenMode.ForRead);

                        // When the lookup returns null, no circle is added and nothing is erased
                        // for that entry.
                        if (point != null)
                        {
                            // 创建圆对象
                            var circle = new Circle(point.Position, Vector3d.ZAxis, radius);

                            // 添加到图纸
                            tr.CurrentSpace.AddEntity(circle);

                            // 删除原始点
                            point.UpgradeOpen();
                            // The point was opened for read, so it is upgraded to write before
                            // Erase; the circle is added first, so a point is removed only after
                            // its replacement is in the current space.
                            point.Erase();
                        }
                    }

                    // The reported count is the size of the selection set, not a tally kept by the
                    // loop, so skipped entries are still counted.
                    IFoxCAD.Cad.Env.Editor.WriteMessage("\n成功将 {0} 个点转换为圆。", selResult.Value.Count);
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown; the command then ends without rethrowing.
                IFoxCAD.Cad.Env.Editor.WriteMessage("\n错误: {0}", ex.Message);
            }
        }
    }
}
