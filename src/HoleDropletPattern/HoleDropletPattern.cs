/*
 * Generates hole centres in a droplet pattern. Each column gets a random chain length, and holes
 * run down from row 0 until it, with each position also skipped at random by BreakProbability. The
 * settings are plain properties read at each call, and one Random instance serves every call.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.HoleDropletPattern
{
    public class HoleDropletPattern
    {
        // 布局基础参数
        public int Columns { get; set; } = 30;   // 列数
        public int Rows { get; set; } = 50;      // 行数
        public double Spacing { get; set; } = 5; // 孔间距
        public double HoleRadius { get; set; } = 1; // 孔半径


        // 不规则滴流参数
        public int MaxChainLength { get; set; } = 40;    // 单列最大滴流长度
        public int MinChainLength { get; set; } = 10;     // 单列最小滴流长度
        public double BreakProbability { get; set; } = 0.2; // 随机打断概率（0-1）

        private Random random = new Random();

        public List<Point3d> GenerateDropletPattern()
        {
            var points = new List<Point3d>();

            for (int col = 0; col < Columns; col++)
            {
                // Next excludes its upper bound, hence the +1: the defaults give 10 to 40
                // inclusive, and a length at or above Rows fills the whole column apart from
                // breaks.
                int chainLength = random.Next(MinChainLength, MaxChainLength + 1);
                for (int row = 0; row < Rows; row++)
                {
                    bool withinChain = row < chainLength;
                    // A random value is drawn for every row, even past the chain's end.
                    bool shouldBreak = random.NextDouble() < BreakProbability;
                    if (withinChain && !shouldBreak)
                    {
                        double x = col * Spacing;
                        // Negative Y makes rows run downward from the origin, so column 2, row 3
                        // at spacing 5 gives (10,-15,0).
                        double y = -row * Spacing;
                        points.Add(new Point3d(x, y, 0));
                    }
                }
            }

            return points;
        }
    }
}
