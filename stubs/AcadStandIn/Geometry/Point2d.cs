// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Point2d.
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }

        public double GetDistanceTo(Point2d p) => (p - this).Length;
        public Vector2d GetAsVector() => new Vector2d(X, Y);

        public Point2d TransformBy(Matrix2d m)
        {
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2];
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2];
            double w = m[2, 0] * X + m[2, 1] * Y + m[2, 2];
            return w == 1.0 ? new Point2d(x, y) : new Point2d(x / w, y / w);
        }

        public bool IsEqualTo(Point2d p) => IsEqualTo(p, Tolerance.Global);
        public bool IsEqualTo(Point2d p, Tolerance tol) => GetDistanceTo(p) <= tol.EqualPoint;

        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static bool operator ==(Point2d a, Point2d b) => a.IsEqualTo(b);
        public static bool operator !=(Point2d a, Point2d b) => !a.IsEqualTo(b);

        public override bool Equals(object obj) => obj is Point2d p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }
}
