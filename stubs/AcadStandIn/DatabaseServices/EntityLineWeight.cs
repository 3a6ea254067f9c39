// Stand-in for AutoCAD's Entity.LineWeight (Autodesk.AutoCAD.DatabaseServices): kept on the entity, nothing is rendered.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract partial class Entity
    {
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
    }
}
