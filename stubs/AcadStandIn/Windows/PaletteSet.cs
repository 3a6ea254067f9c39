// Stand-in for AutoCAD's palette set (Autodesk.AutoCAD.Windows.PaletteSet): a tool window holding the
// plug-in's WinForms controls, shown without blocking the command line. While it is open the command
// line keeps the window live and painted as it waits for input.
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Windows
{
    public partial class PaletteSet
    {
        private static bool live;
        private readonly Form window;

        public PaletteSet(string name)
        {
            window = new Form { Text = name, FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(240, 560) };
        }

        /// <summary>Adds a palette: its control goes into the set's window.</summary>
        public void Add(string name, Control control) => window.Controls.Add(control);

        public bool Visible
        {
            get => window.Visible;
            set
            {
                if (!value) { window.Hide(); return; }
                window.Show();
                System.Windows.Forms.Application.DoEvents();
                KeepLive();
            }
        }

        /// <summary>Has the command line pump window messages while it waits for a line.</summary>
        private static void KeepLive()
        {
            if (live) return;
            live = true;
            var read = Editor.LineReader;
            Editor.LineReader = r =>
            {
                var line = Task.Run(() => read(r));
                do System.Windows.Forms.Application.DoEvents(); while (!line.Wait(20));
                return line.Result;
            };
        }
    }
}
