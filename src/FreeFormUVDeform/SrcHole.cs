/*
 * Plain record of one source hole: its center, its rotation in radians, width, height, a type
 * string and an optional source polyline.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.FreeFormUVDeform
{
    /// <summary>
    /// 源孔信息
    /// </summary>
    public class SrcHole
    {
        public Point3d Center { get; set; }
        public double AngleRad { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Circle、Polyline 或 Point
        /// </summary>
        public string Type { get; set; }
        public Polyline PolylineSrc { get; set; }
    }
}
