/*
 * Turns a chain of lines and arcs joined end to end into one System.Drawing GraphicsPath. The walk
 * starts at the first curve's start point. Each curve is drawn from whichever end meets the
 * current point, and its far end becomes the next current point. Arcs become GDI+ arcs on the
 * square around their circle, with start and sweep angles in degrees.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.BaseTools
{
    /// <summary>
    /// 图形路径操作类
    /// </summary>
    public static class GraphicsOperationTools
    {
        /// <summary>
        /// 首尾相连的直线和圆弧转换为一条路径
        /// </summary>
        public static GraphicsPath CurvesToGraphicsPath(List<Curve> curves, Tolerance tol)
        {
            GraphicsPath pa = new GraphicsPath();
            // The list must not be empty, and the first curve is always taken in its stored
            // direction.
            Point3d cur = curves[0].StartPoint;
            foreach (Curve cu in curves)
            {
                //反向连接的曲线从终点画到起点
                bool reverse = !cu.StartPoint.IsEqualTo(cur, tol);
                Point3d sp = reverse ? cu.EndPoint : cu.StartPoint;
                cur = reverse ? cu.StartPoint : cu.EndPoint;
                if (cu is Arc arc)
                {
                    Point3d c = arc.Center;
                    Point3d mid = arc.GetPointAtParameter((arc.StartParam + arc.EndParam) / 2);
                    double a0 = Math.Atan2(sp.Y - c.Y, sp.X - c.X);
                    // Sweep starts as the counterclockwise turn from start to end, in [0, 2π).
                    double sweep = NormalAngle(Math.Atan2(cur.Y - c.Y, cur.X - c.X) - a0);
                    //中点不在逆时针扫过的范围内则为顺时针
                    if (NormalAngle(Math.Atan2(mid.Y - c.Y, mid.X - c.X) - a0) > sweep)
                        sweep -= 2 * Math.PI;
                    float r = (float)arc.Radius;
                    // Example: start at 0°, end at 90° and mid at 225° give a ccw sweep of π/2,
                    // but the mid angle 5π/4 is larger, so the sweep becomes -3π/2, a clockwise
                    // arc.
                    pa.AddArc((float)c.X - r, (float)c.Y - r, 2 * r, 2 * r, (float)(a0 * 180 / Math.PI), (float)(sweep * 180 / Math.PI));
                }
                else
                {
                    // Any curve that is not an Arc is drawn as one straight segment between its
                    // ends.
                    pa.AddLine((float)sp.X, (float)sp.Y, (float)cur.X, (float)cur.Y);
                }
            }
            return pa;
        }

        private static double NormalAngle(double a)
        {
            // The % operator keeps the sign of a, so negative remainders are shifted up to give
            // [0, 2π).
            a %= 2 * Math.PI;
            return a < 0 ? a + 2 * Math.PI : a;
        }
    }
}
