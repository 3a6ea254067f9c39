/*
 * Maps an image onto a curve the user picks: after a spline is chosen and an image file opened,
 * every pixel becomes a point entity colored with that pixel's RGB value. A pixel's column sets
 * how far along the spline its point lies, and its row sets how far the point is pushed sideways
 * from the curve. All points are added to the current space inside one transaction.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Drawing;
using System.Windows.Forms; // For OpenFileDialog

using Autodesk.AutoCAD.Colors;
using IFoxCAD.Cad;

[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.ImageImport.ImageImport))]
namespace MELROLOR.ImageImport
{
    public class ImageImport
    {
        [Autodesk.AutoCAD.Runtime.CommandMethod("imageImport")]
        public static void imageImport()
        {
            // 选择样条曲线
            PromptEntityOptions peo = new PromptEntityOptions("\n请选择一条样条曲线: ");
            peo.SetRejectMessage("\n这不是样条曲线。");
            peo.AddAllowedClass(typeof(Spline), false);
            PromptEntityResult per = Env.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;

            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.InitialDirectory = "C:\\";
                dlg.Filter = "图片文件 (*.jpg;*.png;*.bmp)|*.jpg;*.png;*.bmp";
                if (dlg.ShowDialog() != DialogResult.OK) return;

                using Bitmap img = new Bitmap(dlg.FileName);
                int imgWidth = img.Width;
                int imgHeight = img.Height;
                // Rows are spaced one drawing unit apart across the curve; columns are instead
                // spread over the spline's whole length.
                double pixelSize = 1.0;

                using (DBTrans tr = new DBTrans())
                {
                    var spline = tr.GetObject<Spline>(per.ObjectId, OpenMode.ForRead);
                    // The distance at the end parameter is the total arc length, which column
                    // positions are scaled against.
                    double L = spline.GetDistanceAtParameter(spline.EndParam);

                    for (int y = 0; y < imgHeight; y++)
                    {
                        // Centers the rows on the curve, e.g. height 4 gives offsets −2, −1, 0, 1
                        // for rows 0 to 3.
                        double offsetY = (y - imgHeight / 2.0) * pixelSize;
                        for (int x = 0; x < imgWidth; x++)
                        {
                            // Width 5 puts column 2 at 2/4·L, halfway along; a one-pixel-wide
                            // image would divide by zero, so its column goes to the start.
                            double dist = imgWidth == 1 ? 0 : (double)x / (imgWidth - 1) * L;
                            var pt = spline.GetPointAtDist(dist);
                            var tangent = spline.GetFirstDerivative(pt).GetNormal();
                            // Rotating the tangent 90° about Z gives a sideways direction in the
                            // XY plane.
                            var normal = tangent.RotateBy(Math.PI / 2, Vector3d.ZAxis).GetNormal();
                            // Subtracting a negative offset places row 0 on the normal's positive
                            // side.
                            var dotPoint = pt - normal * offsetY;

                            System.Drawing.Color pixel = img.GetPixel(x, y);
                            var dot = new DBPoint(dotPoint);
                            dot.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(pixel.R, pixel.G, pixel.B);

                            tr.CurrentSpace.AddEntity(dot);
                        }
                    }

                    // The count equals the points added, one per pixel.
                    Env.Editor.WriteMessage($"\n已将图片沿曲线布置，共 {imgWidth * imgHeight} 个像素点。");
                }
            }
        }
    }
}
