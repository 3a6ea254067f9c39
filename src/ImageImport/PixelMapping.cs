/*
 * AutoCAD command that colours chosen holes (circles and polylines) from a raster image. Each
 * hole's bounding-box centre is mapped into the image's pixel space, and that pixel's colour
 * becomes the hole's colour. The hole also gets a timestamp and a grey value as extended data.
 * Everything runs in one DBTrans, and the picked image entity is erased at the end.
 */
using System;
using System.Windows.Forms;
using IFoxCAD.Cad;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Drawing;
using Autodesk.AutoCAD.ApplicationServices;
using System.IO;
using Autodesk.AutoCAD.Colors;
using IColor = System.Drawing.Color;
using Color = Autodesk.AutoCAD.Colors.Color;

[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.ImageImport.PixelMapping))]
namespace MELROLOR.ImageImport
{
    public static class PixelMapping
    {
        /// <summary>
        /// This name is registered in the transaction before any XData naming it is assigned,
        /// because AutoCAD rejects extended data whose application name is not registered.
        /// </summary>
        static string _appName = "xstk";
        [Autodesk.AutoCAD.Runtime.CommandMethod("pixelMapping")]
        public static void pixelMapping()
        {

            using (DBTrans tr=new DBTrans())
            {
                tr.RegAppTable.Add(_appName);
                PromptSelectionOptions pso = new PromptSelectionOptions();

                pso.MessageForAdding = "请选择需要映射的孔\n";

                // Entity type names (DXF group 0) joined by OR, so only circles, old-style
                // polylines and lightweight polylines can be picked.
                TypedValue[] filList = new TypedValue[]{ 
                            new TypedValue((int)DxfCode.Operator, "<or"),         
                            new TypedValue((int)DxfCode.Start, "circle"),           
                            new TypedValue((int)DxfCode.Start, "POLYLINE"),
                            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                            new TypedValue((int)DxfCode.Operator, "or>"),         
                        };
                SelectionFilter sf = new SelectionFilter(filList);
                PromptSelectionResult psr = Env.Editor.GetSelection(pso,sf);
                if (psr.Status != PromptStatus.OK) { return; }
                Env.Editor.WriteMessage("已选中{0}个\n", psr.Value.Count);
                List<Curve> holes = new List<Curve>();
                if (psr.Value.Count > 0)
                {
                    for (int i = 0; i < psr.Value.Count; i++)
                    {
                        
                        // Each hole is opened for write because its colour and XData are changed
                        // below.
                        holes.Add(psr.Value[i].ObjectId.GetObject<Curve>(OpenMode.ForWrite,
                                  null, false, false));
                    }
                }
                else
                {
                    Env.Editor.WriteMessage("选择孔无效\n");
                    return;
                }

                PromptEntityOptions peo = new PromptEntityOptions("请选择图片\n");
                peo.SetRejectMessage("选择的不是图片\n");
                // Passing true allows only RasterImage itself and rejects derived classes.
                peo.AddAllowedClass(typeof(RasterImage), true);
                PromptEntityResult per = Env.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) { return; }
                ObjectId imageId = per.ObjectId;
                RasterImage raster= tr.GetObject<RasterImage>(imageId, OpenMode.ForWrite,false);
                using Bitmap bImage = new Bitmap(raster.Path);
                // PixelToModelTransform maps pixel coordinates to model space, so its inverse
                // turns a hole centre into pixel coordinates.
                Matrix3d mat =  raster.PixelToModelTransform.Inverse();
                // Whole seconds since the Unix epoch, taken once so every hole mapped in one run
                // carries the same stamp.
                long unixTime = (long)(DateTime.UtcNow -
                                                    new DateTime(1970, 1, 1)).TotalSeconds;
                for (int i = 0; i < holes.Count; i++)
                {
                    var boundInfo = holes[i].GetBoundingBoxEx();
                    double xx = boundInfo.MinX+ (boundInfo.MaxX - boundInfo.MinX) / 2;
                    double yy = boundInfo.MinY + (boundInfo.MaxY - boundInfo.MinY) / 2;
                    // Z is set to 0, so only the hole's X and Y position chooses the pixel.
                    Point3d pt = new Point3d(xx, yy, 0);
                    pt=pt.TransformBy(mat);
                    // For example, a transformed point (12.6, 40.2) samples pixel column 12, row
                    // 40.
                    int xpix=ptToPix(pt.X);
                    int ypix=ptToPix(pt.Y);
                    // 孔心不在图片上的孔不映射
                    if (xpix < 0 || ypix < 0 || xpix >= bImage.Width || ypix >= bImage.Height)
                        continue;
                    IColor pixel = bImage.GetPixel(xpix,ypix);
                    // The pixel's alpha value is dropped, and only the RGB components are kept.
                    Color holeColor=Color.FromRgb(pixel.R,pixel.G,pixel.B);
                    holes[i].Color=holeColor;
                    using (ResultBuffer rb=new ResultBuffer())
                    {
                        rb.Add(new TypedValue(1001,_appName));
                        rb.Add(new TypedValue(1000,unixTime.ToString()));

                        // Weighted grey value using integer maths, between 0 and 255. For example,
                        // RGB (200, 100, 50) gives (6000 + 5900 + 550) / 100 = 124.
                        rb.Add(new TypedValue(1070, (holeColor.Red *30+holeColor.Green *59+holeColor.Blue*11)/100));
                        holes[i].XData = rb;
                    }
                }
                // The image was opened for write above so that it can be erased here, after all
                // holes have been sampled.
                raster.Erase();



            }
        }

        /// <summary>
        /// Turns one pixel-space coordinate into an index for Bitmap.GetPixel.
        /// </summary>
        static int ptToPix(double v)
        {
            // Rounds down, so -3.7 becomes -4; a point left of or above the picture gives a
            // negative index, which the caller skips like one past the bitmap's width or height.
            return (int)Math.Floor(v);
        }
    }


}
