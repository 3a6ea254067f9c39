/*
 * Extension helpers for board splitting: converting radians to degrees and computing the signed
 * bulge of an arc.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace MELROLOR.BoardSplit
{
    /// <summary>
    /// 切图用的拓展方法
    /// </summary>
    public static class BoardSplitEx
    {
        /// <summary>
        /// 弧度转角度
        /// </summary>
        public static double AngleToDegree(this double angle)
        {
            return angle * 180 / Math.PI;
        }

        /// <summary>
        /// 圆弧从起点到终点的凸度，法向朝下时为负
        /// </summary>
        public static double GetBulge(this Arc arc)
        {
            // Bulge is the tangent of a quarter of the included angle. Example: a half circle has
            // TotalAngle π, giving tan(π/4) = 1; a quarter circle gives about 0.414.
            double bulge = Math.Tan(arc.TotalAngle / 4);
            return arc.Normal.Z < 0 ? -bulge : bulge;
        }
    }
}
