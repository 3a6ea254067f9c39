/*
 * Checks the free-form UV deform, which maps holes picked in a source area band by band into frame
 * polylines crossed by a guide line. Each hole keeps its size and is turned with the frame. The
 * command tests type rectangles, circles and polylines into a fresh Drawing and name them by
 * handle, then answer the guide's two points and the frames. The rest call ProcessRegion,
 * DrawHolesNUVRange, UVTools and CleanPolyline directly. ProcessRegion appends one boxPar per
 * frame to a shared list that DrawHolesNUVRange then fills in list order, and the UVTools checks
 * pin the corner, centre and angle mapping on a trapezoid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELROLOR.FreeFormUVDeform;
using Xunit;

namespace MELROLOR.Tests
{
    public class FreeFormUVDeformTests
    {
        /// <summary>
        /// Handle text of the index-th entity typed into a fresh drawing, relying on new entities
        /// getting consecutive handles from hex 7: index 3 gives "A".
        /// </summary>
        private static string H(int index) => (7 + index).ToString("X");

        /// <summary>
        /// Answers for a closed PLINE through the four corners, ending with C to close it.
        /// </summary>
        private static string[] Rect(double x0, double y0, double x1, double y1) =>
            new[] { "PLINE", $"{x0},{y0}", $"{x1},{y0}", $"{x1},{y1}", $"{x0},{y1}", "C" };

        /// <summary>
        /// Builds a polyline from (x, y, bulge) triples with zero widths.
        /// </summary>
        private static Polyline Poly(bool closed, params (double x, double y, double b)[] v)
        {
            var pl = new Polyline();
            for (int i = 0; i < v.Length; i++) pl.AddVertexAt(i, new Point2d(v[i].x, v[i].y), v[i].b, 0, 0);
            pl.Closed = closed;
            return pl;
        }

        /// <summary>
        /// Compares both coordinates to six decimal places.
        /// </summary>
        private static void Near(double x, double y, Point2d p) { Assert.Equal(x, p.X, 6); Assert.Equal(y, p.Y, 6); }

        [Fact]
        public void FreeFormDeformHolesSpreadsBandsOfCirclesAlongTheGuideIntoShrunkFrames()
        {
            var d = new Drawing();
            var input = new List<string>();
            input.AddRange(Rect(0, 0, 300, 200));
            input.AddRange(Rect(400, 0, 700, 200));
            input.AddRange(Rect(0, 300, 300, 500)); // not crossed by the guide
            var holes = new List<string>();
            // Six rows of three circles at x 1000, 1050, 1100 and y 1000 to 1500 every 100; the
            // three frames come first, so the n-th circle's handle is H(3 + n).
            for (int row = 0; row < 6; row++)
                for (int col = 0; col < 3; col++)
                {
                    input.AddRange(new[] { "CIRCLE", $"{1000 + 50 * col},{1000 + 100 * row}", "5" });
                    holes.Add(H(3 + holes.Count));
                }
            // The guide runs along y 100 from x -50 to 750, crossing the first two frames and
            // missing the third.
            input.AddRange(new[] { "FreeFormDeformHoles", string.Join(" ", holes), "-50,100", "750,100", $"{H(0)} {H(1)} {H(2)}" });
            d.Type(input.ToArray());

            // Mapped holes land left of x 900, while the source circles stay at x 1000 and above.
            var mapped = d.All<Circle>().Where(c => c.Center.X < 900).ToList();
            Assert.Equal(18, mapped.Count);
            Assert.All(mapped, c => Assert.Equal(5.0, c.Radius, 9));
            // Rows 1000-1200 fill the first frame, rows 1300-1500 the next; source X 1000 lies left of the guide.
            var expected = new List<(double, double)>();
            // Holes fill each frame inset by 30: source x 1000, 1050 and 1100 map to y 170, 100
            // and 30 across the guide. Rows 1000, 1100 and 1200 map to x 30, 150 and 270 along it,
            // and the next three rows map to 430, 550 and 670 in the second frame.
            foreach (var x in new[] { 30.0, 150, 270, 430, 550, 670 })
                foreach (var y in new[] { 170.0, 100, 30 })
                    expected.Add((x, y));
            Assert.Equal(expected.OrderBy(p => p), mapped.Select(c => (Math.Round(c.Center.X, 6), Math.Round(c.Center.Y, 6))).OrderBy(p => p));
            // The first hole added sits at the first frame's (30,170) and the last at the second
            // frame's (670,30).
            Assert.Equal(30, mapped.First().Center.X, 6);
            Assert.Equal(170, mapped.First().Center.Y, 6);
            Assert.Equal(670, mapped.Last().Center.X, 6);
            Assert.Equal(30, mapped.Last().Center.Y, 6);
        }

        [Fact]
        public void FramesPastTheLastBandOfHolesStayEmpty()
        {
            var d = new Drawing();
            var input = new List<string>(Rect(0, 0, 300, 200));
            input.AddRange(Rect(400, 0, 700, 200));
            for (int i = 0; i < 3; i++) input.AddRange(new[] { "CIRCLE", $"{1000 + 50 * i},1000", "5" });
            // Only one row of three circles exists, so the second frame gets no band of holes.
            input.AddRange(new[] { "FreeFormDeformHoles", $"{H(2)} {H(3)} {H(4)}", "-50,100", "750,100", $"{H(0)} {H(1)}" });
            var output = d.Type(input.ToArray());

            // Running out of holes before the last frame raises no exception in the output.
            Assert.DoesNotContain("Exception", output);
            Assert.Equal(3, d.All<Circle>().Count(c => c.Center.X < 300));
            // Three source circles plus the three mapped into the first frame make six.
            Assert.Equal(6, d.All<Circle>().Count);
        }

        [Fact]
        public void DrawHolesNUVRangeGivesEachBoxTheNextColumnAndLeavesBoxesPastTheLastEmpty()
        {
            var d = new Drawing();
            var bps = new List<boxPar>();
            // The guide along y 100 crosses the frames at x 0, 400 and 800 in that order.
            var guide = new Line(new Point3d(-50, 100, 0), new Point3d(1150, 100, 0));
            foreach (var x in new[] { 0, 400, 800 })
                FreeFormUVDeform.FreeFormUVDeform.ProcessRegion(bps, Poly(true, (x, 0, 0), (x + 300, 0, 0), (x + 300, 200, 0), (x, 200, 0)), guide, new Point2d(-50, 100), new Vector2d(1, 0));
            var holes = new List<SrcHole>();
            for (int col = 0; col < 8; col++)
                for (int row = 0; row < 2; row++)
                    holes.Add(new SrcHole { Center = new Point3d(1000 + 50 * col, 1000 + 100 * row, 0), Width = 10, Type = "Circle" });
            FreeFormUVDeform.FreeFormUVDeform.DrawHolesNUVRange(holes, bps);
            // The first box (200 across the guide) takes the five columns up to X 1200, the second the
            // last three; the third finds none left.
            var expected = new[] { 0.0, 50, 100, 150, 200 }.SelectMany(y => new[] { (0.0, y), (300, y) })
                .Concat(new[] { 0.0, 100, 200 }.SelectMany(y => new[] { (400.0, y), (700, y) }));
            // Here the mapped holes reach the frame edges at x 0 and 300 and y 0 and 200, with no
            // inset.
            Assert.Equal(expected.OrderBy(p => p), d.All<Circle>().Select(c => (Math.Round(c.Center.X, 6), Math.Round(c.Center.Y, 6))).OrderBy(p => p));
        }

        [Fact]
        public void PolylineHolesAreTurnedWithTheFrame()
        {
            var d = new Drawing();
            var input = new List<string>(Rect(0, 0, 300, 200));
            input.AddRange(Rect(1000, 1000, 1020, 1004));
            // The frame is H(0), the 20 by 4 rectangle H(1) and the circle H(2); the guide crosses
            // only the frame.
            input.AddRange(new[] { "CIRCLE", "1100,1100", "5", "FreeFormDeformHoles", $"{H(1)} {H(2)}", "-50,100", "350,100", H(0) });
            d.Type(input.ToArray());

            // The turned hole is the last polyline added.
            var turned = d.All<Polyline>().Last();
            var ext = turned.GeometricExtents;
            // The source's Y axis follows the guide (+X), so a 20 x 4 hole lying along X now stands along Y.
            Assert.Equal(4, ext.MaxPoint.X - ext.MinPoint.X, 6);
            Assert.Equal(20, ext.MaxPoint.Y - ext.MinPoint.Y, 6);
            // The rectangle's centre lands at (30,170), the same inset corner spot as the first
            // hole of the first command test.
            Assert.Equal(30, (ext.MinPoint.X + ext.MaxPoint.X) / 2, 6);
            Assert.Equal(170, (ext.MinPoint.Y + ext.MaxPoint.Y) / 2, 6);
        }

        [Fact]
        public void FramesAtOrBelowTheLimitAndCirclesAreRefused()
        {
            var d = new Drawing();
            var input = new List<string>(Rect(0, 0, 50, 50)); // area 2500 = limit 50 squared
            // An 80-radius circle offered as a frame is refused for being a circle, and the small
            // circle is the hole.
            input.AddRange(new[] { "CIRCLE", "100,100", "80", "CIRCLE", "1000,1000", "5" });
            input.AddRange(new[] { "FreeFormDeformHoles", H(2), "-50,25", "300,25", $"{H(0)} {H(1)}" });
            var output = d.Type(input.ToArray());

            Assert.Contains("没有选中合适的边框线", output);
            // Nothing is added, so only the square and the two circles remain.
            Assert.Equal(3, d.Db.Entities().Count());
        }

        private static boxPar Region(Polyline frame, Point3d start, Point3d end)
        {
            // A fresh drawing becomes the active one before ProcessRegion is called.
            new Drawing();
            var bps = new List<boxPar>();
            // The guide direction is normalised before it is passed on with the start point.
            var dir = new Vector2d(end.X - start.X, end.Y - start.Y).GetNormal();
            FreeFormUVDeform.FreeFormUVDeform.ProcessRegion(bps, frame, new Line(start, end), new Point2d(start.X, start.Y), dir);
            // One frame must yield exactly one boxPar.
            return Assert.Single(bps);
        }

        [Fact]
        public void CornersAreFoundPastStraightAndSmoothVerticesAndSidesFollowTheGuide()
        {
            // Right side: one arc split at its middle (a smooth vertex); bottom side has a collinear vertex.
            double half = Math.Tan(Math.Atan(0.25) / 2);
            // A single arc of bulge 0.25 over the 150 chord bows out 0.25 × 75 = 18.75, putting
            // the middle vertex at x 218.75. Each half spans half the angle, so its bulge is
            // tan(atan(0.25) / 2).
            var frame = Poly(true, (0, 0, 0), (100, 0, 0), (200, 0, half), (218.75, 75, half), (200, 150, 0), (0, 150, 0));

            var bp = Region(frame, new Point3d(-10, 60, 0), new Point3d(250, 60, 0));
            // Crossed first: left side; left of the travel: top.
            Near(0, 150, bp.b0Pts.First()); Near(0, 0, bp.b0Pts.Last());
            Near(200, 150, bp.b1Pts.First()); Near(200, 0, bp.b1Pts.Last());
            Near(0, 150, bp.l0Pts.First()); Near(200, 150, bp.l0Pts.Last());
            Near(0, 0, bp.r0Pts.First()); Near(200, 0, bp.r0Pts.Last());
            // R0 keeps the collinear vertex at (100,0), and B1 keeps the arc's middle vertex, so
            // each has three vertices.
            Assert.Equal(3, bp.R0.NumberOfVertices);
            Assert.Equal(3, bp.B1.NumberOfVertices);
            // V_total equals the 200 length of the sides along the guide, and U_total the 150 of
            // the straight left side, not the longer arc side.
            Assert.Equal(200, bp.V_total, 6);
            Assert.Equal(150, bp.U_total, 6);

            // The other way: the arc side is crossed first and the bottom is on the left.
            var back = Region(frame, new Point3d(250, 60, 0), new Point3d(-10, 60, 0));
            // Reversing the guide swaps which short side is crossed first and which long side is
            // on the left.
            Near(200, 0, back.b0Pts.First()); Near(200, 150, back.b0Pts.Last());
            Near(0, 0, back.b1Pts.First()); Near(0, 150, back.b1Pts.Last());
            Near(200, 0, back.l0Pts.First()); Near(0, 0, back.l0Pts.Last());
            Near(200, 150, back.r0Pts.First()); Near(0, 150, back.r0Pts.Last());
        }

        [Fact]
        public void UvMappingHitsTheCornersAndTheCentreAndTurnsWithTheSides()
        {
            // Each side is a straight three-vertex list, start, midpoint and end, sampled by
            // LerpPolyline at t from 0 to 1.
            Func<double, Point2d> Side(double x0, double y0, double x1, double y1) =>
                t => UVTools.LerpPolyline(new List<Point2d> { new Point2d(x0, y0), new Point2d((x0 + x1) / 2, (y0 + y1) / 2), new Point2d(x1, y1) }, t);
            // A trapezoid: B0 and B1 run from the L side to the R side, L0 and R0 from B0 to B1.
            var b0 = Side(0, 100, 0, 0);
            var b1 = Side(200, 150, 250, -50);
            var l0 = Side(0, 100, 200, 150);
            var r0 = Side(0, 0, 250, -50);

            // u runs along the B sides and v from B0 to B1: (0,0) is B0's start, (1,0) its end,
            // and (0,1) and (1,1) are B1's ends.
            Near(0, 100, UVTools.MapToTargetUV(0, 0, b0, b1, l0, r0).Pt);
            Near(0, 0, UVTools.MapToTargetUV(1, 0, b0, b1, l0, r0).Pt);
            Near(200, 150, UVTools.MapToTargetUV(0, 1, b0, b1, l0, r0).Pt);
            Near(250, -50, UVTools.MapToTargetUV(1, 1, b0, b1, l0, r0).Pt);
            var centre = UVTools.MapToTargetUV(0.5, 0.5, b0, b1, l0, r0);
            // B0 and B1 meet t = 0.5 at (0,50) and (225,50), and L0 and R0 at (100,125) and
            // (125,-25). Both pairs and the four corners all average to (112.5,50).
            Near(112.5, 50, centre.Pt);
            // The angle is that of the source X axis (u) at that place: the mean of the two B sides here.
            Assert.Equal(Math.Atan2(-150, 25), centre.Angle, 6);
            // On B0 itself (v = 0) the angle is B0's straight-down direction.
            Assert.Equal(-Math.PI / 2, UVTools.MapToTargetUV(0.5, 0, b0, b1, l0, r0).Angle, 6);

            Assert.Equal(new[] { 0.0, 1.0 }, UVTools.MapToSourceUV_Box(new Point3d(1000, 1200, 0), 1000, 1100, 1000, 1200));
            // The box spans x 1000 to 1100 and y 1000 to 1200: (1050 - 1000) / 100 = 0.5 and (1050
            // - 1000) / 200 = 0.25.
            Assert.Equal(new[] { 0.5, 0.25 }, UVTools.MapToSourceUV_Box(new Point3d(1050, 1050, 0), 1000, 1100, 1000, 1200));
        }

        [Fact]
        public void CleanPolylineDropsNearDuplicatesAndKeepsArcs()
        {
            // A near duplicate after a straight span hands its bulge back; the closing near duplicate goes too.
            var pl = Poly(true, (0, 0, 0), (0.005, 0, 0.5), (100, 0, 0), (100, 100, 0), (0, 100, 0), (0.002, 0.001, 0));
            // CleanPolyline edits the given polyline in place, so the asserts read pl after the
            // call.
            FreeFormUVDeform.FreeFormUVDeform.CleanPolyline(pl);
            // (0.005,0) is dropped and its bulge 0.5 moves to vertex 0, and the closing
            // (0.002,0.001) is dropped, leaving the four square corners.
            Assert.Equal(4, pl.NumberOfVertices);
            Assert.Equal(0.5, pl.GetBulgeAt(0));
            Near(0, 100, pl.GetPoint2dAt(3));

            // An existing arc before the duplicate is kept.
            var arc = Poly(false, (0, 0, 0.3), (0.005, 0, 0.5), (100, 0, 0));
            FreeFormUVDeform.FreeFormUVDeform.CleanPolyline(arc);
            // The near-duplicate is dropped, but vertex 0 already had bulge 0.3, so the
            // duplicate's 0.5 is discarded.
            Assert.Equal(2, arc.NumberOfVertices);
            Assert.Equal(0.3, arc.GetBulgeAt(0));
            Near(100, 0, arc.GetPoint2dAt(1));
        }
    }
}
