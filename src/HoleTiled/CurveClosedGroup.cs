/*
 * Holds a closed outline and its hole curves with their bounding box, and at construction decides
 * from areas whether the outline fills that box nearly enough to count as a rectangle and whether
 * any holes exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
namespace MELROLOR.HoleTiled
{
    public struct CurveClosedGroup
    {
        /// <summary>
        /// 外圆闭合曲线(可以是单个曲线，如 椭圆 均合并为 闭合曲线)
        /// </summary>
        public List<Curve> outsidePolyline { get; set; }
        /// <summary>
        /// 内部闭合曲线(空洞)
        /// </summary>
        public List<Curve> insidePolyline { get; set; }
        public double _minX { get; set; }
        public double _minY { get; set; }
        public double _maxX { get; set; }
        public double _maxY { get; set; }
        public bool _isRectangle { get; set; }
        public bool hasInternal { get; set; }

        public CurveClosedGroup(List<Curve> outPl,List<Curve> inPl, double minX, double minY, double maxX, double maxY)
        {
            outsidePolyline = outPl;
            insidePolyline = inPl;
            this._minX = minX;
            this._minY = minY;
            this._maxX = maxX;
            this._maxY = maxY;
            double w = Math.Abs(maxX - minX);
            double h = Math.Abs(maxY - minY);
            double rectangleArea = w * h;

            // Only the first outer curve is measured; an empty outer list throws here.
            double curveArea = outPl[0].Area;
            // Tolerance is 1.5 times the longer side: w=10, h=4 gives 15, so with box area 40 a
            // curve of area 25 still counts as rectangle.
            double areaErr = Math.Max(w * 3d / 2, h * 3d / 2);
            if(rectangleArea - curveArea > areaErr)_isRectangle = false;
            else _isRectangle = true;

            if (inPl.Count > 0)
                hasInternal = true;
            else hasInternal = false;
        }
    }
}
