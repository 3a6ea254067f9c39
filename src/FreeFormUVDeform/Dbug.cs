/*
 * Draws four point sequences into the current space as a visual check. Each point gets a DBPoint
 * and a heavy line to the next point, coloured by its position in the list so the direction of
 * travel is visible. B0 and B1 fade from red to blue; L0 and R0 fade from green to yellow. The
 * last point of each list has no successor, so it gets a short stub along guideDir (for B0 and B1)
 * or perp (for L0 and R0). The entities are only added to the transaction passed in; committing it
 * is left to the caller.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using IFoxCAD.Cad;


namespace MELROLOR.FreeFormUVDeform
{
    public static class Dbug
    {
        /// <summary>
        /// The four loops differ only in the list they draw, the colour ramp and the vector used
        /// for the final stub.
        /// </summary>
        public static void drawPointAndDect(List<Point2d> B0, List<Point2d> B1, List<Point2d> L0, List<Point2d> R0, Vector2d guideDir, Vector2d perp, IFoxCAD.Cad.DBTrans tr)
        {
            //调试画出L0/R0，用于调试用的

            //直接画红色到蓝色的点
            for (int i = 0; i < B0.Count; i++)
            {
                var pt = B0[i];
                // The fraction of the list already walked sets the colour, and the byte cast
                // truncates. For a list of 5 points at i = 1, r = 255*3/4 = 191.25, giving 191,
                // and b = 63.75, giving 63.
                byte r = (byte)(255.0 * (B0.Count - 1 - i) / (B0.Count - 1));
                byte g = 0;
                byte b = (byte)(255.0 * i / (B0.Count - 1));
                var color = Color.FromRgb(r, g, b);
                var point = new DBPoint(new Point3d(pt.X, pt.Y, 0)) { Color = color };
                tr.CurrentSpace.AddEntity(point);

                // The final point has no following point, so the line instead runs to pt +
                // guideDir*0.1. This keeps a visible segment that shows the guide direction at the
                // end of the run.
                Point2d next = i < B0.Count - 1 ? B0[i + 1] : pt + guideDir * 0.1;
                var line = new Line(new Point3d(pt.X, pt.Y, 0), new Point3d(next.X, next.Y, 0))
                {
                    Color = color,
                    LineWeight = LineWeight.LineWeight050
                };
                tr.CurrentSpace.AddEntity(line);
            }

            for (int i = 0; i < B1.Count; i++)
            {
                var pt = B1[i];
                byte r = (byte)(255.0 * (B1.Count - 1 - i) / (B1.Count - 1));
                byte g = 0;
                byte b = (byte)(255.0 * i / (B1.Count - 1));
                var color = Color.FromRgb(r, g, b);
                var point = new DBPoint(new Point3d(pt.X, pt.Y, 0)) { Color = color };
                tr.CurrentSpace.AddEntity(point);

                Point2d next = i < B1.Count - 1 ? B1[i + 1] : pt + guideDir * 0.1;
                var line = new Line(new Point3d(pt.X, pt.Y, 0), new Point3d(next.X, next.Y, 0))
                {
                    Color = color,
                    LineWeight = LineWeight.LineWeight050
                };
                tr.CurrentSpace.AddEntity(line);
            }

            for (int i = 0; i < L0.Count; i++)
            {
                var pt = L0[i];
                // Green stays at 255 while red rises with the index, so these lists run from pure
                // green at the first point to yellow at the last.
                byte r = (byte)(255.0 * i / (L0.Count - 1));
                byte g = 255;
                byte b = 0;
                var color = Color.FromRgb(r, g, b);
                var point = new DBPoint(new Point3d(pt.X, pt.Y, 0)) { Color = color };
                tr.CurrentSpace.AddEntity(point);

                // The end stub here follows perp rather than guideDir, so the L0 and R0 ends point
                // across the guide direction.
                Point2d next = i < L0.Count - 1 ? L0[i + 1] : pt + perp * 0.1;
                var line = new Line(new Point3d(pt.X, pt.Y, 0), new Point3d(next.X, next.Y, 0))
                {
                    Color = color,
                    LineWeight = LineWeight.LineWeight050
                };
                tr.CurrentSpace.AddEntity(line);
            }

            for (int i = 0; i < R0.Count; i++)
            {
                var pt = R0[i];
                byte r = (byte)(255.0 * i / (R0.Count - 1));
                byte g = 255;
                byte b = 0;
                var color = Color.FromRgb(r, g, b);
                var point = new DBPoint(new Point3d(pt.X, pt.Y, 0)) { Color = color };
                tr.CurrentSpace.AddEntity(point);

                Point2d next = i < R0.Count - 1 ? R0[i + 1] : pt + perp * 0.1;
                var line = new Line(new Point3d(pt.X, pt.Y, 0), new Point3d(next.X, next.Y, 0))
                {
                    Color = color,
                    LineWeight = LineWeight.LineWeight050
                };
                tr.CurrentSpace.AddEntity(line);
            }

        }
    }
}
