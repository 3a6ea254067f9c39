/*
 * Generates random points in a rectangle with no two closer than the minimum distance r. A
 * background grid holds at most one sample per cell, so each new point is checked against nearby
 * cells only. Points grow outward from one random seed. An active point is picked at random and up
 * to 30 candidates in the ring from r to 2r around it are tried. A point that yields no candidate
 * is retired. A new Random is made on each call, so every run gives a different set.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.HoleDistribution
{
    /// <summary>
    /// 泊松圆盘采样(Bridson算法)，在(0,0)~(width,height)的矩形内生成点，任意两点间距不小于最小距离
    /// </summary>
    public class PoissonDiskSampler
    {
        private double minimumDistance;
        private double width;
        private double height;
        // 每个活动点最多尝试的候选点数
        private const int maxAttempts = 30;

        public PoissonDiskSampler(double minimumDistance, double width, double height)
        {
            this.minimumDistance = minimumDistance;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// 生成采样点
        /// </summary>
        public List<Point2d> GenerateSamples()
        {
            List<Point2d> samples = new List<Point2d>();
            List<Point2d> active = new List<Point2d>();
            Random rand = new Random();
            // A zero side leaves no room for a seed, so the list comes back empty.
            if (width == 0 || height == 0)
                return samples;

            // 网格边长为 r/√2，每格最多只有一个点，格内存采样点序号+1，0表示空
            double cellSize = minimumDistance / Math.Sqrt(2);
            // Example: width 10 and r = 2 give a cell size of about 1.414 and ceil(7.07) = 8
            // columns.
            int cols = (int)Math.Ceiling(width / cellSize);
            int rows = (int)Math.Ceiling(height / cellSize);
            int[,] grid = new int[cols, rows];

            // NextDouble stays below 1, so the seed lies inside the rectangle and its cell indices
            // are in range.
            Point2d first = new Point2d(rand.NextDouble() * width, rand.NextDouble() * height);
            samples.Add(first);
            active.Add(first);
            grid[(int)(first.X / cellSize), (int)(first.Y / cellSize)] = samples.Count;

            while (active.Count > 0)
            {
                // The active point is picked at random, not in the order points were added.
                int index = rand.Next(active.Count);
                Point2d point = active[index];
                bool found = false;
                for (int k = 0; k < maxAttempts; k++)
                {
                    // 在 r~2r 的圆环内随机取候选点
                    double angle = rand.NextDouble() * 2 * Math.PI;
                    // The distance is uniform in [r, 2r), so a candidate never lands inside r of
                    // its parent.
                    double distance = minimumDistance * (1 + rand.NextDouble());
                    Point2d candidate = new Point2d(point.X + distance * Math.Cos(angle), point.Y + distance * Math.Sin(angle));
                    // The upper bounds are exclusive, so cell indices stay below cols and rows.
                    if (candidate.X < 0 || candidate.X >= width || candidate.Y < 0 || candidate.Y >= height)
                        continue;
                    int cx = (int)(candidate.X / cellSize);
                    int cy = (int)(candidate.Y / cellSize);
                    // 只需检查周围5x5的格子
                    bool tooClose = false;
                    // Two cells each way are enough: a point closer than r is at most r/cellSize =
                    // √2 cells away on each axis.
                    for (int i = Math.Max(0, cx - 2); i <= Math.Min(cols - 1, cx + 2) && !tooClose; i++)
                    {
                        for (int j = Math.Max(0, cy - 2); j <= Math.Min(rows - 1, cy + 2); j++)
                        {
                            if (grid[i, j] > 0 && samples[grid[i, j] - 1].GetDistanceTo(candidate) < minimumDistance)
                            {
                                tooClose = true;
                                break;
                            }
                        }
                    }
                    if (!tooClose)
                    {
                        samples.Add(candidate);
                        active.Add(candidate);
                        // The candidate's cell must be empty here, because a point already in it
                        // would be closer than r and would have set tooClose.
                        grid[cx, cy] = samples.Count;
                        found = true;
                        break;
                    }
                }
                // 尝试次数用完仍找不到新点，该点不再活动
                if (!found)
                    active.RemoveAt(index);
            }
            return samples;
        }
    }
}
