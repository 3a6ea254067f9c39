/*
 * Runs hole commands from the command line of a fresh Drawing and checks the resulting geometry:
 * points turned into circles, holes replaced by shapes, spacing stretched or scaled, holes snapped
 * to a grid, rows aligned and gaps filled, plus generated patterns along or inside outlines. Each
 * test types drawing commands first, then the command under test with its prompts answered in
 * order, using handles or "all" to select. Results are read through All<T>, in creation order, and
 * coordinates are rounded or compared with a tolerance where the commands compute them.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace MELROLOR.Tests
{
    /// <summary>The hole commands of the first folders, each run from the host's command line.</summary>
    public class HoleCommandsTests
    {
        private static Point3d Centre(Entity e)
        {
            var x = e.GeometricExtents;
            return new Point3d((x.MinPoint.X + x.MaxPoint.X) / 2, (x.MinPoint.Y + x.MaxPoint.Y) / 2, 0);
        }

        [Fact]
        public void PtocReplacesPointsWithCirclesOfRadiusOneOnEnter()
        {
            var d = new Drawing();
            // The empty input at the end is the Enter that ends the command; both points become
            // circles of radius 1 and are removed.
            d.Type("POINT", "1,2", "POINT", "5,5", "PTOC", "all", "");
            var circles = d.All<Circle>();
            Assert.Equal(2, circles.Count);
            Assert.Empty(d.All<DBPoint>());
            Assert.All(circles, c => Assert.Equal(1.0, c.Radius));
            Assert.Contains(circles, c => c.Center.X == 5 && c.Center.Y == 5);
        }

        [Fact]
        public void NhsReplacesHolesByShapesOfTheirWidthOnItsLayer()
        {
            var d = new Drawing();
            d.Type("PLINE", "0,0", "4,0", "4,2", "0,2", "C", "CIRCLE", "10,10", "3");
            // Handle 7 is the 4 x 2 rectangle; the hexagon's first vertex 4,1 sits 2, half the
            // width, to the right of the centre 2,1.
            d.Type("NHS", "7", "n", "l");
            var hexagon = d.All<Polyline>().Single(p => p.Layer == "dorneria-holes");
            Assert.Equal(6, hexagon.NumberOfVertices);
            Assert.Equal(new Point3d(4, 1, 0), hexagon.GetPoint3dAt(0));
            // After the run with "n" the rectangle is still there beside the hexagon.
            Assert.Equal(2, d.All<Polyline>().Count);
            d.Type("NHS", "7", "", "");
            var circle = d.All<Circle>().Single(c => c.Layer == "dorneria-holes");
            // With the default answers the rectangle becomes a circle of radius 2, half its width
            // of 4, at its centre 2,1, and afterwards one polyline is left.
            Assert.Equal(2, circle.Radius, 9);
            Assert.True(circle.Center.IsEqualTo(new Point3d(2, 1, 0)));
            Assert.Single(d.All<Polyline>());
        }

        [Fact]
        public void KjjStretchesAlongXAboutTheBasePoint()
        {
            var d = new Drawing();
            d.Type("CIRCLE", "50,5", "1", "CIRCLE", "100,5", "1");
            // The base point is 0,0 and the start point 100 is dragged to 120, a factor of 1.2
            // along X: 50 goes to 60 and 100 to 120, while Y stays at 5.
            d.Type("kjj", "w", "h", "all", "0,0", "100,0", "120,0");
            Assert.Equal(new[] { 60.0, 120.0 }, d.All<Circle>().Select(c => Math.Round(c.Center.X, 9)));
            Assert.All(d.All<Circle>(), c => Assert.Equal(5, c.Center.Y, 9));
        }

        [Fact]
        public void KjjStretchesTowardAStartPointLeftOfOrBelowTheBase()
        {
            var d = new Drawing();
            // With the base at 100, moving 0 to -20 scales the distance from the base by 1.2, so
            // 50, 50 away, goes to 100 - 60 = 40.
            d.Type("CIRCLE", "50,5", "1", "CIRCLE", "0,5", "1", "kjj", "w", "h", "all", "100,0", "0,0", "-20,0");
            // the start hole reaches the end point, the one halfway moves half as far
            Assert.Equal(new[] { 40.0, -20.0 }, d.All<Circle>().Select(c => Math.Round(c.Center.X, 9)));
            var e = new Drawing();
            // The same stretch taken along Y with "v" moves the holes at Y 50 and 0 to 40 and -20.
            e.Type("CIRCLE", "5,50", "1", "CIRCLE", "5,0", "1", "kjj", "w", "v", "all", "0,100", "0,0", "0,-20");
            Assert.Equal(new[] { 40.0, -20.0 }, e.All<Circle>().Select(c => Math.Round(c.Center.Y, 9)));
        }

        [Fact]
        public void KjjScalesAllSpacingFromAMeasuredPair()
        {
            var d = new Drawing();
            d.Type("CIRCLE", "10,0", "1", "CIRCLE", "20,10", "1");
            // The pair 10,0 and 20,0 measures 10 and is given as 12, a factor of 1.2 about 0,0:
            // 10,0 goes to 12,0 and 20,10 to 24,12, while radii stay 1.
            d.Type("kjj", "h", "all", "0,0", "10,0", "20,0", "12");
            var centres = d.All<Circle>().Select(c => c.Center).ToList();
            Assert.True(centres[0].IsEqualTo(new Point3d(12, 0, 0)));
            Assert.True(centres[1].IsEqualTo(new Point3d(24, 12, 0)));
            Assert.All(d.All<Circle>(), c => Assert.Equal(1, c.Radius));
        }

        [Fact]
        public void GdkjjPutsHolesOnARegularGrid()
        {
            var d = new Drawing();
            d.Type("CIRCLE", "0,10", "1", "CIRCLE", "11,10.05", "1", "CIRCLE", "0.05,1", "1", "CIRCLE", "11.02,1.03", "1");
            // The centres, off by up to 0.05, snap to columns 10 apart and rows 8 apart, with the
            // top-left hole placed at 100,100 and rows going down.
            d.Type("gdkjj", "all", "10", "8", "100,100");
            var centres = d.All<Circle>().Select(c => c.Center).ToList();
            Assert.True(centres[0].IsEqualTo(new Point3d(100, 100, 0)));
            Assert.True(centres[1].IsEqualTo(new Point3d(110, 100, 0)));
            Assert.True(centres[2].IsEqualTo(new Point3d(100, 92, 0)));
            Assert.True(centres[3].IsEqualTo(new Point3d(110, 92, 0)));
        }

        [Fact]
        public void AhcAlignsRowsColumnsAndFillsMissingPlaces()
        {
            var d = new Drawing();
            d.Type("CIRCLE", "0,10.4", "1", "CIRCLE", "10.3,9.8", "1", "CIRCLE", "-0.2,0.3", "1");
            // The first run leaves two distinct Y values, and the two upper holes, 10.4 and 9.8,
            // share one Y.
            d.Type("AHC", "all", "s", "2");
            Assert.Equal(2, d.All<Circle>().Select(c => Math.Round(c.Center.Y, 9)).Distinct().Count());
            Assert.Equal(d.All<Circle>()[0].Center.Y, d.All<Circle>()[1].Center.Y);
            d.Type("AHC", "all", "a", "2", "y", "2", "y");
            var circles = d.All<Circle>();
            Assert.Equal(4, circles.Count);
            var filled = circles.Last();
            Assert.Equal(1, filled.Radius, 9);
            Assert.Equal(circles[1].Center.X, filled.Center.X, 9);
            // The added fourth circle has radius 1 and sits in the column of the second hole and
            // the row of the third, the empty corner of the 2 x 2 grid.
            Assert.Equal(circles[2].Center.Y, filled.Center.Y, 9);
        }

        [Fact]
        public void AhcCancelledAtTheFillShapeLeavesTheHolesAsTheyWere()
        {
            var d = new Drawing();
            d.Type("CIRCLE", "0,10.4", "1", "CIRCLE", "10.3,9.8", "1", "CIRCLE", "-0.2,0.3", "1");
            // Cancelling at the last prompt undoes nothing because nothing was changed: not even
            // the row alignment is applied.
            d.Type("AHC", "all", "a", "2", "y", "2", "esc");
            Assert.Equal(new[] { "0,10.4", "10.3,9.8", "-0.2,0.3" }, d.All<Circle>().Select(c => $"{c.Center.X},{c.Center.Y}"));
        }

        [Fact]
        public void DrawGalaxyDrawsFourArmsOfSmallCircles()
        {
            var d = new Drawing();
            d.Type("DrawGalaxy");
            var dots = d.All<Circle>();
            // 2000 dots make four arms of 500, each of radius 0.6.
            Assert.Equal(2000, dots.Count);
            Assert.All(dots, c => Assert.Equal(0.6, c.Radius));
            // Noise changes only the radius: the second dot of each arm lies at 0.1 rad past the arm's quarter turn.
            for (int arm = 0; arm < 4; arm++)
            {
                var dot = dots[arm * 500 + 1].Center;
                // IEEERemainder folds the angle difference into -π..π, so an offset of a full turn
                // still counts as zero.
                Assert.Equal(0, Math.IEEERemainder(Math.Atan2(dot.Y, dot.X) - 0.1 - arm * Math.PI / 2, 2 * Math.PI), 9);
            }
        }

        [Fact]
        public void GenerateHolesPutsAHundredHolesAlongAClosedOutlineAndRefusesAnOpenOne()
        {
            var d = new Drawing();
            // The first outline ends with Enter instead of "C", so it stays open; GenerateHoles
            // prints its refusal and adds nothing.
            d.Type("PLINE", "0,0", "100,0", "100,100", "0,100", "", "GenerateHoles", "7");
            Assert.Contains("所选多段线不是闭合的！", d.Output.ToString());
            Assert.Single(d.Db.Entities());
            // The closed outline is the second polyline, so it has handle 8 and is item [1] of
            // All<Polyline>.
            d.Type("PLINE", "0,0", "100,0", "100,100", "0,100", "C", "GenerateHoles", "8");
            var holes = d.All<Circle>();
            Assert.Equal(100, holes.Count);
            var outline = d.All<Polyline>()[1];
            // Every hole centre must lie within 0.25·√2, about 0.354, of the outline.
            Assert.All(holes, h => Assert.True(outline.GetClosestPointTo(h.Center, false).DistanceTo(h.Center) <= 0.25 * Math.Sqrt(2)));
        }

        [Fact]
        public void InsertHolesPoissonFillsTheOutlineWhereverAndHoweverItIsDrawn()
        {
            void Fills(Func<Point3d, bool> inside, params string[] vertices)
            {
                var d = new Drawing();
                d.Type(new[] { "PLINE" }.Concat(vertices).Concat(new[] { "C" }).ToArray());
                // The closed polyline just drawn is passed to the command by typing d.Last as the
                // selection.
                d.Type("InsertHolesPoisson", d.Last);
                var centres = d.All<Circle>().Select(c => c.Center).ToList();
                Assert.True(centres.Count > 10);
                Assert.All(centres, c => Assert.True(inside(c), c.ToString()));
                for (int i = 0; i < centres.Count; i++)
                    for (int j = i + 1; j < centres.Count; j++)
                        Assert.True(centres[i].DistanceTo(centres[j]) >= 3);
            }
            Fills(c => c.X >= 0 && c.X <= 40 && c.Y >= -25 && c.Y <= 0, "0,0", "40,0", "40,-25", "0,-25");
            // clockwise, away from the origin, not a box
            Fills(c => c.X >= 100 && c.Y >= 100 && (c.X - 100) / 40 + (c.Y - 100) / 30 <= 1, "100,100", "100,130", "140,100");
            // two vertices joined by half circles: the circle of radius 10 round 10,0
            Fills(c => c.DistanceTo(new Point3d(10, 0, 0)) <= 10, "0,0 1", "20,0 1");
        }
    }
}
