/*
 * Lets the user pick hole outlines (circles and polylines) and, optionally, a frame, then shows
 * them in HoleDrawForm as System.Drawing paths. Picked curves are opened for write and mirrored
 * across the X axis. They are then sorted into holes and frames, measured with CurvesBound and
 * converted by CurveToPath. The transaction is aborted so the drawing keeps its geometry, and only
 * then does the modal form open. With no frame picked, a rectangle 5 units larger than the holes'
 * bounds serves as the frame.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using MELROLOR;
using IFoxCAD.Cad;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using MELROLOR.BaseTools;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.HoleDraw.HoleDraw))]

namespace MELROLOR.HoleDraw
{
    /// <summary>
    /// All members are static and the class holds no state; each run of the command builds its own
    /// lists.
    /// </summary>
    public class HoleDraw
    {
        /// <summary>
        /// 绘制板孔，已废弃
        /// </summary>
        [CommandMethod("holedraw")]
        public static void holeDraw()
        {
            // The area of a circle of the limit radius, so it can be compared against curve area.
            double limitArea = Math.PI * Math.Pow(SettingsXmlFun.getRadiusLimtSize(), 2); //半径大于该值的孔或者边框
            // Ends up holding the frame bounds, or the padded hole bounds, and its corners become
            // the two corner points handed to the form.
            BoundingInfo box = new BoundingInfo(); //孔的包围盒
            // Hole curves; like the frames, they stay open for write until the transaction is
            // aborted near the end.
            List<Curve> curves = new List<Curve>();
            List<Curve> areaCurves = new List<Curve>();//边框
            List<GraphicsPath> geoms = new List<GraphicsPath>(); //边框路径
            List<GraphicsPath> holes = new List<GraphicsPath>(); //孔路径

            PromptKeywordOptions keyOpts = new PromptKeywordOptions("选择孔集合\n");
            keyOpts.Keywords.Add("y", "y", "包含边框或没有边框(y)", true, true);
            keyOpts.Keywords.Add("n", "n", "边框单独选(n)", true, true);
            // With the default "y", one selection holds both holes and frame, and they are told
            // apart later by area.
            keyOpts.Keywords.Default = "y";
            keyOpts.AllowNone = true;
            PromptResult result = Env.Editor.GetKeywords(keyOpts);

            // Mirroring in the line through (0,0) and (1,0) negates each Y and keeps X, so (3,4)
            // becomes (3,-4). Every picked curve gets it before bounds and paths are computed, so
            // the box and all paths share the same flipped coordinates.
            Matrix3d transform = Matrix3d.Mirroring(new Line3d(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));//change Y value
            using (DBTrans tr = new DBTrans())
            {
                if (result.Status == PromptStatus.OK)
                {
                    PromptSelectionOptions selOpts = new PromptSelectionOptions();
                    if (result.StringResult == "y")
                    {
                        selOpts.MessageForAdding = "请选择孔和边框\n";
                        
                    }
                    else
                    {
                        selOpts.MessageForAdding = "请选择孔\n";
                    }
                    // Accepts circles, heavy polylines and lightweight polylines; any other entity
                    // type is left out of the selection.
                    SelectionFilter selfilter = new SelectionFilter(new[] {
                                new TypedValue((int)DxfCode.Operator,"<or"),
                                new TypedValue((int)DxfCode.Start,"circle"),
                                new TypedValue((int)DxfCode.Start,"POLYLINE"),
                                new TypedValue((int)DxfCode.Start,"LWPOLYLINE"),
                                new TypedValue((int)DxfCode.Operator,"or>"),
                                });
                    PromptSelectionResult r = Env.Editor.GetSelection(selOpts, selfilter);
                    if (r.Status == PromptStatus.OK)
                    {
                        Env.Editor.WriteMessage("已选中{0}个\n", r.Value.Count);
                        if (result.StringResult == "y")
                        {
                            for (int i = 0; i < r.Value.Count; i++)
                            {
                                Curve curve = r.Value[i].ObjectId.GetObject<Curve>(OpenMode.ForWrite);
                                curve.TransformBy(transform);
                                // A curve counts as a frame when its area exceeds that of a circle
                                // of the limit radius. With limit radius 10, limitArea ≈ 314.16,
                                // so a circle of radius 12 (≈ 452.39) is a frame and one of radius
                                // 8 (≈ 201.06) is a hole.
                                if (curve.Area > limitArea)
                                {
                                    //边框的包围区域
                                    areaCurves.Add(curve);
                                }
                                else
                                {
                                    curves.Add(curve);
                                }
                            }
                        }
                        else
                        {
                            // In "n" mode every curve of the first selection is a hole, with no
                            // area test.
                            for (int i = 0; i < r.Value.Count; i++)
                            {
                                Curve curve = r.Value[i].ObjectId.GetObject<Curve>(OpenMode.ForWrite);
                                curve.TransformBy(transform);
                                curves.Add(curve);
                            }
                            PromptSelectionOptions selareOpts = new PromptSelectionOptions();
                            selareOpts.MessageForAdding = "请选择边框(需为闭合多段线)";
                            SelectionFilter selareFilter = new SelectionFilter(new[] {
                                new TypedValue((int)DxfCode.Operator,"<or"),
                                new TypedValue((int)DxfCode.Start,"circle"),
                                new TypedValue((int)DxfCode.Start,"POLYLINE"),
                                new TypedValue((int)DxfCode.Start,"LWPOLYLINE"),
                                new TypedValue((int)DxfCode.Operator,"or>"),
                                });
                            // Each curve in this second selection becomes a frame whatever its
                            // size. If this prompt does not return OK, the abort rolls back the
                            // mirroring already applied to the holes.
                            PromptSelectionResult areRes = Env.Editor.GetSelection(selareOpts, selareFilter);
                            if (areRes.Status == PromptStatus.OK)
                            {
                                Env.Editor.WriteMessage("已选中{0}个\n", areRes.Value.Count);
                                for (int i = 0; i < areRes.Value.Count; i++)
                                {
                                    Curve curve = areRes.Value[i].ObjectId.GetObject<Curve>(OpenMode.ForWrite);
                                    curve.TransformBy(transform);
                                    areaCurves.Add(curve);
                                }
                            }
                            else
                            {
                                tr.Abort();
                                return;
                            }
                        }
                    }
                    else
                    {
                        return;
                    }



                }
                else
                {
                    return;
                }

                #region 计算孔包围盒

                if (curves.Count < 0)
                {
                    return;
                }
                // When frames exist, the box and frame paths come from them. Several frames give
                // one box around them all and one path each.
                if (areaCurves.Count > 0)
                {
                    box = CurvesBound(areaCurves);
                    geoms = CurveToPath(areaCurves);
                }
                else
                {
                    box = CurvesBound(curves);
                    // Without a frame, the hole bounds are grown by 5 on every side. Holes
                    // spanning (0,0)-(100,50) give a rectangle at (-5,-5) that is 110 wide and 60
                    // high.
                    box.MaxX += 5;
                    box.MaxY += 5;
                    box.MinX -= 5;
                    box.MinY -= 5;
                    GraphicsPath pa = new GraphicsPath();
                    // Math.Abs keeps the width and height non-negative whatever the corner order.
                    pa.AddRectangle(new RectangleF((float)(box.MinX), (float)(box.MinY), (float)Math.Abs(box.MinX - box.MaxX), (float)Math.Abs(box.MinY - box.MaxY)));
                    geoms.Add(pa);
                }
                holes = CurveToPath(curves);
                #endregion
                // Aborting undoes the mirroring done through the write-opened curves, leaving the
                // drawing unchanged, while the box and paths already hold the flipped values the
                // form needs.
                tr.Abort();
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(
                    new HoleDrawForm
                    (new Point3d(box.MinX, box.MinY, 0),
                    new Point3d(box.MaxX, box.MaxY, 0),
                    geoms, holes)
                    );

            }
        }
        /// <summary>
        /// 曲线转换为路径
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        private static List<GraphicsPath> CurveToPath(List<Curve> curves)
        {
            // Builds one path per curve in input order, so paths line up index for index with the
            // curves.
            List<GraphicsPath> paths = new List<GraphicsPath>();
            for (int i = 0; i < curves.Count; i++)
            {
                Curve cu = curves[i];
                // Only an exact Circle type takes this branch. Its ellipse starts at the circle's
                // box minimum with side 2r, so centre (10,20) and r 3 give a 6 by 6 rectangle at
                // (7,17).
                if (cu.GetType() == typeof(Circle))
                {
                    Circle c = cu as Circle;
                    GraphicsPath pa = new GraphicsPath();
                    BoundingInfo box = c.GetBoundingBoxEx();
                    pa.AddEllipse((float)box.MinX, (float)box.MinY, (float)c.Radius * 2, (float)c.Radius * 2);
                    paths.Add(pa);
                }
                else
                {
                    DBObjectCollection objs = new DBObjectCollection();
                    // Other curves are exploded into separate segments collected in objs, which
                    // feed the path in place of the source curve.
                    cu.Explode(objs);
                    List<Curve> polCurves = new List<Curve>();
                    foreach (Curve item in objs)
                    {
                        polCurves.Add(item);
                    }
                    // The exploded segments go through CurveToOrder with the global tolerance and
                    // are then turned into a single path.
                    GraphicsPath pa = GraphicsOperationTools.CurvesToGraphicsPath(CurveOperationtools.CurveToOrder(polCurves, Tolerance.Global, true), Tolerance.Global);
                    // The path holds its own copy of the segments, so they are freed here.
                    foreach (DBObject item in objs)
                        item.Dispose();
                    // CloseFigure makes the outline a closed figure even when the segment chain
                    // ends short of its start.
                    pa.CloseFigure();
                    paths.Add(pa);
                }
            }
            return paths;

        }

        /// <summary>
        /// 孔集合的包围盒
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        private static BoundingInfo CurvesBound(List<Curve> curves)
        {
            // The first curve's box seeds the result and each later box only widens it. Boxes
            // (0,0)-(2,2) and (5,-1)-(6,1) give (0,-1)-(6,2). An empty list returns the box as
            // constructed.
            BoundingInfo box = new BoundingInfo();
            for (int i = 0; i < curves.Count; i++)
            {
                BoundingInfo boxb = curves[i].GetBoundingBoxEx();
                if (i == 0)
                {
                    box.MinX = boxb.MinX;
                    box.MinY = boxb.MinY;
                    box.MaxX = boxb.MaxX;
                    box.MaxY = boxb.MaxY;
                }
                else
                {
                    if (box.MinX > boxb.MinX)
                    {
                        box.MinX = boxb.MinX;
                    }
                    if (box.MinY > boxb.MinY)
                    {
                        box.MinY = boxb.MinY;
                    }
                    if (box.MaxX < boxb.MaxX)
                    {
                        box.MaxX = boxb.MaxX;
                    }
                    if (box.MaxY < boxb.MaxY)
                    {
                        box.MaxY = boxb.MaxY;
                    }
                }
            }
            return box;

        }
    }
}
