/*
 * Places a 4 x 2 bitmap in a drawing as a raster image and checks the commands that work on it:
 * colouring holes by the pixel under them, resizing the image, and placing it by dragging. The
 * same file also checks the dual-curve band jig, whose ratios are printed in its final output.
 * AddImage writes the bitmap to a temp file, creates the image definition and adds the image to
 * the current space in one transaction, so in a fresh drawing the dictionary, definition and image
 * take handles 7, 8 and 9. Inputs typed to Drawing or read by Editor.Input answer each prompt in
 * turn.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using MELROLOR.ImageImport;
using Xunit;

namespace MELROLOR.Tests
{
    public class ImageAndJigTests
    {
        /// <summary>A 4 x 2 picture: top row red, green, blue, white; bottom row black, (200,100,50), grey, yellow.</summary>
        private static string Picture()
        {
            // A fixed name in the temp folder, rewritten on each call.
            var path = Path.Combine(Path.GetTempPath(), "issue6_4x2.bmp");
            var cols = new[] { Color.Red, Color.Lime, Color.Blue, Color.White, Color.Black, Color.FromArgb(200, 100, 50), Color.Gray, Color.Yellow };
            using (var bmp = new Bitmap(4, 2))
            {
                // Pixel i goes to column i % 4 and row i / 4; for example i = 5 is column 1 of the
                // bottom row, colour 200,100,50.
                for (int i = 0; i < 8; i++) bmp.SetPixel(i % 4, i / 4, cols[i]);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            return path;
        }

        /// <summary>Places the picture as the image dialog command would: dictionary 7, definition 8, image 9.</summary>
        private static RasterImageDef AddImage(Drawing d, Point3d origin, Vector3d width, Vector3d height)
        {
            using (var tr = d.Db.TransactionManager.StartTransaction())
            {
                var dict = (DBDictionary)tr.GetObject(RasterImageDef.CreateImageDictionary(d.Db), OpenMode.ForWrite);
                var def = new RasterImageDef { SourceFileName = Picture() };
                def.Load();
                dict.SetAt("pic", def);
                tr.AddNewlyCreatedDBObject(def, true);
                // The width and height vectors set both size and placement; with 8,0 and 0,4 each
                // of the 4 x 2 pixels covers 2 x 2 drawing units.
                var image = new RasterImage { ImageDefId = def.ObjectId, Orientation = new CoordinateSystem3d(origin, width, height) };
                ((BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(image);
                tr.AddNewlyCreatedDBObject(image, true);
                tr.Commit();
                return def;
            }
        }

        [Fact]
        public void PixelMappingColoursHolesByThePixelUnderTheirCentresTagsThemAndErasesThePicture()
        {
            var d = new Drawing();
            // The picture covers 10..18 x 10..14, with the top row at Y 12..14 and the bottom row
            // at 10..12.
            AddImage(d, new Point3d(10, 10, 0), new Vector3d(8, 0, 0), new Vector3d(0, 4, 0));
            // A in the top row's first pixel, B in the bottom row's second, C a square polyline in the bottom row's first.
            d.Type("CIRCLE", "11,13", "0.5", "CIRCLE", "13,11", "0.5", "PLINE", "10.5,10.5", "11.5,10.5", "11.5,11.5", "10.5,11.5", "C",
                   "pixelMapping", "A B C", "9");
            // Erasing the picture is part of the command, so no raster image is left.
            Assert.Empty(d.All<RasterImage>());
            var circles = d.All<Circle>();
            Assert.Equal("255,0,0", circles[0].Color.ToString());
            Assert.Equal("200,100,50", circles[1].Color.ToString());
            Assert.Equal("0,0,0", d.All<Polyline>()[0].Color.ToString());
            // The extended data holds "xstk", a Unix-seconds time as text that must fall within
            // the last minute, and the integer 124.
            var xdata = circles[1].XData.AsArray();
            Assert.Equal("xstk", xdata[0].Value);
            long now = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
            Assert.InRange(long.Parse((string)xdata[1].Value), now - 60, now);
            Assert.Equal(124, xdata[2].Value);
        }

        [Fact]
        public void ResizeImageGivesThePickedImageTheDraggedSizeKeepingCornerAndProportions()
        {
            var d = new Drawing();
            AddImage(d, new Point3d(10, 10, 0), new Vector3d(8, 0, 0), new Vector3d(0, 4, 0));
            // The height asks for twice the size, the width for less: the larger wins.
            d.Type("ResizeImage", "9", "14,18");
            var o = d.All<RasterImage>().Single().Orientation;
            Assert.Equal(new Point3d(10, 10, 0), o.Origin);
            Assert.Equal(new Vector3d(16, 0, 0), o.Xaxis);
            Assert.Equal(new Vector3d(0, 8, 0), o.Yaxis);
        }

        [Fact]
        public void RasterImageJigKeepsThePictureProportionsOnTheCursorSideWithoutMirroring()
        {
            var d = new Drawing();
            var def = AddImage(d, Point3d.Origin, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));
            // The jig starts at 10,10 with a 200 x 100 source, a width to height ratio of 2:1.
            var jig = new RasterImageJig(new Point3d(10, 10, 0), def.ObjectId, def, 200, 100);
            // Editor.Input supplies the drag point 4,9 as if typed.
            Editor.Input = new StringReader("4,9\n");
            Assert.Equal(PromptStatus.OK, Application.DocumentManager.MdiActiveDocument.Editor.Drag(jig).Status);
            using (var tr = d.Db.TransactionManager.StartTransaction())
            {
                jig.InsertRasterImage(tr, (BlockTableRecord)tr.GetObject(d.Db.CurrentSpaceId, OpenMode.ForWrite));
                tr.Commit();
            }
            // Dragged 6 left and 1 down: 6 wide, so 3 high, ending at the picked corner.
            var o = d.All<RasterImage>().Last().Orientation;
            // The width of 6 sets the height to 3, placed on the cursor's side below and left of
            // 10,10, while the axes stay positive.
            Assert.Equal(new Point3d(4, 7, 0), o.Origin);
            Assert.Equal(new Vector3d(6, 0, 0), o.Xaxis);
            Assert.Equal(new Vector3d(0, 3, 0), o.Yaxis);
        }

        [Fact]
        public void JigDualCurveBandPrintsTheDraggedRatios()
        {
            var d = new Drawing();
            // The two lines are 9 apart; a pick at Y 2 gives the ratio 2 / 9 = 0.2222.
            var output = d.Type("LINE", "0,0", "10,0", "LINE", "0,9", "10,9", "JigDualCurveBand", "7", "8", "5,2", "");
            Assert.Contains("最终分段比例: 0.0000, 0.2222, 0.6667, 1.0000", output);
        }

        [Fact]
        public void DualCurveBandRatiosStopAtTheirNeighboursAndThePickTakesTheNearestInnerRatio()
        {
            var d = new Drawing();
            // 5,8 picks the ratio at 2/3 (nearest to 8/9), whose drag to 5,1 stops at its neighbour 1/3;
            // 5,0 then picks the first of the two equal inner ratios, which stops at 0.
            var output = d.Type("LINE", "0,0", "10,0", "LINE", "0,9", "10,9", "JigDualCurveBand", "7", "8", "5,3",
                                "5,8", "5,1", "5,0", "5,-4", "");
            // After both drags the ratio 2/3 has become 1/3 and one 1/3 has become 0; the drag to
            // Y -4 is held at 0.
            Assert.Contains("最终分段比例: 0.0000, 0.0000, 0.3333, 1.0000", output);
        }
    }
}
