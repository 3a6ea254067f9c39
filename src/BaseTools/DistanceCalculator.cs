using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;

namespace MELROLOR.BaseTools
{
    /// <summary>
    /// 空间距离计算工具类
    /// </summary>
    public static class DistanceCalculator
    {
        /// <summary>
        /// 计算两条曲线之间的最小距离
        /// </summary>
        /// <param name="curve1">曲线1</param>
        /// <param name="curve2">曲线2</param>
        /// <returns>最小距离</returns>
        public static double DistanceBetweenCurves(Curve curve1, Curve curve2)
        {
            Point3dCollection intersections = new Point3dCollection();
            // Any shared point means the shapes touch or cross, so zero is returned before either
            // curve is exploded.
            CadVersionHandle.H_IntersectWith(curve1, curve2, Intersect.OnBothOperands, intersections);
            if (intersections.Count > 0)
            {
                return 0;
            }
            DBObjectCollection curveSegments1 = new DBObjectCollection();
            DBObjectCollection curveSegments2 = new DBObjectCollection();
            // A circle, line or arc is kept whole: the pair methods below take it directly, and it
            // does not explode.
            if (curve1 is Circle || curve1 is Line || curve1 is Arc)
            {
                curveSegments1.Add(curve1);
            }
            else
            {
                curve1.Explode(curveSegments1);
            }
            if (curve2 is Circle || curve2 is Line || curve2 is Arc)
            {
                curveSegments2.Add(curve2);
            }
            else
            {
                curve2.Explode(curveSegments2);
            }
            // Starting at double.MaxValue lets the first pair always replace it; if either curve
            // explodes into no pieces, this value is returned unchanged.
            double minDistance = double.MaxValue;
            foreach (Curve segment1 in curveSegments1)
            {
                foreach (Curve segment2 in curveSegments2)
                {
                    double segmentDistance = DistanceBetweenBasicCurves(segment1, segment2);
                    if (segmentDistance < minDistance)
                    {
                        minDistance = segmentDistance;
                    }
                }
            }
            // The exploded pieces belong to no database, so they are disposed here.
            foreach (DBObject segment in curveSegments1)
            {
                if (segment != curve1) segment.Dispose();
            }
            foreach (DBObject segment in curveSegments2)
            {
                if (segment != curve2) segment.Dispose();
            }
            return minDistance;
        }

        /// <summary>
        /// 计算两条基本曲线之间的距离
        /// </summary>
        /// <param name="c1">曲线1</param>
        /// <param name="c2">曲线2</param>
        /// <returns>距离</returns>
        private static double DistanceBetweenBasicCurves(Curve c1, Curve c2)
        {
            // Order matters only where a pair is checked one way round; Arc and Line are matched
            // in both orders, and Circle pairs are swapped to fit each method's parameters.
            if (c1 is Line && c2 is Line)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceBetweenLines((Line)c1, (Line)c2);
            }
            if (c1 is Arc && c2 is Arc)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceBetweenArcs((Arc)c1, (Arc)c2);
            }
            if (c1 is Arc && c2 is Line)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceFromArcToLineSegment((Arc)c1, (Line)c2);
            }
            if (c2 is Arc && c1 is Line)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceFromArcToLineSegment((Arc)c2, (Line)c1);
            }
            if (c1 is Line && c2 is Circle)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceFromLineToCircleSegment((Line)c1, (Circle)c2);
            }
            if (c1 is Arc && c2 is Circle)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceFromArcToCircleSegment((Arc)c1, (Circle)c2);
            }
            if (c1 is Circle && c2 is Circle)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceFromCircleToCircleSegment((Circle)c1, (Circle)c2);
            }
            if (c1 is Circle && c2 is Line)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceFromLineToCircleSegment((Line)c2, (Circle)c1);
            }
            if (c1 is Circle && c2 is Arc)
            {
                return MELROLOR.BaseTools.DistanceCalculator.DistanceFromArcToCircleSegment((Arc)c2, (Circle)c1);
            }
            // For pairs not matched above, this measures between c1's closest point to c2's start
            // and c2's closest point to c1's start, so only the curves' start points steer the
            // estimate.
            return c1.GetClosestPointTo(c2.StartPoint, false).DistanceTo(c2.GetClosestPointTo(c1.StartPoint, false));
        }

        /// <summary>
        /// 计算两条直线之间的距离
        /// </summary>
        /// <param name="l1">直线1</param>
        /// <param name="l2">直线2</param>
        /// <returns>距离</returns>
        public static double DistanceBetweenLines(Line l1, Line l2)
        {
            Point3dCollection point3dCollection = new Point3dCollection();
            CadVersionHandle.H_IntersectWith(l1, l2, Intersect.OnBothOperands, point3dCollection);
            if (point3dCollection.Count > 0)
            {
                return 0.0;
            }
            // For two segments that do not cross, the shortest gap is reached at an endpoint of
            // one of them, so the four endpoint-to-segment distances cover every case. Example:
            // (0,0)-(2,0) and (1,1)-(1,3) give 1 from the point (1,1).
            double distanceBetweenTwoPoint = BaseTool.GetDistanceBetweenTwoPoint(l2.GetClosestPointTo(l1.StartPoint, false), l1.StartPoint);
            double distanceBetweenTwoPoint2 = BaseTool.GetDistanceBetweenTwoPoint(l2.GetClosestPointTo(l1.EndPoint, false), l1.EndPoint);
            double distanceBetweenTwoPoint3 = BaseTool.GetDistanceBetweenTwoPoint(l1.GetClosestPointTo(l2.StartPoint, false), l2.StartPoint);
            double distanceBetweenTwoPoint4 = BaseTool.GetDistanceBetweenTwoPoint(l1.GetClosestPointTo(l2.EndPoint, false), l2.EndPoint);
            return Math.Min(Math.Min(distanceBetweenTwoPoint, distanceBetweenTwoPoint2), Math.Min(distanceBetweenTwoPoint3, distanceBetweenTwoPoint4));
        }

        /// <summary>
        /// 计算两个圆弧之间的距离
        /// </summary>
        /// <param name="arc1">圆弧1</param>
        /// <param name="arc2">圆弧2</param>
        /// <returns>距离</returns>
        public static double DistanceBetweenArcs(Arc arc1, Arc arc2)
        {
            // For two arcs that do not cross, the shortest gap is reached at an endpoint of one of
            // them, or at each arc's point nearest the other's center, so these six points measured
            // to the other arc cover every case, nested and concentric arcs too. Example: centers
            // 10 apart with radii 3 and 2, each arc facing the other, give 10 - 5 = 5.
            Point3d closestPointTo = arc1.GetClosestPointTo(arc2.Center, false);
            Point3d closestPointTo2 = arc2.GetClosestPointTo(arc1.Center, false);
            double distance = closestPointTo.DistanceTo(arc2.GetClosestPointTo(closestPointTo, false));
            double distance2 = arc1.StartPoint.DistanceTo(arc2.GetClosestPointTo(arc1.StartPoint, false));
            double distance3 = arc1.EndPoint.DistanceTo(arc2.GetClosestPointTo(arc1.EndPoint, false));
            double distance4 = closestPointTo2.DistanceTo(arc1.GetClosestPointTo(closestPointTo2, false));
            double distance5 = arc2.StartPoint.DistanceTo(arc1.GetClosestPointTo(arc2.StartPoint, false));
            double distance6 = arc2.EndPoint.DistanceTo(arc1.GetClosestPointTo(arc2.EndPoint, false));
            return Math.Min(Math.Min(Math.Min(distance, distance2), distance3), Math.Min(Math.Min(distance4, distance5), distance6));
        }

        /// <summary>
        /// 计算从圆弧到线段的距离
        /// </summary>
        /// <param name="arc">圆弧</param>
        /// <param name="line">线段</param>
        /// <returns>距离</returns>
        public static double DistanceFromArcToLineSegment(Arc arc, Line line)
        {
            // For an arc and a segment that do not cross, the shortest gap is reached at an endpoint
            // of one of them, or at the segment's point nearest the arc's center, so these five
            // points measured to the other curve cover every case.
            Point3d closestPointTo = line.GetClosestPointTo(arc.Center, false);
            double distance = closestPointTo.DistanceTo(arc.GetClosestPointTo(closestPointTo, false));
            double distance2 = line.StartPoint.DistanceTo(arc.GetClosestPointTo(line.StartPoint, false));
            double distance3 = line.EndPoint.DistanceTo(arc.GetClosestPointTo(line.EndPoint, false));
            double distance4 = arc.StartPoint.DistanceTo(line.GetClosestPointTo(arc.StartPoint, false));
            double distance5 = arc.EndPoint.DistanceTo(line.GetClosestPointTo(arc.EndPoint, false));
            return Math.Min(Math.Min(distance, distance2), Math.Min(Math.Min(distance3, distance4), distance5));
        }

        /// <summary>
        /// 计算从线段到圆段的距离
        /// </summary>
        /// <param name="line">线段</param>
        /// <param name="circle">圆段</param>
        /// <returns>距离</returns>
        public static double DistanceFromLineToCircleSegment(Line line, Circle circle)
        {
            // A segment outside the circle is measured from its point nearest the center, one inside
            // from its endpoint farthest from the center; the other term is then negative.
            Point3d closestPointTo = line.GetClosestPointTo(circle.Center, false);
            double farthestDistance = Math.Max(circle.Center.DistanceTo(line.StartPoint), circle.Center.DistanceTo(line.EndPoint));
            return Math.Max(circle.Center.DistanceTo(closestPointTo) - circle.Radius, circle.Radius - farthestDistance);
        }

        /// <summary>
        /// 计算从圆弧到圆段的距离
        /// </summary>
        /// <param name="arc">圆弧</param>
        /// <param name="circle">圆段</param>
        /// <returns>距离</returns>
        public static double DistanceFromArcToCircleSegment(Arc arc, Circle circle)
        {
            // Here the arc's own extent is honoured, since the nearest point is sought on the arc
            // itself and not on its full circle. An arc inside the circle is measured from its point
            // farthest from the center, which is its point nearest the circle's center mirrored
            // through the arc's center; the other term is then negative.
            Point3d closestPointTo = arc.GetClosestPointTo(circle.Center, false);
            Point3d farthestPointTo = arc.GetClosestPointTo(arc.Center + (arc.Center - circle.Center), false);
            return Math.Max(circle.Center.DistanceTo(closestPointTo) - circle.Radius, circle.Radius - circle.Center.DistanceTo(farthestPointTo));
        }

        /// <summary>
        /// 计算圆段到圆段的距离
        /// </summary>
        /// <param name="circle1">圆段1</param>
        /// <param name="circle">圆段</param>
        /// <returns>距离</returns>
        public static double DistanceFromCircleToCircleSegment(Circle circle1, Circle circle)
        {
            // Example: centers 8 apart with radii 2 and 1 give 8 - 2 - 1 = 5; one circle inside the
            // other gives the difference of the radii less the centers' distance instead.
            return Math.Max(circle.Center.DistanceTo(circle1.Center) - circle.Radius - circle1.Radius, Math.Abs(circle.Radius - circle1.Radius) - circle.Center.DistanceTo(circle1.Center));
        }
    }
}
