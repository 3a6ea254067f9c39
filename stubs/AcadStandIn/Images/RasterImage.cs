// Stand-in for AutoCAD's raster images (Autodesk.AutoCAD.DatabaseServices): RasterImageDef (the
// picture file, its pixel size, the image dictionary) and RasterImage (a picture placed in the
// drawing by its orientation).
using System;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.CurveMath;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class RasterImageDef : DBObject
    {
        private const string DictName = "ACAD_IMAGE_DICT";

        public string SourceFileName { get; set; }

        /// <summary>The picture's size in pixels, known once loaded.</summary>
        public Vector2d Size { get; private set; }

        /// <summary>Reads the picture; a file that is not a picture throws.</summary>
        public void Load()
        {
            using (var img = System.Drawing.Image.FromFile(SourceFileName))
                Size = new Vector2d(img.Width, img.Height);
        }

        public static ObjectId CreateImageDictionary(Database db)
        {
            var nod = (DBDictionary)db.Find(db.NamedObjectsDictionaryId.Handle.Value);
            return nod.Contains(DictName) ? nod.GetAt(DictName) : nod.SetAt(DictName, new DBDictionary());
        }

        public static ObjectId GetImageDictionary(Database db)
        {
            var nod = (DBDictionary)db.Find(db.NamedObjectsDictionaryId.Handle.Value);
            return nod.Contains(DictName) ? nod.GetAt(DictName) : ObjectId.Null;
        }
    }

    public partial class RasterImage : Entity
    {
        public ObjectId ImageDefId { get; set; }

        /// <summary>The lower-left corner and the picture's full width (Xaxis) and height (Yaxis).</summary>
        public CoordinateSystem3d Orientation { get; set; }

        private RasterImageDef Def => (RasterImageDef)ImageDefId.Database.Find(ImageDefId.Handle.Value);

        public string Path => Def.SourceFileName;

        public void AssociateRasterDef(RasterImageDef imageDef) => ImageDefId = imageDef.ObjectId;

        /// <summary>Pixel (0,0) is the picture's upper-left corner; pixel Y runs down, as in the bitmap.</summary>
        public Matrix3d PixelToModelTransform
        {
            get
            {
                var o = Orientation;
                Vector3d u = o.Xaxis / Def.Size.X, v = o.Yaxis / -Def.Size.Y, n = o.Xaxis.CrossProduct(o.Yaxis).GetNormal();
                Point3d top = o.Origin + o.Yaxis;
                return new Matrix3d(new[] { u.X, v.X, n.X, top.X, u.Y, v.Y, n.Y, top.Y, u.Z, v.Z, n.Z, top.Z, 0, 0, 0, 1 });
            }
        }

        internal override string ListGeometry => "origin " + F(V3.Of(Orientation.Origin)) + " width " + F(V3.Of(Orientation.Xaxis)) + " height " + F(V3.Of(Orientation.Yaxis)) + " file " + Path;
    }
}
