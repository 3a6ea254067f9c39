using MELROLOR.StarlitSky;

namespace MELROLOR.GalaxyDrawer
{
    /// <summary>
    /// 二维Perlin噪声
    /// </summary>
    public static class Perlin
    {
        // 固定种子，每次得到相同的噪声
        private static readonly PerlinNoise noise = new PerlinNoise(0);

        /// <summary>
        /// 二维噪声，把0~1的噪声换算到-1~1
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static double Noise(double x, double y)
        {
            return noise.Noise(x, y) * 2 - 1;
        }
    }
}
