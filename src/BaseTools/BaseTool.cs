/*
 * Small geometry helpers used across the commands: merging bounding boxes into one, 2D and 3D
 * distances, dropping or zeroing Z, the polar angle of a point around a center, and the midpoint
 * of two points. The methods keep no state and do not depend on each other, and several are
 * extension methods on Point3d.
 */
using Autodesk.AutoCAD.Geometry;
using IFoxCAD.Cad;
using System;
using System.Collections.Generic;

namespace MELROLOR.BaseTools
{
    /// <summary>
    /// 基础工具类
    /// </summary>
    public static class BaseTool
    {
        /// <summary>
        /// 计算多个包围盒的总包围盒
        /// </summary>
        /// <param name="boundings"></param>
        public static BoundingInfo calcCurvesBound(List<BoundingInfo> boundings)
        {
            // An empty list skips the loop and returns a new BoundingInfo with whatever values its
            // constructor gives.
            BoundingInfo box = new BoundingInfo();
            for (int i = 0; i < boundings.Count; i++)
            {
                // 第一个包围盒作为初值，后面的只做扩展
                if (i == 0)
                {
                    box.MinX = boundings[i].MinX;
                    box.MinY = boundings[i].MinY;
                    box.MaxX = boundings[i].MaxX;
                    box.MaxY = boundings[i].MaxY;
                }
                else
                {
                    // Example: boxes (0,0)-(2,2) and (1,-1)-(3,1) merge into (0,-1)-(3,2).
                    box.MinX = Math.Min(box.MinX, boundings[i].MinX);
                    box.MinY = Math.Min(box.MinY, boundings[i].MinY);
                    box.MaxX = Math.Max(box.MaxX, boundings[i].MaxX);
                    box.MaxY = Math.Max(box.MaxY, boundings[i].MaxY);
                }
            }
            return box;
        }

        /// <summary>
        /// 两点间距离
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        public static double GetDistanceBetweenTwoPoint(this Point3d p1, Point3d p2)
        {
            return p1.DistanceTo(p2);
        }

        /// <summary>
        /// 两点间距离(二维)
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        public static double GetDistanceBetweenTwoPoint2d(Point2d p1, Point2d p2)
        {
            return p1.GetDistanceTo(p2);
        }

        /// <summary>
        /// 三维点转二维点(舍去Z)
        /// </summary>
        /// <param name="pt"></param>
        public static Point2d Point3dTo2d(this Point3d pt)
        {
            // Points that differ only in height map to the same 2D point.
            return new Point2d(pt.X, pt.Y);
        }

        /// <summary>
        /// Z值归零
        /// </summary>
        /// <param name="pt"></param>
        public static Point3d Point3dZToZero(this Point3d pt)
        {
            // X and Y are kept, so the result is the projection onto the XY plane.
            return new Point3d(pt.X, pt.Y, 0);
        }

        /// <summary>
        /// 从圆心看点与X轴的夹角(弧度，0~2π)
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="center"></param>
        public static double AngleFromXAxis(Point3d pt, Point3d center)
        {
            // Math.Atan2 returns a value from -π to π, and negative results are shifted up by 2π.
            // Example: a point straight below the center gives -π/2, which is returned as 3π/2.
            double angle = Math.Atan2(pt.Y - center.Y, pt.X - center.X);
            if (angle < 0)
                angle += 2 * Math.PI;
            return angle;
        }

        /// <summary>
        /// 两点的中点
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        public static Point3d GetCenterPointBetweenTwoPoint(Point3d p1, Point3d p2)
        {
            // Each coordinate is averaged, Z included.
            return new Point3d((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2);
        }
    }
}
