using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace MELROLOR.Tests
{
    public class HoleCommandsTests
    {
        [Fact]
        public void PtocReplacesPointsWithCirclesOfRadiusOneOnEnter()
        {
            var d = new Drawing();
            d.Type("POINT", "1,2", "POINT", "5,5", "PTOC", "all", "");
            var circles = d.All<Circle>();
            Assert.Equal(2, circles.Count);
            Assert.Empty(d.All<DBPoint>());
            Assert.All(circles, c => Assert.Equal(1.0, c.Radius));
            Assert.Contains(circles, c => c.Center.X == 5 && c.Center.Y == 5);
        }
    }
}
