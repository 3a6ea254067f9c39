/*
 * Draws a hole at a new position in the current space, choosing its geometry from the hole's Type
 * string. Circles are rebuilt from Width as the diameter, "Rect" holes become a rotated outline,
 * and any other type becomes a point.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using IFoxCAD.Cad;

namespace MELROLOR.FreeFormUVDeform
{
    /// <summary>
    /// 图块插入工具类
    /// </summary>
    static class InsertTools
    {
        /// <summary>
        /// 根据空洞类型插入对应的图形
        /// </summary>
        public static void InsertHole(SrcHole hole, Point3d pos, DBTrans tr)
        {
            // Circle类型处理
            if (hole.Type == "Circle")
            {
                // Width holds the diameter, so Width 10 gives radius 5.
                var circle = new Circle(pos, Vector3d.ZAxis, hole.Width / 2);
                tr.CurrentSpace.AddEntity(circle);
            }
            // 矩形类型处理
            else if (hole.Type == "Rect")
            {
                InsertRectangle(hole, pos, tr);
            }
            // 点类型处理
            else
            {
                // Every type other than "Circle" and "Rect" is drawn as a point, including
                // "Polyline".
                var pt = new DBPoint(pos);
                tr.CurrentSpace.AddEntity(pt);
            }
        }

        /// <summary>
        /// 插入矩形洞，根据原始角度进行旋转
        /// </summary>
        private static void InsertRectangle(SrcHole hole, Point3d center, DBTrans tr)
        {
            double halfWidth = hole.Width / 2;
            double halfHeight = hole.Height / 2;
            // 矩形四个顶点（未旋转）
            Point2d[] points = new[]
            {
                new Point2d(-halfWidth, -halfHeight),
                new Point2d(-halfWidth, halfHeight),
                new Point2d(halfWidth, halfHeight),
                new Point2d(halfWidth, -halfHeight),
                new Point2d(-halfWidth, -halfHeight) // 闭合
            };
            // 获取中心点的2D坐标
            Point2d centerPt2d = new Point2d(center.X, center.Y);

            // 正确的变换顺序：先旋转再平移
            Matrix2d transform = Matrix2d.Displacement(centerPt2d.GetAsVector()) *
                               Matrix2d.Rotation(hole.AngleRad, new Point2d(0, 0));

            // 创建多段线对象
            var pl = new Polyline(5);

            // 添加并变换点到多段线
            for (int i = 0; i < 5; i++)
            {
                // The matrix rotates each corner about the origin and then moves it to the centre,
                // so a 4 by 2 rectangle at angle 0 centred on (10,10) starts at (8,9); the fifth
                // vertex repeats the first to close the outline, since Closed is not set.
                pl.AddVertexAt(i, points[i].TransformBy(transform), 0, 0, 0);
            }
            
            tr.CurrentSpace.AddEntity(pl);
        }
    }
}
