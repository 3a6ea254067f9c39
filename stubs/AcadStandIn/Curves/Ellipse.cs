// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Ellipse: an ellipse or elliptical arc,
// counter-clockwise about its normal, P(t) = center + cos t·majorAxis + sin t·minorAxis. Its
// parameter is t (from StartParam to EndParam); StartAngle and EndAngle are the true angles from
// the major axis. Length is integrated; intersections go through fine chords settled by Newton.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Ellipse : Curve
    {
        private V3 center, normal = V3.UnitZ, major = V3.UnitX;
        private double ratio = 1, startParam, endParam = TwoPi;

        public Ellipse() { }

        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            if (radiusRatio <= 0 || radiusRatio > 1) throw Error(Runtime.ErrorStatus.InvalidInput);
            this.center = V3.Of(center);
            normal = V3.Of(unitNormal).Unit;
            major = V3.Of(majorAxis);
            major = major - normal * major.Dot(normal);
            ratio = radiusRatio;
            SetRange(ParamOf(startAngle), ParamOf(endAngle));
        }

        private void SetRange(double s, double e)
        {
            double sweep = e - s;
            if (sweep > TwoPi + 1e-12) sweep %= TwoPi;
            if (sweep <= 1e-12) sweep += TwoPi;
            startParam = Norm(s);
            endParam = startParam + sweep;
        }

        /// <summary>The parameter of the point seen at a true angle from the major axis.</summary>
        private double ParamOf(double angle) => angle + Signed(Math.Atan2(Math.Sin(angle), ratio * Math.Cos(angle)) - angle);
        private double AngleOf(double param) => param + Signed(Math.Atan2(ratio * Math.Sin(param), Math.Cos(param)) - param);

        private V3 Minor => normal.Cross(major) * ratio;

        public Point3d Center { get => center.P; set => center = V3.Of(value); }
        public Vector3d Normal => normal.V;
        public Vector3d MajorAxis => major.V;
        public Vector3d MinorAxis => Minor.V;
        /// <summary>
        /// This setter stores any ratio without a check, unlike AutoCAD, which rejects a ratio
        /// outside its allowed range with eInvalidInput, as this stub's constructor does.
        /// </summary>
        public double RadiusRatio { get => ratio; set => ratio = value; }
        public double MajorRadius => major.Length;
        public double MinorRadius => major.Length * ratio;
        public double StartAngle { get => Norm(AngleOf(startParam)); set => SetRange(ParamOf(value), endParam); }
        public double EndAngle { get => Norm(AngleOf(endParam)); set => SetRange(startParam, ParamOf(value)); }

        public override double StartParam => startParam;
        public override double EndParam => endParam;
        internal override bool IsClosedCore => endParam - startParam >= TwoPi - 1e-12;

        private V3 At(double t) => center + major * Math.Cos(t) + Minor * Math.Sin(t);
        private V3 D1(double t) => major * -Math.Sin(t) + Minor * Math.Cos(t);
        private double Speed(double t) => D1(t).Length;
        private double Arc(double a, double b) => b <= a ? 0 : Integrate(Speed, a, b, 1 + (int)Math.Ceiling(16 * (b - a) / TwoPi));

        public override Point3d GetPointAtParameter(double value) => At(ClampParam(value)).P;
        public override Vector3d GetFirstDerivative(double value) => D1(ClampParam(value)).V;
        public override double GetDistanceAtParameter(double value) => Arc(startParam, ClampParam(value));

        public override double GetParameterAtDistance(double dist)
        {
            dist = CheckDist(dist);
            return InvertLength(t => Arc(startParam, t), Speed, startParam, endParam, dist);
        }

        internal override double ClosestParam(V3 q, bool extend, out V3 point)
        {
            double a = startParam, b = extend ? startParam + TwoPi : endParam;
            double t = CurveMath.ClosestParam(At, D1, a, b, q, 8 + (int)(64 * (b - a) / TwoPi));
            point = At(t);
            return t;
        }

        internal override V3? PlaneNormal => normal;

        internal override Curve SubCurve(double a, double b)
        {
            var c = (Ellipse)Clone();
            c.startParam = Norm(a);
            c.endParam = c.startParam + (b - a);
            return c;
        }

        internal override List<Piece> IntersectionPieces(bool extend)
        {
            double b = extend ? startParam + TwoPi : endParam;
            return Chords(startParam, b, Math.Max(16, (int)Math.Ceiling(256 * (b - startParam) / TwoPi)));
        }

        /// <summary>The area within the ellipse, or between an elliptical arc and its chord.</summary>
        public override double Area
        {
            get
            {
                double ab = major.Length * major.Length * ratio, s = endParam - startParam;
                return IsClosedCore ? Math.PI * ab : ab / 2 * (s - Math.Sin(s));
            }
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                V3 lo = At(startParam), hi = lo, mn = Minor;
                Piece.Grow(ref lo, ref hi, At(endParam));
                for (int k = 0; k < 3; k++)
                {
                    double a = Math.Atan2(mn[k], major[k]);
                    for (int s = -2; s <= 2; s++)
                    {
                        double t = a + s * Math.PI;
                        while (t < startParam) t += TwoPi;
                        if (t <= endParam) Piece.Grow(ref lo, ref hi, At(t));
                    }
                }
                return new Extents3d(lo.P, hi.P);
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            V3 mn = TV(transform, Minor);
            center = TP(transform, center);
            major = TV(transform, major);
            var n = TV(transform, normal);
            normal = n.Length > 0 ? n.Unit : normal;
            ratio = mn.Length / major.Length;
            if (major.Cross(mn).Dot(normal) < 0) SetRange(-endParam, -startParam);
        }

        public override void GetStretchPoints(Point3dCollection stretchPoints) => stretchPoints.Add(center.P);

        internal override string ListGeometry => "center " + F(center) + " major axis " + F(major) + " ratio " + F(ratio)
            + (IsClosedCore ? "" : " start angle " + Deg(StartAngle) + " end angle " + Deg(EndAngle));
    }
}
