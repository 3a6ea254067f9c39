using System;

namespace MELROLOR.GalaxyDrawer
{
    /// <summary>
    /// 二维Perlin噪声
    /// </summary>
    public static class Perlin
    {
        // 0~255的排列重复两遍，下标加1时不会越界
        private static readonly int[] p = CreatPermutation();

        private static int[] CreatPermutation()
        {
            int[] perm = new int[256];
            for (int i = 0; i < 256; i++)
            {
                perm[i] = i;
            }
            // 固定种子打乱，每次得到相同的噪声
            Random rand = new Random(0);
            for (int i = 255; i > 0; i--)
            {
                int j = rand.Next(i + 1);
                int t = perm[i];
                perm[i] = perm[j];
                perm[j] = t;
            }
            int[] result = new int[512];
            for (int i = 0; i < 512; i++)
            {
                result[i] = perm[i & 255];
            }
            return result;
        }

        /// <summary>
        /// 二维噪声，返回值约在-1~1之间，整数格点处为0
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static double Noise(double x, double y)
        {
            double fx = Math.Floor(x);
            double fy = Math.Floor(y);
            int xi = (int)fx & 255;
            int yi = (int)fy & 255;
            // 格内的相对位置
            double xf = x - fx;
            double yf = y - fy;
            double u = Fade(xf);
            double v = Fade(yf);
            // 四个格点的哈希值
            int aa = p[p[xi] + yi];
            int ab = p[p[xi] + yi + 1];
            int ba = p[p[xi + 1] + yi];
            int bb = p[p[xi + 1] + yi + 1];
            double x1 = Lerp(Grad(aa, xf, yf), Grad(ba, xf - 1, yf), u);
            double x2 = Lerp(Grad(ab, xf, yf - 1), Grad(bb, xf - 1, yf - 1), u);
            return Lerp(x1, x2, v);
        }

        /// <summary>
        /// 6t^5-15t^4+10t^3 平滑曲线
        /// </summary>
        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + t * (b - a);
        }

        /// <summary>
        /// 按哈希值取8个梯度方向之一，与格点到该点的向量点乘
        /// </summary>
        private static double Grad(int hash, double x, double y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
    }
}
