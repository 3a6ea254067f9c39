// Stand-in support for AutoCAD's curve entities (Autodesk.AutoCAD.DatabaseServices): the plain
// vector arithmetic, object coordinate systems and line/arc pieces that the curve classes share
// for intersections, closest points, extents and offsets. Not part of the API.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A 3d vector or point in plain doubles.</summary>
    internal readonly struct V3
    {
        public readonly double X, Y, Z;
        public V3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static V3 Of(Point3d p) => new V3(p.X, p.Y, p.Z);
        public static V3 Of(Vector3d v) => new V3(v.X, v.Y, v.Z);
        public Point3d P => new Point3d(X, Y, Z);
        public Vector3d V => new Vector3d(X, Y, Z);
        public static readonly V3 Zero = new V3(0, 0, 0), UnitX = new V3(1, 0, 0), UnitY = new V3(0, 1, 0), UnitZ = new V3(0, 0, 1);
        public static V3 operator +(V3 a, V3 b) => new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3 operator -(V3 a, V3 b) => new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3 operator -(V3 a) => new V3(-a.X, -a.Y, -a.Z);
        public static V3 operator *(V3 a, double d) => new V3(a.X * d, a.Y * d, a.Z * d);
        public static V3 operator *(double d, V3 a) => new V3(a.X * d, a.Y * d, a.Z * d);
        public static V3 operator /(V3 a, double d) => new V3(a.X / d, a.Y / d, a.Z / d);
        public double Dot(V3 b) => X * b.X + Y * b.Y + Z * b.Z;
        public V3 Cross(V3 b) => new V3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double MaxAbs => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));
        public V3 Unit { get { double l = Length; return l == 0 ? this : this / l; } }
        public double Dist(V3 b) => (this - b).Length;
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
    }

    internal static class CurveMath
    {
        public const double TwoPi = 2 * Math.PI;

        /// <summary>Length tolerance near a point: the global point tolerance, or 1e-9 relative.</summary>
        public static double Tol(V3 p) => Math.Max(Tolerance.Global.EqualPoint, 1e-9 * (1 + p.MaxAbs));
        public static double Tol(double scale) => Math.Max(Tolerance.Global.EqualPoint, 1e-9 * (1 + Math.Abs(scale)));

        /// <summary>An angle brought into [0, 2π).</summary>
        public static double Norm(double a)
        {
            a %= TwoPi;
            if (a < 0) a += TwoPi;
            return a >= TwoPi ? 0 : a;
        }

        /// <summary>An angle brought into (-π, π].</summary>
        public static double Signed(double a)
        {
            a = Norm(a);
            return a > Math.PI ? a - TwoPi : a;
        }

        /// <summary>The x and y axes of the object coordinate system of a normal (the arbitrary axis rule).</summary>
        public static void Ocs(V3 n, out V3 ax, out V3 ay)
        {
            n = n.Unit;
            ax = (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? V3.UnitY.Cross(n) : V3.UnitZ.Cross(n)).Unit;
            ay = n.Cross(ax).Unit;
        }

        /// <summary>A WCS point from OCS coordinates.</summary>
        public static V3 FromOcs(V3 n, double x, double y, double z)
        {
            Ocs(n, out var ax, out var ay);
            return ax * x + ay * y + n.Unit * z;
        }

        /// <summary>The OCS angle of a direction seen about a normal.</summary>
        public static double OcsAngle(V3 n, V3 dir)
        {
            Ocs(n, out var ax, out var ay);
            return Norm(Math.Atan2(dir.Dot(ay), dir.Dot(ax)));
        }

        public static V3 TP(Matrix3d m, V3 p) => Of(p.P.TransformBy(m));
        public static V3 TV(Matrix3d m, V3 v) => Of(v.V.TransformBy(m));
        private static V3 Of(Point3d p) => V3.Of(p);
        private static V3 Of(Vector3d v) => V3.Of(v);

        /// <summary>Whether a transform reverses orientation (negative determinant).</summary>
        public static bool Reverses(Matrix3d m) => TV(m, V3.UnitX).Cross(TV(m, V3.UnitY)).Dot(TV(m, V3.UnitZ)) < 0;

        public static string F(double d)
        {
            d = Math.Round(d, 6) + 0.0;
            return d.ToString("0.######", CultureInfo.InvariantCulture);
        }

        public static string F(V3 p) => "(" + F(p.X) + "," + F(p.Y) + "," + F(p.Z) + ")";
        public static string Deg(double rad) => F(rad * 180 / Math.PI);

        /// <summary>Copies layer, colour and linetype from one entity to a new one.</summary>
        public static T Props<T>(Entity from, T to) where T : Entity
        {
            to.Layer = from.Layer;
            to.Color = from.Color;
            to.Linetype = from.Linetype;
            return to;
        }

        public static Runtime.Exception Error(Runtime.ErrorStatus s) => new Runtime.Exception(s);

        // 8-point Gauss-Legendre on [-1, 1].
        private static readonly double[] GX = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
        private static readonly double[] GW = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };

        /// <summary>∫ f over [a, b], split into n equal parts of 8-point Gauss-Legendre.</summary>
        public static double Integrate(Func<double, double> f, double a, double b, int n)
        {
            double s = 0, h = (b - a) / n;
            for (int k = 0; k < n; k++)
            {
                double m = a + (k + 0.5) * h;
                for (int i = 0; i < 8; i++) s += GW[i] * f(m + GX[i] * h / 2);
            }
            return s * h / 2;
        }

        /// <summary>The parameter in [a, b] where a monotone arc length g(t) (g(a) = 0) reaches d.</summary>
        public static double InvertLength(Func<double, double> g, Func<double, double> speed, double a, double b, double d)
        {
            double lo = a, hi = b, t = a + (b - a) * 0.5;
            for (int it = 0; it < 100; it++)
            {
                double f = g(t) - d;
                if (Math.Abs(f) < 1e-12 * (1 + Math.Abs(d))) break;
                if (f > 0) hi = t; else lo = t;
                double sp = speed(t), nt = sp > 0 ? t - f / sp : double.NaN;
                t = nt > lo && nt < hi ? nt : (lo + hi) / 2;
                if (hi - lo < 1e-15 * (1 + Math.Abs(b))) break;
            }
            return t;
        }

        /// <summary>Closest parameter on a smooth curve by sampling then Newton on (P - q)·P' = 0.</summary>
        public static double ClosestParam(Func<double, V3> p, Func<double, V3> d, double a, double b, V3 q, int samples)
        {
            double best = a, bestD = double.MaxValue;
            for (int i = 0; i <= samples; i++)
            {
                double t = a + (b - a) * i / samples, dd = p(t).Dist(q);
                if (dd < bestD) { bestD = dd; best = t; }
            }
            double step = (b - a) / samples, lo = Math.Max(a, best - step), hi = Math.Min(b, best + step), x = best;
            for (int it = 0; it < 50; it++)
            {
                V3 r = p(x) - q, t1 = d(x);
                double h = 1e-6 * (hi - lo + 1e-12);
                V3 t2 = (d(Math.Min(hi, x + h)) - d(Math.Max(lo, x - h))) / (Math.Min(hi, x + h) - Math.Max(lo, x - h));
                double f = r.Dot(t1), fp = t1.Dot(t1) + r.Dot(t2);
                if (fp <= 0) break;
                double nx = Math.Max(lo, Math.Min(hi, x - f / fp));
                if (Math.Abs(nx - x) < 1e-15 * (1 + Math.Abs(x))) { x = nx; break; }
                x = nx;
            }
            if (p(x).Dist(q) > bestD) x = best;
            return x;
        }
    }

    /// <summary>
    /// A straight piece (P0→P1, parameter 0..1), a circular arc piece (about C, counter-clockwise
    /// about N from X by Sweep, parameter the angle), or a chord standing for a stretch of a curve
    /// with no simple closed form (owner parameters A0..A1).
    /// </summary>
    internal sealed class Piece
    {
        public const int LineKind = 0, ArcKind = 1, ChordKind = 2;
        public int Kind;
        public V3 P0, P1, C, N, X, Y;
        public double R, Sweep, A0, A1;
        public bool ExtStart, ExtEnd;
        public Curve Owner;
        public int Index;

        public static Piece Line(V3 a, V3 b) => new Piece { Kind = LineKind, P0 = a, P1 = b };

        public static Piece Arc(V3 c, V3 n, V3 x, double r, double sweep)
        {
            n = n.Unit; x = (x - n * x.Dot(n)).Unit;
            return new Piece { Kind = ArcKind, C = c, N = n, X = x, Y = n.Cross(x), R = r, Sweep = sweep };
        }

        public static Piece Chord(Curve owner, double a0, double a1)
            => new Piece { Kind = ChordKind, Owner = owner, A0 = a0, A1 = a1, P0 = V3.Of(owner.GetPointAtParameter(a0)), P1 = V3.Of(owner.GetPointAtParameter(a1)) };

        public bool Extended => ExtStart || ExtEnd;
        public bool IsFullCircle => Kind == ArcKind && (Sweep >= CurveMath.TwoPi - 1e-12 || Extended);

        public V3 ArcPoint(double a) => C + X * (R * Math.Cos(a)) + Y * (R * Math.Sin(a));
        public V3 Start => Kind == ArcKind ? ArcPoint(0) : P0;
        public V3 End => Kind == ArcKind ? ArcPoint(Sweep) : P1;

        /// <summary>Point at the piece's own parameter (chords: the owner's parameter).</summary>
        public V3 Eval(double u)
        {
            switch (Kind)
            {
                case LineKind: return P0 + (P1 - P0) * u;
                case ArcKind: return ArcPoint(u);
                default: return V3.Of(Owner.GetPointAtParameter(u));
            }
        }

        public V3 Deriv(double u)
        {
            switch (Kind)
            {
                case LineKind: return P1 - P0;
                case ArcKind: return X * (-R * Math.Sin(u)) + Y * (R * Math.Cos(u));
                default: return V3.Of(Owner.GetFirstDerivative(u));
            }
        }

        /// <summary>Angle of a point about an arc piece, in [0, 2π).</summary>
        public double AngleOf(V3 p) { var v = p - C; return CurveMath.Norm(Math.Atan2(v.Dot(Y), v.Dot(X))); }

        /// <summary>Whether a line parameter or arc angle lies on the piece (extensions included).</summary>
        public bool Accepts(double u, double tolLen)
        {
            if (Kind == ArcKind)
            {
                if (IsFullCircle) return true;
                double e = tolLen / Math.Max(R, 1e-300);
                return u <= Sweep + e || u >= CurveMath.TwoPi - e;
            }
            double len = Math.Max((P1 - P0).Length, 1e-300), et = tolLen / len;
            return (ExtStart || u >= -et) && (ExtEnd || u <= 1 + et);
        }

        /// <summary>Bounding box corners, infinite where extended.</summary>
        public void Box(out V3 lo, out V3 hi)
        {
            if (Kind == ArcKind)
            {
                lo = C - new V3(R, R, R); hi = C + new V3(R, R, R);
                return;
            }
            if (Extended) { lo = new V3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity); hi = -lo; return; }
            lo = new V3(Math.Min(P0.X, P1.X), Math.Min(P0.Y, P1.Y), Math.Min(P0.Z, P1.Z));
            hi = new V3(Math.Max(P0.X, P1.X), Math.Max(P0.Y, P1.Y), Math.Max(P0.Z, P1.Z));
            if (Kind == ChordKind)
            {
                // A chord stands for a slightly bowed stretch; widen its box by a share of its length.
                double s = (P1 - P0).Length * 0.25 + 1e-9;
                lo = lo - new V3(s, s, s); hi = hi + new V3(s, s, s);
            }
        }

        /// <summary>Exact extents of the piece (not extended).</summary>
        public void AddExtents(ref V3 lo, ref V3 hi)
        {
            Grow(ref lo, ref hi, Start); Grow(ref lo, ref hi, End);
            if (Kind != ArcKind) return;
            for (int k = 0; k < 3; k++)
            {
                double a = Math.Atan2(Y[k], X[k]);
                if (Math.Abs(X[k]) < 1e-300 && Math.Abs(Y[k]) < 1e-300) continue;
                for (int s = 0; s < 2; s++)
                {
                    double u = CurveMath.Norm(a + s * Math.PI);
                    if (u <= Sweep) Grow(ref lo, ref hi, ArcPoint(u));
                }
            }
        }

        public static void Grow(ref V3 lo, ref V3 hi, V3 p)
        {
            lo = new V3(Math.Min(lo.X, p.X), Math.Min(lo.Y, p.Y), Math.Min(lo.Z, p.Z));
            hi = new V3(Math.Max(hi.X, p.X), Math.Max(hi.Y, p.Y), Math.Max(hi.Z, p.Z));
        }

        /// <summary>The closest point of a line or arc piece to q, with its piece parameter.</summary>
        public V3 Closest(V3 q, out double u)
        {
            if (Kind == ArcKind)
            {
                var v = q - C;
                v = v - N * v.Dot(N);
                if (v.Length < 1e-300) { u = 0; return Start; }
                u = CurveMath.Norm(Math.Atan2(v.Dot(Y), v.Dot(X)));
                if (IsFullCircle || u <= Sweep) return ArcPoint(u);
                V3 s = Start, e = End;
                if (q.Dist(s) <= q.Dist(e)) { u = 0; return s; }
                u = Sweep; return e;
            }
            var d = P1 - P0;
            double dd = d.Dot(d);
            u = dd == 0 ? 0 : (q - P0).Dot(d) / dd;
            if (u < 0 && !ExtStart) u = 0;
            if (u > 1 && !ExtEnd) u = 1;
            return P0 + d * u;
        }
    }

    /// <summary>Intersections between pieces, in closed form for lines and circles.</summary>
    internal static class Intersections
    {
        public static void Find(List<Piece> a, List<Piece> b, List<V3> result)
        {
            var boxes = new List<(V3 lo, V3 hi)>(b.Count);
            foreach (var pb in b) { pb.Box(out var lo, out var hi); boxes.Add((lo, hi)); }
            foreach (var pa in a)
            {
                pa.Box(out var alo, out var ahi);
                for (int j = 0; j < b.Count; j++)
                {
                    var (blo, bhi) = boxes[j];
                    double slack = CurveMath.Tol(Math.Max(alo.MaxAbs, ahi.MaxAbs));
                    if (alo.X > bhi.X + slack || blo.X > ahi.X + slack || alo.Y > bhi.Y + slack || blo.Y > ahi.Y + slack || alo.Z > bhi.Z + slack || blo.Z > ahi.Z + slack) continue;
                    Pair(pa, b[j], result);
                }
            }
        }

        private static void Add(List<V3> result, V3 p)
        {
            double tol = CurveMath.Tol(p);
            foreach (var q in result) if (q.Dist(p) <= tol) return;
            result.Add(p);
        }

        private static void Pair(Piece a, Piece b, List<V3> result)
        {
            var hits = new List<(V3 p, double ua, double ub)>();
            bool la = a.Kind != Piece.ArcKind, lb = b.Kind != Piece.ArcKind;
            if (la && lb) LineLine(a, b, hits);
            else if (la) foreach (var h in LineCircle(a, b)) hits.Add(h);
            else if (lb) foreach (var h in LineCircle(b, a)) hits.Add((h.p, h.ub, h.ua));
            else CircleCircle(a, b, hits);
            foreach (var (p, ua, ub) in hits)
            {
                double tol = CurveMath.Tol(p);
                if (!a.Accepts(ua, tol) || !b.Accepts(ub, tol)) continue;
                if (a.Kind == Piece.ChordKind || b.Kind == Piece.ChordKind)
                {
                    if (Refine(a, b, ua, ub, out var q)) Add(result, q);
                }
                else Add(result, p);
            }
        }

        // Parameters of a chord hit are first turned into the owner's parameter, then Newton
        // settles both pieces on the exact curves.
        private static bool Refine(Piece a, Piece b, double ua, double ub, out V3 q)
        {
            double s = a.Kind == Piece.ChordKind ? a.A0 + ua * (a.A1 - a.A0) : ua;
            double t = b.Kind == Piece.ChordKind ? b.A0 + ub * (b.A1 - b.A0) : ub;
            double scale = Math.Max((a.P1 - a.P0).Length, (b.P1 - b.P0).Length) + (a.Kind == Piece.ArcKind ? a.R : 0) + (b.Kind == Piece.ArcKind ? b.R : 0);
            V3 start = a.Eval(s);
            for (int it = 0; it < 30; it++)
            {
                V3 f = a.Eval(s) - b.Eval(t), da = a.Deriv(s), db = -b.Deriv(t);
                if (f.Length <= 1e-13 * (1 + start.MaxAbs)) break;
                double m11 = da.Dot(da), m12 = da.Dot(db), m22 = db.Dot(db), r1 = -da.Dot(f), r2 = -db.Dot(f);
                double det = m11 * m22 - m12 * m12;
                if (Math.Abs(det) < 1e-30 * (m11 * m22 + 1e-300)) break;
                s += (r1 * m22 - r2 * m12) / det;
                t += (m11 * r2 - m12 * r1) / det;
            }
            q = a.Eval(s);
            if (q.Dist(b.Eval(t)) > CurveMath.Tol(q) * 100 || q.Dist(start) > scale + 1e-9) { q = start; return true; }
            if (a.Kind == Piece.ChordKind && !InOwner(a, s)) return false;
            if (b.Kind == Piece.ChordKind && !InOwner(b, t)) return false;
            return true;
        }

        private static bool InOwner(Piece p, double s)
        {
            double lo = p.Owner.StartParam, hi = p.Owner.EndParam, e = 1e-9 * (1 + Math.Abs(hi - lo));
            return s >= lo - e && s <= hi + e;
        }

        private static void LineLine(Piece a, Piece b, List<(V3, double, double)> hits)
        {
            V3 d1 = a.P1 - a.P0, d2 = b.P1 - b.P0, w = a.P0 - b.P0;
            V3 n = d1.Cross(d2);
            if (n.Length <= 1e-12 * d1.Length * d2.Length) return; // parallel or collinear: no single point
            double aa = d1.Dot(d1), bb = d1.Dot(d2), cc = d2.Dot(d2), dd = d1.Dot(w), ee = d2.Dot(w);
            double den = aa * cc - bb * bb;
            double s = (bb * ee - cc * dd) / den, t = (aa * ee - bb * dd) / den;
            V3 p = a.P0 + d1 * s, q = b.P0 + d2 * t;
            if (p.Dist(q) > CurveMath.Tol(p)) return;
            hits.Add(((p + q) / 2, s, t));
        }

        /// <summary>Line (as an infinite carrier) with a circle: points, line parameter, angle.</summary>
        private static IEnumerable<(V3 p, double ua, double ub)> LineCircle(Piece l, Piece c)
        {
            V3 d = l.P1 - l.P0;
            double dl = d.Length;
            if (dl == 0) yield break;
            double tol = CurveMath.Tol(c.C + new V3(c.R, c.R, c.R));
            double den = d.Dot(c.N);
            if (Math.Abs(den) <= 1e-12 * dl)
            {
                double off = (l.P0 - c.C).Dot(c.N);
                if (Math.Abs(off) > tol) yield break;
                V3 p = l.P0 - c.N * off - c.C;
                double px = p.Dot(c.X), py = p.Dot(c.Y), dx = d.Dot(c.X), dy = d.Dot(c.Y);
                double a2 = dx * dx + dy * dy, tm = -(px * dx + py * dy) / a2;
                double hx = px + tm * dx, hy = py + tm * dy, h = Math.Sqrt(hx * hx + hy * hy);
                if (h > c.R + tol) yield break;
                if (Math.Abs(h - c.R) <= tol)
                {
                    V3 q = l.P0 + d * tm;
                    yield return (q, tm, c.AngleOf(q));
                    yield break;
                }
                double dt = Math.Sqrt(c.R * c.R - h * h) / Math.Sqrt(a2);
                foreach (double t in new[] { tm - dt, tm + dt })
                {
                    V3 q = l.P0 + d * t;
                    yield return (q, t, c.AngleOf(q));
                }
            }
            else
            {
                double t = (c.C - l.P0).Dot(c.N) / den;
                V3 q = l.P0 + d * t;
                if (Math.Abs(q.Dist(c.C) - c.R) <= tol) yield return (q, t, c.AngleOf(q));
            }
        }

        private static void CircleCircle(Piece a, Piece b, List<(V3, double, double)> hits)
        {
            double tol = CurveMath.Tol(a.C + new V3(a.R, a.R, a.R));
            V3 axis = a.N.Cross(b.N);
            if (axis.Length <= 1e-12)
            {
                if (Math.Abs((b.C - a.C).Dot(a.N)) > tol) return;
                V3 dc = b.C - a.C;
                dc = dc - a.N * dc.Dot(a.N);
                double D = dc.Length;
                if (D <= tol) return; // concentric or coincident: no single points
                if (D > a.R + b.R + tol || D < Math.Abs(a.R - b.R) - tol) return;
                V3 e = dc / D, f = a.N.Cross(e);
                double x = (D * D + a.R * a.R - b.R * b.R) / (2 * D), h2 = a.R * a.R - x * x;
                if (Math.Abs(D - (a.R + b.R)) <= tol || Math.Abs(D - Math.Abs(a.R - b.R)) <= tol || h2 <= 0)
                {
                    V3 q = a.C + e * Math.Max(-a.R, Math.Min(a.R, x));
                    hits.Add((q, a.AngleOf(q), b.AngleOf(q)));
                    return;
                }
                double h = Math.Sqrt(h2);
                foreach (double s in new[] { -h, h })
                {
                    V3 q = a.C + e * x + f * s;
                    hits.Add((q, a.AngleOf(q), b.AngleOf(q)));
                }
                return;
            }
            // Planes meet in a line; cut circle a with it and keep the points on circle b.
            double d1 = a.N.Dot(a.C), d2 = b.N.Dot(b.C);
            V3 p0 = (b.N.Cross(axis) * d1 + axis.Cross(a.N) * d2) / axis.Dot(axis);
            var line = Piece.Line(p0, p0 + axis.Unit);
            foreach (var (q, _, ang) in LineCircle(line, a))
                if (Math.Abs(q.Dist(b.C) - b.R) <= tol) hits.Add((q, ang, b.AngleOf(q)));
        }
    }
}
