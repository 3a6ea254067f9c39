/*
 * Lets the user pick a picture file and registers it as a raster image definition in the drawing's
 * image dictionary. It then prompts for an insertion point and drags a RasterImageJig, which adds
 * the image to model space. All database work runs in one transaction that is committed only after
 * both prompts succeed. Any exception is shown in an error message box rather than passed on to
 * AutoCAD.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core; // 用于 Application.DocumentManager
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.ImageImport.ChooseImageAndInsert))]

namespace MELROLOR.ImageImport
{
    public class ChooseImageAndInsert
    {
        [CommandMethod("InsertImageWithJig")]
        public static void InsertImageWithJig()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = @"C:\";
            openFileDialog.Filter = "图片文件(*.jpg;*.jpeg;*.gif;*.bmp;*.png)|*.jpg;*.jpeg;*.gif;*.bmp;*.png";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            
            // Cancelling the dialog ends the command before any document or transaction is
            // touched.
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            
            string imageFilePath = openFileDialog.FileName;
            
            try
            {
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Editor editor = acDoc.Editor;
                Database acCurDb = acDoc.Database;
                int imageWidth, imageHeight;
                // The picture is opened only to read its pixel width and height for the jig, and
                // the using block disposes it before AutoCAD loads the same file.
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(imageFilePath))
                {
                    imageWidth = img.Width;
                    imageHeight = img.Height;
                }
                
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    DBDictionary namedObjDict = acTrans.GetObject(acCurDb.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                    // The named objects dictionary was opened for read, so it must be upgraded to
                    // write before the image dictionary can be created in it.
                    if (!namedObjDict.Contains("ACAD_IMAGE_DICT"))
                    {
                        namedObjDict.UpgradeOpen();
                        RasterImageDef.CreateImageDictionary(acCurDb);
                    }
                    
                    ObjectId imgDictId = RasterImageDef.GetImageDictionary(acCurDb);
                    DBDictionary imgEntryDict = acTrans.GetObject(imgDictId, OpenMode.ForWrite) as DBDictionary;
                    
                    string imgName = Path.GetFileName(imageFilePath);
                    RasterImageDef newImgDef = new RasterImageDef();
                    newImgDef.SourceFileName = imageFilePath;
                    newImgDef.Load();
                    // The entry key is the file name without its folder, while the definition
                    // keeps the full path as its source file.
                    ObjectId imgDefId = imgEntryDict.SetAt(imgName, newImgDef);
                    acTrans.AddNewlyCreatedDBObject(newImgDef, true);
                    
                    PromptPointResult ppr = editor.GetPoint("\n指定图像插入点：");
                    // Returning here or after the drag disposes the transaction without Commit, so
                    // the new image definition is not kept.
                    if (ppr.Status != PromptStatus.OK)
                        return;
                    
                    RasterImageJig jig = new RasterImageJig(ppr.Value, imgDefId, newImgDef, imageWidth, imageHeight);
                    
                    if (editor.Drag(jig).Status != PromptStatus.OK)
                        return;
                    

                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    
                    // The jig was built with the point, definition and pixel size, and adds the
                    // image entity to model space inside this transaction.
                    jig.InsertRasterImage(acTrans, acBlkTblRec);
                    
                    acTrans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("插入图像失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
