/*
 * Defines an AutoCAD command that resizes a grid of selected holes (circles and polylines) by a
 * stretch the user drags out. Each hole's bounding box gives its centre and width. The holes are
 * sorted top to bottom and grouped into rows by the HoleAlign helpers, and the topmost hole is
 * cloned and scaled to unit width as a template. The drag distance, divided by the hole spacing,
 * sets the new column and row counts. StretchPoints resamples the old widths onto that grid by
 * bilinear interpolation, a scaled template copy is placed at each cell, and then the original
 * holes are erased.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using MELROLOR.BaseTools;
using MELROLOR.HoleAlign;
using IFoxCAD.Cad;
using Env = IFoxCAD.Cad.Env;
using Autodesk.AutoCAD.Runtime;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

[assembly: CommandClass(typeof(MELROLOR.ImageScalc.ImageScalc))]
namespace MELROLOR.ImageScalc
{
    public static class ImageScalc
    {
        [CommandMethod("imageSc")]
        public static void imageSc()
        {
            // Tolerance passed to the row grouping and ordering helpers.
            double error = 0.1;
            var pconts = new List<PointParameter>();
            var holeRows = new List<List<PointParameter>>();
            var sameY = new List<PointParameter>();
            var peo = new Autodesk.AutoCAD.EditorInput.PromptSelectionOptions();
            peo.MessageForAdding = "请选择孔(注意：需要先对齐孔径)\n";
            // The filter accepts circles, old-style polylines and lightweight polylines, so other
            // picked entities are dropped from the selection.
            var filter = new Autodesk.AutoCAD.EditorInput.SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Operator, "<or"), new TypedValue((int)DxfCode.Start, "circle"), new TypedValue((int)DxfCode.Start, "POLYLINE"), new TypedValue((int)DxfCode.Start, "LWPOLYLINE"), new TypedValue((int)DxfCode.Operator, "or>") });
            double minPrad = 1e5;
            double maxPrad = 0;
            var r = Env.Editor.GetSelection(peo, filter);
            if (r.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;
            using (var tr = new DBTrans())
            {
                for (var i = 0; i < r.Value.Count; i++)
                {
                    var hole = tr.GetObject<Curve>(r.Value[i].ObjectId);
                    var box = hole.GetBoundingBoxEx();
                    double width = box.MaxX - box.MinX;
                    double height = box.MaxY - box.MinY;
                    // Taking the centre from the bounding box treats circles and polylines alike;
                    // size holds the full width and height, not a half-size.
                    var center = new Point3d(box.MinX + width / 2, box.MinY + height / 2, 0);
                    pconts.Add(new PointParameter()
                    {
                        cuId = hole.ObjectId,
                        centerPt = center,
                        originalCenterPt = new Point3d(center.X, center.Y, 0),
                        holeExist = true,
                        size = new double[] { width, height },
                    });
                    if (width < minPrad)
                        minPrad = width;
                    else if (width > maxPrad)
                        maxPrad = width;
                }

                sameY = pconts.OrderByDescending(o => o.centerPt.Y).ToList();
                // The clone becomes the template: scaling it about its own centre by 1/width gives
                // it unit width, so a later copy scaled by an interpolated width comes out that
                // wide. Cloning leaves the selected entity untouched, and the using disposes the
                // template, which is never added to the drawing.
                using var template = tr.GetObject<Entity>(sameY[0].cuId, OpenMode.ForWrite).Clone() as Entity;
                var basePt = sameY[0].centerPt;
                template.Scale(basePt, 1 / sameY[0].size[0]);
                holeRows = HoleAlign.HoleAlign.DividePoints(sameY, error);
                holeRows = HoleAlign.HoleAlign.pListYAlign(holeRows);
                holeRows = HoleAlign.HoleAlign.pListRowOrder(holeRows, error);
                // Grid cell (0,0) is the anchor: every copy is scaled about this point and offset
                // from it.
                template.Move(basePt, holeRows[0][0].centerPt);
                basePt = holeRows[0][0].centerPt;
                // Spacing is taken from the first two holes of the first row and the first holes
                // of the first two rows, so the grid needs at least two rows and two columns.
                var dx_hole = BaseTool.GetDistanceBetweenTwoPoint(holeRows[0][0].centerPt, holeRows[0][1].centerPt);
                var dy_hole = BaseTool.GetDistanceBetweenTwoPoint(holeRows[0][0].centerPt, holeRows[1][0].centerPt);

                var pt1 = Env.Editor.GetPoint("选择拉伸起始点\n");
                if (pt1.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;
                var pt2 = Env.Editor.GetPoint("选择拉伸终止点\n");
                if (pt2.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;
                if (BaseTool.GetDistanceBetweenTwoPoint(pt1.Value, pt2.Value) < 1.0)
                {
                    Env.Editor.WriteMessage("拉伸间距太小");
                    return;
                }
                double dx = 1;
                double dy = 1;
                // Drag distance in units of hole spacing; dragging down gives a negative dy, which
                // adds rows. Example: 10 columns at spacing 5 with a drag of +12.5 in X gives dx
                // 2.5 and 12 columns after truncation.
                dx = (-pt1.Value.X + pt2.Value.X) / dx_hole;
                dy = (-pt1.Value.Y + pt2.Value.Y) / dy_hole;
                // The stretch is refused when it leaves fewer than five columns or five rows.
                if (Math.Abs(holeRows[0].Count + dx) < 5 || Math.Abs(holeRows.Count - dy) < 5)
                {
                    Env.Editor.WriteMessage("拉伸后尺寸太小");
                    return;
                }
                var newWidths = StretchPoints(holeRows, (int)(holeRows[0].Count + dx), (int)(holeRows.Count - dy));
                for (int i = 0; i < newWidths.Count; i++)
                {
                    for (int j = 0; j < newWidths[i].Count; j++)
                    {
                        // Cells whose interpolated width is under 0.1 get no hole.
                        if (newWidths[i][j] < 0.1)
                            continue;

                        var copy = template.Clone() as Entity;
                        copy.Scale(basePt, newWidths[i][j]);
                        // Copies are laid out on a regular grid from the anchor, with rows going
                        // down in Y.
                        copy.Move(basePt, new Point3d(basePt.X + dx_hole * j, basePt.Y - dy_hole * i, 0));
                        tr.CurrentSpace.AddEntity(copy);
                    }
                }
                // Originals are erased only after all copies are added, and entries with zero
                // width are skipped.
                for (int i = 0; i < holeRows.Count; i++)
                {
                    for (int j = 0; j < holeRows[i].Count; j++)
                    {
                        if (holeRows[i][j].size[0] != 0)
                            tr.GetObject<Entity>(holeRows[i][j].cuId, OpenMode.ForWrite).Erase();
                    }
                }
            }
        }

        // 双线性内插值函数
        private static List<List<double>> StretchPoints(List<List<PointParameter>> pointParameters, int newWidth, int newHeight)
        {
            List<List<double>> newPointParameters = new List<List<double>>();
            // Source step per new cell. The first row's count is used for every row, so all rows
            // are indexed as if they were that long.
            double scaleWidth = (double)pointParameters[0].Count / newWidth;
            double scaleHeight = (double)(pointParameters.Count) / newHeight;
            for (int py = 0; py < newHeight; py++)
            {
                List<double> row = new List<double>();
                for (int px = 0; px < newWidth; px++)
                {
                    // Example: 10 old columns stretched to 20 gives a step of 0.5, so px 3 maps to
                    // x 1.5, giving x0 1, x1 2 and dx 0.5, which averages those two widths.
                    double x = px * scaleWidth;
                    double y = py * scaleHeight;
                    int x0 = (int)Math.Floor(x);
                    int x1 = x0 + 1;
                    int y0 = (int)Math.Floor(y);
                    int y1 = y0 + 1;
                    // Clamping keeps x1 and y1 on the grid at the last cell: with 10 old columns,
                    // px 19 gives x 9.5, and x1 10 is clamped to 9, so both corners read the same
                    // width.
                    x0 = Math.Max(0, Math.Min(pointParameters[0].Count - 1, x0));
                    x1 = Math.Max(0, Math.Min(pointParameters[0].Count - 1, x1));
                    y0 = Math.Max(0, Math.Min(pointParameters.Count - 1, y0));
                    y1 = Math.Max(0, Math.Min(pointParameters.Count - 1, y1));

                    double v1 = pointParameters[y0][x0].size[0]; // 左上
                    double v2 = pointParameters[y0][x1].size[0]; // 右上
                    double v3 = pointParameters[y1][x0].size[0]; // 左下
                    double v4 = pointParameters[y1][x1].size[0]; // 右下

                    double dx = x - x0;
                    double dy = y - y0;
                    double width = BilinearInterpolate(v1, v2, v3, v4, dx, dy);
                    row.Add(width);
                }
                newPointParameters.Add(row);
            }
            return newPointParameters;


        }

        private static double BilinearInterpolate(double v1, double v2, double v3, double v4, double dx, double dy)
        {
            // The four weights sum to one, so with dx and dy in [0,1) the result lies between the
            // smallest and largest corner width; dx 0.5 and dy 0 gives the mean of v1 and v2.
            return (1 - dx) * (1 - dy) * v1 + dx * (1 - dy) * v2 + (1 - dx) * dy * v3 + dx * dy * v4;
        }
    }
}
