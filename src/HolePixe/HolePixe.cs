/*
 * Lets the user select circles and polylines, takes each one's bounding-box center and width, and
 * groups them into a grid of rows through the HoleAlign helpers. The grid is then drawn into a
 * bitmap with one pixel per hole, using the row index as y and the column index as x, so wider
 * holes come out darker. The image is shown in a modal HolePixeShow dialog, and the transaction
 * stays open until that dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using IFoxCAD.Cad;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using MELROLOR.HoleAlign;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.HolePixe.HolePixe))]

namespace MELROLOR.HolePixe
{
    public static class HolePixe
    {
        [CommandMethod("HDHolePixe")]
        public static void holeToPixe()
        {
            // Distance in drawing units that is passed to the HoleAlign row grouping and row
            // ordering calls.
            var tolerance = 0.1;
            var holes = new List<PointParameter>();
            var resultList = new List<List<PointParameter>>();

            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            var ssOption = new PromptSelectionOptions();
            ssOption.MessageForAdding = "请选择孔(注意：需要先对齐孔径)\n";

            var filterlist = new SelectionFilter
                 (new[]
                  {
                      new TypedValue((int) DxfCode.Operator, "<or"),
                      new TypedValue((int) DxfCode.Start, "circle"),
                      new TypedValue((int) DxfCode.Start, "POLYLINE"),
                      new TypedValue((int) DxfCode.Start, "LWPOLYLINE"),
                      new TypedValue((int) DxfCode.Operator, "or>")
                  }
                 );
            // These track the smallest and largest bounding-box width over the selection and set
            // the gray range below. The minimum starts high so the first width replaces it.
            double minCirR = 100000;
            double maxCirR = 0;
            // If the user cancels or nothing is picked, the method returns before any work is
            // done.
            var ssResult = ed.GetSelection(ssOption, filterlist);
            if (ssResult.Status != PromptStatus.OK)
                return;
            using (var tr = new DBTrans())
            {
                for (int i = 0; i < ssResult.Value.Count; i++)
                {
                    var curve = tr.GetObject<Curve>(ssResult.Value[i].ObjectId, OpenMode.ForRead);
                    var bounding = curve.GetBoundingBoxEx();
                    var sourceWidth = bounding.MaxX - bounding.MinX;
                    var sourceHeight = bounding.MaxY - bounding.MinY;
                    // The hole center is the middle of its bounding box, so circles and polylines
                    // are treated the same way.
                    var centerPt = new Point3d(bounding.MinX + sourceWidth / 2, bounding.MinY + sourceHeight / 2, 0);
                    holes.Add(new PointParameter() 
                    { 
                        cuId = curve.ObjectId, 
                        centerPt = centerPt, 
                        originalCenterPt = new Point3d(centerPt.X, centerPt.Y, 0), 
                        holeExist = true, 
                        size = new double[] {sourceWidth, sourceHeight }
                    });
                    // Only the width feeds the range; the height is stored but never compared.
                    if (sourceWidth < minCirR)
                        minCirR = sourceWidth;
                    if (sourceWidth > maxCirR)
                        maxCirR = sourceWidth;
                }
                // Holes are sorted top to bottom before being split into rows within the
                // tolerance.
                resultList = HoleAlign.HoleAlign.DividePoints(holes.OrderByDescending(o => o.centerPt.Y).ToList(), tolerance);
                resultList = HoleAlign.HoleAlign.pListYAlign(resultList);
                // This offset is added to every gray value. It stays 0 when every row has as many
                // holes as the first row and becomes 10 otherwise, so the smallest hole then maps
                // to 245 instead of pure white.
                int bottom = 0;
                for (int i = 1; i < resultList.Count; i++)
                    if(resultList[0].Count != resultList[i].Count)
                    {
                        bottom = 10;
                        break;
                    }
                resultList = HoleAlign.HoleAlign.pListRowOrder(resultList, tolerance, 0);

                // Reports the column count as the first row's count and the row count as the
                // number of rows, together with the width range.
                ed.WriteMessage("横向{0}个孔，竖向{1}个孔,最小半径{2},最大半径{3}", 
                    resultList[0].Count, resultList.Count, minCirR, maxCirR);
                using Bitmap picture = new Bitmap(resultList[0].Count, resultList.Count);
                // When the widths differ by less than 0.01, the image is two-tone, which also
                // avoids dividing by a near-zero range below.
                if (maxCirR - minCirR < 0.01)
                {
                    for (int i = 0; i < resultList.Count; i++)
                    {
                        for (int j = 0; j < resultList[i].Count; j++)
                        {
                            var hole = resultList[i][j];
                            // A width of zero paints the pixel white; any other width paints it
                            // black.
                            if (hole.size[0] == 0)
                                picture.SetPixel(j, i, Color.FromArgb(255, 255, 255));
                            else
                                picture.SetPixel(j, i, Color.FromArgb(0, 0, 0));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < resultList.Count; i++)
                    {
                        for (int j = 0; j < resultList[i].Count; j++)
                        {
                            var hole = resultList[i][j];
                            // Widths are scaled linearly and then inverted. Example: with min 2,
                            // max 4, width 3 and bottom 0, 1*255/2 gives 127, and 255-127 gives
                            // 128. A width of 4 gives 0 (black), and a width of 2 gives 255.
                            int pixeValue = (int)((hole.size[0] - minCirR) * (255 - bottom) / (maxCirR - minCirR));
                            pixeValue = pixeValue + bottom;
                            pixeValue = 255 - pixeValue;
                            // A width below the minimum, such as zero, makes the value negative
                            // before inversion, so the result exceeds 255 and the pixel is set to
                            // white.
                            if (pixeValue > 255)
                                picture.SetPixel(j, i, Color.FromArgb(255, 255, 255));
                            else
                                picture.SetPixel(j, i, Color.FromArgb(pixeValue, pixeValue, pixeValue));
                        }
                    }
                }
                using HolePixeShow pixeShow = new HolePixeShow(picture);
                // This call blocks until the dialog closes; the form and bitmap are disposed
                // afterward, when the enclosing block ends.
                Application.ShowModalDialog(pixeShow);
            }
        }
    }
}
