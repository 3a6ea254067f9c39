// Stand-in for AutoCAD's menu bar on screen: prints the pull-down menus on the bar with their items
// numbered, and the host's MENU command picks an item by number, typing its macro at the command line
// as AutoCAD does (^C cancels, a space or ; is Enter).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;

namespace AcadHost
{
    public static class MenuBar
    {
        private static IEnumerable<AcadPopupMenuItem> Items => ((AcadMenuGroups)Application.MenuGroups).MenuBar.SelectMany(m => m.Items).Where(i => !i.IsSeparator);

        public static void Print(TextWriter output)
        {
            int n = 0;
            foreach (var menu in ((AcadMenuGroups)Application.MenuGroups).MenuBar)
            {
                output.WriteLine("菜单栏 [{0}]", menu.Name);
                foreach (var item in menu.Items) output.WriteLine(item.IsSeparator ? "    ----" : string.Format("  {0} {1}", ++n, item.Label));
            }
        }

        /// <summary>MENU: prints the bar, asks for an item number and types the item's macro.</summary>
        public static void Pick()
        {
            Print(Editor.Output);
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            var r = ed.GetInteger(new PromptIntegerOptions("\n菜单项编号") { AllowNone = true });
            if (r.Status != PromptStatus.OK) return;
            var item = Items.ElementAtOrDefault(r.Value - 1);
            if (item == null) { ed.WriteMessage("\n没有这个菜单项。"); return; }
            var keys = item.Macro.Replace("\u0003", "").Split(' ', ';');
            Editor.Input = new Typed(new Queue<string>(keys.Take(keys.Length - 1)), Editor.Input);
        }

        /// <summary>Lines typed by a macro, then the input that was there.</summary>
        private sealed class Typed : TextReader
        {
            private readonly Queue<string> lines;
            private readonly TextReader rest;

            public Typed(Queue<string> lines, TextReader rest) { this.lines = lines; this.rest = rest; }

            public override string ReadLine()
            {
                if (lines.Count > 0) return lines.Dequeue();
                Editor.Input = rest;
                return rest.ReadLine();
            }
        }
    }
}
