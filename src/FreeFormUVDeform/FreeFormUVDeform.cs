/*
 * Runs an interactive command that moves a set of source holes onto one or more four-sided frames,
 * bending their layout to fit each frame's curved edges. The user selects the holes, draws a guide
 * line, then picks closed frame outlines. Each frame is cleaned, shrunk inward by 30 units, and
 * kept only if the guide crosses it; kept frames are ordered by where the guide first meets them.
 * ProcessRegion turns each frame into a boxPar: its four edges plus point samples along them,
 * collected in the bps field. DrawHolesVRange then hands each box, in that order, the next band of
 * holes by Y, normalises each hole centre inside that band and maps it into the box. The other
 * draw methods do the same mapping but pick holes by column, by X range or by a cell.
 */
using MELROLOR.BaseTools;
using MELROLOR.HoleTiled;
using IFoxCAD.Cad;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.FreeFormUVDeform.FreeFormUVDeform))]

namespace MELROLOR.FreeFormUVDeform
{
    /// <summary>
    /// Holds the command and its static geometry helpers; the only instance state is the box list
    /// below.
    /// </summary>
    public class FreeFormUVDeform
    {
        /// <summary>
        /// Boxes built by the current command run, in the order the guide crosses their frames; the
        /// command resets it at its start so boxes from an earlier run are not reused.
        /// </summary>
        List<boxPar> bps = new List<boxPar>();

        /// <summary>
        /// The assembly-level CommandClass attribute registers this class, so AutoCAD finds this
        /// method as a command.
        /// </summary>
        [CommandMethod("FreeFormDeformHoles")]
        public void FreeFormDeformHoles()
        {
            bps = new List<boxPar>();
            // The radius limit is squared and used as an area floor, so a limit of 50 drops any
            // frame with an area of 2500 or less.
            double minArea = Math.Pow(SettingsXmlFun.getRadiusLimtSize(), 2);

            //框选源孔
            PromptSelectionOptions pso = new PromptSelectionOptions
            {
                MessageForAdding = "\n框选源孔: ",
            };
            PromptSelectionResult psr = Env.Editor.GetSelection(pso);
            // If the selection is cancelled or fails, the command returns before anything is
            // drawn.
            if (psr.Status != PromptStatus.OK)
            {
                return;
            }
            //绘制引导线
            ArrowLineJig jig = new ArrowLineJig();
            if (jig.StartJig(Env.Editor) != PromptStatus.OK)
            {
                Env.Editor.WriteMessage("\n引导线绘制取消。");
                return;
            }
            // The jig's guide is treated as a line; ExtractGuide below checks it before any
            // geometry uses it.
            Line guideLine = jig.GuideLine as Line;
            List<Curve> plRanges = HoleFillModel.selectBox("选择分格边框(闭合多段线)");
            List<Polyline> plAreaFilters = new List<Polyline>();
            for (int i = plRanges.Count - 1; i >= 0; i--)
            {
                // Circles cannot serve as four-sided frames, and tiny outlines fall under the area
                // floor, so both are skipped.
                if (plRanges[i].GetType() == typeof(Circle) || plRanges[i].Area <= minArea)
                    continue;
                // Works on a closed copy, so the picked entity in the drawing is never changed.
                Polyline pl = plRanges[i].Clone() as Polyline;
                pl.Closed = true;
                CleanPolyline(pl);
                // Offsets the outline 30 units to both sides and keeps the smaller result, which
                // is the inward one. A 1000 x 600 rectangle (area 600000) gives 940 x 540 (507600)
                // inside and 1060 x 660 outside, so holes end up at least 30 units from the real
                // frame edge.
                DBObjectCollection plusOffsets = pl.GetOffsetCurves(30);
                DBObjectCollection minusOffsets = pl.GetOffsetCurves(-30);
                List<Polyline> offsetPoly = new List<Polyline>();
                foreach (var item in plusOffsets)
                {
                    offsetPoly.Add((Polyline)item);
                }
                foreach (var item in minusOffsets)
                {
                    offsetPoly.Add((Polyline)item);
                }
                var smallestOffset = offsetPoly.OrderBy(p => p.Area).FirstOrDefault();
                // A frame is kept only when an offset exists and is actually smaller than the
                // outline; otherwise it drops out of the list.
                if (smallestOffset != null && smallestOffset.Area < pl.Area)
                {
                    pl = smallestOffset;
                    plAreaFilters.Add(pl);
                }
            }
            // Nothing is drawn when no frame survives the filters.
            if (plAreaFilters.Count == 0)
            {
                Env.Editor.WriteMessage("\n没有选中合适的边框线");
                return;
            }

            using (DBTrans tr = new DBTrans())
            {
                List<SrcHole> SrcHoles = new List<SrcHole>();
                foreach (SelectedObject psrv in psr.Value)
                {
                    if (psrv == null)
                        continue;
                    Entity obj = tr.GetObject<Entity>(psrv.ObjectId);
                    // ExtractSrcHole appends whatever holes it reads from the entity to SrcHoles;
                    // one entity may add none.
                    GeometryTools.ExtractSrcHole(obj, SrcHoles);
                }
                if (SrcHoles.Count == 0)
                {
                    Env.Editor.WriteMessage("\n未找到源孔");
                }
                else
                {
                    if (!GeometryTools.ExtractGuide(guideLine, out var guideStart3d, out var guideEnd3d))
                    {
                        Env.Editor.WriteMessage("\n无效引导线");
                    }
                    else
                    {
                        Point2d guideStart2d = new Point2d(guideStart3d.X, guideStart3d.Y);
                        // Unit vector from the guide start to its end, shared by every box as its
                        // U direction.
                        Vector2d guideDir = (new Point2d(guideEnd3d.X, guideEnd3d.Y) - guideStart2d).GetNormal();
                        // Rebuilt from the extracted endpoints so the intersections and distances
                        // below use exactly those points.
                        guideLine = new Line(guideStart3d, guideEnd3d);

                        //根据相交距离对边框线升序排序
                        List<(Polyline poly, double minDist)> plMinDistances = new List<(Polyline poly, double minDist)>();
                        foreach (Polyline p in plAreaFilters)
                        {
                            //求guideLine与所有边框线求交点
                            var interPts = new Point3dCollection();

                            CadVersionHandle.H_IntersectWith(guideLine,
                                p, Intersect.OnBothOperands, interPts);
                            // A frame must be crossed at least twice, entering and leaving, to sit
                            // on the guide's path; any other frame gets no box.
                            if (interPts.Count < 2)
                            {
                                continue;
                            }
                            // A frame's sort key is its crossing nearest the guide start.
                            double minDistPoly = interPts.Cast<Point3d>().Min(pt => pt.DistanceTo(guideLine.StartPoint));
                            plMinDistances.Add((p, minDistPoly));
                        }
                        // Frames are ordered by ascending key, so the frame the guide meets first
                        // gets the first, lowest band of holes in DrawHolesVRange.
                        plMinDistances.Sort((a, b) => a.minDist.CompareTo(b.minDist));
                        List<Polyline> plSortedRanges = plMinDistances.Select(x => x.poly).ToList();

                        foreach (var pl in plSortedRanges)
                        {
                            ProcessRegion(bps, pl, guideLine, guideStart2d, guideDir);
                        }
                        // One X range, from the leftmost to the rightmost hole centre, is shared
                        // by every band, so a hole's u value does not depend on which band it
                        // falls in.
                        DrawHolesVRange(SrcHoles, bps, SrcHoles.Min(h => h.Center.X), SrcHoles.Max(h => h.Center.X));
                    }
                }
            }
        }

        /// <summary>
        /// Removes any vertex lying within tol of the one before it, walking backward so a removal
        /// never shifts the indexes still to be visited. When the earlier segment is nearly
        /// straight, the removed vertex's bulge moves onto it, so an arc starting at the duplicate
        /// point is kept. Example: (0,0), (100,0), (100.005,0) loses its last vertex.
        /// </summary>
        public static void CleanPolyline(Polyline pl, double tol = 0.01)
        {
            for (int i = pl.NumberOfVertices - 1; i > 0; i--)
            {
                Point2d currentPt = pl.GetPoint2dAt(i);
                Point2d previousPt = pl.GetPoint2dAt(i - 1);

                if (currentPt.GetDistanceTo(previousPt) < tol)
                {
                    // 合并处理：将当前顶点的 bulge 赋给前一段
                    double bulge = pl.GetBulgeAt(i);
                    // The same tol doubles as the test for a straight segment (bulge near zero);
                    // an earlier arc's bulge is never overwritten.
                    if (Math.Abs(pl.GetBulgeAt(i - 1)) < tol)
                    {
                        pl.SetBulgeAt(i - 1, bulge);
                    }

                    pl.RemoveVertexAt(i);
                }
            }
            // 额外检查封闭多段线结尾
            if (pl.Closed && pl.NumberOfVertices > 1)
            {
                int last = pl.NumberOfVertices - 1;
                Point2d lastPt = pl.GetPoint2dAt(last);
                Point2d firstPt = pl.GetPoint2dAt(0);

                if (lastPt.GetDistanceTo(firstPt) < tol)
                {
                    double bulge = pl.GetBulgeAt(last);
                    if (Math.Abs(pl.GetBulgeAt(0)) < tol)
                    {
                        pl.SetBulgeAt(0, bulge);
                    }
                    pl.RemoveVertexAt(last);
                }
            }
        }

        /// <summary>
        /// Builds one box from a frame. The frame must split into exactly four edges, and the guide
        /// must cross exactly two of them. Those become B0 and B1, and the other two become the
        /// left and right sides. Each pair is sampled about once per 10 units; edges are oriented
        /// by the guide direction or its normal. On any failure it prints a message and adds no
        /// box, so later frames move up one place in band order.
        /// </summary>
        public static void ProcessRegion(List<boxPar> bps, Polyline tgtPoly, Line guideLine, Point2d guideStart2d, Vector2d guideDir)
        {
            // 找4个角点段，线段拆分
            var cornerIdxs = GeometryTools.GetMaxCornerIdxsByTangent(GeometryTools.GetPolylinePoints3d(tgtPoly), tgtPoly);
            if (cornerIdxs.Count != 4)
            {
                Env.Editor.WriteMessage("\n未找到4个角点");
                return;
            }
            // Sorting the corner indexes keeps the four segments in order around the outline, so
            // segments i and i+2 are opposite.
            cornerIdxs.Sort();
            var segs = GeometryTools.SplitPolylineToSegments(tgtPoly, cornerIdxs);
            // guideLine与segs的两个不相邻线段相交，得到B0,B1
            var guideInters = GeometryTools.GetGuideIntersections(guideLine, segs);
            if (guideInters.Count != 2)
            {
                Env.Editor.WriteMessage("\n引导线交点异常");
                return;
            }
            // The two crossings are put in ascending order of the value GetGuideIntersections
            // pairs with each segment index, which fixes which one is B0.
            guideInters.Sort((a, b) => a.Value.CompareTo(b.Value));
            int Bidx0 = guideInters[0].Key;
            int Bidx1 = guideInters[1].Key;
            // 另外两段

            var edges = new[] { 0, 1, 2, 3 };
            // 得到两个横边索引
            var vEdges = GeometryTools.DetermineVEdges(edges, Bidx0, Bidx1, guideStart2d, guideDir, segs);
            // DetermineVEdges returns the two remaining edges; index 1 is used as left and index 0
            // as right.
            int idxL = vEdges[1];
            int idxR = vEdges[0];
            //左侧边定位
            double u_total = UVTools.ComputeMinCrossDist(segs[idxL], segs[idxR], segs[Bidx0], segs[Bidx1]);
            double v_total = UVTools.ComputeMinCrossDist(segs[Bidx0], segs[Bidx1], segs[idxL], segs[idxR]);
            // The sample count is the cross distance divided by 10 and truncated, so 1234.5 gives
            // 123 points on each sampled edge.
            int nPtsU = (int)(v_total / 10.0);
            var b0Pts = UVTools.SampleOrientedCurve(segs[Bidx0], nPtsU, guideDir, guideStart2d);
            var b1Pts = UVTools.SampleOrientedCurve(segs[Bidx1], nPtsU, guideDir, guideStart2d);
            // Left and right samples are oriented along the guide's unit normal, and B0 and B1
            // along the guide itself.
            var n = guideDir.GetPerpendicularVector().GetNormal();
            Point2d startPtKnot = guideStart2d;
            int nPtsV = (int)(u_total / 10.0);
            var l0Pts = UVTools.SampleOrientedCurve(segs[idxL], nPtsV, n, startPtKnot);
            var r0Pts = UVTools.SampleOrientedCurve(segs[idxR], nPtsV, n, startPtKnot);
            // u_total，v_total，b0Pts, b1Pts, l0Pts, r0Pts,idxL, idxR
            boxPar bc = new boxPar
            {
                U_total = v_total,
                V_total = u_total,
                B0 = segs[Bidx0],
                B1 = segs[Bidx1],
                L0 = segs[idxL],
                R0 = segs[idxR],
                b0Pts = b0Pts,
                b1Pts = b1Pts,
                l0Pts = l0Pts,
                r0Pts = r0Pts,
                poly = tgtPoly,
                uDir = guideDir
            };
            bps.Add(bc);
        }
        /// <summary>
        /// Builds a box for a frame next to one already handled, without a guide line. The edge
        /// nearest hit3d becomes L0, the opposite one R0, and the other two the bottom and top.
        /// prevR0Pts, the previous box's right-side samples, decides which of those two is the
        /// bottom.
        /// </summary>
        public static boxPar CreateBoxParFromNeighbor(Polyline poly, Point3d hit3d, List<Point2d> prevR0Pts)
        {
            var cornerIdxs = GeometryTools.GetMaxCornerIdxsByTangent(GeometryTools.GetPolylinePoints3d(poly), poly);
            cornerIdxs.Sort();
            var segs = GeometryTools.SplitPolylineToSegments(poly, cornerIdxs);

            // 选择离 hit3d 最近的边
            int bestStart = 0; double bestDist = double.MaxValue;
            // Assumes four segments. The nearest segment to hit3d wins; on a tie the lower index
            // is kept.
            for (int i = 0; i < 4; i++)
            {
                var pt = segs[i].GetClosestPointTo(hit3d, false);
                var d = hit3d.DistanceTo(pt);
                if (d < bestDist) { bestDist = d; bestStart = i; }
            }
            // Neighbours of the chosen edge in polyline order: for bestStart 2, Bidx0 is 3, Bidx1
            // is 1 and R0 is segment 0.
            int Bidx0 = (bestStart + 1) % 4;
            int Bidx1 = (bestStart + 3) % 4;
            var B0 = segs[Bidx0];
            var B1 = segs[Bidx1];
            var L0 = segs[bestStart];
            var R0 = segs[(bestStart + 2) % 4];

            // 判断离开哪条边
            Polyline B, T;
            // If L0's start is nearer the first previous right-side sample than the last, B0 is
            // the bottom; otherwise the roles swap, so the new box's orientation follows the
            // previous one.
            if (BaseTool.GetDistanceBetweenTwoPoint2d(BaseTool.Point3dTo2d(L0.StartPoint), prevR0Pts.First()) < BaseTool.GetDistanceBetweenTwoPoint2d(BaseTool.Point3dTo2d(L0.StartPoint), prevR0Pts.Last()))
            {
                B = B0; T = B1;
            }
            else
            {
                B = B1; T = B0;
            }

            // 新层方向=T中点指向B中点, 法线方向=uDir的垂直方向
            Point2d Bm = BaseTool.Point3dTo2d(B.GetPointAtDist(B.Length / 2));
            Point2d Tm = BaseTool.Point3dTo2d(T.GetPointAtDist(T.Length / 2));
            // Not normalised: its length is the distance between the top and bottom midpoints;
            // only the perpendicular n below is normalised.
            Vector2d uDir = Bm - Tm;
            Point2d startPtKnot = Tm;

            // 定位
            double u_total = UVTools.ComputeMinCrossDist(L0, R0, B, T);
            double v_total = UVTools.ComputeMinCrossDist(B, T, L0, R0);
            // Same one-sample-per-10-units rule and the same swap of U_total and V_total as in
            // ProcessRegion.
            int nPtsU = (int)(v_total / 10.0);
            var b0Pts = UVTools.SampleOrientedCurve(B, nPtsU, uDir, startPtKnot);
            var b1Pts = UVTools.SampleOrientedCurve(T, nPtsU, uDir, startPtKnot);
            var n = uDir.GetPerpendicularVector().GetNormal();
            int nPtsV = (int)(u_total / 10.0);
            var l0Pts = UVTools.SampleOrientedCurve(L0, nPtsV, n, startPtKnot);
            var r0Pts = UVTools.SampleOrientedCurve(R0, nPtsV, n, startPtKnot);
            return new boxPar
            {
                poly = poly,
                L0 = L0,
                R0 = R0,
                B0 = B,
                B1 = T,
                U_total = v_total,
                V_total = u_total,
                b0Pts = b0Pts,
                b1Pts = b1Pts,
                l0Pts = l0Pts,
                r0Pts = r0Pts
            };
        }

        /// <summary>
        /// 在框格内孔绘制，按Y向对物料分块处理。
        /// 以剩余物料的最小Y为基准，截取高度不超过框格高度的物料，映射绘制到对应框格。
        /// </summary>
        /// <param name="vRangeSrcHoles"></param>
        /// <param name="bps"></param>
        /// <param name="minU_in"></param>
        /// <param name="maxU_in"></param>
        public static void DrawHolesVRange( List<SrcHole> vRangeSrcHoles, List<boxPar> bps,double minU_in, double maxU_in)
        {
            // Each box takes the next band of holes, starting from the lowest remaining Y. A band
            // covers at most the box height, with a 0.01 tolerance on both edges. Holes in a band
            // are removed from the list, so no hole is drawn twice. Boxes left once every hole is
            // drawn stay empty.
            for (int index = 0; index < bps.Count; index++)
            {
                if (vRangeSrcHoles.Count == 0) break;
                boxPar bp = bps[index];
                // 若物料Y向包络矩形高度大于格子高度, 分块绘制
                var minY = vRangeSrcHoles.Min(h => h.Center.Y);
                var maxY = minY + bp.V_total;
                var bandHoles = vRangeSrcHoles.Where(h => h.Center.Y >= minY - 0.01 && h.Center.Y < maxY + 0.01).ToList();
                // Removes the band from the local list only; the caller's list object is not
                // changed, since the variable now points at a new list.
                vRangeSrcHoles = vRangeSrcHoles.Except(bandHoles).ToList();
                // Band height shrinks to the real spread of its centres. With V_total 500 and
                // holes at Y 0, 200, 480 and 700, the band is 0, 200 and 480, its height becomes
                // 480, and 700 waits for the next box.
                bp.V_total = bandHoles.Max(h => h.Center.Y) - minY;

                Line ln1 = new Line(new Point3d(minU_in, minY ,0), new Point3d(maxU_in, minY ,0));
                Line ln2 = new Line(new Point3d(minU_in, (minY + bp.V_total),0), new Point3d(maxU_in, (minY  + bp.V_total),0));
                Line ln3 = new Line(new Point3d(minU_in, minY , 0), new Point3d(minU_in, minY  + bp.V_total,0));
                Line ln4 = new Line(new Point3d(maxU_in, minY , 0), new Point3d(maxU_in, minY  + bp.V_total,0));
                ln1.ColorIndex = 1;
                ln2.ColorIndex = 2;
                ln3.ColorIndex = 3;
                ln4.ColorIndex = 4;

                double minU = minU_in;
                double maxU = maxU_in;
                double minY1 = minY;
                double maxY1 = minY + bp.V_total;
                minY = maxY1;
                // Each side function walks one edge's sampled points, interpolating at parameter
                // t.
                var sideB0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b0Pts, t));
                var sideB1 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b1Pts, t));
                var sideL0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.l0Pts, t));
                var sideR0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.r0Pts, t));
				using (DBTrans tr = new DBTrans())
				{
					foreach (var h in bandHoles)
					{
						// Normalises the centre within the shared X range and this band's Y range
						// before it is mapped into the box.
						var uv = UVTools.MapToSourceUV_Box(h.Center, minU, maxU, minY1, maxY1); // 归一化
						double u = uv[0], v = uv[1];
						// Returns the mapped point and the local rotation angle used for polyline
						// holes.
						var result = UVTools.MapToTargetUV(u, v, sideB0, sideB1, sideL0, sideR0);
						Point3d newCenter = new Point3d(result.Pt.X, result.Pt.Y, 0);
						// 创建macro2、3 Macro模式
						switch (h.Type)
						{
							case "Circle":
								// Circle holes are redrawn at the new centre, with a radius of
								// half the source width.
								Circle newCircle = new Circle(newCenter, Vector3d.ZAxis, h.Width / 2.0);
								tr.CurrentSpace.AddEntity(newCircle);
								break;
							case "Polyline":
								Polyline clonedPoly = h.PolylineSrc.Clone() as Polyline;
								var center = new Point3d(h.Center.X, h.Center.Y, 0);
								// Rotating about the source centre first, then moving that centre,
								// turns the shape in place before it is placed at the mapped
								// point.
								clonedPoly.Rotation(center, result.Angle, Vector3d.ZAxis);
								clonedPoly.Move(center, newCenter);
								tr.CurrentSpace.AddEntity(clonedPoly);
								break;
							default:
                                // Any other hole type is marked by a point at its mapped centre.
                                DBPoint dBPoint = new DBPoint(newCenter);
								tr.CurrentSpace.AddEntity(dBPoint);
                                break;
						}
					}
				}
			}
		}

        /// <summary>
        /// （从右向左排序一致）从右向左（bps）遍历：
		/// a、一列一列遍历格子
		/// 	按列切分从右向左方向上的(-20,+20)区间
		/// b、一格一格遍历物料, 也是按从右向左遍历(进入该著子循环上下文中的bps,保持一致)
		/// c、当换列材料会超出框格，跳出该列
        /// </summary>
        /// <param name="SrcHoles"></param>
        /// <param name="bps"></param>
        public static void DrawHolesNUVRange( List<SrcHole> SrcHoles, List<boxPar> bps)
        {
            for (int index = 0; index < bps.Count; index++)
            {
                if (SrcHoles.Count == 0) break;
                boxPar bp = bps[index];
                //  确定列特征
                double u_total = bp.U_total;
                // Each column starts at the first remaining hole and spans U_total plus 0.01. With
                // start 0 and U_total 300, holes at X 0, 100, 300 and 400 give a column of the
                // first three.
                double startU = SrcHoles[0].Center.X;                           //当前列左边界
                double boundary = startU + u_total + 0.01;                      //格子在该方向最大的边界
                double minU = startU;
                // 拆分Y方向上的上下边界
                var minY = SrcHoles.Min(h => h.Center.Y);
                var maxY = minY + bp.V_total;

                // TakeWhile stops at the first hole past the boundary, so a column is only
                // complete if the list is ordered by X.
                List<SrcHole> columnHoles = SrcHoles.TakeWhile(h => h.Center.X <= boundary).ToList();
                // The column leaves the list, holes above the box included, so the next box starts
                // at the next column.
                SrcHoles = SrcHoles.Skip(columnHoles.Count).ToList();
                // The column's U range ends at its last hole's X, not at the box width.
                double maxU = columnHoles.Last().Center.X;
                // X方向有截取掉的格子，需要将该格子作为起点，Y方向的上下边界再次拆分,2025521
                columnHoles = columnHoles.Where(h => h.Center.Y >= minY - 0.01 && h.Center.Y < maxY + 0.01).ToList();

                // -----局部参数------
                maxY = columnHoles.Max(h => h.Center.Y);

                // 方法预备
                var sideB0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b0Pts, t));
                var sideB1 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b1Pts, t));
                var sideL0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.l0Pts, t));
                var sideR0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.r0Pts, t));
                using (DBTrans tr = new DBTrans())
                {
                    foreach (var h in columnHoles)
                    {
                        var uv = UVTools.MapToSourceUV_Box(h.Center, minU, maxU, minY, maxY); // 归一化
                        double u = uv[0], v = uv[1];
                        var result = UVTools.MapToTargetUV(u, v, sideB0, sideB1, sideL0, sideR0);
                        Point3d newCenter = new Point3d(result.Pt.X, result.Pt.Y, 0);
                        // 创建macro2、3 Macro模式
                        switch (h.Type)
                        {
                            case "Circle":
                                Circle newCircle = new Circle(newCenter, Vector3d.ZAxis, h.Width / 2.0);
                                tr.CurrentSpace.AddEntity(newCircle);
                                break;
                            case "Polyline":
                                Polyline clonedPoly = h.PolylineSrc.Clone() as Polyline;
                                var center = new Point3d(h.Center.X, h.Center.Y, 0);
                                clonedPoly.Rotation(center, result.Angle,Vector3d.ZAxis);
                                clonedPoly.Move(center, newCenter);
                                tr.CurrentSpace.AddEntity(clonedPoly);
                                break;
                            default:
                                DBPoint dBPoint = new DBPoint(newCenter);
                                tr.CurrentSpace.AddEntity(dBPoint);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// u,v方向，总长小于格子，直接绘制
        /// </summary>
        /// <param name="uRangeSrcHoles"></param>
        /// <param name="bp"></param>
        /// <param name="minY"></param>
        /// <param name="maxY"></param>
        public static void DrawHolesURange( List<SrcHole> uRangeSrcHoles, boxPar bp, double minY, double maxY)
        {
            // U截取
            var minX = uRangeSrcHoles.Min(h => h.Center.X);
            var maxX = minX + bp.U_total;
            var columnHoles = uRangeSrcHoles.Where(h => h.Center.X >= minX - 0.01 && h.Center.X < maxX + 0.01).ToList();

            foreach(var h in columnHoles)
            {
                // Removes the strip's holes from the caller's list, so the caller sees only what
                // is left.
                uRangeSrcHoles.Remove(h);
            }
            if(columnHoles.Count == 0)
            {
                return;
            }
            // U range shrinks to the strip's real extent; the Y range comes from the caller
            // unchanged.
            maxX = columnHoles.Max(h => h.Center.X);
            var sideB0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b0Pts, t));
            var sideB1 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b1Pts, t));
            var sideL0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.l0Pts, t));
            var sideR0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.r0Pts, t));
            using (DBTrans tr = new DBTrans())
            {
                foreach (var h in columnHoles)
                {
                    var uv = UVTools.MapToSourceUV_Box(h.Center, minX, maxX, minY, maxY); // 归一化
                    var result = UVTools.MapToTargetUV(uv[0], uv[1], sideB0, sideB1, sideL0, sideR0);
                    Point3d newCenter = new Point3d(result.Pt.X, result.Pt.Y, 0);
                    // 创建macro2、3 Macro模式
                    switch (h.Type)
                    {
                        case "Circle":
                            Circle newCircle = new Circle(newCenter, Vector3d.ZAxis, h.Width / 2.0);
                            tr.CurrentSpace.AddEntity(newCircle);
                            break;
                        case "Polyline":
                            Polyline clonedPoly = h.PolylineSrc.Clone() as Polyline;
                            var center = new Point3d(h.Center.X, h.Center.Y, 0);
                            clonedPoly.Rotation(center, result.Angle, Vector3d.ZAxis);
                            clonedPoly.Move(center, newCenter);
                            tr.CurrentSpace.AddEntity(clonedPoly);
                            break;
                        default:
                            DBPoint dBPoint = new DBPoint(newCenter);
                            tr.CurrentSpace.AddEntity(dBPoint);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Draws only the holes whose centres fall in the given rectangle, widened by 0.01 on each
        /// side. Those holes are removed from the caller's list. The rectangle, not the holes'
        /// actual spread, is the source range for normalising.
        /// </summary>
        public static void DrawHolesCell( List<SrcHole> holes, boxPar bp,
            double minX, double maxX, double minY, double maxY)
        {
            var cellHoles = holes.Where(
                h => h.Center.X >= minX - 0.01 && h.Center.X < maxX + 0.01 &&
                h.Center.Y >= minY - 0.01 && h.Center.Y < maxY + 0.01).ToList();

            foreach (var h in cellHoles)
            {
                holes.Remove(h);
            }
            if (cellHoles.Count == 0)
            {
                return;
            }
            var sideB0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b0Pts, t));
            var sideB1 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.b1Pts, t));
            var sideL0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.l0Pts, t));
            var sideR0 = new Func<double, Point2d>(t => UVTools.LerpPolyline(bp.r0Pts, t));
            using (DBTrans tr = new DBTrans())
            {
                foreach (var h in cellHoles)
                {
                    var uv = UVTools.MapToSourceUV_Box(h.Center, minX, maxX, minY, maxY); // 归一化
                    double u = uv[0], v = uv[1];
                    var result = UVTools.MapToTargetUV(u, v, sideB0, sideB1, sideL0, sideR0);
                    Point3d newCenter = new Point3d(result.Pt.X, result.Pt.Y, 0);
                    // 创建macro2、3 Macro模式
                    switch (h.Type)
                    {
                        case "Circle":
                            Circle newCircle = new Circle(newCenter, Vector3d.ZAxis, h.Width / 2.0);
                            tr.CurrentSpace.AddEntity(newCircle);
                            break;
                        case "Polyline":
                            Polyline clonedPoly = h.PolylineSrc.Clone() as Polyline;
                            var center = new Point3d(h.Center.X, h.Center.Y, 0);
                            clonedPoly.Rotation(center, result.Angle, Vector3d.ZAxis);
                            clonedPoly.Move(center, newCenter);
                            tr.CurrentSpace.AddEntity(clonedPoly);
                            break;
                        default:
                            DBPoint dBPoint = new DBPoint(newCenter);
                            tr.CurrentSpace.AddEntity(dBPoint);
                            break;
                    }
                }
                // Commits, so the entities added in this transaction are kept.
                tr.Commit();
            }
        }
    }
}
