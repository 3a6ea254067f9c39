// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Circle: a full circle, counter-clockwise
// about its normal; its parameter is the OCS angle, from 0 to 2π.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Circle : Curve
    {
        private V3 center, normal = V3.UnitZ;
        private double radius;

        public Circle() { }

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            this.center = V3.Of(center);
            this.normal = V3.Of(normal).Unit;
            this.radius = radius;
        }

        public Point3d Center { get => center.P; set => center = V3.Of(value); }
        public Vector3d Normal { get => normal.V; set => normal = V3.Of(value).Unit; }
        public double Radius { get => radius; set => radius = value; }
        public double Diameter { get => 2 * radius; set => radius = value / 2; }
        public double Circumference { get => TwoPi * radius; set => radius = value / TwoPi; }
        public double Thickness { get; set; }

        internal override bool IsClosedCore => true;
        public override double EndParam => TwoPi;
        public override double Area => Math.PI * radius * radius;

        private V3 At(double a) { Ocs(normal, out var ax, out var ay); return center + ax * (radius * Math.Cos(a)) + ay * (radius * Math.Sin(a)); }

        public override Point3d GetPointAtParameter(double value) => At(ClampParam(value)).P;

        public override Vector3d GetFirstDerivative(double value)
        {
            CheckParam(value);
            Ocs(normal, out var ax, out var ay);
            return (ax * (-radius * Math.Sin(value)) + ay * (radius * Math.Cos(value))).V;
        }

        public override double GetDistanceAtParameter(double value) => radius * ClampParam(value);
        public override double GetParameterAtDistance(double dist) => CheckDist(dist) / radius;

        private Piece AsPiece() { Ocs(normal, out var ax, out _); return Piece.Arc(center, normal, ax, radius, TwoPi); }

        internal override double ClosestParam(V3 q, bool extend, out V3 point)
        {
            point = AsPiece().Closest(q, out double u);
            return u;
        }

        internal override V3? PlaneNormal => normal;

        /// <summary>A piece of a circle is an arc.</summary>
        internal override Curve SubCurve(double a, double b) => Props(this, new Arc(center.P, normal.V, radius, a, b));

        internal override List<Piece> IntersectionPieces(bool extend) => new List<Piece> { AsPiece() };

        /// <summary>
        /// A non-uniform scale passes here with no error in this stub, the radius coming from how
        /// far the OCS x axis stretches, unlike AutoCAD, which throws for a transform that does not
        /// scale evenly.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Ocs(normal, out var ax, out _);
            var c = TP(transform, center);
            radius = TV(transform, ax * radius).Length;
            center = c;
            var n = TV(transform, normal);
            if (n.Length > 0) normal = n.Unit;
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var result = new DBObjectCollection();
            if (radius + offsetDist > 0)
            {
                var c = (Circle)Clone();
                c.radius = radius + offsetDist;
                result.Add(c);
            }
            return result;
        }

        public override void ReverseCurve() => normal = -normal;

        public override void GetStretchPoints(Point3dCollection stretchPoints) => stretchPoints.Add(center.P);

        internal override string ListGeometry => "center " + F(center) + " radius " + F(radius);
    }
}
