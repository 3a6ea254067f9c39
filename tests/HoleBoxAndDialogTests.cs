/*
 * Drives the hole commands holeBox1, imageSc, HDHolePixe, TZKJ and holedraw through a Drawing's
 * typed input, then checks the circles left in the drawing or what the command's window shows.
 * Helpers build the typed input as circles and closed rectangles, and read results back as a
 * sorted centre list or as the entity lines of the last LIST. For commands that open a window, a
 * Windows Forms timer polls for the new form while Type is still blocked in it, reads the form and
 * closes it so the command can finish. In a fresh Drawing the first entity gets handle 7 and each
 * later one the next hex number, so "7 8 9 A" picks the first four circles drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace MELROLOR.Tests
{
    public class HoleBoxAndDialogTests
    {
        /// <summary>Runs the input while a timer waits for a dialog the command opens, reads it, then closes it.</summary>
        private static T Dialog<T>(Drawing d, Func<Form, T> read, params string[] input)
        {
            // Forms already open before the command are remembered, so the timer only reacts to a
            // window the command itself opens.
            var before = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList();
            T got = default(T);
            bool seen = false;
            // A Windows Forms timer ticks on the UI thread, so it fires inside the modal loop of
            // the command's dialog while d.Type below is still running.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in System.Windows.Forms.Application.OpenForms)
                {
                    // Hidden forms and the ones listed in before are passed over, so only a newly
                    // shown window is read.
                    if (!f.Visible || before.Contains(f)) continue;
                    // The timer stops before reading, so a later tick cannot read or close a
                    // second form while read is still running.
                    timer.Stop();
                    // The form is closed in finally even if read throws; otherwise the dialog
                    // would stay modal and Type would never return.
                    try { got = read(f); seen = true; }
                    finally { f.Close(); }
                    // Only the first new visible form is handled; any later dialog from the same
                    // input is left to the command.
                    return;
                }
            };
            timer.Start();
            var output = d.Type(input);
            timer.Dispose();
            // The command's printed output goes into the failure message, so a command that
            // stopped at a prompt can be told apart from one that showed nothing.
            Assert.True(seen, "no dialog opened: " + output);
            return got;
        }

        /// <summary>What the dialog paints at these client points, as grey levels (red channel).</summary>
        private static int[] Pixels(Form f, params Point[] at)
        {
            // The bitmap matches the client area, so the test coordinates are client pixels with
            // 0,0 at the top-left.
            var pic = new Bitmap(f.ClientSize.Width, f.ClientSize.Height);
            f.DrawToBitmap(pic, new Rectangle(Point.Empty, pic.Size));
            // Only the red channel is returned; the colours checked here are greys, black and
            // white, where red matches the other channels.
            return at.Select(p => (int)pic.GetPixel(p.X, p.Y).R).ToArray();
        }

        /// <summary>
        /// Each "x,y r" entry becomes three inputs: CIRCLE, the centre and the radius.
        /// </summary>
        private static string[] Circles(params string[] xyr) =>
            xyr.SelectMany(s => { var p = s.Split(' '); return new[] { "CIRCLE", p[0], p[1] }; }).ToArray();

        /// <summary>
        /// The closed polyline runs through the four corners in turn, and "C" closes it back to the
        /// first.
        /// </summary>
        private static string[] Rect(double x0, double y0, double x1, double y1) =>
            new[] { "PLINE", $"{x0},{y0}", $"{x1},{y0}", $"{x1},{y1}", $"{x0},{y1}", "C" };

        /// <summary>
        /// Ordinal sorting makes the result independent of entity order; for example "115,15:2"
        /// sorts before "5,0:4" because '1' comes before '5'.
        /// </summary>
        private static string Centers(IEnumerable<Circle> cs) =>
            string.Join(" ", cs.Select(c => $"{c.Center.X},{c.Center.Y}:{c.Radius}").OrderBy(s => s, StringComparer.Ordinal));

        /// <summary>The entity lines of the last LIST in the output.</summary>
        private static string[] Listed(string output) =>
            output.Substring(output.LastIndexOf("命令: LIST") + 8).Split('\n').Where(l => l.Length > 0 && !l.StartsWith("命令")).ToArray();

        [Fact]
        public void HoleBox1CopiesEachPickedHoleToItsGridPointInTheCell()
        {
            var d = new Drawing();
            // Circles of radius 1 to 4 get handles 7 to A, and the rectangle 100..130 x 0..20 gets
            // B.
            var input = Circles("0,5 1", "5,5 2", "0,0 3", "5,0 4").Concat(Rect(100, 0, 130, 20)).ToList();
            input.AddRange(new[] { "holeBox1", "7 8 9 A", "10", "10", "5", "B" });
            // The picked holes stay where they are, so the drawing ends with eight circles: the
            // four originals and one copy of each.
            d.Type(input.ToArray());
            // cell 100..130 x 0..20, edge 5, spacing 10: columns 105,115,125 and rows 15,5; two hole columns fill two
            Assert.Equal("0,0:3 0,5:1 105,15:1 105,5:3 115,15:2 115,5:4 5,0:4 5,5:2", Centers(d.All<Circle>()));
        }

        [Fact]
        public void HoleBox1SnapsColumnsOfANarrowerNeighbourCellOntoTheDenserOnes()
        {
            var d = new Drawing();
            var input = new List<string>();
            // Twelve radius-1 circles in 4 rows of 3 at x -100..-90 get handles 7 to 12, and the
            // two rectangles get 13 and 14.
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 3; c++)
                    input.AddRange(Circles($"{-100 + 5 * c},{-100 - 5 * r} 1"));
            input.AddRange(Rect(0, 30, 30, 50));   // columns 5,15,25
            input.AddRange(Rect(0, 0, 35, 20));    // columns 5,17.5,30 before merging
            input.AddRange(new[] { "holeBox1", "7 8 9 A B C D E F 10 11 12", "10", "10", "5", "13 14" });
            d.Type(input.ToArray());
            // The originals all lie at x of -90 or less, so x >= 0 keeps only the copies.
            var copies = d.All<Circle>().Where(c => c.Center.X >= 0).ToList();
            Assert.Equal(12, copies.Count);
            Assert.Equal(new[] { 5.0, 15, 25 }, copies.Select(c => c.Center.X).Distinct().OrderBy(x => x));
            // The four hole rows are split two per cell: 15 and 5 in the lower cell 0..20, 45 and
            // 35 in the upper cell 30..50.
            Assert.Equal(new[] { 5.0, 15, 35, 45 }, copies.Select(c => c.Center.Y).Distinct().OrderBy(y => y));
        }

        [Fact]
        public void HoleBox1KeepsColumnsNeitherCellCanTakeAndGivesANarrowCellOneColumn()
        {
            var d = new Drawing();
            // Six holes form one row, and the rectangles 0..30 and 28..58, with handles D and E,
            // overlap by 2.
            var input = Circles("-100,0 1", "-95,0 1", "-90,0 1", "-85,0 1", "-80,0 1", "-75,0 1").Concat(Rect(0, 0, 30, 20)).Concat(Rect(28, 0, 58, 20)).ToList();
            input.AddRange(new[] { "holeBox1", "7 8 9 A B C", "10", "10", "5", "D E" });
            // columns 25 and 33 lie closer than 10, but 25 is left of the right cell's margin: both stay
            Assert.True(Task.Run(() => d.Type(input.ToArray())).Wait(10000), "holeBox1 did not end");
            // Skip(6) drops the six originals, which were created first; the left cell gets
            // 5,15,25 and the right cell 33,43,53, all on the single row 15 (20 - 5).
            Assert.Equal("15,15:1 25,15:1 33,15:1 43,15:1 5,15:1 53,15:1", Centers(d.All<Circle>().Skip(6)));

            d = new Drawing();
            input = Circles("0,5 1", "5,5 2", "0,0 3", "5,0 4").Concat(Rect(0, 0, 18, 30)).ToList();
            input.AddRange(new[] { "holeBox1", "7 8 9 A", "10", "10", "5", "B" });
            // The cell is 18 wide and 30 high, so the rows fall at 25 and 15; with only one
            // column, just the left hole column (radii 1 and 3) gets copies.
            d.Type(input.ToArray());
            // 8 between the margins: one column, on the left margin
            Assert.Equal("5,15:3 5,25:1", Centers(d.All<Circle>().Skip(4)));
        }

        [Fact]
        public void ImageScStretchesThePatternWithInterpolatedWidthsAndErasesTheOld()
        {
            var d = new Drawing();
            // 4 columns x 3 rows at spacing 10, radius 1 to 4 from left to right
            d.Type(Circles(Enumerable.Range(0, 3).SelectMany(row => Enumerable.Range(0, 4).Select(col => $"{col * 10},{row * 10} {col + 1}")).ToArray()));
            // The largest handle among the originals; the assertion below shows that every one of
            // them is gone after the stretch.
            var old = d.All<Circle>().Max(c => c.Handle.Value);
            // The base point is 0,0 and the drag is 60,-60; at spacing 10 that adds 6 columns and
            // 6 rows to the 4 x 3 pattern.
            d.Type("imageSc", "all", "0,0", "60,-60");
            var cs = d.All<Circle>();
            // 6 columns and 6 rows more: 10 x 9 holes at the same spacing, from the top-left hole
            Assert.Equal(90, cs.Count);
            Assert.DoesNotContain(cs, c => c.Handle.Value <= old);
            // The top-left hole at 0,20 keeps radius 1, the corner at 90,-60 takes the largest
            // original radius 4, and the radius at x = 10 lies between them.
            Assert.Equal(1.0, cs.Single(c => c.Center.X == 0 && c.Center.Y == 20).Radius, 6);
            Assert.Equal(1.4, cs.Single(c => c.Center.X == 10 && c.Center.Y == 20).Radius, 6);
            Assert.Equal(4.0, cs.Single(c => c.Center.X == 90 && c.Center.Y == -60).Radius, 6);
        }

        [Fact]
        public void ImageScRefusesAStretchThatIsTooShortOrLeavesTooFewColumns()
        {
            var d = new Drawing();
            var input = Circles("0,10 1", "10,10 2", "0,0 3", "10,0 4").ToList();
            // The first run drags only 0.5 along X and the second drags 20,-60; each run prints
            // its own refusal, checked on the next two lines.
            input.AddRange(new[] { "imageSc", "all", "0,0", "0.5,0", "imageSc", "all", "0,0", "20,-60" });
            var output = d.Type(input.ToArray());
            Assert.Contains("拉伸间距太小", output);
            Assert.Contains("拉伸后尺寸太小", output);
            // After both refusals the four original circles are unchanged.
            Assert.Equal("0,0:3 0,10:1 10,0:4 10,10:2", Centers(d.All<Circle>()));
        }

        [Fact]
        public void HdHolePixeShowsOnePixelAHoleWiderHolesDarker()
        {
            var d = new Drawing();
            var input = Circles("0,10 1", "10,10 2", "0,0 3", "10,0 4").ToList();
            input.AddRange(new[] { "HDHolePixe", "all" });
            // a 2 x 2 picture in a 400 x 400 window: one 200 px square a hole
            var px = Dialog(d, f => Pixels(f, new Point(100, 100), new Point(300, 100), new Point(100, 300), new Point(300, 300)), input.ToArray());
            // Radii 1, 2, 3 and 4 map linearly from white to black in steps of 255 / 3 = 85: 255,
            // 170, 85, 0.
            Assert.Equal(new[] { 255, 170, 85, 0 }, px);
        }

        [Fact]
        public void HdHolePixeLiftsTheRangeForUnevenRowsAndLeavesEmptySlotsWhite()
        {
            var d = new Drawing();
            // The upper row has three holes with radii 1, 2 and 4, and the lower row only two,
            // both of radius 4.
            var input = Circles("0,10 1", "10,10 2", "20,10 4", "0,0 4", "10,0 4").ToList();
            input.AddRange(new[] { "HDHolePixe", "all" });
            // 3 x 2 picture, squares of 133 px; the missing third hole of the lower row is the last square
            var px = Dialog(d, f => Pixels(f, new Point(66, 66), new Point(333, 66), new Point(333, 200)), input.ToArray());
            // With uneven rows the smallest hole reads 245 rather than 255, the largest reads 0,
            // and only the empty slot at the lower right is pure white.
            Assert.Equal(new[] { 245, 0, 255 }, px);
        }

        [Fact]
        public void TzkjListsBucketsByCornerCountThenWidthAndSkipsShapesOverTheLimit()
        {
            var d = new Drawing();
            // Three circles of radius 2, one of radius 3 and two 4 x 4 squares count as holes; the
            // 200 x 200 rectangle is over the limit.
            var input = Circles("0,0 2", "10,0 2", "20,0 3", "30,0 2").Concat(Rect(0, 10, 4, 14)).Concat(Rect(10, 10, 14, 14))
                .Concat(Rect(-100, -100, 100, 100)).ToList();
            input.AddRange(new[] { "TZKJ", "all" });
            // Every row of the window's single ListView is read as its subitem texts joined by
            // "/".
            var rows = Dialog(d, f => f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                .Select(it => string.Join("/", it.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray(), input.ToArray());
            // Each row is width / corner count / number: three circles of width 4, one circle of
            // width 6 and two four-cornered squares of width 4, with zero corners listed before
            // four.
            Assert.Equal(new[] { "4/0/3", "6/0/1", "4/4/2" }, rows);
        }

        [Fact]
        public void TzkjSaysSoInAMessageBoxWhenNoHoleIsUnderTheLimit()
        {
            var d = new Drawing();
            // With only the oversized rectangle selected nothing qualifies, so the window that
            // opens is a message box, identified here by its caption.
            var input = Rect(-100, -100, 100, 100).Concat(new[] { "TZKJ", "all" }).ToArray();
            var caption = Dialog(d, f => f.Text, input);
            Assert.Equal("注意", caption);
        }

        [Fact]
        public void TzkjAndHoleDrawTakeACircleUnderTheRadiusLimitForAHole()
        {
            // the limit is radius 50; a circle of radius 40 has an area above 50 squared
            var input = Circles("50,50 40").Concat(Rect(0, 0, 100, 100)).ToArray();
            var d = new Drawing();
            // Row counts are summed over all list views; a single row shows that the circle was
            // taken as a hole.
            var rows = Dialog(d, f => f.Controls.OfType<ListView>().Sum(l => l.Items.Count), input.Concat(new[] { "TZKJ", "all" }).ToArray());
            Assert.Equal(1, rows);
            var e = new Drawing();
            // border 0..100 scaled by 6 into the 600 x 600 window: the circle's centre is black (a hole), not grey (border)
            var px = Dialog(e, f => Pixels(f, new Point(300, 300)), input.Concat(new[] { "holedraw", "", "all" }).ToArray());
            Assert.Equal(new[] { 0 }, px);
        }

        [Fact]
        public void HoleDrawShowsHolesInsideTheBorderAndLeavesTheDrawingUnchanged()
        {
            var d = new Drawing();
            var input = Rect(0, 0, 100, 100).Concat(Circles("20,20 5"))
                .Concat(new[] { "PLINE", "50,35", "70,35 1", "70,45", "50,45 1", "C", "LIST" }).ToArray();
            // The LIST taken before holedraw is kept to compare with the one taken after it.
            var before = d.Type(input);
            // border 0..100 x 0..100 scaled by 6 into the 600 x 600 window, Y turned down
            Func<double, double, Point> at = (x, y) => new Point((int)(x * 6), (int)((100 - y) * 6));
            var px = Dialog(d, f => Pixels(f, at(20, 20), at(60, 40), at(73, 40), at(80, 40), at(40, 50)), "holedraw", "", "all");
            // holes black (the slot's round end on the right too), border grey
            Assert.Equal(new int[] { 0, 0, 0, Color.LightGray.R, Color.LightGray.R }, px);
            // The three listed entities are the border, the circle and the slot.
            Assert.Equal(3, Listed(before).Length);
            // An identical second LIST shows that holedraw changed nothing in the drawing.
            Assert.Equal(Listed(before), Listed(d.Type("LIST")));
        }

        [Fact]
        public void HoleDrawCancelledAtTheBorderLeavesTheHolesWhereTheyWere()
        {
            var d = new Drawing();
            var before = Listed(d.Type(Circles("10,50 5").Concat(new[] { "LIST" }).ToArray()));
            Assert.Single(before);
            // After answering "n" and picking all, the run is cancelled with esc at the border
            // prompt, and LIST shows the circle unchanged.
            Assert.Equal(before, Listed(d.Type("holedraw", "n", "all", "esc", "LIST")));
        }
    }
}
