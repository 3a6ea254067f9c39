using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.ResizeImage
{
    /// <summary>
    /// Jig that drags a new size for an image: its origin corner and width-to-height ratio stay,
    /// the dragged point gives the opposite corner.
    /// </summary>
    public class ResizeImageJig : EntityJig
    {
        private readonly CoordinateSystem3d _orientation;
        private Point3d _current;

        public ResizeImageJig(ObjectId imageDefId, CoordinateSystem3d orientation)
            : base(new RasterImage())
        {
            _orientation = orientation;
            _current = orientation.Origin + orientation.Xaxis + orientation.Yaxis;
            RasterImage preview = (RasterImage)Entity;
            preview.ImageDefId = imageDefId;
            preview.Orientation = orientation;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions opts = new JigPromptPointOptions("\n指定图像新的对角点：");
            opts.UseBasePoint = true;
            opts.BasePoint = _orientation.Origin;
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
            Vector3d u = _orientation.Xaxis;
            Vector3d v = _orientation.Yaxis;
            Vector3d d = _current - _orientation.Origin;
            // The point is measured along the image's own edges; the larger of the two scales
            // wins, so both edges grow or shrink together.
            double scale = Math.Max(Math.Abs(d.DotProduct(u)) / u.DotProduct(u), Math.Abs(d.DotProduct(v)) / v.DotProduct(v));
            ((RasterImage)Entity).Orientation = new CoordinateSystem3d(_orientation.Origin, u * scale, v * scale);
            return true;
        }

        /// <summary>Gives the image the dragged size.</summary>
        public void ApplyResizeTo(RasterImage image)
        {
            image.Orientation = ((RasterImage)Entity).Orientation;
        }
    }
}
