/*
 * Implements an AutoCAD command that asks the user to pick a closed polyline, reads its vertices
 * in drawing order and places 100 circles of radius 1 around its outline. Each position is found
 * by arc length along straight segments joining consecutive vertices, with a closing segment back
 * to vertex 0, and is then nudged by a small random offset. The pick, the length sum, the position
 * walk and the circle insertion run in that order inside one transaction, so circles are saved
 * only when Commit is reached.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.HoleDistribution.HoleDistribution))]

namespace MELROLOR.HoleDistribution
{
    public class HoleDistribution
    {
        [CommandMethod("GenerateHoles")]
        public static void GenerateHoles()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // 获取用户选择的终点轮廓多段线
            PromptEntityOptions peo = new PromptEntityOptions("\n选择一个闭合多段线：");
            peo.SetRejectMessage("\n必须选择一个闭合多段线！");
            // Passing false accepts only exact Polyline objects, not derived types; any other pick
            // shows the reject message and prompts again.
            peo.AddAllowedClass(typeof(Polyline), false);

            PromptEntityResult per = ed.GetEntity(peo);
            // Cancelling or escaping ends the command before any transaction is opened, so the
            // drawing is untouched.
            if (per.Status != PromptStatus.OK)
                return;

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // 读取多段线数据
                Polyline contourPolyline = (Polyline)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                // Returning here disposes the transaction without Commit, so nothing is written.
                if (!contourPolyline.Closed)
                {
                    ed.WriteMessage("\n所选多段线不是闭合的！");
                    return;
                }

                List<Point2d> contour = new List<Point2d>();
                // Vertex 0 is the start of the distance measure, so the first hole always lies
                // near it.
                for (int i = 0; i < contourPolyline.NumberOfVertices; i++)
                {
                    contour.Add(contourPolyline.GetPoint2dAt(i));
                }

                // 生成孔位并嵌入到CAD中
                List<Point2d> holePositions = GenerateHolesAlongContour(contour);
                InsertHolesIntoCAD(holePositions, tr);

                tr.Commit();
            }
        }

        /// <summary>
        /// The spacing is total length over 100, and hole i sits at distance i times that spacing;
        /// for a perimeter of 400, holes fall at 0, 4, …, 396, so none repeats the start point.
        /// </summary>
        private static List<Point2d> GenerateHolesAlongContour(List<Point2d> contour)
        {
            List<Point2d> holePositions = new List<Point2d>();

            // 计算轮廓线的总长度
            double totalLength = CalculateContourLength(contour);

            int numberOfHoles = 100; // 假设我们想要生成100个孔
            double holeInterval = totalLength / numberOfHoles;

            // A fresh Random is seeded from the clock on each call, so every run gives different
            // offsets.
            Random rand = new Random();

            // 按照固定间距生成点
            for (int i = 0; i < numberOfHoles; i++)
            {
                double position = i * holeInterval;
                Point2d holePosition = GetPointAtPosition(contour, position);

                // 为了达到相对无规则的效果，加入微小的随机抖动
                double offsetX = rand.NextDouble() * 0.5 - 0.25; // 减小随机偏移范围
                // NextDouble is in [0,1), so each axis shifts by an independent amount in [-0.25,
                // 0.25) drawing units.
                double offsetY = rand.NextDouble() * 0.5 - 0.25;
                holePosition = new Point2d(holePosition.X + offsetX, holePosition.Y + offsetY);

                holePositions.Add(holePosition);
            }

            return holePositions;
        }

        /// <summary>
        /// For the square (0,0),(10,0),(10,10),(0,10), the loop adds the three inner sides, giving
        /// 30, and the closing side adds 10 for a total of 40.
        /// </summary>
        private static double CalculateContourLength(List<Point2d> contour)
        {
            double length = 0.0;
            for (int i = 0; i < contour.Count - 1; i++)
            {
                length += contour[i].GetDistanceTo(contour[i + 1]);
            }
            length += contour[contour.Count - 1].GetDistanceTo(contour[0]);
            return length;
        }

        /// <summary>
        /// Walks the segments, using the modulo to wrap the last one back to vertex 0, until the
        /// running length reaches the target. On the 10 by 10 square with position 15, the first
        /// segment ends at 10, and the second ends at 20, overshooting by 5. That leaves 10 − 5 = 5
        /// into the second segment, giving (10,5).
        /// </summary>
        private static Point2d GetPointAtPosition(List<Point2d> contour, double position)
        {
            double accumulatedLength = 0.0;
            for (int i = 0; i < contour.Count; i++)
            {
                Point2d next = contour[(i + 1) % contour.Count];
                double segmentLength = contour[i].GetDistanceTo(next);
                accumulatedLength += segmentLength;

                // Zero-length segments from repeated vertices are skipped, so no direction is
                // taken from a zero vector.
                if (accumulatedLength >= position && segmentLength > 0.0)
                {
                    double distanceIntoSegment = segmentLength - (accumulatedLength - position);
                    Vector2d direction = (next - contour[i]).GetNormal();
                    return contour[i] + direction * distanceIntoSegment;
                }
            }
            // Reached only when no segment's end reaches the position.
            return contour[contour.Count - 1]; // 返回最后一个点
        }

        private static void InsertHolesIntoCAD(List<Point2d> holePositions, Transaction tr)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            foreach (var hole in holePositions)
            {
                Circle holeCircle = new Circle(new Point3d(hole.X, hole.Y, 0), Vector3d.ZAxis, 1.0); // 假设半径为1
                // Within one transaction, repeated GetObject calls on the current space (model or
                // paper, whichever is active) return the same open record.
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                btr.AppendEntity(holeCircle);
                // Registering the circle ties it to the transaction, so it is saved on Commit or
                // discarded with it.
                tr.AddNewlyCreatedDBObject(holeCircle, true);
            }
        }
    }
}
