/*
 * Moves selected hole outlines to change their spacing, using each outline's bounding-box centre
 * as its position. kjj works in one of two ways. It either stretches centres along one axis in
 * proportion to their offset from a picked base point, or it scales every centre about a base
 * point by the ratio of a typed spacing to a measured one. gdkjj measures each selected hole,
 * passes the centres through the HoleAlign helpers, and moves each hole onto a grid built from a
 * start point and typed horizontal and vertical spacings. Holes are only translated, never
 * resized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using IFoxCAD.Cad;
using MELROLOR.BaseTools;
using Autodesk.AutoCAD.Colors;
using MELROLOR;
using MELROLOR.HoleAlign;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.HoleSpaceing.HoleSpaceing))]

namespace MELROLOR.HoleSpaceing
{
    public static class HoleSpaceing
    {
        /// <summary>
        /// 孔距收缩/拉伸
        /// </summary>
        [CommandMethod("kjj")]
        public static void kjj()
        {
            // A cancelled first prompt ends the command before the transaction opens.
            PromptKeywordOptions pKeyOpts = new PromptKeywordOptions("请选择拉伸模式");
            pKeyOpts.Keywords.Add("w", "w", "固定版面宽/高(w)", true, true);
            pKeyOpts.Keywords.Add("h", "h", "孔距整体缩放(h)", true, true);
            pKeyOpts.Keywords.Default = "w";
            pKeyOpts.AllowNone = true;
            PromptResult pKeyRes = Env.Editor.GetKeywords(pKeyOpts);
         
            if (pKeyRes.Status != PromptStatus.OK)
                return;
            // WH true means stretching along X; only the v keyword in the w branch clears it.
            bool WH = true;
            // The transaction is not held in a variable; the GetObject and Move calls below run
            // while it is open.
            using (new DBTrans())
            {
                //固定版面宽拉伸
                if (pKeyRes.StringResult == "w")
                {
                    Point3d originalPoint;
                    PromptKeywordOptions directionKeyOpts = new PromptKeywordOptions("\n请选择拉伸方向");
                    directionKeyOpts.Keywords.Add("h", "h", "水平拉伸(h)", true, true);
                    directionKeyOpts.Keywords.Add("v", "v", "垂直拉伸(v)", true, true);
                    directionKeyOpts.Keywords.Default = "h";
                    directionKeyOpts.AllowNone = true;
                    PromptResult directionKeyRes = Env.Editor.GetKeywords(directionKeyOpts);
                    // If the direction prompt does not return OK, the w branch does nothing.
                    if (directionKeyRes.Status == PromptStatus.OK)
                    {
                        if (directionKeyRes.StringResult == "v")
                        {
                            //是否水平拉伸
                            WH = false;
                        }
                        bool isOrtho = Env.Database.Orthomode;
                        if (isOrtho)
                        {
                            Env.Database.Orthomode = true;
                        }
                        //选取要调整的孔
                        PromptSelectionOptions selectOpts = new PromptSelectionOptions();
                        selectOpts.MessageForAdding = "\n请选择需要调整间距的孔";
                        // Accepts circles, old-style polylines, lightweight polylines and
                        // ellipses; the same filter is repeated in the h branch and in gdkjj.
                        SelectionFilter selectionFilter = new SelectionFilter(new TypedValue[]
                        {
                            new TypedValue((int)DxfCode.Operator, "<or"),
                            new TypedValue((int)DxfCode.Start, "circle"),
                            new TypedValue((int)DxfCode.Start, "POLYLINE"),
                            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                            new TypedValue((int)DxfCode.Start, "ELLIPSE"),
                            new TypedValue((int)DxfCode.Operator, "or>"),
                        });
                        PromptSelectionResult ptRSelection = Env.Editor.GetSelection(selectOpts, selectionFilter);
                        if (ptRSelection.Status != PromptStatus.OK)
                            return;
                        // The base, start and end points are requested in that order; cancelling
                        // any of them returns before any hole has moved.
                        PromptPointResult getPoint = Env.Editor.GetPoint("选取拉伸基准点");
                        if (getPoint.Status != PromptStatus.OK)
                            return;
                        PromptPointResult getPointStart = Env.Editor.GetPoint("选取拉伸起点");
                        if (getPointStart.Status != PromptStatus.OK)
                            return;
                        PromptPointResult getPointEnd = Env.Editor.GetPoint("选取拉伸终点");
                        if (getPointEnd.Status != PromptStatus.OK)
                            return;
                        if (Env.Database.Orthomode != isOrtho)
                            isOrtho = !isOrtho;
                        originalPoint = getPoint.Value;
                        Point3d firstPt = getPointStart.Value;
                        Point3d secondPt = getPointEnd.Value;
                        double wide, end;
                        if (WH)
                        {
                            // The base-to-start offset is the reference length and the
                            // start-to-end offset is the stretch, both signed, so a start point
                            // left of (or below) the base works alike; each hole moves by its own
                            // offset from the base times end/wide. Example: base X 0, start X 100,
                            // end X 120 gives sizePer 0.2, so a hole centred at X 50 moves +10 and
                            // one at X 100 moves +20. A start point on the base line along the
                            // chosen axis makes wide zero and the ratio infinite or NaN.
                            wide = firstPt.X - originalPoint.X;
                            end = secondPt.X - firstPt.X;
                        }
                        else
                        {
                            wide = firstPt.Y - originalPoint.Y;
                            end = secondPt.Y - firstPt.Y;
                        }
                        double sizePer = end / wide;
                        for (int i = 0; i < ptRSelection.Value.Count; i++)
                        {
                            // Each hole is opened for write so that Move can change it in place.
                            var cur = ptRSelection.Value[i].ObjectId.GetObject<Entity>(OpenMode.ForWrite);
                            var extent = cur.GeometricExtents;
                            // The centre is the middle of the geometric extents with Z set to 0;
                            // only its X or Y offset from the base point is used.
                            Point3d centrPoint = new Point3d(extent.MinPoint.X + (extent.MaxPoint.X - extent.MinPoint.X) / 2, extent.MinPoint.Y + (extent.MaxPoint.Y - extent.MinPoint.Y) / 2, 0);
                            if (WH)
                            {
                                double xDistans = (centrPoint.X - originalPoint.X) * sizePer;
                                // Move translates by the vector from its first point to its
                                // second, so the hole shifts by xDistans along X and keeps its Y.
                                cur.Move(originalPoint, new Point3d(originalPoint.X + xDistans, originalPoint.Y, 0));
                            }
                            else
                            {
                                double yDistans = (centrPoint.Y - originalPoint.Y) * sizePer;
                                // The vertical case shifts only Y, by yDistans, and keeps X.
                                cur.Move(originalPoint, new Point3d(originalPoint.X, originalPoint.Y + yDistans, 0));
                            }
                        }

                    }
                }
                //孔距缩放
                else if (pKeyRes.StringResult == "h")
                {
                    //选取要调整的孔
                    PromptSelectionOptions selectOpts = new PromptSelectionOptions();
                    selectOpts.MessageForAdding = "\n请选择要改变间距的孔";
                    SelectionFilter selectionFilter = new SelectionFilter(new TypedValue[]
                    {
                            new TypedValue((int)DxfCode.Operator, "<or"),
                            new TypedValue((int)DxfCode.Start, "circle"),
                            new TypedValue((int)DxfCode.Start, "POLYLINE"),
                            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                            new TypedValue((int)DxfCode.Start, "ELLIPSE"),
                            new TypedValue((int)DxfCode.Operator, "or>"),
                    });
                    PromptSelectionResult ptRSelection = Env.Editor.GetSelection(selectOpts, selectionFilter);
                    if (ptRSelection.Status != PromptStatus.OK)
                        return;
                    Env.Editor.WriteMessage("\n开始测量原始孔间距，计算孔1和孔2之间距离");
                    PromptPointResult getPoint0 = Env.Editor.GetPoint("选取缩放基准点");
                    if (getPoint0.Status != PromptStatus.OK)
                        return;
                    PromptPointResult getPoint1 = Env.Editor.GetPoint("选取孔1基准点");
                    if (getPoint1.Status != PromptStatus.OK)
                        return;
                    PromptPointResult getPoint2 = Env.Editor.GetPoint("选取孔2基准点");
                    if (getPoint2.Status != PromptStatus.OK)
                        return;
                    Point3d basePt = getPoint0.Value;
                    Point3d pt1 = getPoint1.Value;
                    Point3d pt2 = getPoint2.Value;
                    // The distance between the two picked holes is the measured spacing; the new
                    // spacing divided by it is the scale factor for every centre. Example:
                    // measured 10 and wanted 12 gives sizePer 1.2, so a centre 50 from the base
                    // point ends up 60 away. Picking the same point twice makes measuredSpacing zero.
                    double measuredSpacing = pt1.DistanceTo(pt2);
                    // The spacing is rounded to two decimals only for display; sizePer uses the
                    // unrounded value.
                    Env.Editor.WriteMessage("\n两孔间距为{0}mm", Math.Round(measuredSpacing, 2));
                    // GetDistance lets the expected spacing be typed or picked as two points.
                    PromptDoubleResult getDouble = Env.Editor.GetDistance("输入期望的孔间距");
                    if (getDouble.Status != PromptStatus.OK)
                        return;
                    double sizePer = getDouble.Value / measuredSpacing;

                    for (int i = 0; i < ptRSelection.Value.Count; i++)
                    {
                        var cur = ptRSelection.Value[i].ObjectId.GetObject<Entity>(OpenMode.ForWrite);
                        var extent = cur.GeometricExtents;
                        Point3d centrPoint = new Point3d(extent.MinPoint.X + (extent.MaxPoint.X - extent.MinPoint.X) / 2, extent.MinPoint.Y + (extent.MaxPoint.Y - extent.MinPoint.Y) / 2, 0);
                        // ScaleBy puts the centre at basePt plus sizePer times its offset from
                        // basePt, and moving from the old centre to the new one translates the
                        // hole without resizing it. Example: base (0,0), centre (30,40) and
                        // sizePer 0.5 give (15,20).
                        Point3d newPoint = centrPoint.ScaleBy(sizePer, basePt);
                        cur.Move(centrPoint, newPoint);
                    }
                }
            }
        }
        /// <summary>
        /// 重新排列孔洞
        /// </summary>
        [CommandMethod("gdkjj")]
        public static void gdkjj()
        {
            // points receives one PointParameter per selected hole; divideList receives what the
            // HoleAlign helpers return.
            List<PointParameter> points = new List<PointParameter>();
            List<List<PointParameter>> divideList = new List<List<PointParameter>>();
            //选取要调整的孔
            PromptSelectionOptions selectOpts = new PromptSelectionOptions();
            selectOpts.MessageForAdding = "\n请选择需要调整间距的孔";
            SelectionFilter selectionFilter = new SelectionFilter(new TypedValue[]
            {
                    new TypedValue((int)DxfCode.Operator, "<or"),
                    new TypedValue((int)DxfCode.Start, "circle"),
                    new TypedValue((int)DxfCode.Start, "POLYLINE"),
                    new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                    new TypedValue((int)DxfCode.Start, "ELLIPSE"),
                    new TypedValue((int)DxfCode.Operator, "or>"),
            });
            PromptSelectionResult ptRSelection = Env.Editor.GetSelection(selectOpts, selectionFilter);
            //退出
            if (ptRSelection.Status != PromptStatus.OK)
                return;
            using (DBTrans dBTrans = new DBTrans())
            {
                for (int i = 0; i < ptRSelection.Value.Count; i++)
                {
                    // Selected items are opened as Curve, a type that covers the circles,
                    // polylines and ellipses the filter allows.
                    var cur = dBTrans.GetObject<Curve>(ptRSelection.Value[i].ObjectId, OpenMode.ForRead);
                    var extent = cur.GetBoundingBoxEx();
                    double xLenth = extent.MaxX - extent.MinX;
                    double yLenth = extent.MaxY - extent.MinY;
                    Point3d centrPoint = new Point3d(extent.MinX + xLenth / 2, extent.MinY + yLenth / 2, 0);
                    // originalCenterPt is a separate copy of the measured centre and serves later
                    // as the move origin; size keeps the box width and height.
                    points.Add(new PointParameter()
                    {
                        cuId = cur.ObjectId,
                        centerPt = centrPoint,
                        originalCenterPt = new Point3d(centrPoint.X, centrPoint.Y, 0),
                        holeExist = true,
                        size = new double[] { xLenth, yLenth },
                    });
                }
                // The same 0.1 tolerance is passed to both DividePoints and pListRowOrder.
                double distances = 0.1;
                // Points are passed in order of descending centre Y. The lists that come back are
                // read below with the outer index as the row and the inner index as the column.
                divideList = HoleAlign.HoleAlign.DividePoints(points.OrderByDescending(o => o.centerPt.Y).ToList(), distances);
                divideList = HoleAlign.HoleAlign.pListYAlign(divideList);
                divideList = HoleAlign.HoleAlign.pListRowOrder(divideList, distances, 0);
                // The spacings and the start point are asked for only after grouping; cancelling
                // any of them returns before any hole moves.
                PromptDoubleResult getDouble = Env.Editor.GetDistance("\n请输入水平间距(中心间距)");
                if (getDouble.Status != PromptStatus.OK)
                    return;
                PromptDoubleResult getDoubleV = Env.Editor.GetDistance("\n请输入竖直间距(中心间距)");
                if (getDoubleV.Status != PromptStatus.OK)
                    return;
                double distans = getDouble.Value;
                double distansV = getDoubleV.Value;
                PromptPointResult getPoint= Env.Editor.GetPoint("\n选取起始基准点");
                if (getPoint.Status != PromptStatus.OK)
                    return;
                Point3d basePt = getPoint.Value;
                for (int i = 0; i < divideList.Count; i++)
                {
                    for (int j = 0; j < divideList[i].Count; j++)
                    {
                        PointParameter point = divideList[i][j];
                        // Entries with holeExist false are skipped but still advance j, so their
                        // grid slot stays empty.
                        if (point.holeExist)
                        {
                            var cur = point.cuId.GetObject<Entity>(OpenMode.ForWrite);
                            // Rows step downward from the start point and columns step right.
                            // Example: start (0,0), horizontal spacing 10 and vertical spacing 8
                            // put row 1, column 2 at (20,-8).
                            Point3d newPoint = new Point3d(basePt.X + distans * j, basePt.Y- distansV * i, 0);
                            // Moving from originalCenterPt places the hole's measured bounding-box
                            // centre exactly on its grid point.
                            cur.Move(point.originalCenterPt, newPoint);
                        }
                    }
                }
            }
        }
    }
}
