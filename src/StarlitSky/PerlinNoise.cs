/*
 * Gives smooth 2-D gradient noise in 0 to 1 from a seed. The constructor builds a shuffled,
 * doubled permutation table; Noise hashes the four corners of the point's unit cell through it,
 * dots each corner's unit direction with the offset to the point, and blends the four results with
 * the Fade curve.
 */
using System;

namespace MELROLOR.StarlitSky
{
    /// <summary>
    /// 二维柏林噪声，取值0~1，用作密度图
    /// </summary>
    public class PerlinNoise
    {
        private readonly int[] perm = new int[512];

        /// <summary>
        /// 按种子打乱排列表，同一种子得到同一张噪声图
        /// </summary>
        public PerlinNoise(int seed)
        {
            var random = new Random(seed);
            var p = new int[256];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            // Fisher–Yates shuffle: each slot swaps with a random slot at or below it, so each
            // value 0 to 255 stays exactly once.
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            // Doubling the table keeps perm[perm[xi] + yi + 1] in range without a second mask: the
            // largest index is 255 + 255 + 1 = 511.
            for (int i = 0; i < 512; i++)
                perm[i] = p[i & 255];
        }

        /// <summary>
        /// 取(x, y)处的噪声值，范围0~1
        /// </summary>
        public double Noise(double x, double y)
        {
            // Masking wraps the cell index, so the noise repeats every 256 units and a negative
            // cell such as -1 maps to 255.
            int xi = (int)Math.Floor(x) & 255;
            int yi = (int)Math.Floor(y) & 255;
            double xf = x - Math.Floor(x);
            double yf = y - Math.Floor(y);
            double u = Fade(xf);
            double v = Fade(yf);
            double n00 = Grad(perm[perm[xi] + yi], xf, yf);
            double n10 = Grad(perm[perm[xi + 1] + yi], xf - 1, yf);
            double n01 = Grad(perm[perm[xi] + yi + 1], xf, yf - 1);
            double n11 = Grad(perm[perm[xi + 1] + yi + 1], xf - 1, yf - 1);
            double n = Lerp(Lerp(n00, n10, u), Lerp(n01, n11, u), v);
            // 单位梯度的二维噪声在±√2/2之内，缩放后落在0~1
            return Math.Max(0, Math.Min(1, (n * Math.Sqrt(2) + 1) / 2));
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        private static double Grad(int hash, double x, double y)
        {
            // The low three bits pick one of eight unit directions, 45 degrees apart.
            double angle = (hash & 7) * Math.PI / 4;
            return Math.Cos(angle) * x + Math.Sin(angle) * y;
        }
    }
}
