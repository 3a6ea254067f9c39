/*
 * Lets the user draw a guide line interactively. StartJig first takes a start point with a plain
 * prompt and puts both ends of the line there. It then runs a drag in which Sampler reads the
 * cursor and Update moves only the end point. The jig creates the line entity and exposes it
 * through GuideLine. Nothing here adds it to a database.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.FreeFormUVDeform
{
    /// <summary>
    /// 引导线拖拽: 先取起点, 再拖动终点
    /// </summary>
    public class ArrowLineJig : EntityJig
    {
        /// <summary>
        /// Last accepted cursor point; Sampler compares new input against it to skip redraws.
        /// </summary>
        private Point3d _endPoint;

        public ArrowLineJig() : base(new Line())
        {
        }

        public Entity GuideLine => Entity;

        public PromptStatus StartJig(Editor ed)
        {
            PromptPointResult ppr = ed.GetPoint(new PromptPointOptions("\n指定引导线起点: "));
            if (ppr.Status != PromptStatus.OK)
            {
                // A cancelled or otherwise failed start prompt is returned as it is, and the drag
                // never starts.
                return ppr.Status;
            }
            Line line = (Line)Entity;
            line.StartPoint = ppr.Value;
            line.EndPoint = ppr.Value;
            // Seeding it with the start point makes a first sample at that same spot report
            // NoChange.
            _endPoint = ppr.Value;
            // On OK, GuideLine holds the final line.
            return ed.Drag(this).Status;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jppo = new JigPromptPointOptions("\n指定引导线终点: ")
            {
                UseBasePoint = true,
                BasePoint = ((Line)Entity).StartPoint
            };
            PromptPointResult ppr = prompts.AcquirePoint(jppo);
            if (ppr.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            if (ppr.Value.IsEqualTo(_endPoint))
            {
                return SamplerStatus.NoChange;
            }
            _endPoint = ppr.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            ((Line)Entity).EndPoint = _endPoint;
            return true;
        }
    }
}
