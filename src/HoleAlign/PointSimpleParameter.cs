using System.Security.Cryptography;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace MELROLOR.HoleAlign
{
    //使用这种小结构，替换多个参数，并且作为返回值。
    public struct PointSimpleParameter
    {
        /// <summary>
        /// DRX图形句柄
        /// </summary>
        public ObjectId cuId { get; set; }
        /// <summary>
        /// 图纸点坐标
        /// </summary>
        public Point3d centerPt { get; set; }
    }
}
