// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Matrix2d (a 3x3 affine matrix acting on 2d column vectors).
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Matrix2d
    {
        // Row-major 3x3; null (the default struct) reads as all zeros.
        private readonly double[] _m;

        /// <summary>From 9 values in row-major order.</summary>
        public Matrix2d(double[] data)
        {
            if (data == null || data.Length != 9) throw new ArgumentException("A Matrix2d needs 9 values.", nameof(data));
            _m = (double[])data.Clone();
        }

        /// <summary>Element at (row, column), both 0..2.</summary>
        public double this[int row, int column] => _m == null ? 0.0 : _m[row * 3 + column];

        public static Matrix2d Identity => new Matrix2d(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });

        public static Matrix2d Displacement(Vector2d v) => new Matrix2d(new double[] { 1, 0, v.X, 0, 1, v.Y, 0, 0, 1 });

        /// <summary>Counter-clockwise rotation by <paramref name="angle"/> radians about <paramref name="center"/>.</summary>
        public static Matrix2d Rotation(double angle, Point2d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            double tx = center.X - (c * center.X - s * center.Y);
            double ty = center.Y - (s * center.X + c * center.Y);
            return new Matrix2d(new double[] { c, -s, tx, s, c, ty, 0, 0, 1 });
        }

        /// <summary>a * b applies b first, then a.</summary>
        public static Matrix2d operator *(Matrix2d a, Matrix2d b)
        {
            var r = new double[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 3; k++) sum += a[i, k] * b[k, j];
                    r[i * 3 + j] = sum;
                }
            return new Matrix2d(r);
        }
    }
}
