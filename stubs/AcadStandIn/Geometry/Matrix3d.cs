// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Matrix3d (a 4x4 affine matrix acting on column vectors).
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Matrix3d
    {
        // Row-major 4x4; null (the default struct) reads as all zeros.
        private readonly double[] _m;

        /// <summary>From 16 values in row-major order.</summary>
        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16) throw new ArgumentException("A Matrix3d needs 16 values.", nameof(data));
            _m = (double[])data.Clone();
        }

        /// <summary>Element at (row, column), both 0..3.</summary>
        public double this[int row, int column] => _m == null ? 0.0 : _m[row * 4 + column];

        public double[] ToArray() => _m == null ? new double[16] : (double[])_m.Clone();

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        /// <summary>Rotation by <paramref name="angle"/> radians about <paramref name="axis"/> through <paramref name="center"/> (right-hand rule).</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var u = axis.GetNormal();
            if (u.Length == 0) throw new ArgumentException("Rotation axis has zero length.", nameof(axis));
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var r = new double[]
            {
                t * x * x + c,     t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c,     t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c,     0,
                0, 0, 0, 1
            };
            return WithFixedPoint(r, center);
        }

        /// <summary>Uniform scaling by <paramref name="scaleAll"/> about <paramref name="center"/>.</summary>
        public static Matrix3d Scaling(double scaleAll, Point3d center) =>
            WithFixedPoint(new double[] { scaleAll, 0, 0, 0, 0, scaleAll, 0, 0, 0, 0, scaleAll, 0, 0, 0, 0, 1 }, center);

        /// <summary>Mirroring about a line: the half-turn about it, so p maps to 2·(projection of p on the line) − p.</summary>
        public static Matrix3d Mirroring(Line3d line)
        {
            var d = line.Direction.GetNormal();
            if (d.Length == 0) throw new ArgumentException("Mirror line has no direction.", nameof(line));
            double x = d.X, y = d.Y, z = d.Z;
            var r = new double[]
            {
                2 * x * x - 1, 2 * x * y,     2 * x * z,     0,
                2 * x * y,     2 * y * y - 1, 2 * y * z,     0,
                2 * x * z,     2 * y * z,     2 * z * z - 1, 0,
                0, 0, 0, 1
            };
            return WithFixedPoint(r, line.PointOnLine);
        }

        // Linear part r (row-major 4x4 with zero translation) made to keep point p fixed: t = p - r·p.
        private static Matrix3d WithFixedPoint(double[] r, Point3d p)
        {
            r[3] = p.X - (r[0] * p.X + r[1] * p.Y + r[2] * p.Z);
            r[7] = p.Y - (r[4] * p.X + r[5] * p.Y + r[6] * p.Z);
            r[11] = p.Z - (r[8] * p.X + r[9] * p.Y + r[10] * p.Z);
            return new Matrix3d(r);
        }

        /// <summary>a * b applies b first, then a.</summary>
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i * 4 + j] = sum;
                }
            return new Matrix3d(r);
        }

        /// <summary>Inverse by Gauss-Jordan elimination with partial pivoting; throws for a singular matrix.</summary>
        public Matrix3d Inverse()
        {
            var a = ToArray();
            var inv = Identity.ToArray();
            for (int col = 0; col < 4; col++)
            {
                int piv = col;
                for (int row = col + 1; row < 4; row++)
                    if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[piv * 4 + col])) piv = row;
                if (a[piv * 4 + col] == 0) throw new InvalidOperationException("Matrix3d is singular.");
                if (piv != col)
                    for (int k = 0; k < 4; k++)
                    {
                        (a[col * 4 + k], a[piv * 4 + k]) = (a[piv * 4 + k], a[col * 4 + k]);
                        (inv[col * 4 + k], inv[piv * 4 + k]) = (inv[piv * 4 + k], inv[col * 4 + k]);
                    }
                double d = a[col * 4 + col];
                for (int k = 0; k < 4; k++) { a[col * 4 + k] /= d; inv[col * 4 + k] /= d; }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col) continue;
                    double f = a[row * 4 + col];
                    if (f == 0) continue;
                    for (int k = 0; k < 4; k++) { a[row * 4 + k] -= f * a[col * 4 + k]; inv[row * 4 + k] -= f * inv[col * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }
    }
}
