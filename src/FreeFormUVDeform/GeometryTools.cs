/*
 * Collects hole and guide data from drawing entities, then turns a closed boundary polyline into
 * four labelled edges for UV deformation. Corner vertices are picked by how sharply the tangent
 * turns at each vertex, and those indices split the outline into four open sub-polylines. A guide
 * line is then intersected with each edge, and the two edges not chosen as U are ordered across
 * the guide to become V. All routines are static and keep no shared state; callers pass in the
 * lists, segments and transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELROLOR.BaseTools;
using IFoxCAD.Cad;

namespace MELROLOR.FreeFormUVDeform
{
    /// <summary>
    /// 几何处理工具类
    /// </summary>
    static class GeometryTools
    {
        /// <summary>
        /// 提取源孔信息
        /// </summary>
        public static void ExtractSrcHole(Entity ent, List<SrcHole> list)
        {
            // 圆形空洞的处理
            if (ent is Circle circle)
            {
                // A circle is stored by its diameter, so radius 5 gives Width and Height 10, with
                // no rotation.
                list.Add(new SrcHole
                {
                    Center = circle.Center,
                    AngleRad = 0,
                    Width = circle.Radius * 2,
                    Height = circle.Radius * 2,
                    Type = "Circle"
                });
                return;
            }
            // 形状类空洞的处理
            else if (ent is Polyline pl)
            {
                // 形状类空洞的长宽尺寸
                var ext = pl.GetBoundingBoxEx();
                // Size comes from the axis-aligned bounding box, so a rotated shape records its
                // box size rather than its own sides; AngleRad is left at its default here.
                double width = ext.MaxX - ext.MinX;
                double height = ext.MaxY - ext.MinY;
                // Box MinX 2, MaxX 10 gives width 8 and centre X 6; Z is set to 0 whatever the
                // polyline's elevation.
                var center = new Point3d(
                    ext.MinX + width / 2,
                    ext.MinY + height / 2,
                     0); // 直接计算平面中心点
                list.Add(new SrcHole
                {
                    PolylineSrc = pl, // 绑定多段线对象
                    Center = center,
                    Width = width,
                    Height = height,
                    Type = "Polyline"
                });
            }
            else if (ent is DBPoint dbPoint)
            {
                // A point records only its position, with zero size; entities of any other kind
                // add nothing to the list.
                list.Add(new SrcHole
                {
                    Center = dbPoint.Position,
                    AngleRad = 0,
                    Width =0,
                    Height =0,
                    Type = "Point"
                });
            }
        }
        /// <summary>
        /// 提取引导线信息
        /// </summary>
        public static bool ExtractGuide(Curve cv, out Point3d s, out Point3d e)
        {
            // Both outputs are set first because out parameters must be assigned, so a false
            // result leaves them at the origin.
            s = e = Point3d.Origin;
            // Line类型
            if (cv is Line line)
            {
                s = line.StartPoint;
                e = line.EndPoint;
                return true;
            }
            // Polyline类型
            else if (cv is Polyline pl && pl.NumberOfVertices >= 2)
            {
                // Only the first and last vertices are used, so intermediate vertices of a bent
                // guide do not affect its direction.
                s = pl.GetPoint3dAt(0);
                e = pl.GetPoint3dAt(pl.NumberOfVertices - 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 读取形状对象的点信息
        /// </summary>
        public static List<Point3d> GetPolylinePoints3d(Polyline pl)
        {
            // Vertices come back in index order; bulges are not included, so arc segments appear
            // only as their end points.
            return Enumerable.Range(0, pl.NumberOfVertices)
                .Select(i => pl.GetPoint3dAt(i))
                .ToList();
        }

        #region 四边形角点识别
        /// <summary>
        /// 根据前后切线方向的变化查找四边形的角点，取评分最小的前 k 个点
        /// </summary>
        public static List<int> GetMaxCornerIdxsByTangent(
            List<Point3d> poly,
            Polyline pl,
            int k = 4,
            double tol = 0.1)
        {
            // Each vertex gets a score, and only the k lowest scores are kept as corners.
            int n = poly.Count;

            //步骤1：计算各点前后切线夹角的评分
            List<KeyValuePair<int, double>> scored = new List<KeyValuePair<int, double>>();
            for (int i = 0; i < n; i++)
            {
                // 前后两点均与当前点重合时跳过
                bool isDup = ((poly[(i - 1 + n) % n] - poly[i]).Length < tol) &&
                    ((poly[(i + 1) % n] - poly[i]).Length < tol);
                if (isDup)
                {
                    continue;
                }

                var param = pl.GetParameterAtPoint(poly[i]);
                Vector3d t1, t2;
                double ang;

                // 最后一点与起点重合时跳过
                if (i == n - 1 && (poly[i] - (poly[0])).Length < 0.001) continue;

                double dist = pl.GetDistAtPoint(poly[i]);
                double dist1 = dist - 0.1;

                IFoxCAD.Cad.Env.Editor.WriteMessage(i.ToString() + "开始" + "\n");
                // The tangent before the vertex is sampled 0.1 back along the curve; near the
                // start this wraps around, so dist 0.05 samples at Length minus 0.05, which treats
                // the outline as a loop.
                if (dist1 < 0) dist1 = pl.Length + dist1;
                var pFront = pl.GetPointAtDist(dist1);
                t1 = pl.GetFirstDerivative(pFront).GetNormal();

                IFoxCAD.Cad.Env.Editor.WriteMessage(i.ToString() + "中" + "\n");
                double dist2 = dist + 0.1;
                // The tangent after the vertex is sampled 0.1 ahead, wrapping past the end back to
                // the start in the same way.
                if (dist2 > pl.Length) dist2 = dist2 - pl.Length;
                var pBack = pl.GetPointAtDist(dist2);
                t2 = pl.GetFirstDerivative(pBack).GetNormal();

                IFoxCAD.Cad.Env.Editor.WriteMessage(i.ToString() + "结束" + "\n");
                if (t1.Length < 1e-8 || t2.Length < 1e-8) continue;

                // 防止数值误差导致 acos 无法计算
                double cos = t1.DotProduct(t2);
                // Both tangents are unit vectors, so the dot product is the cosine of the turn
                // angle; clamping keeps rounding such as 1.0000001 inside the domain of Acos.
                cos = Math.Max(-1, Math.Min(1, cos));
                ang = Math.Acos(cos);

                // A straight run gives angle 0 and score π, while a 90° corner gives score π/2, so
                // lower scores mean sharper turns.
                double score = Math.Abs(Math.PI - ang); // 门槛

                scored.Add(new KeyValuePair<int, double>(i, score));
            }
            //步骤2：从小到大排序
            var best = scored
                .OrderBy(x => x.Value)
                .Take(k)
                .Select(x => x.Key)
                .ToList();
            // Indices come back sorted by score, not by position on the outline; fewer than k are
            // returned when fewer vertices were scored.
            return best;
        }
        #endregion

        #region 分段
        /// <summary>
        /// 将多段线按角点拆分为4段
        /// </summary>
        public static List<Polyline> SplitPolylineToSegments(Polyline poly, List<int> cornerIdxs)
        {
            List<Polyline> segs = new List<Polyline>();
            int total = poly.NumberOfVertices;
            // Needs at least four corner indices, and their order sets the edge order: edge s runs
            // from corner s to corner s+1, wrapping back to corner 0 after the last.
            for (int s = 0; s < 4; s++)
            {
                int start = cornerIdxs[s];
                int end = cornerIdxs[(s + 1) % 4];

                Polyline sub = new Polyline();
                int c = start, idx = 0;
                // Walks vertices forward with wrap-around, so with 8 vertices and corners 0, 2, 5,
                // 7, edge 0 gets vertices 0, 1, 2 and edge 3 gets 7 and 0; equal start and end
                // indices walk the full ring.
                while (true)
                {
                    sub.AddVertexAt(idx++, poly.GetPoint2dAt(c), poly.GetBulgeAt(c), 0, 0);
                    c = (c + 1) % total;
                    if (c == end) break;
                }
                // The end corner is added after the loop because the loop stops before copying it,
                // so each corner vertex belongs to both edges that meet there.
                sub.AddVertexAt(idx++, poly.GetPoint2dAt(end), poly.GetBulgeAt(end), 0, 0);

                // 分段必须设为不闭合
                sub.Closed = false;

                segs.Add(sub);
            }
            return segs;
        }
        #endregion

        #region 引导线交点与边界判定
        /// <summary>
        /// 获取引导线与边界线段的交点
        /// </summary>
        public static List<KeyValuePair<int, double>> GetGuideIntersections(Line guide, List<Polyline> segs)
        {
            List<KeyValuePair<int, double>> hits = new List<KeyValuePair<int, double>>();
            foreach (var i in Enumerable.Range(0, segs.Count))
            {
                // One segment can yield several hits, and each is stored separately with that
                // segment's index.
                var pts = GetLinePolylineIntersections(guide, segs[i]);
                foreach (var p in pts)
                {
                    // The stored value is the hit's parameter along the guide, so sorting hits by
                    // it orders them from the guide's start.
                    double param = CurveOperationtools.GetParameterOnCurveSafe(guide, p, 100);
                    hits.Add(new KeyValuePair<int, double>(i, param));
                }
            }
            return hits;
        }

        /// <summary>
        /// 判定 V+/V-，比较两侧边界中点相对 guideStart 在 guideDir 垂直方向上的投影
        /// </summary>
        public static int[] DetermineVEdges(
                    int[] all,
                    int edgeU0,
                    int edgeU1,
                    Point2d guideStart,
                    Vector2d guideDir,
                    List<Polyline> segs)
        {
            // 计算两个 V 边界
            int[] vs = all.Where(j => j != edgeU0 && j != edgeU1).ToArray();

            // 沿 guideDir 正向为“深入图案方向”
            Vector2d perp = guideDir.GetPerpendicularVector();

            // Exactly two V edges are expected to remain after removing the two U indices.
            int idxA = vs[0];
            int idxB = vs[1];

            var startA = segs[idxA].GetPoint2dAt(0);
            var endA= segs[idxA].GetPoint2dAt(segs[idxA].NumberOfVertices - 1);
            // This midpoint is the midpoint of the chord between the edge's end vertices, not a
            // point on the curve, so a strongly curved edge is judged by its chord.
            var midPt0 = new Point2d((startA.X + endA.X) / 2.0, (startA.Y + endA.Y) / 2.0);


            var startB = segs[idxB].GetPoint2dAt(0);
            var endB = segs[idxB].GetPoint2dAt(segs[idxB].NumberOfVertices - 1);
            var midPt1 = new Point2d((startB.X + endB.X) / 2.0, (startB.Y + endB.Y) / 2.0);


            // Each value is the signed offset of an edge midpoint from the guide start, measured
            // across the guide direction.
            double d0 = (midPt0 - guideStart).DotProduct(perp);
            double d1 = (midPt1 - guideStart).DotProduct(perp);

            // 如果 segA 的投影不大于 segB，则 segA 是 V+
            if (d0 <= d1)
                return new int[] { idxA, idxB };
            else
                return new int[] { idxB, idxA };
        }
        #region 交点工具
        /// <summary>
        /// Only points that lie on both the finite line and the polyline segment are returned.
        /// </summary>
        public static List<Point3d> GetLinePolylineIntersections(Line ln, Polyline seg)
        {
            Point3dCollection pts = new Point3dCollection();
            CadVersionHandle.H_IntersectWith(seg, ln, Intersect.OnBothOperands, pts);
            return pts.Cast<Point3d>().ToList();
        }
        #endregion
        #endregion 

        #region 列出所有获取形状对象点信息代码
        public static List<Point2d> GetPolylinePoints(Polyline pl)
        {
            return Enumerable.Range(0, pl.NumberOfVertices)
                .Select(i => pl.GetPoint2dAt(i))
                .ToList();
        }
        #endregion

        #region 绘制边界
        public static void DrawBoundarySegments(List<Polyline> segs, int eU0, int eU1, int eV0, int eV1, DBTrans tr)
        {
            // Colours are AutoCAD Color Index values assigned in order U0, U1, V0, V1: red,
            // yellow, green, cyan.
            short[] colors = { 1, 2, 3, 4 };
            int[] indices = { eU0, eU1, eV0, eV1 };
            for (int i = 0; i < 4; i++)
            {
                // Clones are drawn so the source segments stay unchanged and are not added to the
                // database.
                var clone = segs[indices[i]].Clone() as Curve;
                clone.ColorIndex = colors[i];
                tr.CurrentSpace.AddEntity(clone);
            }
        }
        #endregion
    }
}
