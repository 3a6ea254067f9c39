// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Curve: the abstract base of the curve
// entities, with parameter/point/distance conversions, closest points, splitting and offsets.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract partial class Curve : Entity
    {
        public virtual Point3d StartPoint
        {
            get => GetPointAtParameter(StartParam);
            set => throw Error(Runtime.ErrorStatus.NotApplicable);
        }

        public virtual Point3d EndPoint
        {
            get => GetPointAtParameter(EndParam);
            set => throw Error(Runtime.ErrorStatus.NotApplicable);
        }

        public virtual double StartParam => 0;
        public abstract double EndParam { get; }

        /// <summary>Whether the curve closes on itself (Polyline hides this with a settable one).</summary>
        public bool Closed => IsClosedCore;
        internal virtual bool IsClosedCore => false;
        public virtual bool IsPeriodic => IsClosedCore;

        /// <summary>The enclosed area (for an open curve, closed by the chord from end to start).</summary>
        public virtual double Area => 0;

        public abstract Point3d GetPointAtParameter(double value);
        public abstract Vector3d GetFirstDerivative(double value);
        public Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));
        public abstract double GetDistanceAtParameter(double value);
        public abstract double GetParameterAtDistance(double dist);

        public double GetDistAtPoint(Point3d point) => GetDistanceAtParameter(GetParameterAtPoint(point));
        public Point3d GetPointAtDist(double value) => GetPointAtParameter(GetParameterAtDistance(value));

        public double GetParameterAtPoint(Point3d point)
        {
            var q = V3.Of(point);
            double p = ClosestParam(q, false, out var c);
            if (c.Dist(q) > Tol(q)) throw Error(Runtime.ErrorStatus.PointNotOnEntity);
            return p;
        }

        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            ClosestParam(V3.Of(givenPoint), extend, out var c);
            return c.P;
        }

        /// <summary>The point of the curve nearest to the given point as seen along a direction.</summary>
        public virtual Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend)
        {
            V3 q = V3.Of(givenPoint), dir = V3.Of(direction).Unit;
            var n = PlaneNormal;
            if (n.HasValue && Math.Abs(n.Value.Dot(dir)) > 1e-12)
                q = q + dir * ((V3.Of(StartPoint) - q).Dot(n.Value) / dir.Dot(n.Value));
            return GetClosestPointTo(q.P, extend);
        }

        /// <summary>Parameter of the closest point (on the extension when extend), and that point.</summary>
        internal abstract double ClosestParam(V3 q, bool extend, out V3 point);

        /// <summary>The normal of the curve's plane, where it has one.</summary>
        internal virtual V3? PlaneNormal => null;

        /// <summary>The piece of the curve from parameter a to b (b beyond EndParam wraps on a closed curve).</summary>
        internal abstract Curve SubCurve(double a, double b);

        internal void CheckParam(double p)
        {
            double e = 1e-9 * (1 + Math.Abs(StartParam) + Math.Abs(EndParam));
            if (double.IsNaN(p) || p < StartParam - e || p > EndParam + e) throw Error(Runtime.ErrorStatus.InvalidInput);
        }

        internal double ClampParam(double p) { CheckParam(p); return Math.Max(StartParam, Math.Min(EndParam, p)); }

        internal double CheckDist(double d)
        {
            double len = GetDistanceAtParameter(EndParam), e = 1e-9 * (1 + len);
            if (double.IsNaN(d) || d < -e || d > len + e) throw Error(Runtime.ErrorStatus.InvalidInput);
            return Math.Max(0, Math.Min(len, d));
        }

        public virtual DBObjectCollection GetSplitCurves(DoubleCollection parameters)
        {
            var ps = new List<double>();
            for (int i = 0; i < parameters.Count; i++) ps.Add(parameters[i]);
            return Split(ps);
        }

        public virtual DBObjectCollection GetSplitCurves(Point3dCollection points)
        {
            var ps = new List<double>();
            foreach (Point3d p in points) ps.Add(ClosestParam(V3.Of(p), false, out _));
            return Split(ps);
        }

        private DBObjectCollection Split(List<double> ps)
        {
            double s = StartParam, e = EndParam, eps = 1e-10 * (1 + Math.Abs(s) + Math.Abs(e));
            bool closed = IsClosedCore;
            var cuts = new List<double>();
            foreach (double p in ps.OrderBy(x => x))
            {
                double q = p;
                if (closed && q >= e - eps && q <= e + eps) q = s;
                if (closed ? (q < s - eps || q > e + eps) : (q <= s + eps || q >= e - eps)) continue;
                if (cuts.Count > 0 && Math.Abs(cuts[cuts.Count - 1] - q) <= eps) continue;
                if (cuts.Count > 0 && q < cuts[cuts.Count - 1]) { cuts.Insert(0, q); continue; }
                cuts.Add(q);
            }
            var result = new DBObjectCollection();
            if (cuts.Count == 0) { result.Add((DBObject)Clone()); return result; }
            if (!closed)
            {
                double prev = s;
                foreach (double c in cuts) { result.Add(SubCurve(prev, c)); prev = c; }
                result.Add(SubCurve(prev, e));
                return result;
            }
            for (int i = 0; i + 1 < cuts.Count; i++) result.Add(SubCurve(cuts[i], cuts[i + 1]));
            double wrapEnd = cuts[0] <= s + eps ? e : cuts[0] + (e - s);
            result.Add(SubCurve(cuts[cuts.Count - 1], wrapEnd));
            return result;
        }

        /// <summary>
        /// Offset copies. A positive distance goes to the right of the direction of travel (about
        /// the curve's normal): outward for a circle, an arc and a counter-clockwise polyline.
        /// </summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist) => throw Error(Runtime.ErrorStatus.NotApplicable);

        public virtual void ReverseCurve() => throw Error(Runtime.ErrorStatus.NotApplicable);

        public override Extents3d GeometricExtents
        {
            get
            {
                var pieces = IntersectionPieces(false);
                if (pieces == null || pieces.Count == 0)
                {
                    var p = StartPoint;
                    return new Extents3d(p, p);
                }
                V3 lo = new V3(double.MaxValue, double.MaxValue, double.MaxValue), hi = -lo;
                foreach (var pc in pieces) pc.AddExtents(ref lo, ref hi);
                return new Extents3d(lo.P, hi.P);
            }
        }

        /// <summary>Pieces standing for a smooth curve: chords between evenly spaced parameters.</summary>
        internal List<Piece> Chords(double a, double b, int n)
        {
            var list = new List<Piece>(n);
            for (int i = 0; i < n; i++) list.Add(Piece.Chord(this, a + (b - a) * i / n, a + (b - a) * (i + 1) / n));
            return list;
        }
    }
}
