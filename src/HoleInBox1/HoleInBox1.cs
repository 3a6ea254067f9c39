/*
 * Copies selected holes onto evenly spaced grids laid out inside selected rectangular cells, as an
 * AutoCAD command. Each hole is read as the centre and size of its bounding box, and the holes are
 * sorted top-down and grouped into rows. The user then gives the horizontal spacing, the vertical
 * spacing and an edge margin. Each closed four-vertex lightweight polyline with right-angled
 * corners gets a grid of columns and rows over its inner area, and these coordinates are pooled in
 * one shared AxisCol; any other closed shape goes to its special-shaped list. ChangeAxis shifts a
 * cell's columns so that pooled columns closer than the horizontal spacing merge. Finally the hole
 * at row j, column i is cloned onto the j-th pooled row and i-th pooled column, wherever some cell
 * has a grid point there.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using MELROLOR.ArcSlot;
using MELROLOR.HoleAlign;
using IFoxCAD.Cad;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: CommandClass(typeof(MELROLOR.HoleInBox1.HoleInBox1))]
namespace MELROLOR.HoleInBox1
{
    public static class HoleInBox1
    {
        /// <summary>
        /// Runs the whole command in one DBTrans, and clones are added only in the final loop, so a
        /// cancelled prompt at any step returns with nothing added to the drawing.
        /// </summary>
        [CommandMethod("holeBox1")]
        public static void holeBox1()
        {
            // axisCol is the shared state for this command and for ChangeAxis: the three
            // distances, the pooled column and row coordinates, per-line lists of grid points and
            // cells, the gridded cells by id, and the ids of special-shaped cells.
            AxisCol axisCol = new AxisCol();
            // Used only by the right-angle test on the cell edges.
            Tolerance tolerance = new Tolerance(0.01, 0.01);
            List<PointParameter> holes = new List<PointParameter>();
            List<List<PointParameter>> holeRows = new List<List<PointParameter>>();
            PromptSelectionOptions opt = new PromptSelectionOptions();
            opt.MessageForAdding = "\n请选择要放进分格的孔";
            // Circles and both kinds of polyline are accepted as holes; every one is reduced to
            // its bounding box below.
            SelectionFilter flt = new SelectionFilter(new TypedValue[]
{
                                new TypedValue((int)DxfCode.Operator, "<or"),
                                new TypedValue((int)DxfCode.Start, "circle"),
                                new TypedValue((int)DxfCode.Start, "POLYLINE"),
                                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                                new TypedValue((int)DxfCode.Operator, "or>")
});
            PromptSelectionResult plRes = Env.Editor.GetSelection(opt, flt);
            if (plRes.Status != PromptStatus.OK) { return; }
            using (DBTrans trans = new DBTrans())
            {
                //先要把已有的圆全抓出来排序
                for (int i = 0; i < plRes.Value.Count; i++)
                {
                    Curve cu = trans.GetObject<Curve>(plRes.Value[i].ObjectId);
                    // The centre is taken as the middle of the bounding box. Both extents are
                    // stored as size for circles and polylines alike.
                    BoundingInfo cuboundInfo = cu.GetBoundingBoxEx();
                    double cuWidth = cuboundInfo.MaxX - cuboundInfo.MinX;
                    double cuHeight = cuboundInfo.MaxY - cuboundInfo.MinY;
                    Point3d curPoint = new Point3d(cuboundInfo.MinX + cuWidth / 2, cuboundInfo.MinY + cuHeight / 2, 0);

                    // originalCenterPt is the base point of the final Move, so each clone's
                    // bounding-box centre lands exactly on its grid point.
                    holes.Add(new PointParameter
                    {
                        cuId = cu.ObjectId,
                        centerPt = curPoint,
                        originalCenterPt = new Point3d(curPoint.X, curPoint.Y, 0),
                        holeExist = true,
                        size = new double[] { cuWidth, cuHeight },
                    });
                }
                double divSize = 0.1;
                // Holes are sorted from top to bottom, then grouped into rows and aligned with
                // divSize as the tolerance. holeRows[row][col] is later indexed in parallel with
                // yAxisCol and xAxisCol.
                holeRows = HoleAlign.HoleAlign.DividePoints(holes.OrderByDescending(o => o.centerPt.Y).ToList(), divSize);
                holeRows = HoleAlign.HoleAlign.pListYAlign(holeRows);
                holeRows = HoleAlign.HoleAlign.pListRowOrder(holeRows, divSize);

                // All three distances are read before any cell is processed, because every cell
                // grid below is computed from them.
                PromptDoubleResult pDouble1 = Env.Editor.GetDistance("\n请输入水平间距(中心间距)");
                if (pDouble1.Status != PromptStatus.OK) { return; }
                PromptDoubleResult pDouble2 = Env.Editor.GetDistance("\n请输入竖直间距(中心间距)");
                if (pDouble2.Status != PromptStatus.OK) { return; }
                PromptDoubleResult pDouble3 = Env.Editor.GetDistance("\n请输入孔距边尺寸");
                if (pDouble3.Status != PromptStatus.OK) { return; }
                axisCol.xDistance = pDouble1.Value;
                axisCol.yDistance = pDouble2.Value;
                axisCol.edgeDistance = pDouble3.Value;
                PromptSelectionOptions opt1 = new PromptSelectionOptions();
                opt1.MessageForAdding = "\n请选择分格(每个分格都必须为闭合的多断线)";
                SelectionFilter flt1 = new SelectionFilter(new TypedValue[]
                {
                                new TypedValue((int)DxfCode.Operator, "<or"),
                                new TypedValue((int)DxfCode.Start, "circle"),
                                new TypedValue((int)DxfCode.Start, "POLYLINE"),
                                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                                new TypedValue((int)DxfCode.Operator, "or>")
                });
                PromptSelectionResult plRes1 = Env.Editor.GetSelection(opt1, flt1);
                if (plRes1.Status != PromptStatus.OK) { return; }
                BoundingInfo boundInfo = new BoundingInfo();
                for (int i = 0; i < plRes1.Value.Count; i++)
                {
                    Curve temCurve = trans.GetObject<Curve>(plRes1.Value[i].ObjectId);

                    // A curve that is neither closed nor has matching end points is ignored
                    // completely: it is neither gridded nor added to specialShaped.
                    if (!temCurve.Closed && temCurve.StartPoint != temCurve.EndPoint) continue;

                    //获取分割线的边界范围
                    BoundingInfo curboundInfo = temCurve.GetBoundingBoxEx();

                    //用于将边界分割成数组的结构体
                    BorderParameter bp = new BorderParameter
                    {
                        cuId = temCurve.ObjectId,
                        bInfo = curboundInfo,
                        specialShaped = false,
                        xAxis = new List<double>(),
                        yAxis = new List<double>()
                    };

                    //重新找到所有最大值
                    if (i == 0)
                    {
                        boundInfo = curboundInfo;
                    }
                    else
                    {
                        if (curboundInfo.MaxX > boundInfo.MaxX) boundInfo.MaxX = curboundInfo.MaxX;
                        if (curboundInfo.MaxY > boundInfo.MaxY) boundInfo.MaxY = curboundInfo.MaxY;
                        if (curboundInfo.MinX < boundInfo.MinX) boundInfo.MinX = curboundInfo.MinX;
                        if (curboundInfo.MinY < boundInfo.MinY) boundInfo.MinY = curboundInfo.MinY;

                    }
                    int Count = 0;

                    // The exact type must match, so only lightweight polylines can be gridded;
                    // circles and heavy polylines picked through the POLYLINE filter go straight
                    // to specialShaped.
                    if (temCurve.GetType() == typeof(Polyline))
                    {
                        Polyline pl = (Polyline)temCurve;
                        Count = pl.NumberOfVertices;
                        // A closing vertex that repeats the first is not counted, so a rectangle
                        // drawn with five vertices still counts as four.
                        if (pl.GetPoint3dAt(0).IsEqualTo(pl.GetPoint3dAt(Count - 1)))
                        {
                            Count--;
                        }
                        if (Count == 4)
                        {
                            Vector3d v1 = pl.GetPoint3dAt(0) - pl.GetPoint3dAt(1);
                            Vector3d v2 = pl.GetPoint3dAt(1) - pl.GetPoint3dAt(2);
                            Vector3d v3 = pl.GetPoint3dAt(2) - pl.GetPoint3dAt(3);
                            Vector3d v4 = pl.GetPoint3dAt(3) - pl.GetPoint3dAt(0);

                            // Only the corners at vertices 1 and 3 are tested. The grid itself is
                            // laid over the axis-aligned bounding box, not over the vertices.
                            if (v1.IsPerpendicularTo(v2, tolerance) && v3.IsPerpendicularTo(v4, tolerance))
                            {
                                // pw and ph are the inner area left after removing the edge margin
                                // on each side; (px, py) is its top-left corner, where column 0
                                // and row 0 start.
                                double pw = curboundInfo.MaxX - curboundInfo.MinX - axisCol.edgeDistance * 2;
                                double ph = curboundInfo.MaxY - curboundInfo.MinY - axisCol.edgeDistance * 2;
                                double px = curboundInfo.MinX + axisCol.edgeDistance;//起始x坐标
                                double py = curboundInfo.MaxY - axisCol.edgeDistance;//起始y坐标
                                int wcount = (int)Math.Floor(pw / axisCol.xDistance);//根据间隔距离向下取整得到可以排列的个数
                                // Dividing by the floored count spreads the leftover width evenly.
                                // For example, with pw = 95 and xDistance = 10, wcount = 9 and
                                // realWSize is about 10.56, so the first and last columns sit
                                // exactly on the margins. If pw is less than xDistance, wcount is
                                // 0 and the spacing stays xDistance, leaving one column on the
                                // left margin.
                                double realWSize = wcount == 0 ? axisCol.xDistance : pw / wcount;//根据向下取整得到的个数计算出真实的间距
                                // Vertical example: a cell 60 high with edge 5 and yDistance 20
                                // gives ph 50, hCount 2 and realHSize 25, so rows fall at MaxY-5,
                                // MaxY-30 and MaxY-55, the last one on the bottom margin.
                                int hCount = (int)Math.Floor(ph / axisCol.yDistance);
                                double realHSize = hCount == 0 ? axisCol.yDistance : ph / hCount;
                                // Prints each gridded cell's column count, column spacing, row
                                // count and row spacing to the command line.
                                Env.Editor.WriteMessage(wcount.ToString() + "," + realWSize.ToString() + "," + hCount.ToString() + "," + realHSize.ToString() + "\n");

                                // Both loops run count+1 times because n gaps need n+1 lines. Rows
                                // go top-down and columns go left to right.
                                for (int j = 0; j < hCount + 1; j++)
                                {
                                    // Rounding to five decimals makes cells that share a margin
                                    // produce identical doubles, so their rows and columns become
                                    // the same dictionary key.
                                    double yAxis = Math.Round(py - realHSize * j, 5);
                                    bp.yAxis.Add(yAxis);
                                    for (int k = 0; k < wcount + 1; k++)
                                    {
                                        double xAxis = Math.Round(realWSize * k + px, 5);
                                        // The cell's own column list is filled on the first row
                                        // only, because every row repeats the same columns.
                                        if (j == 0)
                                        {
                                            bp.xAxis.Add(xAxis);
                                        }


                                        // xAxisCol holds each distinct column once. xCount[x]
                                        // gains one y for every grid point on that column across
                                        // all cells, so its Count is the number of points using
                                        // the column. xNormalShaped[x] lists each cell on the
                                        // column once.
                                        if (!axisCol.xAxisCol.Contains(xAxis))
                                        {
                                            axisCol.xAxisCol.Add(xAxis);
                                            axisCol.xCount.Add(xAxis, new List<double> { yAxis });
                                            axisCol.xNormalShaped.Add(xAxis, new List<ObjectId> { bp.cuId });
                                        }
                                        else
                                        {
                                            axisCol.xCount[xAxis].Add(yAxis);
                                            if (!axisCol.xNormalShaped[xAxis].Contains(bp.cuId))
                                            {
                                                axisCol.xNormalShaped[xAxis].Add(bp.cuId);
                                            }
                                        }

                                        // Rows are pooled in the same way: yCount[y] gains one x
                                        // per grid point, and yNormalShaped[y] lists each cell
                                        // once.
                                        if (!axisCol.yAxisCol.Contains(yAxis))
                                        {
                                            axisCol.yAxisCol.Add(yAxis);
                                            axisCol.yCount.Add(yAxis, new List<double> { xAxis });
                                            axisCol.yNormalShaped.Add(yAxis, new List<ObjectId> { bp.cuId });
                                        }
                                        else
                                        {
                                            axisCol.yCount[yAxis].Add(xAxis);
                                            if (!axisCol.yNormalShaped[yAxis].Contains(bp.cuId))
                                            {
                                                axisCol.yNormalShaped[yAxis].Add(bp.cuId);
                                            }
                                        }


                                    }

                                }
                                // Only gridded cells enter borders; ChangeAxis looks them up there
                                // by the cell id.
                                axisCol.borders.Add(bp.cuId, bp);
                            }
                            else
                            {
                                axisCol.specialShaped.Add(bp.cuId);
                            }

                        }
                        else
                        {
                            // Polylines whose vertex count is not four after the closing vertex is
                            // dropped go to specialShaped, along with quads that fail the
                            // right-angle test and any curve that is not a lightweight polyline.
                            axisCol.specialShaped.Add(bp.cuId);
                        }
                    }
                    else
                    {
                        axisCol.specialShaped.Add(bp.cuId);
                    }
                }
                // Both per-line cell dictionaries are rebuilt in ascending key order.
                axisCol.xNormalShaped = (from o in axisCol.xNormalShaped orderby o.Key, o.Value select o).ToDictionary(o => o.Key, o => o.Value);
                axisCol.yNormalShaped = (from o in axisCol.yNormalShaped orderby o.Key, o.Value select o).ToDictionary(o => o.Key, o => o.Value);
                // Columns run left to right and rows top to bottom, the same order as the hole
                // rows, so index i in xAxisCol and j in yAxisCol pair with holeRows[j][i].
                axisCol.xAxisCol.Sort();
                axisCol.yAxisCol.Sort();
                axisCol.yAxisCol.Reverse();

                double x1 = 0;
                double x2 = 0;
                ObjectId id = new ObjectId();
                bool next = axisCol.xAxisCol.Count > 1;
                while (next)
                {
                    for (int i = 0; i < axisCol.xAxisCol.Count - 1; i++)
                    {
                        // Example with xDistance 10: columns at 100 and 105, where 105 holds 3
                        // grid points and 100 holds 6. Then c1 = 3 and c2 = 6, so x1 = 105 is
                        // abandoned and its cell is regridded starting from x2 = 100. On a tie the
                        // right-hand column is the one moved.
                        if (axisCol.xAxisCol[i + 1] - axisCol.xAxisCol[i] < axisCol.xDistance)
                        {
                            int c1 = axisCol.xCount[axisCol.xAxisCol[i + 1]].Count;
                            int c2 = axisCol.xCount[axisCol.xAxisCol[i]].Count;
                            if (c1 > c2)
                            {
                                x1 = axisCol.xAxisCol[i];
                                x2 = axisCol.xAxisCol[i + 1];
                            }
                            else
                            {
                                x1 = axisCol.xAxisCol[i + 1];
                                x2 = axisCol.xAxisCol[i];
                            }

                            // Only the first cell listed on x1 is shifted per merge. If other
                            // cells share x1, xCount keeps their points, and the column stays for
                            // later passes.
                            id = axisCol.xNormalShaped[x1][0];

                            // Each merge changes xAxisCol, so the scan stops and starts again from
                            // the left. A pair the cell cannot be moved for is passed over. The loop
                            // ends after a full pass merges no neighbouring pair closer than
                            // xDistance.
                            if (ChangeAxis(x1, x2, id, axisCol)) break;
                        }
                        if (i == axisCol.xAxisCol.Count - 2) { next = false; }
                    }
                    if (axisCol.xAxisCol.Count < 2) next = false;
                }

                // The final loops are limited to the smaller of the pooled grid and the hole rows,
                // so extra holes or extra grid lines are simply not used. The column limit is
                // taken from the length of the first hole row.
                int minx = axisCol.xAxisCol.Count;
                if (holeRows[0].Count < minx)
                {
                    minx = holeRows[0].Count;
                }
                int miny = axisCol.yAxisCol.Count;
                if (holeRows.Count < miny)
                {
                    miny = holeRows.Count;
                }

                for (int i = 0; i < minx; i++)
                {
                    for (int j = 0; j < miny; j++)
                    {
                        // A hole is placed only where some cell has a grid point, that is, where
                        // the column's list of y values contains this row's y.
                        if (axisCol.xCount[axisCol.xAxisCol[i]].Count < 1) continue;
                        if (!axisCol.xCount[axisCol.xAxisCol[i]].Contains(axisCol.yAxisCol[j])) continue;

                        // The hole is cloned rather than moved. The original stays in place, and
                        // the copy is offset from its old bounding-box centre to the grid point
                        // and then added to the current space.
                        Entity ent = holeRows[j][i].cuId.GetObject<Entity>(OpenMode.ForWrite).Clone() as Entity;
                        ent.Move(holeRows[j][i].originalCenterPt, new Point3d(axisCol.xAxisCol[i], axisCol.yAxisCol[j], 0));
                        trans.CurrentSpace.AddEntity(ent);
                    }
                }

            }
        }
        /// <summary>
        /// 修改坐标系
        /// </summary>
        /// <param name="currentAxis">需要替换的坐标值</param>
        /// <param name="targetAxis">替换目标坐标值</param>
        /// <param name="bp">需要操作的边界</param>
        /// <param name="ac">坐标参数</param>
        /// <returns>是否已修改</returns>
        private static bool ChangeAxis(double currentAxis, double targetAxis, ObjectId bp, AxisCol ac)
        {
            // The target column must lie strictly inside the cell's left margin and no further
            // right than its right margin. Otherwise the cell is left unchanged and false returned.
            if (targetAxis <= ac.borders[bp].bInfo.MinX + ac.edgeDistance) return false;
            if (targetAxis > ac.borders[bp].bInfo.MaxX - ac.edgeDistance) return false;

            // xSize is the span from the target column to the cell's right margin, the width the
            // new columns must fill.
            double xSize = ac.borders[bp].bInfo.MaxX - ac.edgeDistance - targetAxis;//旧有距离
            // The abandoned column and every column to its right in this cell are cleared. Walking
            // from the end backwards keeps the lower indices valid while entries are removed from
            // the cell's xAxis list.
            int index = ac.borders[bp].xAxis.FindIndex(a => a == currentAxis);//从原轴坐标开始所有需要依次移动对应轴坐标
            for (int i = ac.borders[bp].xAxis.Count - 1; i >= index; i--)
            {
                double x = ac.borders[bp].xAxis[i];
                for (int j = 0; j < ac.borders[bp].yAxis.Count; j++)
                {
                    double y = ac.borders[bp].yAxis[j];
                    // Remove takes out only one matching entry per call, so exactly this cell's
                    // grid point leaves the pooled counts, and points that other cells have on the
                    // same line stay.
                    ac.xCount[x].Remove(y);
                    ac.yCount[y].Remove(x);
                    if (ac.xNormalShaped.Keys.Contains(x))
                    {

                        if (ac.xNormalShaped[x].Contains(bp))
                        {
                            ac.xNormalShaped[x].Remove(bp);
                        }
                    }
                    // A column is dropped from xAxisCol, xCount and the cell's own list only when
                    // no grid point of any cell is left on it.
                    if (ac.xCount[x].Count == 0)
                    {
                        ac.xAxisCol.Remove(x);
                        ac.xCount.Remove(x);
                        ac.borders[bp].xAxis.Remove(x);
                    }
                    if (ac.xNormalShaped.ContainsKey(x))
                        if (ac.xNormalShaped[x].Count == 0)
                        {
                            ac.xNormalShaped.Remove(x);
                        }
                }
            }

            // Example with xDistance 10: a cell with MaxX 105 and edge 5, moved to target 22,
            // gives xSize 78, excessNum 7.8, count 7 and size about 11.14. That makes eight
            // columns from 22 to 100, the last one on the right margin. If xSize is at most
            // xDistance, only the target column is made.
            double excessNum = xSize / ac.xDistance;//超出间距
            int count = 0;
            double size = 0;
            if (excessNum <= 1)
            {
                count = 0;
                size = ac.xDistance;
            }
            else
            {
                count = (int)Math.Floor(excessNum);
                size = xSize / count;
            }
            // The new columns are added for every row the cell already has; the cell's rows
            // themselves do not move.
            for (int i = 0; i < count + 1; i++)
            {
                double xAxis = Math.Round(size * i + targetAxis, 5);
                if (!ac.xAxisCol.Contains(xAxis))
                {
                    ac.xAxisCol.Add(xAxis);

                }

                for (int j = 0; j < ac.borders[bp].yAxis.Count; j++)
                {
                    double yAxis = ac.borders[bp].yAxis[j];
                    // xCount and yCount get one entry per new grid point, matching the counting
                    // rule used when the grid was first built, so later merge decisions compare
                    // like with like.
                    if (ac.xCount.ContainsKey(xAxis))
                    {

                        ac.xCount[xAxis].Add(yAxis);
                    }
                    else
                    {
                        ac.xCount.Add(xAxis, new List<double> { yAxis });
                    }
                    if (!ac.borders[bp].xAxis.Contains(xAxis))
                    {
                        ac.borders[bp].xAxis.Add(xAxis);
                    }
                    if (ac.yCount.ContainsKey(yAxis))
                    {
                        ac.yCount[yAxis].Add(xAxis);
                    }
                    else
                    {
                        ac.yCount.Add(yAxis, new List<double> { xAxis });
                    }
                    if (!ac.borders[bp].yAxis.Contains(yAxis))
                    {
                        ac.borders[bp].yAxis.Add(yAxis);
                    }
                    if (ac.xNormalShaped.ContainsKey(xAxis))
                    {
                        if (!ac.xNormalShaped[xAxis].Contains(bp))
                        {
                            ac.xNormalShaped[xAxis].Add(bp);
                        }
                    }
                    else
                    {
                        ac.xNormalShaped.Add(xAxis, new List<ObjectId> { bp });
                    }

                }
            }
            // New columns were appended at the end, so the lists are sorted again to restore the
            // left-to-right and top-down order that the merge scan and final placement depend on.
            ac.xAxisCol.Sort();
            ac.yAxisCol.Sort();
            ac.yAxisCol.Reverse();
            return true;
        }

    }
    /// <summary>
    /// 边界参数
    /// </summary>
    public struct BorderParameter
    {
        /// <summary>
        /// Id of the cell curve, also used as its key in AxisCol.borders and in the per-column cell
        /// lists.
        /// </summary>
        public ObjectId cuId { get; set; }
        public BoundingInfo bInfo { get; set; }//获取该分割外包信息
        public bool specialShaped { get; set; }//不进行坐标修改的图形
        /// <summary>
        /// Because BorderParameter is a struct, ac.borders[bp] returns a copy, but that copy shares
        /// this List instance, so edits to xAxis or yAxis made through it persist in the stored
        /// entry. Holds the cell's column x values, left to right when first built.
        /// </summary>
        public List<double> xAxis { get; set; }
        /// <summary>
        /// Row y values of the cell, top to bottom, rounded to five decimals like the pooled rows.
        /// </summary>
        public List<double> yAxis { get; set; }
    }
}
