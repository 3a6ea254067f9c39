/*
 * Unit tests for the plug-in's geometry helpers: point-in-polyline checks, fitting curves as
 * polylines, chaining and splitting curves, merging overlapping lines and arcs, curve distances,
 * closed-group classification, concave-hull edges and smoothing. Small builders turn short strings
 * into points, polylines and curves, so each case reads as coordinates in an InlineData row. Tests
 * that add entities first make a new Drawing and read back what was added through its Db, Output
 * and All. Doubles are compared through the Tol comparer, which treats values closer than 1e-6 as
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELROLOR.BaseTools;
using MELROLOR.ConcaveHullCleaner;
using MELROLOR.HoleTiled;
using MELROLOR.ImageOutLine;
using IFoxCAD.Cad;
using Xunit;
using static MELROLOR.BaseTools.CurveOperationtools;

namespace MELROLOR.Tests
{
    public class BaseToolsTests
    {
        static Point3d P(double x, double y) => new Point3d(x, y, 0);
        static double R(double deg) => deg * Math.PI / 180;
        /// <summary>
        /// Splits on spaces and commas alike, so "10,0,1" gives 10, 0, 1 and "3 0.005  6 0.02"
        /// gives four numbers; double.Parse here uses the current culture's number format.
        /// </summary>
        static double[] N(string s) => s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();

        /// <summary>"x,y[,bulge] x,y ..." as a polyline.</summary>
        static Polyline Pl(string s, bool closed = true)
        {
            var pl = new Polyline();
            // Each token separated by a single space is one vertex; a third number is the bulge of
            // the segment starting there, so "0,0 10,0,1 10,10" has a half circle of radius 5
            // about (10,5) from (10,0) to (10,10).
            foreach (var v in s.Split(' ').Select(N))
                pl.AddVertexAt(pl.NumberOfVertices, new Point2d(v[0], v[1]), v.Length > 2 ? v[2] : 0, 0, 0);
            pl.Closed = closed;
            return pl;
        }

        /// <summary>"L x1 y1 x2 y2", "C x y r", "A x y r deg0 deg1" or "P x,y[,b] ..." (closed polyline).</summary>
        static Curve Cv(string s)
        {
            // Substring(2) drops the letter and one space; any letter other than P, L or C falls
            // to the arc case, whose angles are in degrees, so "A 10 5 5 -90 90" is the right half
            // of a circle of radius 5 about (10,5).
            if (s[0] == 'P') return Pl(s.Substring(2));
            var v = N(s.Substring(2));
            switch (s[0])
            {
                case 'L': return new Line(P(v[0], v[1]), P(v[2], v[3]));
                case 'C': return new Circle(P(v[0], v[1]), Vector3d.ZAxis, v[2]);
                default: return new Arc(P(v[0], v[1]), v[2], R(v[3]), R(v[4]));
            }
        }

        static void Near(Point3d e, Point3d a) => Assert.True(e.DistanceTo(a) < 1e-6, $"expected {e}, got {a}");

        // Square 0..10 walks the ray-casting branches; the diamond sends the ray through vertices.
        [Theory]
        [InlineData("0,0 10,0 10,10 0,10", true, 5, 5, true, true)]
        [InlineData("0,0 10,0 10,10 0,10", true, 15, 5, true, false)]
        [InlineData("0,0 10,0 10,10 0,10", true, 10, 10, true, true)]    // on a vertex, counted
        [InlineData("0,0 10,0 10,10 0,10", true, 10, 10, false, false)]  // on a vertex, not counted
        [InlineData("0,0 10,0 10,10 0,10", true, 10, 5, true, true)]     // on an edge, counted
        [InlineData("0,0 10,0 10,10 0,10", true, 10, 5, false, false)]   // on an edge, not counted
        [InlineData("5,0 10,5 5,10 0,5", true, 2, 5, false, true)]       // ray through one vertex toggles once
        [InlineData("5,0 10,5 5,10 0,5", true, -2, 5, false, false)]     // ray through two vertices toggles twice
        [InlineData("0,0 10,0 10,10 0,10", false, -5, 5, false, true)]   // open: closing edge never tested
        public void InBoundaryRayCasting(string pl, bool closed, double x, double y, bool onBoundary, bool inside)
            => Assert.Equal(inside, P(x, y).InBoundary(Pl(pl, closed), onBoundary));

        /// <summary>
        /// A bulge of 2 gives an arc of 4·atan 2 ≈ 253.7° over the 10-long chord, with radius 10 /
        /// (2·sin 126.87°) = 6.25 and sagitta 2·5 = 10, so it reaches x = 10 + 10 = 20; a bulge of
        /// 1 has sagitta 5 and reaches x = 15.
        /// </summary>
        [Theory]
        [InlineData("0,0 10,0 10,10 0,10", 5, 5, true)]
        [InlineData("0,0 10,0 10,10 0,10", 12, 5, false)]
        [InlineData("0,0 10,0 10,10 0,10", 5, 0.005, false)]              // within 0.01 of the boundary
        [InlineData("0,0 10,0,1 10,10 0,10", 13, 5, true)]                // CCW arc bulging out to x=15
        [InlineData("0,0 10,0,1 10,10 0,10", 16, 5, false)]
        [InlineData("0,0 10,0,2 10,10 0,10", 18, 5, true)]                // CCW arc over 180 degrees, out to x=20
        [InlineData("0,0 10,0,-1 10,10 0,10", 7, 5, false)]               // CW arc dents in to x=5
        [InlineData("0,0 10,0,-1 10,10 0,10", 3, 5, true)]
        [InlineData("0,0 10,0 10,5 20,5 20,10 0,10", 5, 5, true)]         // edge on the ray, boundary crosses
        [InlineData("0,0 10,0 10,5 20,5 20,0 30,0 30,10 0,10", 5, 5, true)] // edge on the ray, boundary touches
        [InlineData("5,0 10,5 5,10 0,5", 2, 5, true)]                     // ray through a vertex, boundary crosses
        [InlineData("5,0 10,5,0.2 5,10 0,5", 2, 5, true)]                 // the same, an arc leaving the vertex
        [InlineData("0,0 10,0 10,10 5,5 0,10", 2, 5, true)]               // ray through a vertex, boundary touches
        public void IsPointInsidePolylineRules(string pl, double x, double y, bool inside)
            => Assert.Equal(inside, IsPointInsidePolyline(Pl(pl), P(x, y)));

        /// <summary>
        /// Splitting the half circle into two 90° pieces gives each a bulge of tan(90°/4) =
        /// tan(π/8) ≈ 0.414, and the last vertex of the open result has bulge 0; the clockwise half
        /// circle from (10,0) to (−10,0) passes through (0,−10) and keeps a negative bulge.
        /// </summary>
        [Fact]
        public void CurveToPolyLineFitsArcsWithSignedBulges()
        {
            var ccw = CurveToPolyLine(new Arc(P(0, 0), 10, 0, Math.PI), 2);
            Assert.Equal(3, ccw.NumberOfVertices);
            Near(P(0, 10), ccw.GetPoint3dAt(1));
            Assert.Equal(new[] { Math.Tan(Math.PI / 8), Math.Tan(Math.PI / 8), 0 }, Enumerable.Range(0, 3).Select(ccw.GetBulgeAt), new Tol());
            var cw = CurveToPolyLine(Pl("10,0,-1 -10,0", false), 2);
            Near(P(0, -10), cw.GetPoint3dAt(1));
            Assert.Equal(-Math.Tan(Math.PI / 8), cw.GetBulgeAt(0), 6);
        }

        /// <summary>
        /// Between each pair of neighbouring vertices, the spline point at the middle parameter
        /// must lie within 0.3 of the polyline, with 1e-9 of slack for rounding, and both ends must
        /// match the spline's.
        /// </summary>
        [Fact]
        public void CurveToPolyLineSubdividesUntilMidpointsWithinPoint3()
        {
            var s = new Spline(new Point3dCollection(new[] { P(0, 0), P(10, 10), P(25, -5), P(30, 8) }), 4, 0);
            var pl = CurveToPolyLine(s, 1);
            Assert.True(pl.NumberOfVertices > 2);
            Near(s.StartPoint, pl.StartPoint);
            Near(s.EndPoint, pl.EndPoint);
            for (int i = 0; i < pl.NumberOfVertices - 1; i++)
            {
                double a = s.GetParameterAtPoint(pl.GetPoint3dAt(i)), b = s.GetParameterAtPoint(pl.GetPoint3dAt(i + 1));
                var mid = s.GetPointAtParameter((a + b) / 2);
                Assert.True(pl.GetClosestPointTo(mid, false).DistanceTo(mid) <= 0.3 + 1e-9, $"piece {i}");
            }
        }

        /// <summary>
        /// The half circle from (0,0) to (0,10) is followed by a straight segment to (−20,10); that
        /// segment must come out with bulge 0, as must a plain line.
        /// </summary>
        [Fact]
        public void CurveToPolyLineKeepsStraightPiecesStraight()
        {
            var pl = CurveToPolyLine(Pl("0,0,1 0,10 -20,10", false), 4);
            Near(P(-20, 10), pl.EndPoint);
            Assert.Equal(0, pl.GetBulgeAt(pl.NumberOfVertices - 2));
            Assert.Equal(0, CurveToPolyLine(new Line(P(0, 0), P(10, 0)), 2).GetBulgeAt(0));
        }

        [Fact]
        public void CurveToOrderReturnsOnlyTheChainFromTheFirstCurve()
        {
            // a runs to (1,0), where b ends, and b starts at (2,0), where c starts, so the chain
            // is a, b, c; d shares no end with them.
            Curve a = Cv("L 0 0 1 0"), b = Cv("L 2 0 1 0"), c = Cv("L 2 0 3 0"), d = Cv("L 10 10 11 10");
            var input = new List<Curve> { a, c, d, b };
            Assert.Equal(new[] { a, b, c }, CurveToOrder(input, Tolerance.Global, true));
            // The chained curves are removed from the input list, leaving only d.
            Assert.Equal(new[] { d }, input);
        }

        [Fact]
        public void CurvesToPolyLineFlipsBulgeOfCurveReachedAtItsEnd()
        {
            // the second arc runs (0,10) -> (10,10) below its centre, so it is walked backwards
            var pl = CurvesToPolyLine(new List<Curve> { Cv("L 0 0 10 0"), Cv("A 10 5 5 -90 90"), Cv("A 5 10 5 180 360") });
            Assert.False(pl.IsDisposed);
            Assert.Equal(new double[] { 0, 1, -1, 0 }, Enumerable.Range(0, 4).Select(pl.GetBulgeAt), new Tol());
            Near(P(0, 10), pl.GetPoint3dAt(3));
            Near(P(5, 5), pl.GetPointAtParameter(2.5));
            // Lines with a gap between (10,0) and (20,0) give back a polyline that is already
            // disposed.
            Assert.True(CurvesToPolyLine(new List<Curve> { Cv("L 0 0 10 0"), Cv("L 20 0 30 0") }).IsDisposed);
        }

        [Fact]
        public void CrossPointsKeepsEachPointOnce()
        {
            // The lines at y = 0, x = 0 and y = x all meet at (0,0), which counts once; the line
            // at y = 3 adds (0,3) and (3,3) and never meets y = 0, so three points in all.
            var pts = CrossPoints(new List<Curve> { Cv("L -5 0 5 0"), Cv("L 0 -5 0 5"), Cv("L -5 -5 5 5"), Cv("L -5 3 5 3") });
            Assert.Equal(3, pts.Count);
            foreach (var p in new[] { P(0, 0), P(0, 3), P(3, 3) }) Assert.Contains(p, pts.Cast<Point3d>());
        }

        // Line (0,0)-(10,0); expected piece lengths.
        [Theory]
        [InlineData("3 0.005  6 0.02", true, "3 7")]     // near point projected, far point dropped
        [InlineData("5 0  5.005 0", false, "5 4.995")]   // piece of 0.005 dropped
        [InlineData("5 0  5.00005 0", false, "5 5")]     // parameters within 0.0001 merged
        [InlineData("0 0  10 0", false, "10")]           // all at ends: whole curve
        [InlineData("4 1", true, "10")]                  // none near: whole curve
        [InlineData("4 1", false, "10")]                 // off the curve: skipped after a message
        public void CurvesplitOperationByPoints(string pts, bool checkon, string lengths)
        {
            var d = new Drawing();
            var v = N(pts);
            var pc = new Point3dCollection();
            // The numbers are read in pairs as x, y.
            for (int i = 0; i < v.Length; i += 2) pc.Add(P(v[i], v[i + 1]));
            var line = Cv("L 0 0 10 0");
            var r = CurvesplitOperation(pc, line, checkon);
            Assert.Equal(N(lengths), r.Select(c => c.GetLength()), new Tol());
            // When nothing splits the line, the very same object comes back, not a copy.
            if (r.Count == 1) Assert.Same(line, r[0]);
            // Only an off-curve point checked with checkon false is expected to be reported, by
            // its coordinates (4,1,0) in the Drawing's output.
            Assert.Equal(!checkon && pts == "4 1", d.Output.ToString().Contains("(4,1,0)"));
        }

        [Fact]
        public void CurvesplitOperationByCrossingCurves()
        {
            var line = Cv("L 0 0 10 0");
            // The diagonal from (2,−1) to (4,1) meets y = 0 at x = 3, the same point as the first
            // cutter, and the line at y = 5 never meets it, so the cuts at 3 and 7 give pieces of
            // 3, 4 and 3.
            var r = CurveOperationtools.CurvesplitOperation(line, new List<Curve> { Cv("L 3 -1 3 1"), Cv("L 7 -1 7 1"), Cv("L 2 -1 4 1"), Cv("L 0 5 10 5") });
            Assert.Equal(new double[] { 3, 4, 3 }, r.Select(c => c.GetLength()), new Tol());
            Assert.Same(line, Assert.Single(CurveOperationtools.CurvesplitOperation(line, new List<Curve> { Cv("L 0 5 10 5") })));
            // the open polyline crosses at 3 (already collected) and again at 7
            r = CurveOperationtools.CurvesplitOperation(line, new List<Curve> { Cv("L 3 -1 3 1"), Pl("3,-1 3,1 7,1 7,-1", false) });
            Assert.Equal(new double[] { 3, 4, 3 }, r.Select(c => c.GetLength()), new Tol());
        }

        [Fact]
        public void CurveLengthSumsPiecesUnlessParameterSpanIsTiny()
        {
            // A half circle of radius 10 measures 10π ≈ 31.416; a Line's parameter runs along its
            // length but a Polyline's runs one unit per vertex, which is why the two 0.003 pieces
            // below come out differently.
            Assert.Equal(10 * Math.PI, CurveOperationtools.CurveLength(Cv("A 0 0 10 0 180")), 6);
            Assert.Equal(0, CurveOperationtools.CurveLength(Cv("L 0 0 0.003 0")));                 // span 0.003 < 4 * 0.001
            Assert.Equal(0.003, CurveOperationtools.CurveLength(Pl("0,0 0.003,0", false)), 9);     // span 1: measured
        }

        [Fact]
        public void LineOutRepeatMergesCollinearTouchingLines()
        {
            var d = new Drawing();
            Curve a = Cv("L 0 0 5 0"), b = Cv("L 5 0 10 0"), c = Cv("L 0 1 5 1"), gap = Cv("L 20 0 25 0"),
                e = Cv("L 0 20 0 25"), f = Cv("L 0 30 0 22");
            // a and b meet at (5,0) and e and f overlap from y = 22 to 25, so those four are
            // returned and replaced in the list by two new lines also added to the drawing; c lies
            // apart at y = 1, and gap is on the same line as a and b but starts at 20.
            var set = new LinkedList<Curve>(new[] { a, b, c, gap, e, f });
            var merged = d.Db.LineOutRepeat(set);
            Assert.Equal(new HashSet<Curve> { a, b, e, f }, new HashSet<Curve>(merged));
            Assert.Equal(4, set.Count);
            Assert.Contains(c, set);
            Assert.Contains(gap, set);
            var added = d.All<Line>();
            Assert.Equal(2, added.Count);
            Assert.All(added, l => Assert.Contains(l, set));
            Assert.Contains(added, l => l.StartPoint == P(0, 0) && l.EndPoint == P(10, 0));
            Assert.Contains(added, l => l.StartPoint == P(0, 20) && l.EndPoint == P(0, 30));   // vertical: ordered by Y
        }

        // Two arcs on the circle at (0,0) radius 10.
        [Theory]
        [InlineData(0, 180, 180, 360, 2, "circle")]   // together cover the circle
        [InlineData(0, 180, 90, 270, 2, "0 270")]     // overlap: one arc over the pair
        [InlineData(0, 90, 180, 270, 0, "")]          // two gaps: left alone
        public void ArcOutRepeatJoinsArcsOnOneCircle(double s1, double e1, double s2, double e2, int deleted, string added)
        {
            var d = new Drawing();
            // R turns the row's degrees into radians; each arc runs counterclockwise from its
            // start angle to its end angle.
            Curve a1 = new Arc(P(0, 0), 10, R(s1), R(e1)), a2 = new Arc(P(0, 0), 10, R(s2), R(e2));
            var del = d.Db.ArcOutRepeat(new LinkedList<Curve>(new[] { a1, a2 }));
            // Counted with Distinct, so an arc listed twice counts once; when any are deleted, a1
            // must be among them.
            Assert.Equal(deleted, del.Distinct().Count());
            if (deleted > 0) Assert.Contains(a1, del);
            var ents = d.Db.Entities().ToList();
            if (added == "") Assert.Empty(ents);
            else if (added == "circle") Assert.Equal(10, Assert.IsType<Circle>(Assert.Single(ents)).Radius);
            else
            {
                var arc = Assert.IsType<Arc>(Assert.Single(ents));
                // For 0–180 with 90–270 the one remaining entity is an arc from 0 to 270 degrees.
                Assert.Equal(N(added).Select(R), new[] { arc.StartAngle, arc.EndAngle }, new Tol());
            }
        }

        // Three arcs merge into one; a pass leaves the arcs it merged to later passes, so it ends.
        [Fact]
        public void ArcOutRepeatEndsWhenAPassMergesTwice()
        {
            var d = new Drawing();
            Curve a = Cv("A 0 0 10 30 210"), b = Cv("A 0 0 10 330 30"), c = Cv("A 0 0 10 330 90");
            var del = d.Db.ArcOutRepeat(new LinkedList<Curve>(new[] { a, b, c }));
            // All three inputs must be on the deleted list, which may hold more arcs besides, so
            // the result is picked from the drawing's arcs as the one not on it.
            Assert.Subset(new HashSet<Curve>(del), new HashSet<Curve> { a, b, c });
            var arc = Assert.Single(d.All<Arc>(), e => !del.Contains(e));
            // The union of 30–210, 330–30 and 330–90 runs counterclockwise from 330 through 0 to
            // 210 degrees, 240 degrees in all.
            Assert.Equal(new[] { R(330), R(210) }, new[] { arc.StartAngle, arc.EndAngle }, new Tol());
        }

        [Fact]
        public void ArcOutRepeatDropsDuplicateCirclesAndArcsOnACircle()
        {
            var d = new Drawing();
            Curve c1 = Cv("C 0 0 5"), dup = Cv("C 0 0 5"), other = Cv("C 20 0 5"), onIt = Cv("A 20 0 5 0 90"), off = Cv("A 20 0 6 0 90");
            var del = d.Db.ArcOutRepeat(new LinkedList<Curve>(new[] { c1, dup, other, onIt, off }));
            // dup repeats c1 and onIt lies on other's circle, so only those two go; off has radius
            // 6, so it lies on no circle in the list. A line in the list is expected to end in an
            // InvalidCastException.
            Assert.Equal(new HashSet<Curve> { dup, onIt }, new HashSet<Curve>(del));
            Assert.Throws<InvalidCastException>(() => d.Db.ArcOutRepeat(new LinkedList<Curve>(new[] { Cv("L 0 0 1 0") })));
        }

        // "P" polylines (closed) are measured by their line and arc pieces; bare lines, arcs and circles whole.
        [Theory]
        [InlineData("P 0,0 10,0", "C 5 0 2", 0)]                        // crossing
        [InlineData("P 0,0 10,0", "C 5 5 2", 3)]
        [InlineData("C 5 5 2", "P 0,0 10,0", 3)]
        [InlineData("P 0,0 4,0 4,4 0,4", "P 8,1 12,1 12,3 8,3", 4)]
        [InlineData("P 5,0,1 -5,0", "P -10,8 10,8", 3)]                  // arc then line pieces
        [InlineData("P -10,8 10,8", "P 5,0,1 -5,0", 3)]
        [InlineData("P 5,0,0.414213562373 0,5", "C -20 0 2", 18.615528128)] // the arc's own extent, not its circle
        [InlineData("C -20 0 2", "P 5,0,0.414213562373 0,5", 18.615528128)]
        [InlineData("C 0 0 2", "C 8 0 1", 5)]
        [InlineData("C 0 0 10", "C 3 0 2", 5)]                          // circle inside circle
        [InlineData("P 5,0,1 -5,0,1", "P 2,0,1 -2,0,1", 3)]             // concentric arcs
        [InlineData("A 0 0 5 90 270", "A 20 0 5 270 90", 20)]           // arcs facing away
        [InlineData("P 5,0,1 -5,0,1", "C 0 2 10", 3)]                   // arcs inside a circle
        [InlineData("P -3,0 3,0", "C 0 0 5", 2)]                        // segment inside a circle
        [InlineData("P -1,1 1,1", "P 5,0,1 -5,0,1", 3.585786438)]       // segment inside the arcs' circle
        [InlineData("A 0 0 5 0 180", "L -3 -6 3 -6", 6.324555320)]      // segment by the arc's missing half
        [InlineData("L 0 0 10 0", "C 5 5 2", 3)]
        public void DistanceBetweenCurvesPerPieceKind(string a, string b, double dist)
            => Assert.Equal(dist, DistanceCalculator.DistanceBetweenCurves(Cv(a), Cv(b)), 6);

        [Fact]
        public void SpatialItemTakesCentreAndDiagonalOfCombinedBox()
        {
            // The circle's box is (1,1)–(3,3) and the line's is (4,5)–(7,6), so the combined box
            // (1,1)–(7,6) has centre (4, 3.5) and diagonal √(6² + 5²) = √61.
            var s = new SpatialItem(new List<Curve> { Cv("C 2 2 1"), Cv("L 4 5 7 6") });
            Assert.Equal(new Point2d(4, 3.5), s.Center);
            Assert.Equal(Math.Sqrt(61), s.BoundingDiagonal, 9);
        }

        // 100 x 40 box; a notch of 10 x depth is missing from the outline; tolerance 150.
        [Theory]
        [InlineData(15, 0, true, false)]
        [InlineData(15.1, 1, false, true)]
        public void CurveClosedGroupRectangleWithinAreaTolerance(double depth, int holes, bool rect, bool inside)
        {
            var outline = Pl($"0,0 45,0 45,{depth} 55,{depth} 55,0 100,0 100,40 0,40");
            // The notch takes 10 × 15 = 150 in the first row, still counted as a rectangle, and 10
            // × 15.1 = 151 in the second, which is not; that row also passes the circle at (50,20)
            // as an inner curve, for which hasInternal is expected to be true.
            var g = new CurveClosedGroup(new List<Curve> { outline }, Enumerable.Repeat(Cv("C 50 20 2"), holes).ToList(), 0, 0, 100, 40);
            Assert.Equal(rect, g._isRectangle);
            Assert.Equal(inside, g.hasInternal);
            // A null list of inner curves is expected to throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new CurveClosedGroup(new List<Curve> { outline }, null, 0, 0, 100, 40));
        }

        [Fact]
        public void GetConcaveEdgesKeepsEdgesPickedFromOneSideOnly()
        {
            var pts = new List<Point2d> { new Point2d(0, 0), new Point2d(1, 0), new Point2d(3, 0) };
            // Of the three collinear points, exactly one edge is expected, from (3,0) to (1,0), in
            // that order.
            var e = Assert.Single(ConcaveHull.GetConcaveEdges(pts, 1));
            Assert.Equal((new Point2d(3, 0), new Point2d(1, 0)), (e.P1, e.P2));
        }

        [Fact]
        public void BuildPolylineFromEdgesWalksOneLoopOnly()
        {
            Point2d a = new Point2d(0, 0), b = new Point2d(1, 0), c = new Point2d(1, 1), d = new Point2d(0, 1);
            Point2d x = new Point2d(5, 5), y = new Point2d(6, 5), z = new Point2d(6, 6);
            // Two square edges are given backwards, (c,b) and (a,d), so the walk must follow an
            // edge from either end; the triangle x, y, z is a second loop that must be left out,
            // as the four vertices and area 1 confirm.
            var pl = ConcaveHull.BuildPolylineFromEdges(new List<(Point2d, Point2d)> { (a, b), (c, b), (c, d), (a, d), (x, y), (y, z), (z, x) });
            Assert.True(pl.Closed);
            Assert.Equal(4, pl.NumberOfVertices);
            Assert.Equal(1, pl.Area, 9);
            // An empty list of edges is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ConcaveHull.BuildPolylineFromEdges(new List<(Point2d, Point2d)>()));
        }

        [Fact]
        public void SmoothesWeighsInteriorAndCopiesEnds()
        {
            var sg = new SavitzkyGolay(2);
            // The expected values match the five-point quadratic weights (−3, 12, 17, 12, −3)/35:
            // at index 2, (−3·7 + 12·35)/35 = 399/35 = 11.4, and at the centre 17·35/35 = 17,
            // while the first two and last two values pass through unchanged.
            Assert.Equal(new[] { 7, 0, 11.4, 17, 11.4, 0, 7 }, sg.Smoothes(new double[] { 7, 0, 0, 35, 0, 0, 7 }), new Tol());
            var sq = Enumerable.Range(0, 8).Select(i => (double)i * i).ToArray();
            Assert.Equal(sq, sg.Smoothes(sq), new Tol());   // a quadratic passes unchanged
        }

        /// <summary>
        /// GetHashCode gives 0 for every value, so any two values that Equals calls equal also
        /// share a hash, as a tolerance comparer needs.
        /// </summary>
        internal sealed class Tol : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-6;
            public int GetHashCode(double d) => 0;
        }
    }
}
