// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Line3d (an unbounded 3d line).
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public partial class Line3d
    {
        public Line3d(Point3d point1, Point3d point2) : this(point1, point2 - point1) { }

        public Line3d(Point3d point, Vector3d vector)
        {
            if (vector.Length == 0) throw new ArgumentException("A Line3d needs two distinct points or a non-zero direction.");
            PointOnLine = point;
            Direction = vector.GetNormal();
        }

        public Point3d PointOnLine { get; }
        /// <summary>Unit direction.</summary>
        public Vector3d Direction { get; }
    }
}
