// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Arc: a circular arc running
// counter-clockwise about its normal from StartAngle to EndAngle (OCS angles); its parameter is the
// angle, from StartAngle to EndAngle (plus 2π when the arc crosses angle 0).
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Arc : Curve
    {
        private V3 center, normal = V3.UnitZ;
        private double radius, startAngle, endAngle;

        public Arc() { }

        public Arc(Point3d center, double radius, double startAngle, double endAngle)
            : this(center, Vector3d.ZAxis, radius, startAngle, endAngle) { }

        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        {
            this.center = V3.Of(center);
            this.normal = V3.Of(normal).Unit;
            this.radius = radius;
            this.startAngle = Norm(startAngle);
            this.endAngle = Norm(endAngle);
        }

        public Point3d Center { get => center.P; set => center = V3.Of(value); }
        public Vector3d Normal { get => normal.V; set => normal = V3.Of(value).Unit; }
        public double Radius { get => radius; set => radius = value; }
        public double StartAngle { get => startAngle; set => startAngle = Norm(value); }
        public double EndAngle { get => endAngle; set => endAngle = Norm(value); }
        public double Thickness { get; set; }

        /// <summary>The swept angle, in (0, 2π]; equal start and end angles sweep a full turn.</summary>
        public double TotalAngle { get { double s = endAngle - startAngle; return s <= 0 ? s + TwoPi : s; } }
        public double Length => radius * TotalAngle;

        public override double StartParam => startAngle;
        public override double EndParam => startAngle + TotalAngle;

        private V3 At(double a) { Ocs(normal, out var ax, out var ay); return center + ax * (radius * Math.Cos(a)) + ay * (radius * Math.Sin(a)); }

        public override Point3d GetPointAtParameter(double value) => At(ClampParam(value)).P;

        public override Vector3d GetFirstDerivative(double value)
        {
            CheckParam(value);
            Ocs(normal, out var ax, out var ay);
            return (ax * (-radius * Math.Sin(value)) + ay * (radius * Math.Cos(value))).V;
        }

        public override double GetDistanceAtParameter(double value) => radius * (ClampParam(value) - startAngle);
        public override double GetParameterAtDistance(double dist) => startAngle + CheckDist(dist) / radius;

        internal Piece AsPiece()
        {
            Ocs(normal, out var ax, out var ay);
            return Piece.Arc(center, normal, ax * Math.Cos(startAngle) + ay * Math.Sin(startAngle), radius, TotalAngle);
        }

        internal override double ClosestParam(V3 q, bool extend, out V3 point)
        {
            var pc = AsPiece();
            pc.ExtStart = pc.ExtEnd = extend;
            point = pc.Closest(q, out double u);
            return startAngle + u;
        }

        internal override V3? PlaneNormal => normal;

        internal override Curve SubCurve(double a, double b)
        {
            var c = (Arc)Clone();
            c.startAngle = Norm(a);
            c.endAngle = Norm(b);
            return c;
        }

        internal override List<Piece> IntersectionPieces(bool extend)
        {
            var p = AsPiece();
            p.ExtStart = p.ExtEnd = extend;
            return new List<Piece> { p };
        }

        public override double Area { get { double t = TotalAngle; return radius * radius / 2 * (t - Math.Sin(t)); } }

        /// <summary>
        /// A non-uniform scale passes here with no error in this stub: the radius comes from the
        /// moved start point and the angles from both moved ends, unlike AutoCAD, which throws for
        /// a transform that does not scale evenly.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            V3 s = At(startAngle), e = At(EndParam);
            center = TP(transform, center);
            var n = TV(transform, normal);
            if (n.Length > 0) normal = n.Unit;
            s = TP(transform, s); e = TP(transform, e);
            if (Reverses(transform)) { var t = s; s = e; e = t; }
            radius = s.Dist(center);
            startAngle = OcsAngle(normal, s - center);
            endAngle = OcsAngle(normal, e - center);
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var result = new DBObjectCollection();
            if (radius + offsetDist > 0)
            {
                var c = (Arc)Clone();
                c.radius = radius + offsetDist;
                result.Add(c);
            }
            return result;
        }

        /// <summary>Runs the arc the other way: the normal turns over and the ends swap.</summary>
        public override void ReverseCurve()
        {
            V3 s = At(startAngle), e = At(EndParam);
            normal = -normal;
            startAngle = OcsAngle(normal, e - center);
            endAngle = OcsAngle(normal, s - center);
        }

        public override void GetStretchPoints(Point3dCollection stretchPoints)
        {
            stretchPoints.Add(StartPoint);
            stretchPoints.Add(EndPoint);
        }

        internal override string ListGeometry => "center " + F(center) + " radius " + F(radius) + " start angle " + Deg(startAngle) + " end angle " + Deg(endAngle) + " length " + F(Length);
    }
}
