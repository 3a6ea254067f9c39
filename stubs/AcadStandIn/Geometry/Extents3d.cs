// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Extents3d (an axis-aligned box; it lives with the Autodesk.AutoCAD.Geometry types here).
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        /// <summary>Grows the box to take in <paramref name="point"/>.</summary>
        public void AddPoint(Point3d point)
        {
            MinPoint = new Point3d(System.Math.Min(MinPoint.X, point.X), System.Math.Min(MinPoint.Y, point.Y), System.Math.Min(MinPoint.Z, point.Z));
            MaxPoint = new Point3d(System.Math.Max(MaxPoint.X, point.X), System.Math.Max(MaxPoint.Y, point.Y), System.Math.Max(MaxPoint.Z, point.Z));
        }

        /// <summary>Grows the box to take in <paramref name="extents"/>.</summary>
        public void AddExtents(Extents3d extents)
        {
            AddPoint(extents.MinPoint);
            AddPoint(extents.MaxPoint);
        }

        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }
}
