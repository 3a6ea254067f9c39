// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Line: a straight segment whose
// parameter is the distance from its start point.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Line : Curve
    {
        private V3 start, end, normal = V3.UnitZ;

        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { start = V3.Of(pointer1); end = V3.Of(pointer2); }

        public override Point3d StartPoint { get => start.P; set => start = V3.Of(value); }
        public override Point3d EndPoint { get => end.P; set => end = V3.Of(value); }
        public Vector3d Normal { get => normal.V; set => normal = V3.Of(value).Unit; }
        public Vector3d Delta => (end - start).V;
        public double Length => (end - start).Length;
        public double Thickness { get; set; }

        /// <summary>Direction angle in the plane of the line's normal, in [0, 2π).</summary>
        public double Angle => OcsAngle(normal, end - start);

        private V3 Dir => (end - start).Unit;

        public override double EndParam => Length;
        public override Point3d GetPointAtParameter(double value) => (start + Dir * ClampParam(value)).P;
        public override Vector3d GetFirstDerivative(double value) { CheckParam(value); return Dir.V; }
        public override double GetDistanceAtParameter(double value) => ClampParam(value);
        public override double GetParameterAtDistance(double dist) => CheckDist(dist);

        internal override double ClosestParam(V3 q, bool extend, out V3 point)
        {
            var pc = Piece.Line(start, end);
            pc.ExtStart = pc.ExtEnd = extend;
            point = pc.Closest(q, out double u);
            return u * Length;
        }

        public override Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend)
        {
            // Nearest as seen along the direction: both measured across it.
            V3 dir = V3.Of(direction).Unit, d = end - start, w = V3.Of(givenPoint) - start;
            V3 dp = d - dir * d.Dot(dir), wp = w - dir * w.Dot(dir);
            double dd = dp.Dot(dp);
            if (dd < 1e-24 * (1 + d.Dot(d))) return GetClosestPointTo(givenPoint, extend);
            double t = wp.Dot(dp) / dd;
            if (!extend) t = Math.Max(0, Math.Min(1, t));
            return (start + d * t).P;
        }

        internal override Curve SubCurve(double a, double b)
        {
            var c = (Line)Clone();
            c.start = start + Dir * a;
            c.end = start + Dir * b;
            return c;
        }

        internal override List<Piece> IntersectionPieces(bool extend)
        {
            var p = Piece.Line(start, end);
            p.ExtStart = p.ExtEnd = extend;
            return new List<Piece> { p };
        }

        public override void TransformBy(Matrix3d transform)
        {
            start = TP(transform, start);
            end = TP(transform, end);
            var n = TV(transform, normal);
            if (n.Length > 0) normal = n.Unit;
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var right = Dir.Cross(normal).Unit * offsetDist;
            var c = Props(this, new Line((start + right).P, (end + right).P) { Normal = normal.V });
            return new DBObjectCollection { c };
        }

        public override void ReverseCurve() { var t = start; start = end; end = t; }

        public override void GetStretchPoints(Point3dCollection stretchPoints)
        {
            stretchPoints.Add(start.P);
            stretchPoints.Add(end.P);
        }

        internal override string ListGeometry => "from " + F(start) + " to " + F(end) + " length " + F(Length) + " angle " + Deg(Angle);
    }
}
