/*
 * Buckets star circles by the grid cell of their centre, so a spacing test scans only the 3×3
 * block of cells around a new star. Only stars passed to Add are seen by later IsTooClose calls,
 * so callers test first and add each accepted star.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.StarlitSky
{
    /// <summary>
    /// 按网格存放已生成的星星，用于快速判断新星星是否离得太近
    /// </summary>
    public class SpatialHash
    {
        /// <summary>
        /// 两颗星星边缘之间的最小间距；网格边长取最大直径加此值时，相邻一圈网格即可查全
        /// </summary>
        public const double MinGap = 6;

        private readonly double cellSize;
        private readonly Dictionary<long, List<KeyValuePair<Point3d, double>>> cells = new Dictionary<long, List<KeyValuePair<Point3d, double>>>();

        public SpatialHash(double cellSize)
        {
            this.cellSize = cellSize;
        }

        /// <summary>
        /// 新星星与已有星星边缘间距小于MinGap时返回true
        /// </summary>
        public bool IsTooClose(Point3d center, double radius)
        {
            // Floor rather than a cast, so with cell size 10 the X values -5 and 5 fall in cells
            // -1 and 0 instead of both in 0.
            long cx = (long)Math.Floor(center.X / cellSize);
            long cy = (long)Math.Floor(center.Y / cellSize);
            for (long x = cx - 1; x <= cx + 1; x++)
            {
                for (long y = cy - 1; y <= cy + 1; y++)
                {
                    List<KeyValuePair<Point3d, double>> stars;
                    if (!cells.TryGetValue(Key(x, y), out stars))
                        continue;
                    foreach (var star in stars)
                    {
                        // Radii 3 and 4 clash when their centres are closer than 3 + 4 + 6 = 13.
                        if (star.Key.DistanceTo(center) < star.Value + radius + MinGap)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 记录星星的位置和半径
        /// </summary>
        public void Add(Point3d center, double radius)
        {
            long key = Key((long)Math.Floor(center.X / cellSize), (long)Math.Floor(center.Y / cellSize));
            List<KeyValuePair<Point3d, double>> stars;
            if (!cells.TryGetValue(key, out stars))
            {
                stars = new List<KeyValuePair<Point3d, double>>();
                cells.Add(key, stars);
            }
            stars.Add(new KeyValuePair<Point3d, double>(center, radius));
        }

        private static long Key(long x, long y)
        {
            // x fills the high 32 bits and the low 32 bits of y the low half; masking keeps a
            // negative y's sign bits out of x's half, so (1, -1) gives 0x1FFFFFFFF.
            return (x << 32) ^ (y & 0xFFFFFFFF);
        }
    }
}
