// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Spline, made from fit points: a
// piecewise cubic through every fit point (a natural cubic spline over chord-length parameters,
// evaluated exactly). Its parameter runs from 0 to the summed chord length. Length is integrated;
// intersections go through fine chords settled by Newton.
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Spline : Curve
    {
        private List<V3> fit = new List<V3>();
        private double[] knots = new double[0], spanLen = new double[0];
        private V3[] pts = new V3[0], m = new V3[0];
        private int degree = 3;
        private double fitTolerance;

        public Spline() { }

        /// <summary>
        /// The order argument is ignored, so the degree is always 3. fitTolerance is only stored,
        /// so the curve always passes through every fit point. AutoCAD builds a spline of the given
        /// order, and with a positive fit tolerance its curve only needs to come within that
        /// distance of the fit points.
        /// </summary>
        public Spline(Point3dCollection fitPoints, int order, double fitTolerance)
        {
            foreach (Point3d p in fitPoints) fit.Add(V3.Of(p));
            degree = 3;
            this.fitTolerance = fitTolerance;
            Build();
        }

        protected override void CopyDeep()
        {
            base.CopyDeep();
            fit = new List<V3>(fit);
        }

        public int NumFitPoints => fit.Count;
        public Point3d GetFitPointAt(int index)
        {
            if (index < 0 || index >= fit.Count) throw Error(Runtime.ErrorStatus.InvalidIndex);
            return fit[index].P;
        }
        public void SetFitPointAt(int index, Point3d point)
        {
            if (index < 0 || index >= fit.Count) throw Error(Runtime.ErrorStatus.InvalidIndex);
            fit[index] = V3.Of(point);
            Build();
        }
        public bool HasFitData => fit.Count > 0;
        public int Degree => degree;
        public double FitTolerance => fitTolerance;

        /// <summary>Chord-length knots and the second derivatives of the natural cubic through the fit points.</summary>
        private void Build()
        {
            var p = new List<V3>();
            foreach (var v in fit) if (p.Count == 0 || p[p.Count - 1].Dist(v) > 0) p.Add(v);
            int n = p.Count;
            pts = p.ToArray();
            knots = new double[n];
            for (int i = 1; i < n; i++) knots[i] = knots[i - 1] + pts[i].Dist(pts[i - 1]);
            m = new V3[n];
            if (n > 2)
            {
                // Thomas algorithm on h[i-1] M[i-1] + 2(h[i-1]+h[i]) M[i] + h[i] M[i+1] = 6(slope[i] - slope[i-1]), M[0] = M[n-1] = 0.
                var c = new double[n];
                var r = new V3[n];
                for (int i = 1; i < n - 1; i++)
                {
                    double h0 = knots[i] - knots[i - 1], h1 = knots[i + 1] - knots[i];
                    V3 rhs = ((pts[i + 1] - pts[i]) / h1 - (pts[i] - pts[i - 1]) / h0) * 6;
                    double diag = 2 * (h0 + h1) - (i > 1 ? h0 * c[i - 1] : 0);
                    c[i] = h1 / diag;
                    r[i] = (rhs - (i > 1 ? r[i - 1] * h0 : V3.Zero)) / diag;
                }
                for (int i = n - 2; i >= 1; i--) m[i] = r[i] - (i < n - 2 ? m[i + 1] * c[i] : V3.Zero);
            }
            spanLen = new double[Math.Max(0, n - 1)];
            for (int i = 0; i + 1 < n; i++) spanLen[i] = SpanArc(i, knots[i], knots[i + 1]);
        }

        private int Spans => Math.Max(0, pts.Length - 1);

        private int SpanOf(double t)
        {
            int lo = 0, hi = Spans - 1;
            while (lo < hi) { int mid = (lo + hi + 1) / 2; if (knots[mid] <= t) lo = mid; else hi = mid - 1; }
            return lo;
        }

        private V3 Eval(double t)
        {
            if (Spans == 0) return pts.Length > 0 ? pts[0] : V3.Zero;
            int i = SpanOf(t);
            double h = knots[i + 1] - knots[i], a = (knots[i + 1] - t) / h, b = 1 - a;
            return pts[i] * a + pts[i + 1] * b + (m[i] * (a * a * a - a) + m[i + 1] * (b * b * b - b)) * (h * h / 6);
        }

        private V3 Deriv(double t)
        {
            if (Spans == 0) return V3.Zero;
            int i = SpanOf(t);
            double h = knots[i + 1] - knots[i], a = (knots[i + 1] - t) / h, b = 1 - a;
            return (pts[i + 1] - pts[i]) / h + (m[i + 1] * (3 * b * b - 1) - m[i] * (3 * a * a - 1)) * (h / 6);
        }

        private double Speed(double t) => Deriv(t).Length;
        private double SpanArc(int i, double a, double b) => b <= a ? 0 : Integrate(Speed, a, b, 2);

        private double ArcTo(double t)
        {
            if (Spans == 0) return 0;
            int i = SpanOf(t);
            double s = 0;
            for (int k = 0; k < i; k++) s += spanLen[k];
            return s + SpanArc(i, knots[i], t);
        }

        public override double EndParam => knots.Length == 0 ? 0 : knots[knots.Length - 1];
        internal override bool IsClosedCore => fit.Count > 2 && fit[0].Dist(fit[fit.Count - 1]) <= Tol(fit[0]);

        public override Point3d GetPointAtParameter(double value) => Eval(ClampParam(value)).P;
        public override Vector3d GetFirstDerivative(double value) => Deriv(ClampParam(value)).V;
        public override double GetDistanceAtParameter(double value) => ArcTo(ClampParam(value));

        public override double GetParameterAtDistance(double dist)
        {
            dist = CheckDist(dist);
            if (Spans == 0) return 0;
            int i = 0;
            while (i < Spans - 1 && dist > spanLen[i]) { dist -= spanLen[i]; i++; }
            int span = i;
            return InvertLength(t => SpanArc(span, knots[span], t), Speed, knots[i], knots[i + 1], Math.Min(dist, spanLen[i]));
        }

        internal override double ClosestParam(V3 q, bool extend, out V3 point)
        {
            if (Spans == 0) { point = Eval(0); return 0; }
            double t = CurveMath.ClosestParam(Eval, Deriv, 0, EndParam, q, 8 * Spans);
            point = Eval(t);
            return t;
        }

        /// <summary>The normal of the fit points' plane when they all lie in one.</summary>
        internal override V3? PlaneNormal
        {
            get
            {
                V3 n = V3.Zero;
                for (int i = 0; i < pts.Length; i++) { V3 a = pts[i], b = pts[(i + 1) % pts.Length]; n = n + new V3((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y)); }
                if (n.Length == 0) { if (pts.Length < 2 || Math.Abs(pts[0].Z - pts[pts.Length - 1].Z) > 0) return null; n = V3.UnitZ; }
                n = n.Unit;
                foreach (var p in pts) if (Math.Abs((p - pts[0]).Dot(n)) > Tol(p)) return null;
                return n;
            }
        }

        internal override Curve SubCurve(double a, double b)
        {
            var list = new List<V3> { Eval(a) };
            double end = EndParam, e = 1e-9 * (1 + end);
            for (int i = 0; i < knots.Length; i++) if (knots[i] > a + e && knots[i] < Math.Min(b, end) - e) list.Add(pts[i]);
            if (b > end + e)
            {
                for (int i = 1; i < knots.Length; i++) if (knots[i] < b - end - e) list.Add(pts[i]);
                b -= end;
            }
            list.Add(Eval(Math.Min(b, end)));
            var c = (Spline)Clone();
            c.fit = list;
            c.Build();
            return c;
        }

        internal override List<Piece> IntersectionPieces(bool extend)
        {
            var list = new List<Piece>();
            for (int i = 0; i < Spans; i++) list.AddRange(Chords(knots[i], knots[i + 1], 16));
            return list;
        }

        /// <summary>Exact extents: span ends and the roots of each coordinate's quadratic derivative.</summary>
        public override Extents3d GeometricExtents
        {
            get
            {
                if (pts.Length == 0) throw Error(Runtime.ErrorStatus.InvalidExtents);
                V3 lo = pts[0], hi = pts[0];
                for (int i = 0; i < Spans; i++)
                {
                    Piece.Grow(ref lo, ref hi, pts[i + 1]);
                    double h = knots[i + 1] - knots[i];
                    for (int k = 0; k < 3; k++)
                    {
                        double m0 = m[i][k], m1 = m[i + 1][k];
                        double qa = 3 * (m1 - m0) * h / 6, qb = m0 * h, qc = (pts[i + 1][k] - pts[i][k]) / h + h / 6 * (-2 * m0 - m1);
                        foreach (double b in QuadRoots(qa, qb, qc))
                            if (b > 0 && b < 1) Piece.Grow(ref lo, ref hi, Eval(knots[i] + b * h));
                    }
                }
                return new Extents3d(lo.P, hi.P);
            }
        }

        private static IEnumerable<double> QuadRoots(double a, double b, double c)
        {
            if (Math.Abs(a) < 1e-300) { if (b != 0) yield return -c / b; yield break; }
            double disc = b * b - 4 * a * c;
            if (disc < 0) yield break;
            double s = Math.Sqrt(disc);
            yield return (-b - s) / (2 * a);
            yield return (-b + s) / (2 * a);
        }

        /// <summary>The area the curve encloses, closed by the chord from its end to its start.</summary>
        public override double Area
        {
            get
            {
                V3 sum = V3.Zero;
                for (int i = 0; i < Spans; i++)
                {
                    double a = knots[i], b = knots[i + 1];
                    double x = Integrate(t => Eval(t).Cross(Deriv(t)).X, a, b, 1), y = Integrate(t => Eval(t).Cross(Deriv(t)).Y, a, b, 1), z = Integrate(t => Eval(t).Cross(Deriv(t)).Z, a, b, 1);
                    sum = sum + new V3(x, y, z);
                }
                if (pts.Length > 1) sum = sum + pts[pts.Length - 1].Cross(pts[0]);
                return sum.Length / 2;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (int i = 0; i < fit.Count; i++) fit[i] = TP(transform, fit[i]);
            Build();
        }

        public override void ReverseCurve() { fit.Reverse(); Build(); }

        public override void GetStretchPoints(Point3dCollection stretchPoints) { foreach (var p in fit) stretchPoints.Add(p.P); }

        /// <summary>Up to eight fit points are listed; a longer spline shows its first and last.</summary>
        internal override string ListGeometry
        {
            get
            {
                var sb = new StringBuilder().Append(fit.Count).Append(" fit points:");
                for (int i = 0; i < fit.Count; i++)
                    if (fit.Count <= 8 || i == 0 || i == fit.Count - 1) sb.Append(i > 0 && fit.Count > 8 ? " ... " : " ").Append(F(fit[i]));
                return sb.Append(" length ").Append(F(ArcTo(EndParam))).ToString();
            }
        }
    }
}
