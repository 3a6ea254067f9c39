/*
 * Maps hole positions from a rectangular source region onto a four-sided target region. A hole
 * center is first normalised to (u, v) in the source box. Each target side is sampled into evenly
 * spaced points, which LerpPolyline reads as a function of 0 to 1. Coons then blends the four side
 * functions into the target point. MapToTargetUV also estimates the local direction of the u axis
 * from a finite difference, so holes can turn with the deformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.FreeFormUVDeform
{
    /// <summary>
    /// 源孔归一化与四边插值(Coons 曲面)映射工具
    /// </summary>
    public static class UVTools
    {
        /// <summary>
        /// c、d 之间的最小跨距: a、b 两边各端点到 c、d 中较远一条的距离, 取最小
        /// </summary>
        public static double ComputeMinCrossDist(Curve a, Curve b, Curve c, Curve d)
        {
            // Each of the four end points of a and b takes its distance to c and to d and keeps
            // the larger, and the smallest of those four values is returned. With extend set to
            // false, the closest point stays on the curve itself.
            return new[] { a.StartPoint, a.EndPoint, b.StartPoint, b.EndPoint }
                .Min(p => Math.Max(p.DistanceTo(c.GetClosestPointTo(p, false)), p.DistanceTo(d.GetClosestPointTo(p, false))));
        }

        /// <summary>
        /// 按长度等分采样 count 段(count+1 个点)。走向使 direction 位于曲线左侧:
        /// 从在 direction 垂直方向上投影(相对 start)较大的一端开始
        /// </summary>
        public static List<Point2d> SampleOrientedCurve(Curve side, int count, Vector2d direction, Point2d start)
        {
            Vector2d perp = direction.GetPerpendicularVector();
            double startProj = (new Point2d(side.StartPoint.X, side.StartPoint.Y) - start).DotProduct(perp);
            double endProj = (new Point2d(side.EndPoint.X, side.EndPoint.Y) - start).DotProduct(perp);
            // Sampling is reversed when the end point lies further along perp than the start, so
            // it always begins at the end with the larger projection.
            bool reverse = endProj > startProj;
            // A count below 1 is treated as 1, which still gives both end points.
            int n = Math.Max(count, 1);
            // Samples sit at equal arc length. Example: count 4 on a side 10 units long gives
            // distances 0, 2.5, 5, 7.5 and 10.
            double len = side.GetDistanceAtParameter(side.EndParam);
            List<Point2d> pts = new List<Point2d>();
            for (int i = 0; i <= n; i++)
            {
                double dist = len * i / n;
                Point3d p = side.GetPointAtDist(reverse ? len - dist : dist);
                pts.Add(new Point2d(p.X, p.Y));
            }
            return pts;
        }

        /// <summary>
        /// 等距采样点折线上比例 t(0~1) 处的点
        /// </summary>
        public static Point2d LerpPolyline(List<Point2d> points, double t)
        {
            // t is clamped to [0, 1] and scaled to a fractional index. Example: with 5 points, t =
            // 0.6 gives s = 2.4, which is 40% of the way from point 2 to point 3.
            double s = Math.Max(0, Math.Min(1, t)) * (points.Count - 1);
            // Capping i at Count-2 keeps i+1 valid when t is 1: s = 4 gives i = 3 and factor 1,
            // the last point. At least two points are needed.
            int i = Math.Min((int)s, points.Count - 2);
            return points[i] + (points[i + 1] - points[i]) * (s - i);
        }

        /// <summary>
        /// 孔中心在源矩形内的归一化坐标 {u, v}; 范围为零时取 0.5
        /// </summary>
        public static double[] MapToSourceUV_Box(Point3d center, double minU, double maxU, double minV, double maxV)
        {
            // A range under 1e-9 would mean dividing by almost zero, so the hole is centred at 0.5
            // instead. Centers outside the box are not clamped and give values outside 0..1.
            double u = maxU - minU > 1e-9 ? (center.X - minU) / (maxU - minU) : 0.5;
            double v = maxV - minV > 1e-9 ? (center.Y - minV) / (maxV - minV) : 0.5;
            return new[] { u, v };
        }

        /// <summary>
        /// 由四边插值求 (u, v) 的目标点; Angle 为源 X 轴(u 向)在该处映射后的方向角
        /// </summary>
        public static (Point2d Pt, double Angle) MapToTargetUV(double u, double v,
            Func<double, Point2d> sideB0, Func<double, Point2d> sideB1, Func<double, Point2d> sideL0, Func<double, Point2d> sideR0)
        {
            Point2d pt = Coons(u, v, sideB0, sideB1, sideL0, sideR0);
            // Central difference over ±0.001 in u, clamped at 0 and 1 so the side functions are
            // only asked for u in range; at an edge it becomes one-sided.
            Vector2d du = Coons(Math.Min(u + 1e-3, 1), v, sideB0, sideB1, sideL0, sideR0) - Coons(Math.Max(u - 1e-3, 0), v, sideB0, sideB1, sideL0, sideR0);
            return (pt, Math.Atan2(du.Y, du.X));
        }

        private static Point2d Coons(double u, double v,
            Func<double, Point2d> sideB0, Func<double, Point2d> sideB1, Func<double, Point2d> sideL0, Func<double, Point2d> sideR0)
        {
            // Coons patch: the two linear blends between opposite sides are added, and the
            // bilinear blend of the corners is subtracted. Example: at u = v = 0 this gives B0(0)
            // + L0(0) - B0(0) = L0(0). Corners come from B0 and B1 only, so the result meets L0
            // and R0 on their edges only when those sides start and end on the same corners.
            Vector2d edges = sideB0(u).GetAsVector() * (1 - v) + sideB1(u).GetAsVector() * v
                + sideL0(v).GetAsVector() * (1 - u) + sideR0(v).GetAsVector() * u;
            Vector2d corners = sideB0(0).GetAsVector() * ((1 - u) * (1 - v)) + sideB0(1).GetAsVector() * (u * (1 - v))
                + sideB1(0).GetAsVector() * ((1 - u) * v) + sideB1(1).GetAsVector() * (u * v);
            return new Point2d(edges.X - corners.X, edges.Y - corners.Y);
        }
    }
}
