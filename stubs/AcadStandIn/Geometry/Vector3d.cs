// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Vector3d.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Unit vector in this direction; a zero vector is returned unchanged.</summary>
        public Vector3d GetNormal()
        {
            double len = Length;
            return len == 0 ? this : new Vector3d(X / len, Y / len, Z / len);
        }

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) =>
            new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d MultiplyBy(double d) => new Vector3d(X * d, Y * d, Z * d);
        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);

        /// <summary>A vector perpendicular to this one, by the arbitrary axis algorithm
        /// (Z × v, or Y × v when v is near the Z axis); for v in the XY plane this is v turned 90° counter-clockwise.</summary>
        public Vector3d GetPerpendicularVector()
        {
            var n = GetNormal();
            const double lim = 1.0 / 64.0;
            var axis = Math.Abs(n.X) < lim && Math.Abs(n.Y) < lim ? YAxis : ZAxis;
            return axis.CrossProduct(this);
        }

        /// <summary>Angle in [0, π] between the two vectors.</summary>
        public double GetAngleTo(Vector3d v) => Math.Atan2(CrossProduct(v).Length, DotProduct(v));

        /// <summary>Angle in [0, 2π) from this vector to v, counter-clockwise looking down <paramref name="referenceVector"/>.</summary>
        public double GetAngleTo(Vector3d v, Vector3d referenceVector)
        {
            double a = GetAngleTo(v);
            if (CrossProduct(v).DotProduct(referenceVector) < 0) a = 2 * Math.PI - a;
            return a >= 2 * Math.PI ? 0 : a;
        }

        public bool IsZeroLength() => IsZeroLength(Tolerance.Global);
        public bool IsZeroLength(Tolerance tol) => Length <= tol.EqualVector;

        /// <summary>True when the unit vectors' cross product is within tol.EqualVector; false for a zero-length vector.</summary>
        public bool IsParallelTo(Vector3d v) => IsParallelTo(v, Tolerance.Global);
        public bool IsParallelTo(Vector3d v, Tolerance tol)
        {
            if (IsZeroLength(tol) || v.IsZeroLength(tol)) return false;
            return GetNormal().CrossProduct(v.GetNormal()).Length <= tol.EqualVector;
        }

        /// <summary>True when the unit vectors' dot product is within tol.EqualVector of zero; false for a zero-length vector.</summary>
        public bool IsPerpendicularTo(Vector3d v) => IsPerpendicularTo(v, Tolerance.Global);
        public bool IsPerpendicularTo(Vector3d v, Tolerance tol)
        {
            if (IsZeroLength(tol) || v.IsZeroLength(tol)) return false;
            return Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= tol.EqualVector;
        }

        public bool IsEqualTo(Vector3d v) => IsEqualTo(v, Tolerance.Global);
        public bool IsEqualTo(Vector3d v, Tolerance tol) => (this - v).Length <= tol.EqualVector;

        /// <summary>Rotates by <paramref name="angle"/> (radians, right-hand rule) about <paramref name="axis"/>.</summary>
        public Vector3d RotateBy(double angle, Vector3d axis) => TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin));

        /// <summary>Applies the linear part of the matrix (no translation).</summary>
        public Vector3d TransformBy(Matrix3d m) => new Vector3d(
            m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z,
            m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z,
            m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => v.Negate();
        public static Vector3d operator *(Vector3d v, double d) => v.MultiplyBy(d);
        public static Vector3d operator *(double d, Vector3d v) => v.MultiplyBy(d);
        public static Vector3d operator /(Vector3d v, double d) => new Vector3d(v.X / d, v.Y / d, v.Z / d);
        public static bool operator ==(Vector3d a, Vector3d b) => a.IsEqualTo(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.IsEqualTo(b);

        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }
}
