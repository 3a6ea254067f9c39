// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Point3d.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p) => (p - this).Length;
        public Vector3d GetVectorTo(Point3d p) => p - this;
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public Point3d Add(Vector3d v) => this + v;
        public Point3d Subtract(Vector3d v) => this - v;

        /// <summary>Scales this point about <paramref name="wrtPoint"/>.</summary>
        public Point3d ScaleBy(double scaleFactor, Point3d wrtPoint) => wrtPoint + (this - wrtPoint) * scaleFactor;

        public Point3d TransformBy(Matrix3d m)
        {
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3];
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3];
            double z = m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3];
            double w = m[3, 0] * X + m[3, 1] * Y + m[3, 2] * Z + m[3, 3];
            return w == 1.0 ? new Point3d(x, y, z) : new Point3d(x / w, y / w, z / w);
        }

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);
        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }
}
