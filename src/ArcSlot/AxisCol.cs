/*
 * Holds the coordinate data for laying out holes in grid cells: the spacing values, the lists of
 * column and row coordinates, and dictionaries keyed by a coordinate that map it to points or to
 * cell ids. It has no logic of its own. Every collection starts empty, so code reading it finds no
 * null until something assigns one.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using MELROLOR.HoleInBox1;

namespace MELROLOR.ArcSlot
{
    /// <summary>
    /// 分格排孔的坐标参数
    /// </summary>
    public class AxisCol
    {
        public double xDistance { get; set; }//水平间距
        public double yDistance { get; set; }//竖直间距
        public double edgeDistance { get; set; }//孔距边尺寸
        public List<double> xAxisCol { get; set; } = new List<double>();//所有列坐标
        public List<double> yAxisCol { get; set; } = new List<double>();//所有行坐标
        /// <summary>
        /// Keys are double coordinates, so a lookup needs the very same value; a coordinate that
        /// differs only by rounding becomes a separate key.
        /// </summary>
        public Dictionary<double, List<double>> xCount { get; set; } = new Dictionary<double, List<double>>();//列坐标上的各点行坐标
        public Dictionary<double, List<double>> yCount { get; set; } = new Dictionary<double, List<double>>();//行坐标上的各点列坐标
        public Dictionary<double, List<ObjectId>> xNormalShaped { get; set; } = new Dictionary<double, List<ObjectId>>();//列坐标所属分格
        public Dictionary<double, List<ObjectId>> yNormalShaped { get; set; } = new Dictionary<double, List<ObjectId>>();//行坐标所属分格
        /// <summary>
        /// Rectangular cells are keyed by entity id with their parameters, while specialShaped
        /// keeps only ids.
        /// </summary>
        public Dictionary<ObjectId, BorderParameter> borders { get; set; } = new Dictionary<ObjectId, BorderParameter>();//矩形分格
        public List<ObjectId> specialShaped { get; set; } = new List<ObjectId>();//异形分格
    }
}
