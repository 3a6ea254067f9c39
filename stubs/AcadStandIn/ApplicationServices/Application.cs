// Stand-in for AutoCAD's application objects (Autodesk.AutoCAD.ApplicationServices and .Core):
// one open document with its database and command line, and modal dialogs shown for real.
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed partial class Document
    {
        internal Document(Database db) { Database = db; Editor = new Editor(this); }
        public Database Database { get; }
        public Editor Editor { get; }
        public DocumentLock LockDocument() => new DocumentLock();
    }

    public sealed class DocumentLock : System.IDisposable
    {
        public void Dispose() { }
    }

    public sealed partial class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; } = new Document(new Database());
        public int Count => 1;
    }

    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Starts the host's drawing afresh (used by the host and tests between runs).</summary>
        public static void NewDrawing() => DocumentManager.MdiActiveDocument = new Document(new Database());

        public static DialogResult ShowModalDialog(Form form) => form.ShowDialog();
        public static DialogResult ShowModalDialog(IWin32Window owner, Form form) => form.ShowDialog(owner);
        public static DialogResult ShowModalDialog(IWin32Window owner, Form form, bool persist) => form.ShowDialog(owner);

        /// <summary>AutoCAD's menu groups, reached through COM late binding.</summary>
        public static object MenuGroups { get; internal set; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        public static ApplicationServices.DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form form) => ApplicationServices.Application.ShowModalDialog(form);
    }
}
