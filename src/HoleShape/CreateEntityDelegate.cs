using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.HoleShape
{
    /// <summary>
    /// 孔形状生成委托，与各个孔形状生成方法签名一致
    /// </summary>
    public delegate Entity CreateEntityDelegate(Point3d centerPoint, double radius, Entity ent = null);
}
