/*
 * Groups a set of curves and precomputes where they sit in the 2D plane, for use as a spatial
 * index entry. The constructor takes each curve's bounding box, passes them all to
 * BaseTool.calcCurvesBound, and derives Center and BoundingDiagonal from the resulting Min and Max
 * corners.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using IFoxCAD.Cad;
using System.Collections.Generic;

namespace MELROLOR.BaseTools
{
    /// <summary>
    /// 空间索引特化，二维场景下
    /// </summary>
    public class SpatialItem
    {
        public List<Curve> Curves { get; set; }

        public Point2d Center { get; set; }

        public double BoundingDiagonal { get; set; }

        public BoundingInfo BoundingInfo { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public SpatialItem(List<Curve> curve)
        {
            Curves = curve;

            var boundings = new List<BoundingInfo>();
            foreach (var item in Curves)
                boundings.Add(item.GetBoundingBoxEx());

            var boundingInfo = BaseTool.calcCurvesBound(boundings);
            // Center is the box midpoint; for example, MinX 0 and MaxX 10 give X = 0 + 10 / 2 = 5.
            Center = new Point2d(
                boundingInfo.MinX + (boundingInfo.MaxX - boundingInfo.MinX) / 2,
                boundingInfo.MinY + (boundingInfo.MaxY - boundingInfo.MinY) / 2
            );
            // The Min to Max corner distance; for example, (0,0) to (3,4) gives 5.
            BoundingDiagonal = boundingInfo.Min.DistanceTo(boundingInfo.Max);
        }



    }
}
