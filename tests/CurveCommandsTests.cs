/*
 * Runs the board and curve commands through a scripted host drawing and checks the entities they
 * leave behind. The shapes checked are blended splines, bands, fitted splines, hole rows, broken
 * pieces, split board outlines, scattered stars and a droplet grid. Each test builds a fresh
 * Drawing, types host drawing commands and then a plug-in command with its answers in prompt
 * order. It then reads entities back in the order they were added, so Skip and Take separate the
 * typed inputs from the results. The last tests call BoardSplit's outline walk directly, and reach
 * a private reversal method through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELROLOR.BoardSplit;
using Xunit;

namespace MELROLOR.Tests
{
    public class CurveCommandsTests
    {
        /// <summary>
        /// Points are compared by distance within 1e-6 because command results come from
        /// floating-point geometry; the failure message prints both points.
        /// </summary>
        private static void Near(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-6, $"{expected} != {actual}");

        // --- the curve and board commands, run from the host ---

        [Fact]
        public void InterpolateSplinesDrawsTheInnerBlendsOnly()
        {
            var d = new Drawing();
            d.Type("LINE", "0,0", "100,0", "LINE", "0,40", "200,40", "InterpolateSplines", "7", "8", "");
            var splines = d.All<Spline>();
            // Twenty steps would give 21 blends counting both edge curves; only the 19 inner ones
            // are drawn, so index 4 is step j = 5.
            Assert.Equal(19, splines.Count);
            // j = 5 of 20: a quarter of the way, at both ends.
            Near(new Point3d(0, 10, 0), splines[4].StartPoint);
            // At j = 5 of 20 the end lies a quarter of the way from (100,0) to (200,40): x 100 +
            // 25 = 125, y 0 + 10 = 10.
            Near(new Point3d(125, 10, 0), splines[4].EndPoint);
            // No blend starts on either picked line at y 0 or y 40, which shows the edge curves
            // themselves are not redrawn.
            Assert.DoesNotContain(splines, s => s.StartPoint.Y < 1 || s.StartPoint.Y > 39);
        }

        [Fact]
        public void BandLinesIncludesBothEdgesAndNeedsTwoLines()
        {
            var d = new Drawing();
            d.Type("SPLINE", "0,0", "50,10", "100,0", "", "SPLINE", "0,40", "50,50", "100,40", "",
                "BandLines", "7", "8", "1", "BandLines", "7", "8", "5");
            // Skip(2) drops the two picked splines; of the two BandLines runs only one adds
            // curves, since exactly five start heights remain.
            var ys = d.All<Spline>().Skip(2).Select(s => s.StartPoint.Y).ToList();
            // Four bands between y 0 and y 40 step by 10, and both edges are included, giving five
            // heights.
            Assert.Equal(new[] { 0.0, 10, 20, 30, 40 }, ys.Select(y => Math.Round(y, 6)));
            // The last spline added is the top edge copy, ending where the upper picked spline
            // ends.
            Near(new Point3d(100, 40, 0), d.All<Spline>().Last().EndPoint);
        }

        [Fact]
        public void CurveToSplineFitsASplineThroughEachPolylinesVertices()
        {
            var d = new Drawing();
            d.Type("PLINE", "0,0", "10,0 1", "20,0", "20,10", "", "LINE", "0,0", "5,5", "curveToSpline", "all");
            // Selecting all also picks the line, yet only one spline appears, so only the polyline
            // is converted.
            var s = Assert.Single(d.All<Spline>());
            // One fit point per polyline vertex: four vertices give four fit points, the second at
            // (10,0) and the last at (20,10).
            Assert.Equal(4, s.NumFitPoints);
            Near(new Point3d(10, 0, 0), s.GetFitPointAt(1));
            Near(new Point3d(20, 10, 0), s.GetFitPointAt(3));
        }

        [Fact]
        public void HlPlacesHolesAtFixedSpacingOrSpreadsThemEvenly()
        {
            var d = new Drawing();
            d.Type("LINE", "0,0", "100,0", "hl", "7", "1", "30", "");
            // Spacing 30 along a 100-long line puts holes at 0, 30, 60 and 90; the leftover 10 at
            // the end gets no hole.
            Assert.Equal(new[] { 0.0, 30, 60, 90 }, d.All<Circle>().Select(c => Math.Round(c.Center.X, 6)));
            Assert.All(d.All<Circle>(), c => Assert.Equal(1, c.Radius));

            var e = new Drawing();
            e.Type("LINE", "0,0", "100,0", "hl", "7", "2", "30", "j");
            var xs = e.All<Circle>().Select(c => Math.Round(c.Center.X, 3)).Distinct().OrderBy(x => x);
            // With the j answer the 100 length is split into three even gaps of 33.333, so both
            // ends get a hole; Distinct folds circles that share an x.
            Assert.Equal(new[] { 0, 33.333, 66.667, 100 }, xs);
        }

        [Fact]
        public void HlAsksAgainForASpacingNotAboveZeroAndSpreadsWithoutDoubleHoles()
        {
            var d = new Drawing();
            // The spacing answers 0 and -5 are refused and asked for again, and 25 is the value
            // taken.
            var output = d.Type("LINE", "0,0", "100,0", "hl", "7", "1", "0", "-5", "25", "j");
            Assert.Contains("值必须非零", output);
            // four gaps of 25: the last step lands on the end hole, which is drawn once
            Assert.Equal(new[] { 0.0, 25, 50, 75, 100 }, d.All<Circle>().Select(c => Math.Round(c.Center.X, 6)).OrderBy(x => x));

            var e = new Drawing();
            // Skip(1) below drops the picked circle; its circumference 2π·10 ≈ 62.8 spread with
            // spacing near 10 gives six holes.
            e.Type("CIRCLE", "0,0", "10", "hl", "7", "1", "10", "j");
            // a circle ends at its start: six holes 60 degrees apart, none twice
            var holes = e.All<Circle>().Skip(1).Select(c => $"{Math.Round(c.Center.X, 6)},{Math.Round(c.Center.Y, 6)}").ToList();
            Assert.Equal(6, holes.Distinct().Count());
            // A count equal to the distinct count shows no hole is repeated where the closed curve
            // returns to its start.
            Assert.Equal(6, holes.Count);
        }

        [Fact]
        public void BreakCurveAddsRedPiecesAndKeepsTheOriginals()
        {
            var d = new Drawing();
            d.Type("LINE", "0,0", "100,0", "LINE", "50,-50", "50,50", "CIRCLE", "50,0", "20", "Test_BreakCurve", "all");
            var pieces = d.All<Curve>().Skip(3).ToList();
            // Each line is cut at the other line and at two circle crossings, giving 4 + 4 pieces,
            // and the circle is cut at four crossings into 4 arcs: 12 in all.
            Assert.Equal(12, pieces.Count);
            Assert.All(pieces, p => Assert.Equal(1, p.ColorIndex));
            Assert.Equal(4, pieces.OfType<Arc>().Count());
            // The originals keep colour 256 (ByLayer) while every piece has colour 1.
            Assert.All(d.All<Curve>().Take(3), c => Assert.Equal(256, c.ColorIndex));
            // The first line is still its full 100 long, so breaking adds copies and does not trim
            // the original.
            Assert.Equal(100, d.All<Line>()[0].Length);
        }

        [Fact]
        public void SplitBoardAddsClosedOutlinesAndErasesThePicks()
        {
            var d = new Drawing();
            d.Type("PLINE", "0,0", "100,0", "100,100", "0,100", "C", "ARC", "50,-10", "30,50", "50,110",
                "LINE", "0,20", "100,20", "SplitBoard", "0", "0", "all");
            var outlines = d.All<Polyline>();
            Assert.Equal(4, outlines.Count);
            // The picked line and arc are erased, and the original square is gone too, since only
            // four polylines remain.
            Assert.Empty(d.All<Line>());
            Assert.Empty(d.All<Arc>());
            Assert.All(outlines, p => Assert.True(p.Closed));
            // The areas sum to the square's 10000, so the outlines cover the board with no gap or
            // overlap.
            Assert.Equal(10000, outlines.Sum(p => p.Area), 6);
            Assert.Contains(outlines, p => Math.Abs(p.Area - 2662.57054) < 1e-4);

            var single = new Drawing();
            // A single line is refused with a message and nothing is erased.
            Assert.Contains("线条数不满足要求", single.Type("LINE", "0,0", "100,0", "SplitBoard", "0", "0", "all"));
            Assert.Single(single.All<Line>());
        }

        [Fact]
        public void StarCeilingScattersTwoSizesKeepingTheSpacing()
        {
            var d = new Drawing();
            var output = d.Type("SPLINE", "0,0", "200,100", "400,0", "", "GenerateStarCeilingNatural", "all",
                "5", "5", "60", "6", "0.01", "2", "5", "0.2", "0.1", "0.2", "1");
            var stars = d.All<Circle>();
            Assert.NotEmpty(stars);
            Assert.Contains($"共生成{stars.Count}颗星星", output);
            // Every star has one of the two radii 2 or 5.
            Assert.All(stars, s => Assert.Contains(s.Radius, new[] { 2.0, 5.0 }));
            // Every pair keeps at least the typed gap of 6 between their edges, allowing 1e-9 for
            // rounding.
            for (int i = 0; i < stars.Count; i++)
                for (int j = i + 1; j < stars.Count; j++)
                    Assert.True(stars[i].Center.DistanceTo(stars[j].Center) >= stars[i].Radius + stars[j].Radius + 6 - 1e-9);
        }

        [Fact]
        public void DropletPatternRunsColumnsDownFromTheOrigin()
        {
            var d = new Drawing();
            d.Type("HoleDropletPattern", "3", "4", "", "0.5", "", "", "0");
            var holes = d.All<Circle>();
            // Three columns by four rows give 12 holes.
            Assert.Equal(12, holes.Count);
            Assert.All(holes, h => Assert.Equal(0.5, h.Radius));
            Assert.Equal(new[] { 0.0, 5, 10 }, holes.Select(h => h.Center.X).Distinct());
            // Columns step right by 5 from x 0 and rows step down by 5 from y 0, so the grid grows
            // into negative y.
            Assert.Equal(new[] { 0.0, -5, -10, -15 }, holes.Select(h => h.Center.Y).Distinct());
        }

        // --- the board split's outline walk ---

        private static PointProperty P(int n, double x, double angle) => new PointProperty { curverNumber = n, point = new Point3d(x, 0, 0), angle = angle, plusMinus = 1 };

        [Fact]
        public void NextCurveTakesTheTightestTurnInItsDirectionAtOneJunction()
        {
            // Ends of curves 0 to 3 lie within 0.05 of each other with angles 0, 90, 180 and 270,
            // while curve 4's end lies 0.2 away with angle 1.
            var pts = new List<PointProperty> { P(0, 0, 0), P(1, 0, 90), P(2, 0, 180), P(3, 0.05, 270), P(4, 0.2, 1) };
            // Leaving curve 0 in direction 1, the pick is curve 3, so an end 0.05 away still
            // counts as the same junction.
            Assert.Equal(new[] { 3, 3 }, BoardSplit.BoardSplit.NextCurve(0, pts, 1));
            // Curve 4 would be the tightest the other way, but it lies 0.2 away.
            Assert.Equal(new[] { 1, 1 }, BoardSplit.BoardSplit.NextCurve(0, pts, -1));
            // Curve 4 has no other end close enough, so the first element comes back as -1.
            Assert.Equal(-1, BoardSplit.BoardSplit.NextCurve(4, pts, 1)[0]);
        }

        [Theory]
        [InlineData("0", "0", new[] { 3000.0, 7000 })]
        [InlineData("4000", "0", new[] { 7000.0 })]
        [InlineData("0", "50", new[] { 7000.0 })]
        // both left out: the picked outline stays
        [InlineData("8000", "0", new[] { 10000.0 })]
        public void SplitBoardLeavesOutOutlinesUnderTheMinimums(string area, string width, double[] expected)
        {
            var d = new Drawing();
            // The line at x 30 cuts the 100 by 100 square into a 30 by 100 strip of area 3000 and
            // a 70 by 100 part of area 7000. A minimum area of 4000 or a minimum width of 50 drops
            // the strip. A minimum area of 8000 drops both parts, so the picked square remains.
            d.Type("PLINE", "0,0", "100,0", "100,100", "0,100", "C", "LINE", "30,-10", "30,110", "SplitBoard", area, width, "all");
            Assert.Equal(expected, d.All<Polyline>().Select(p => Math.Round(p.Area, 6)).OrderBy(a => a));
        }

        [Fact]
        public void SplitBoardAddsNothingForAnOpenChainAndKeepsIt()
        {
            var d = new Drawing();
            d.Type("LINE", "0,0", "100,0", "LINE", "100,0", "100,100", "LINE", "0,0", "0,100", "SplitBoard", "0", "0", "all");
            Assert.Equal(3, d.All<Line>().Count);
            // Three lines form an open U; nothing is added or erased, so exactly the three lines
            // remain.
            Assert.Equal(3, d.Db.Entities().Count());
        }

        [Fact]
        public void CurveReverseNegatesBulgesAndKeepsTheOutline()
        {
            var pl = new Polyline();
            // The last vertex repeats the first, and only the side from (10,0) to (10,10) bulges.
            var vs = new[] { (0, 0, 0.0), (10, 0, 0.5), (10, 10, 0), (0, 10, 0), (0, 0, 0) };
            for (int i = 0; i < vs.Length; i++) pl.AddVertexAt(i, new Point2d(vs[i].Item1, vs[i].Item2), vs[i].Item3, 0, 0);
            pl.Closed = true;
            // CurveReverse is private and static, so it is reached through reflection.
            var reverse = typeof(BoardSplit.BoardSplit).GetMethod("CurveReverse", BindingFlags.NonPublic | BindingFlags.Static);
            var r = (Polyline)reverse.Invoke(null, new object[] { pl });
            Assert.True(r.Closed);
            Assert.Equal(new Point2d(10, 10), r.GetPoint2dAt(2));
            // With five vertices, index 2 stays (10,10). The bulged side from (10,0) to (10,10)
            // now runs from index 2 to 3 in the other direction, so its bulge changes sign to
            // -0.5.
            Assert.Equal(-0.5, r.GetBulgeAt(2));
            Assert.Equal(0, r.GetBulgeAt(1));
            // Reversal keeps the same outline, so area and length match to nine places.
            Assert.Equal(pl.Area, r.Area, 9);
            Assert.Equal(pl.Length, r.Length, 9);
        }
    }
}
