using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.HoleTiled
{
    /// <summary>
    /// 平衡计算坐标对象
    /// </summary>
    public class Coordinate
    {
        /// <summary>
        /// Y坐标
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// 构造实例
        /// </summary>
        /// <param name="y">Y坐标</param>
        /// <param name="weight">重量</param>
        public Coordinate(double y, double weight)
        {
            // Weighted vertical position used in balance calculations; values are stored exactly
            // as given with no range check.
            Y = y;
            Weight = weight;
        }
    }
}
