/*
 * Holds its own clone of a curve together with an original size, width, base point and ratio, so
 * later steps work on the copy rather than the source curve.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using IFoxCAD.Cad;
using static MELROLOR.BaseTools.BaseTool;

namespace MELROLOR.HolesRemove
{
    public struct CurvePro
    {
        public double originalSize { get; set; }

        public double width { get; set; }

        public Point3d basePoint { get; set; }

        public Curve curve { get; set; }

        public double radiusPer { get; set; }

        public CurvePro(double d, Point3d pt, Curve c, double w, double per)
        {
            this.originalSize = d;
            this.basePoint = pt;
            this.width = w;
            // c must not be null, since Clone is called on it; curve keeps only the clone.
            this.curve = c.Clone() as Curve;
            this.radiusPer = per;
        }

    }
}
