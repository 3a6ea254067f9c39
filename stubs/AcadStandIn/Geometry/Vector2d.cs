// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Vector2d.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }

        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>Angle from the X axis, in [0, 2π).</summary>
        public double Angle
        {
            get
            {
                double a = Math.Atan2(Y, X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        /// <summary>Unit vector in this direction; a zero vector is returned unchanged.</summary>
        public Vector2d GetNormal()
        {
            double len = Length;
            return len == 0 ? this : new Vector2d(X / len, Y / len);
        }

        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;
        /// <summary>This vector turned 90° counter-clockwise: (-Y, X).</summary>
        public Vector2d GetPerpendicularVector() => new Vector2d(-Y, X);
        /// <summary>Angle in [0, π] between the two vectors.</summary>
        public double GetAngleTo(Vector2d v) => Math.Abs(Math.Atan2(X * v.Y - Y * v.X, DotProduct(v)));
        public Vector2d MultiplyBy(double d) => new Vector2d(X * d, Y * d);
        public Vector2d Negate() => new Vector2d(-X, -Y);

        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;
        public bool IsEqualTo(Vector2d v) => IsEqualTo(v, Tolerance.Global);
        public bool IsEqualTo(Vector2d v, Tolerance tol) => (this - v).Length <= tol.EqualVector;

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d v) => v.Negate();
        public static Vector2d operator *(Vector2d v, double d) => v.MultiplyBy(d);
        public static Vector2d operator *(double d, Vector2d v) => v.MultiplyBy(d);
        public static Vector2d operator /(Vector2d v, double d) => new Vector2d(v.X / d, v.Y / d);
        public static bool operator ==(Vector2d a, Vector2d b) => a.IsEqualTo(b);
        public static bool operator !=(Vector2d a, Vector2d b) => !a.IsEqualTo(b);

        public override bool Equals(object obj) => obj is Vector2d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }
}
