/*
 * Implements a second AutoCAD command with the same pick-and-check flow, but it fills the inside
 * of the picked closed polyline instead of tracing its outline. A Poisson disk sampler spreads
 * points at least 3 units apart over the outline's bounding box. The point-in-polyline test from
 * the shared tools keeps only the points that fall inside the polyline. A pass then checks each
 * kept point against the outline's vertices before radius-1 circles are added in the same
 * transaction and committed.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using MELROLOR.BaseTools;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.HoleDistribution.HoleInsertion))]

namespace MELROLOR.HoleDistribution
{
    public class HoleInsertion
    {
        /// <summary>
        /// This is registered as a separate command name, so it runs independently of
        /// GenerateHoles.
        /// </summary>
        [CommandMethod("InsertHolesPoisson")]
        public static void InsertHolesPoisson()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // 获取用户选择的终点轮廓多段线
            PromptEntityOptions peo = new PromptEntityOptions("\n选择一个闭合多段线：");
            peo.SetRejectMessage("\n必须选择一个闭合多段线！");
            peo.AddAllowedClass(typeof(Polyline), false);

            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
                return;

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // 读取多段线数据
                Polyline contourPolyline = (Polyline)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                // Exiting here disposes the transaction without committing, leaving the drawing
                // unchanged.
                if (!contourPolyline.Closed)
                {
                    ed.WriteMessage("\n所选多段线不是闭合的！");
                    return;
                }

                // These vertices feed only the edge-proximity pass, because the sampling and
                // inside test work on the polyline object itself.
                List<Point2d> contour = new List<Point2d>();
                for (int i = 0; i < contourPolyline.NumberOfVertices; i++)
                {
                    contour.Add(contourPolyline.GetPoint2dAt(i));
                }

                // 生成孔位并嵌入到CAD中
                List<Point2d> holePositions = GeneratePoissonHoles(contour, contourPolyline);
                InsertHolesIntoCAD(holePositions, tr);

                tr.Commit();
            }
        }

        private static List<Point2d> GeneratePoissonHoles(List<Point2d> contour, Polyline contourPolyline)
        {
            List<Point2d> holePositions = new List<Point2d>();

            // 泊松圆盘采样参数设置
            double minimumDistance = 2 * 1.5; // 最小距离可以根据需要调整
            // The sampling extent is the outline's bounding box, arcs included, whatever the
            // drawing order or position; samples are moved onto the box and only those inside the
            // outline are kept.
            Extents3d extents = contourPolyline.GeometricExtents;
            double gridWidth = extents.MaxPoint.X - extents.MinPoint.X; // 外包框宽度
            double gridHeight = extents.MaxPoint.Y - extents.MinPoint.Y; // 外包框高度

            // 使用泊松圆盘采样算法生成点
            PoissonDiskSampler sampler = new PoissonDiskSampler(minimumDistance, gridWidth, gridHeight);
            // ConvertAll and FindAll each build a new list, which replaces the empty one created
            // above.
            holePositions = sampler.GenerateSamples().ConvertAll(p => new Point2d(p.X + extents.MinPoint.X, p.Y + extents.MinPoint.Y))
                .FindAll(p => CurveOperationtools.IsPointInsidePolyline(contourPolyline, new Point3d(p.X, p.Y, 0)));

            // 处理边缘平滑化
            SmoothEdges(contour, holePositions);

            return holePositions;
        }

        private static void SmoothEdges(List<Point2d> contour, List<Point2d> holePositions)
        {
            foreach (var hole in holePositions)
            {
                // A point counts as near when it lies close to any vertex, regardless of where it
                // sits along a segment.
                if (IsNearEdge(contour, hole))
                {
                    AdjustHoleSize(hole);
                }
            }
        }

        /// <summary>
        /// Returns on the first vertex closer than 5 units, using a strict comparison; a hole at
        /// (3,4) is exactly 5 from a vertex at (0,0) and so is not near, while a hole at (3,3.9) is
        /// near.
        /// </summary>
        private static bool IsNearEdge(List<Point2d> contour, Point2d hole)
        {
            // 检查洞是否在边缘附近的逻辑
            double threshold = 5.0; // 示例值

            foreach (var point in contour)
            {
                if (point.GetDistanceTo(hole) < threshold)
                {
                    return true;
                }
            }

            return false;
        }

        private static void AdjustHoleSize(Point2d hole)
        {
        }

        /// <summary>
        /// This is a private copy of the insertion step in HoleDistribution, so a change to the
        /// circle radius or target space must be made in both.
        /// </summary>
        private static void InsertHolesIntoCAD(List<Point2d> holePositions, Transaction tr)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            foreach (var hole in holePositions)
            {
                Circle holeCircle = new Circle(new Point3d(hole.X, hole.Y, 0), Vector3d.ZAxis, 1.0); // 假设半径为1
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                btr.AppendEntity(holeCircle);
                // The circle must be appended to the space before it is registered with the
                // transaction.
                tr.AddNewlyCreatedDBObject(holeCircle, true);
            }
        }
    }
}
