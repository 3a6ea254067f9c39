using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.BoardSplit
{
    /// <summary>
    /// 切分后线段的端点属性
    /// </summary>
    public class PointProperty
    {
        /// <summary>线段编号</summary>
        public int curverNumber { get; set; }

        /// <summary>端点</summary>
        public Point3d point { get; set; }

        /// <summary>从端点进入线段的方向角(度)</summary>
        public double angle { get; set; }

        /// <summary>从该端点出发的凸度</summary>
        public double dBulge { get; set; }

        /// <summary>起点为1，终点为-1</summary>
        public int plusMinus { get; set; }

        /// <summary>线段颜色</summary>
        public Color color { get; set; }
    }
}
