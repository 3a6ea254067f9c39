using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.ImageImport
{
    /// <summary>
    /// Jig that drags the corner opposite a fixed corner, sizing a raster image with the picture's
    /// width-to-height ratio.
    /// </summary>
    public class RasterImageJig : EntityJig
    {
        private readonly Point3d _corner;
        private readonly RasterImageDef _imageDef;
        private readonly double _ratio;
        private Point3d _current;

        public RasterImageJig(Point3d corner, ObjectId imageDefId, RasterImageDef imageDef, int widthPx, int heightPx)
            : base(new RasterImage())
        {
            _corner = corner;
            _current = corner;
            _imageDef = imageDef;
            // Height per unit of width, e.g. 200 x 100 pixels gives 0.5.
            _ratio = (double)heightPx / widthPx;
            ((RasterImage)Entity).ImageDefId = imageDefId;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions opts = new JigPromptPointOptions("\n指定图像对角点：");
            opts.UseBasePoint = true;
            opts.BasePoint = _corner;
            PromptPointResult res = prompts.AcquirePoint(opts);
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            if (res.Value.IsEqualTo(_current))
                return SamplerStatus.NoChange;
            _current = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            double dx = _current.X - _corner.X;
            double dy = _current.Y - _corner.Y;
            // The larger of the dragged width and height decides the size; the other follows
            // from the ratio. The picture is not mirrored: it lies on the side the cursor is on.
            double width = Math.Max(Math.Abs(dx), Math.Abs(dy) / _ratio);
            double height = width * _ratio;
            Point3d origin = new Point3d(dx < 0 ? _corner.X - width : _corner.X,
                                         dy < 0 ? _corner.Y - height : _corner.Y, _corner.Z);
            ((RasterImage)Entity).Orientation = new CoordinateSystem3d(origin,
                new Vector3d(width, 0, 0), new Vector3d(0, height, 0));
            return true;
        }

        /// <summary>Adds the dragged image to the block and ties it to its definition.</summary>
        public void InsertRasterImage(Transaction tr, BlockTableRecord btr)
        {
            RasterImage image = (RasterImage)Entity;
            btr.AppendEntity(image);
            tr.AddNewlyCreatedDBObject(image, true);
            image.AssociateRasterDef(_imageDef);
        }
    }
}
