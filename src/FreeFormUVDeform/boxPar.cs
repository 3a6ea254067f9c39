/*
 * Holds one four-sided target cell for the UV deform: the four side polylines, their sampled
 * points, the whole outline, the total spans in u and v, and the u direction. It only carries data
 * between steps, and nothing here keeps the sides and point lists consistent.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.FreeFormUVDeform
{
    /// <summary>
    /// 四边框格参数: B0、B1 为引导线穿过的两边, L0、R0 为另外两边, 各边采样点同向排列
    /// </summary>
    public class boxPar
    {
        public double U_total { get; set; }
        public double V_total { get; set; }
        public Polyline B0 { get; set; }
        public Polyline B1 { get; set; }
        public Polyline L0 { get; set; }
        public Polyline R0 { get; set; }
        public List<Point2d> b0Pts { get; set; }
        public List<Point2d> b1Pts { get; set; }
        public List<Point2d> l0Pts { get; set; }
        public List<Point2d> r0Pts { get; set; }
        public Polyline poly { get; set; }
        public Vector2d uDir { get; set; }
    }
}
