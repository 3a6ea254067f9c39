/*
 * Lets the user pick a raster image, runs ResizeImageJig interactively from the image's definition
 * id and orientation, and, if the drag ends with OK, applies the jig's result to the image in a
 * second transaction. Any early exit disposes the first transaction without a commit.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.ResizeImage.ResizeImageClass))]
namespace MELROLOR.ResizeImage
{
    public class ResizeImageClass
    {
        [CommandMethod("ResizeImage")]
        public static void ResizeImage()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                // 选择一个图像对象
                var peo = new PromptEntityOptions("\n选择要调整大小的图像：");
                peo.SetRejectMessage("\n必须选择图像对象。");
                // Passing false also accepts classes derived from RasterImage.
                peo.AddAllowedClass(typeof(RasterImage), false);

                var per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;

                // Opened for write, but changes made through this object are kept only if the drag
                // succeeds and tr is committed.
                var image = (RasterImage)tr.GetObject(per.ObjectId, OpenMode.ForWrite);

                // 获取图像方向
                var imageOrientation = image.Orientation;

                // 启动调整大小的交互
                var jig = new ResizeImageJig(image.ImageDefId, imageOrientation);
                // 执行Jig操作
                if (ed.Drag(jig).Status == PromptStatus.OK)
                {
                    // 提交更改
                    tr.Commit();

                    // 重新启动事务来修改图像
                    using (var tr2 = db.TransactionManager.StartTransaction())
                    {
                        // 重新获取图像对象
                        var imageToModify = (RasterImage)tr2.GetObject(per.ObjectId, OpenMode.ForWrite);
                        // 应用新的尺寸
                        jig.ApplyResizeTo(imageToModify);

                        // The image is fetched again by its ObjectId in this new transaction, and
                        // the resize is saved when it commits.
                        tr2.Commit();
                    }
                }
            }
        }
    }
}
