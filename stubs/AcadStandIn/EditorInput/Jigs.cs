// Stand-in for AutoCAD's jigs (Autodesk.AutoCAD.EditorInput): Editor.Drag acquires one point per
// Sampler call from the input and calls Update or WorldDraw as AutoCAD does; nothing is rendered.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum SamplerStatus { OK, NoChange, Cancel }

    [System.Flags]
    public enum UserInputControls { Accept3dCoordinates = 0x80, NullResponseAccepted = 0x08, GovernedByOrthoMode = 0x10, NoZeroResponseAccepted = 0x04, NoNegativeResponseAccepted = 0x02, AnyBlankTerminatesInput = 0x01 }

    public partial class JigPromptPointOptions : PromptPointOptions
    {
        public JigPromptPointOptions() : base("") { }
        public JigPromptPointOptions(string message) : base(message) { }
        public UserInputControls UserInputControls { get; set; }
    }

    public partial class JigPrompts
    {
        internal PromptStatus LastStatus = PromptStatus.OK;

        /// <summary>Reads the next point of the drag from the input.</summary>
        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            if ((options.UserInputControls & UserInputControls.NullResponseAccepted) != 0) options.AllowNone = true;
            var r = ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.GetPoint(options);
            LastStatus = r.Status;
            return r;
        }

        public PromptPointResult AcquirePoint(string message) => AcquirePoint(new JigPromptPointOptions(message));
    }

    public abstract partial class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
    }

    public abstract partial class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        public Entity Entity { get; }
        protected internal abstract bool Update();
    }

    public abstract partial class DrawJig : Jig
    {
        protected internal abstract bool WorldDraw(GraphicsInterface.WorldDraw draw);
    }

    public sealed partial class Editor
    {
        /// <summary>Runs a jig: one Sampler call takes the typed point (or ends the drag), then Update or WorldDraw.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts();
            var status = jig.Sampler(prompts);
            if (prompts.LastStatus != PromptStatus.OK) return new PromptResult(prompts.LastStatus, null);
            if (status == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel, null);
            if (jig is EntityJig ej) ej.Update();
            else if (jig is DrawJig dj) dj.WorldDraw(new GraphicsInterface.WorldDraw());
            return new PromptResult(PromptStatus.OK, null);
        }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>What a jig draws with; the stand-in keeps the entities drawn, it renders nothing.</summary>
    public partial class WorldDraw
    {
        public Geometry Geometry { get; } = new Geometry();
    }

    public partial class Geometry
    {
        public System.Collections.Generic.List<Drawable> Drawn { get; } = new System.Collections.Generic.List<Drawable>();
        public bool Draw(Drawable value) { Drawn.Add(value); return true; }
    }

    public abstract partial class Drawable { }
}
