// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.DBPoint: a point entity.
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class DBPoint : Entity
    {
        private V3 position;

        public DBPoint() { }
        public DBPoint(Point3d position) { this.position = V3.Of(position); }

        public Point3d Position { get => position.P; set => position = V3.Of(value); }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Thickness { get; set; }

        public override Extents3d GeometricExtents => new Extents3d(position.P, position.P);
        /// <summary>
        /// Only the position moves here; the Normal is left unchanged, whereas AutoCAD's point
        /// transforms its normal too.
        /// </summary>
        public override void TransformBy(Matrix3d transform) => position = TP(transform, position);
        public override void GetStretchPoints(Point3dCollection stretchPoints) => stretchPoints.Add(position.P);
        internal override string ListGeometry => "at " + F(position);
    }
}
