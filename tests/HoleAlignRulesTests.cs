using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using MELROLOR.HoleAlign;
using Xunit;
using static MELROLOR.HoleAlign.HoleAlign;

namespace MELROLOR.Tests
{
    public class HoleAlignRulesTests
    {
        static PointParameter Hole(double x, double y) =>
            new PointParameter { centerPt = new Point3d(x, y, 0), originalCenterPt = new Point3d(x, y, 0), holeExist = true };

        /// <summary>Rows as "x,x|x": X of each hole, "~" when marked for moving, "*" for a placeholder.</summary>
        static string Show(List<List<PointParameter>> rows) => string.Join("|", rows.Select(r => string.Join(",",
            r.Select(p => p.centerPt.X + (p.holeEdit ? "~" : "") + (p.holeExist ? "" : "*")))));

        [Fact]
        public void DividePointsStartsRowBeyondToleranceFromRowStartThenYAlignsToFirst()
        {
            // sorted top to bottom; 44 is within 5 of 47 but not of the row's first point 50
            var sorted = new[] { Hole(5, 50), Hole(1, 47), Hole(3, 44), Hole(2, 30) }.ToList();
            var rows = DividePoints(sorted, 5);
            Assert.Equal("1,5|3|2", Show(rows));
            rows = pListYAlign(rows);
            Assert.Equal("1,5~|3|2", Show(rows));
            Assert.All(rows[0], p => Assert.Equal(47, p.centerPt.Y));      // leftmost hole sets the row's Y
            Assert.Equal(new Point3d(5, 50, 0), rows[0][1].originalCenterPt);
        }

        // Row i lies at Y 100 - 10 i; tolerance 2; fill size 3.
        [Theory]
        [InlineData("0,10,20|0.5,20", "0,10,20|0~,10*,20~")]               // snap; right of column: placeholder in this row
        [InlineData("0,10|0,10|-10,0,10", "-10*,0,10|-10*,0~,10~|-10,0~,10~")] // left of column: placeholders in every row above
        [InlineData("0|0,10", "0,10*|0~,10")]                              // row 0 ran out: placeholder in earlier rows
        [InlineData("0,10|0", "0,10|0~,10*")]                              // short row padded
        [InlineData("0,10", "0,10")]                                       // single row unchanged
        public void PListRowOrderFillsColumns(string input, string expected)
        {
            var rows = input.Split('|').Select((r, i) => r.Split(',').Select(x => Hole(double.Parse(x), 100 - 10 * i)).ToList()).ToList();
            rows = pListRowOrder(rows, 2, 3);
            Assert.Equal(expected, Show(rows));
            for (int i = 0; i < rows.Count; i++)
                Assert.All(rows[i], p =>
                {
                    Assert.Equal(100 - 10 * i, p.centerPt.Y);
                    if (!p.holeExist) Assert.Equal(new double[] { 3, 3 }, p.size);
                });
        }
    }
}
