// Stand-in for IFoxCAD's Entity.Rotation extension (IFoxCAD.Cad): turns the entity about a point.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace IFoxCAD.Cad
{
    public static partial class EntityEx
    {
        /// <summary>Rotates the entity by <paramref name="angle"/> radians about <paramref name="axis"/> through <paramref name="center"/>.</summary>
        public static void Rotation(this Entity entity, Point3d center, double angle, Vector3d axis) => entity.TransformBy(Matrix3d.Rotation(angle, axis, center));
    }
}
