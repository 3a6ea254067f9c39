// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Polyline (the lightweight polyline):
// 2d vertices in the object coordinate system of its normal, at an elevation, joined by straight
// or arc segments (bulge = tan of a quarter of the arc's signed sweep), open or closed. Its
// parameter is the vertex index plus the fraction along the segment that starts there.
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Polyline : Curve
    {
        private struct Vtx { public double X, Y, Bulge, StartWidth, EndWidth; }

        /// <summary>A segment in OCS coordinates: straight, or an arc about (Cx, Cy) from angle A0 by the signed Theta.</summary>
        private struct Seg
        {
            public double X0, Y0, X1, Y1, Cx, Cy, R, A0, Theta, Len;
            public bool IsArc;
            public void Point(double f, out double x, out double y)
            {
                if (!IsArc) { x = X0 + (X1 - X0) * f; y = Y0 + (Y1 - Y0) * f; return; }
                double a = A0 + Theta * f;
                x = Cx + R * Math.Cos(a); y = Cy + R * Math.Sin(a);
            }
            public void Deriv(double f, out double x, out double y)
            {
                if (!IsArc) { x = X1 - X0; y = Y1 - Y0; return; }
                double a = A0 + Theta * f;
                x = -R * Theta * Math.Sin(a); y = R * Theta * Math.Cos(a);
            }
        }

        private List<Vtx> verts = new List<Vtx>();
        private bool closed;
        private V3 normal = V3.UnitZ;
        private double elevation;

        public Polyline() { }
        public Polyline(int vertices) { verts = new List<Vtx>(Math.Max(0, vertices)); }

        protected override void CopyDeep()
        {
            base.CopyDeep();
            verts = new List<Vtx>(verts);
        }

        public new bool Closed { get => closed; set => closed = value; }
        internal override bool IsClosedCore => closed;
        public int NumberOfVertices => verts.Count;
        public double Elevation { get => elevation; set => elevation = value; }
        public Vector3d Normal { get => normal.V; set => normal = V3.Of(value).Unit; }
        public double Thickness { get; set; }
        public bool Plinegen { get; set; }

        /// <summary>
        /// The getter returns the first vertex's start width without checking that every vertex has
        /// the same widths, and 0 when there are no vertices. AutoCAD's ConstantWidth getter throws
        /// when the widths are not all the same.
        /// </summary>
        public double ConstantWidth
        {
            get => verts.Count == 0 ? 0 : verts[0].StartWidth;
            set { for (int i = 0; i < verts.Count; i++) { var v = verts[i]; v.StartWidth = v.EndWidth = value; verts[i] = v; } }
        }

        public bool HasBulges { get { foreach (var v in verts) if (v.Bulge != 0) return true; return false; } }
        public bool IsOnlyLines => !HasBulges;

        private void CheckIndex(int index, int count) { if (index < 0 || index >= count) throw Error(Runtime.ErrorStatus.InvalidIndex); }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            if (index < 0 || index > verts.Count) throw Error(Runtime.ErrorStatus.InvalidIndex);
            verts.Insert(index, new Vtx { X = pt.X, Y = pt.Y, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        public void RemoveVertexAt(int index) { CheckIndex(index, verts.Count); verts.RemoveAt(index); }

        public Point2d GetPoint2dAt(int index) { CheckIndex(index, verts.Count); return new Point2d(verts[index].X, verts[index].Y); }
        public Point3d GetPoint3dAt(int index) { CheckIndex(index, verts.Count); return W(verts[index].X, verts[index].Y).P; }

        public void SetPointAt(int index, Point2d pt) { CheckIndex(index, verts.Count); var v = verts[index]; v.X = pt.X; v.Y = pt.Y; verts[index] = v; }
        public double GetBulgeAt(int index) { CheckIndex(index, verts.Count); return verts[index].Bulge; }
        public void SetBulgeAt(int index, double bulge) { CheckIndex(index, verts.Count); var v = verts[index]; v.Bulge = bulge; verts[index] = v; }
        public double GetStartWidthAt(int index) { CheckIndex(index, verts.Count); return verts[index].StartWidth; }
        public double GetEndWidthAt(int index) { CheckIndex(index, verts.Count); return verts[index].EndWidth; }
        public void SetStartWidthAt(int index, double width) { CheckIndex(index, verts.Count); var v = verts[index]; v.StartWidth = width; verts[index] = v; }
        public void SetEndWidthAt(int index, double width) { CheckIndex(index, verts.Count); var v = verts[index]; v.EndWidth = width; verts[index] = v; }

        private int SegCount => verts.Count < 2 ? 0 : closed ? verts.Count : verts.Count - 1;

        private V3 W(double x, double y) => FromOcs(normal, x, y, elevation);
        private V3 WV(double x, double y) { Ocs(normal, out var ax, out var ay); return ax * x + ay * y; }

        private Seg GetSeg(int i)
        {
            var a = verts[i];
            var b = verts[(i + 1) % verts.Count];
            var s = new Seg { X0 = a.X, Y0 = a.Y, X1 = b.X, Y1 = b.Y };
            double dx = b.X - a.X, dy = b.Y - a.Y, L = Math.Sqrt(dx * dx + dy * dy), bu = a.Bulge;
            s.Len = L;
            if (Math.Abs(bu) < 1e-12 || L == 0) return s;
            s.IsArc = true;
            s.Theta = 4 * Math.Atan(bu);
            s.R = L * (1 + bu * bu) / (4 * Math.Abs(bu));
            double k = L * (1 - bu * bu) / (4 * bu) / L;
            s.Cx = (a.X + b.X) / 2 - dy * k;
            s.Cy = (a.Y + b.Y) / 2 + dx * k;
            s.A0 = Math.Atan2(a.Y - s.Cy, a.X - s.Cx);
            s.Len = s.R * Math.Abs(s.Theta);
            return s;
        }

        private Piece SegPiece(Seg s)
        {
            if (!s.IsArc) return Piece.Line(W(s.X0, s.Y0), W(s.X1, s.Y1));
            return Piece.Arc(W(s.Cx, s.Cy), s.Theta > 0 ? normal : -normal, WV(s.X0 - s.Cx, s.Y0 - s.Cy), s.R, Math.Abs(s.Theta));
        }

        public SegmentType GetSegmentType(int index)
        {
            if (verts.Count == 0) return SegmentType.Empty;
            CheckIndex(index, verts.Count);
            if (verts.Count == 1 || (!closed && index == verts.Count - 1)) return SegmentType.Point;
            var s = GetSeg(index);
            if (s.Len <= Tolerance.Global.EqualPoint) return SegmentType.Coincident;
            return s.IsArc ? SegmentType.Arc : SegmentType.Line;
        }

        /// <summary>The arc segment starting at a vertex, running from that vertex to the next.</summary>
        public CircularArc3d GetArcSegmentAt(int index)
        {
            CheckIndex(index, SegCount);
            var s = GetSeg(index);
            if (!s.IsArc) throw Error(Runtime.ErrorStatus.WrongObjectType);
            var p = SegPiece(s);
            return new CircularArc3d(p.C.P, p.N.V, p.X.V, p.R, 0, p.Sweep);
        }

        public double Length { get { double l = 0; for (int i = 0; i < SegCount; i++) l += GetSeg(i).Len; return l; } }

        public override double EndParam => SegCount;

        private void Locate(double p, out int i, out double f)
        {
            p = ClampParam(p);
            i = Math.Min((int)Math.Floor(p), SegCount - 1);
            f = p - i;
        }

        public override Point3d GetPointAtParameter(double value)
        {
            if (verts.Count == 0) throw Error(Runtime.ErrorStatus.InvalidInput);
            if (SegCount == 0) { ClampParam(value); return GetPoint3dAt(0); }
            Locate(value, out int i, out double f);
            GetSeg(i).Point(f, out double x, out double y);
            return W(x, y).P;
        }

        public override Vector3d GetFirstDerivative(double value)
        {
            if (SegCount == 0) throw Error(Runtime.ErrorStatus.InvalidInput);
            Locate(value, out int i, out double f);
            GetSeg(i).Deriv(f, out double x, out double y);
            return WV(x, y).V;
        }

        public override double GetDistanceAtParameter(double value)
        {
            if (SegCount == 0) { ClampParam(value); return 0; }
            Locate(value, out int i, out double f);
            double d = 0;
            for (int k = 0; k < i; k++) d += GetSeg(k).Len;
            return d + f * GetSeg(i).Len;
        }

        public override double GetParameterAtDistance(double dist)
        {
            dist = CheckDist(dist);
            for (int k = 0; k < SegCount; k++)
            {
                double l = GetSeg(k).Len;
                if (dist <= l || k == SegCount - 1) return k + (l > 0 ? Math.Min(1, dist / l) : 0);
                dist -= l;
            }
            return 0;
        }

        internal override double ClosestParam(V3 q, bool extend, out V3 point)
        {
            if (verts.Count == 0) throw Error(Runtime.ErrorStatus.InvalidInput);
            point = W(verts[0].X, verts[0].Y);
            double best = q.Dist(point), param = 0;
            int n = SegCount;
            for (int i = 0; i < n; i++)
            {
                var s = GetSeg(i);
                if (s.Len == 0) continue;
                var pc = SegPiece(s);
                pc.ExtStart = extend && !closed && i == 0;
                pc.ExtEnd = extend && !closed && i == n - 1;
                var c = pc.Closest(q, out double u);
                double d = c.Dist(q);
                if (d < best || i == 0 && d <= best)
                {
                    best = d; point = c;
                    param = i + (pc.Kind == Piece.ArcKind ? u / pc.Sweep : u);
                }
            }
            return param;
        }

        internal override V3? PlaneNormal => normal;

        internal override List<Piece> IntersectionPieces(bool extend)
        {
            var list = new List<Piece>();
            for (int i = 0; i < SegCount; i++)
            {
                var s = GetSeg(i);
                if (s.Len == 0) continue;
                var p = SegPiece(s);
                p.Index = i;
                list.Add(p);
            }
            if (extend && !closed && list.Count > 0) { list[0].ExtStart = true; list[list.Count - 1].ExtEnd = true; }
            return list;
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                if (verts.Count == 0) throw Error(Runtime.ErrorStatus.InvalidExtents);
                return base.GeometricExtents;
            }
        }

        /// <summary>Enclosed area, arcs included; an open polyline is closed by a straight chord.</summary>
        public override double Area
        {
            get
            {
                int n = verts.Count;
                if (n < 2) return 0;
                double a = 0;
                for (int i = 0; i < n; i++)
                {
                    var p = verts[i]; var q = verts[(i + 1) % n];
                    a += (p.X * q.Y - q.X * p.Y) / 2;
                    if (i < SegCount)
                    {
                        var s = GetSeg(i);
                        if (s.IsArc) a += Math.Sign(s.Theta) * s.R * s.R / 2 * (Math.Abs(s.Theta) - Math.Sin(Math.Abs(s.Theta)));
                    }
                }
                return Math.Abs(a);
            }
        }

        private double SignedArea()
        {
            double a = 0;
            int n = verts.Count;
            for (int i = 0; i < n; i++)
            {
                var p = verts[i]; var q = verts[(i + 1) % n];
                a += (p.X * q.Y - q.X * p.Y) / 2;
                if (i < SegCount) { var s = GetSeg(i); if (s.IsArc) a += Math.Sign(s.Theta) * s.R * s.R / 2 * (Math.Abs(s.Theta) - Math.Sin(Math.Abs(s.Theta))); }
            }
            return a;
        }

        internal override Curve SubCurve(double a, double b)
        {
            var c = (Polyline)Clone();
            c.verts = new List<Vtx>();
            c.closed = false;
            int n = SegCount;
            double eps = 1e-12 * (1 + n);
            double p = a;
            while (p < b - eps)
            {
                int i = (int)Math.Floor(p + eps);
                double segEnd = Math.Min(i + 1, b);
                int si = ((i % n) + n) % n;
                var s = GetSeg(si);
                double f0 = Math.Max(0, p - i), f1 = Math.Min(1, segEnd - i);
                s.Point(f0, out double x, out double y);
                var src = verts[si];
                c.verts.Add(new Vtx { X = x, Y = y, Bulge = s.IsArc ? Math.Tan(s.Theta * (f1 - f0) / 4) : 0, StartWidth = src.StartWidth, EndWidth = src.EndWidth });
                p = segEnd;
            }
            {
                int i = (int)Math.Floor(b);
                double f = b - i;
                if (f <= eps && i > 0) { i--; f = 1; }
                GetSeg(((i % n) + n) % n).Point(Math.Min(1, f), out double x, out double y);
                c.verts.Add(new Vtx { X = x, Y = y });
            }
            return c;
        }

        public override void TransformBy(Matrix3d transform)
        {
            var pts = new List<V3>();
            foreach (var v in verts) pts.Add(TP(transform, W(v.X, v.Y)));
            var n = TV(transform, normal);
            if (n.Length > 0) normal = n.Unit;
            bool flip = Reverses(transform);
            Ocs(normal, out var ax, out var ay);
            if (pts.Count > 0) elevation = pts[0].Dot(normal);
            else elevation = TP(transform, normal * elevation).Dot(normal);
            for (int i = 0; i < verts.Count; i++)
            {
                var v = verts[i];
                v.X = pts[i].Dot(ax); v.Y = pts[i].Dot(ay);
                if (flip) v.Bulge = -v.Bulge;
                verts[i] = v;
            }
        }

        /// <summary>Breaks the polyline into lines and arcs, one per segment of non-zero length.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            for (int i = 0; i < SegCount; i++)
            {
                var s = GetSeg(i);
                if (s.Len == 0) continue;
                if (!s.IsArc)
                {
                    entitySet.Add(Props(this, new Line(W(s.X0, s.Y0).P, W(s.X1, s.Y1).P) { Normal = normal.V }));
                    continue;
                }
                double a0 = Math.Atan2(s.Y0 - s.Cy, s.X0 - s.Cx), a1 = Math.Atan2(s.Y1 - s.Cy, s.X1 - s.Cx);
                var arc = s.Theta > 0 ? new Arc(W(s.Cx, s.Cy).P, normal.V, s.R, a0, a1) : new Arc(W(s.Cx, s.Cy).P, normal.V, s.R, a1, a0);
                entitySet.Add(Props(this, arc));
            }
        }

        /// <summary>The vertices; a closed polyline gives its first vertex again at the end.</summary>
        public override void GetStretchPoints(Point3dCollection stretchPoints)
        {
            foreach (var v in verts) stretchPoints.Add(W(v.X, v.Y).P);
            if (closed && verts.Count > 0) stretchPoints.Add(W(verts[0].X, verts[0].Y).P);
        }

        public override void ReverseCurve()
        {
            int n = verts.Count;
            if (n < 2) return;
            var old = verts;
            verts = new List<Vtx>(n);
            for (int k = 0; k < n; k++)
            {
                int j = n - 1 - k;
                int segBefore = (j - 1 + n) % n; // old segment ending at old vertex j
                var src = old[j];
                var seg = old[segBefore];
                bool exists = closed || j > 0;
                verts.Add(new Vtx { X = src.X, Y = src.Y, Bulge = exists ? -seg.Bulge : 0, StartWidth = exists ? seg.EndWidth : 0, EndWidth = exists ? seg.StartWidth : 0 });
            }
        }

        internal override string ListGeometry
        {
            get
            {
                var sb = new StringBuilder(closed ? "closed" : "open");
                sb.Append(", ").Append(verts.Count).Append(" vertices:");
                foreach (var v in verts)
                {
                    sb.Append(" (").Append(F(v.X)).Append(',').Append(F(v.Y)).Append(')');
                    if (v.Bulge != 0) sb.Append(" bulge ").Append(F(v.Bulge));
                }
                if (elevation != 0) sb.Append(" elevation ").Append(F(elevation));
                sb.Append(" length ").Append(F(Length)).Append(" area ").Append(F(Area));
                return sb.ToString();
            }
        }

        // ----- Offset -----

        /// <summary>An offset segment in OCS: a line (point L, unit direction D) or a circle (C, R, ccw);
        /// S and E are its ends, first as offset, then as trimmed against its neighbours.</summary>
        private sealed class OSeg
        {
            public bool IsArc, Ccw;
            public double Lx, Ly, Dx, Dy, Cx, Cy, R, Sweep;
            public double Sx0, Sy0, Ex0, Ey0, Sx, Sy, Ex, Ey;
            public double Tsx, Tsy, Tex, Tey; // unit tangents of the original segment at its ends
            public double Vx, Vy; // original end vertex
            public bool GapAfter; public double GapBulge;
        }

        /// <summary>
        /// The polyline offset by a distance: positive to the right of the direction of travel
        /// (outward for a counter-clockwise closed polyline). Each segment is moved, neighbours
        /// are extended or trimmed to meet, segments that turn over are dropped, and a corner whose
        /// neighbours no longer meet is rounded about the original vertex.
        /// </summary>
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var result = new DBObjectCollection();
            double d = offsetDist;
            var segs = new List<OSeg>();
            for (int i = 0; i < SegCount; i++)
            {
                var s = GetSeg(i);
                if (s.Len <= 1e-12 * (1 + Math.Abs(s.X0) + Math.Abs(s.Y0))) continue;
                var o = new OSeg { Vx = s.X1, Vy = s.Y1 };
                if (!s.IsArc)
                {
                    double ux = (s.X1 - s.X0) / s.Len, uy = (s.Y1 - s.Y0) / s.Len;
                    o.Dx = ux; o.Dy = uy;
                    o.Lx = s.X0 + uy * d; o.Ly = s.Y0 - ux * d;
                    o.Sx0 = o.Lx; o.Sy0 = o.Ly; o.Ex0 = s.X1 + uy * d; o.Ey0 = s.Y1 - ux * d;
                    o.Tsx = o.Tex = ux; o.Tsy = o.Tey = uy;
                }
                else
                {
                    o.IsArc = true; o.Ccw = s.Theta > 0;
                    o.Cx = s.Cx; o.Cy = s.Cy; o.Sweep = Math.Abs(s.Theta);
                    o.R = o.Ccw ? s.R + d : s.R - d;
                    if (o.R <= 1e-9 * s.R) continue;
                    double k = o.R / s.R;
                    o.Sx0 = s.Cx + (s.X0 - s.Cx) * k; o.Sy0 = s.Cy + (s.Y0 - s.Cy) * k;
                    o.Ex0 = s.Cx + (s.X1 - s.Cx) * k; o.Ey0 = s.Cy + (s.Y1 - s.Cy) * k;
                    s.Deriv(0, out o.Tsx, out o.Tsy); s.Deriv(1, out o.Tex, out o.Tey);
                    double l0 = Math.Sqrt(o.Tsx * o.Tsx + o.Tsy * o.Tsy), l1 = Math.Sqrt(o.Tex * o.Tex + o.Tey * o.Tey);
                    o.Tsx /= l0; o.Tsy /= l0; o.Tex /= l1; o.Tey /= l1;
                }
                segs.Add(o);
            }
            if (segs.Count == 0) return result;
            var original = new List<OSeg>(segs);
            double scale = Math.Abs(d) + 1;
            foreach (var o in segs) scale = Math.Max(scale, Math.Max(Math.Abs(o.Sx0), Math.Abs(o.Sy0)));
            double tiny = 1e-9 * scale;

            for (int round = 0; round <= original.Count; round++)
            {
                int m = segs.Count;
                if (m == 0 || closed && m < 2) return result;
                foreach (var o in segs) { o.Sx = o.Sx0; o.Sy = o.Sy0; o.Ex = o.Ex0; o.Ey = o.Ey0; o.GapAfter = false; o.GapBulge = 0; }
                int joins = closed ? m : m - 1;
                for (int k = 0; k < joins; k++)
                {
                    var A = segs[k]; var B = segs[(k + 1) % m];
                    bool adjacent = Adjacent(original, A, B, closed);
                    double tx = (A.Ex0 + B.Sx0) / 2, ty = (A.Ey0 + B.Sy0) / 2;
                    if (Math.Abs(A.Ex0 - B.Sx0) + Math.Abs(A.Ey0 - B.Sy0) <= tiny) { A.Ex = B.Sx = tx; A.Ey = B.Sy = ty; continue; }
                    var pts = Meet(A, B);
                    double bx = 0, by = 0, bd = double.MaxValue;
                    foreach (var (x, y) in pts)
                    {
                        double dd = (x - tx) * (x - tx) + (y - ty) * (y - ty);
                        if (dd < bd) { bd = dd; bx = x; by = y; }
                    }
                    if (pts.Count > 0)
                    {
                        A.Ex = B.Sx = bx; A.Ey = B.Sy = by;
                    }
                    else if (adjacent)
                    {
                        // No meeting point: round the corner about the original vertex.
                        double cr = A.Tex * B.Tsy - A.Tey * B.Tsx, dt = A.Tex * B.Tsx + A.Tey * B.Tsy;
                        double turn = Math.Abs(cr) < 1e-12 && dt < 0 ? (d > 0 ? Math.PI : -Math.PI) : Math.Atan2(cr, dt);
                        A.GapAfter = true; A.GapBulge = Math.Tan(turn / 4);
                    }
                    else if (closed) return result;
                    else A.GapAfter = true;
                }
                var keep = new List<OSeg>();
                foreach (var o in segs) if (!TurnedOver(o, tiny)) keep.Add(o);
                if (keep.Count == segs.Count) break;
                segs = keep;
            }
            if (segs.Count == 0 || closed && segs.Count < 2) return result;

            var pl = (Polyline)Clone();
            pl.verts = new List<Vtx>();
            for (int k = 0; k < segs.Count; k++)
            {
                var o = segs[k];
                double bulge = 0;
                if (o.IsArc)
                {
                    double sw = ArcSpan(o, out _);
                    bulge = Math.Tan(sw / 4) * (o.Ccw ? 1 : -1);
                }
                pl.verts.Add(new Vtx { X = o.Sx, Y = o.Sy, Bulge = bulge });
                if (o.GapAfter && (closed || k < segs.Count - 1)) pl.verts.Add(new Vtx { X = o.Ex, Y = o.Ey, Bulge = o.GapBulge });
            }
            if (!closed) { var last = segs[segs.Count - 1]; pl.verts.Add(new Vtx { X = last.Ex, Y = last.Ey }); }
            if (closed)
            {
                double a0 = SignedArea(), a1 = pl.SignedArea();
                if (Math.Sign(a0) != Math.Sign(a1) || Math.Abs(a1) <= tiny * tiny) return result;
            }
            result.Add(pl);
            return result;
        }

        private static bool Adjacent(List<OSeg> original, OSeg a, OSeg b, bool closed)
        {
            int i = original.IndexOf(a), j = original.IndexOf(b);
            return j == i + 1 || closed && i == original.Count - 1 && j == 0;
        }

        /// <summary>The sweep of a trimmed offset arc in its own direction, and whether it turned over.</summary>
        private static double ArcSpan(OSeg o, out bool over)
        {
            double sgn = o.Ccw ? 1 : -1;
            double a0 = Math.Atan2(o.Sy0 - o.Cy, o.Sx0 - o.Cx), a1 = Math.Atan2(o.Ey0 - o.Cy, o.Ex0 - o.Cx);
            double s = Signed(Math.Atan2(o.Sy - o.Cy, o.Sx - o.Cx) - a0) * sgn;
            double e = o.Sweep + Signed(Math.Atan2(o.Ey - o.Cy, o.Ex - o.Cx) - a1) * sgn;
            over = e - s <= 1e-12;
            return e - s;
        }

        private static bool TurnedOver(OSeg o, double tiny)
        {
            if (o.IsArc) { ArcSpan(o, out bool over); return over; }
            return (o.Ex - o.Sx) * o.Dx + (o.Ey - o.Sy) * o.Dy <= tiny;
        }

        /// <summary>Where the carriers (infinite lines, full circles) of two offset segments meet.</summary>
        private static List<(double, double)> Meet(OSeg a, OSeg b)
        {
            var r = new List<(double, double)>();
            if (!a.IsArc && !b.IsArc)
            {
                double den = a.Dx * b.Dy - a.Dy * b.Dx;
                if (Math.Abs(den) < 1e-12) return r;
                double t = ((b.Lx - a.Lx) * b.Dy - (b.Ly - a.Ly) * b.Dx) / den;
                r.Add((a.Lx + a.Dx * t, a.Ly + a.Dy * t));
                return r;
            }
            if (a.IsArc && b.IsArc)
            {
                double dx = b.Cx - a.Cx, dy = b.Cy - a.Cy, D = Math.Sqrt(dx * dx + dy * dy);
                if (D < 1e-12 || D > a.R + b.R + 1e-9 * D || D < Math.Abs(a.R - b.R) - 1e-9 * D) return r;
                double x = (D * D + a.R * a.R - b.R * b.R) / (2 * D), h = Math.Sqrt(Math.Max(0, a.R * a.R - x * x));
                double ex = dx / D, ey = dy / D;
                r.Add((a.Cx + ex * x - ey * h, a.Cy + ey * x + ex * h));
                if (h > 0) r.Add((a.Cx + ex * x + ey * h, a.Cy + ey * x - ex * h));
                return r;
            }
            var l = a.IsArc ? b : a; var c = a.IsArc ? a : b;
            double px = l.Lx - c.Cx, py = l.Ly - c.Cy, tm = -(px * l.Dx + py * l.Dy);
            double hx = px + l.Dx * tm, hy = py + l.Dy * tm, h2 = c.R * c.R - (hx * hx + hy * hy);
            if (h2 < -1e-9 * c.R * c.R) return r;
            double dtt = Math.Sqrt(Math.Max(0, h2));
            r.Add((l.Lx + l.Dx * (tm - dtt), l.Ly + l.Dy * (tm - dtt)));
            if (dtt > 0) r.Add((l.Lx + l.Dx * (tm + dtt), l.Ly + l.Dy * (tm + dtt)));
            return r;
        }
    }
}
