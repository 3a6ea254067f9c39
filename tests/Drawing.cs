using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using AcadHost;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MELROLOR.Tests
{
    /// <summary>Runs commands as the host does: a fresh drawing, scripted input lines, the output kept.</summary>
    public sealed class Drawing
    {
        private static readonly object Gate = new object();
        private static CommandTable table;

        public StringWriter Output { get; } = new StringWriter();

        public Drawing()
        {
            lock (Gate)
            {
                if (table == null)
                {
                    table = new CommandTable();
                    table.Load(typeof(MELROLOR.BaseTools.BaseTool).Assembly);
                }
            }
            Application.NewDrawing();
            Editor.Output = Output;
        }

        public Database Db => Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Types the lines at the host's prompt: host drawing commands and plug-in commands alike.</summary>
        public string Type(params string[] lines)
        {
            Editor.Input = new StringReader(string.Join("\n", lines) + "\nQUIT\n");
            Program.Loop(table);
            return Output.ToString();
        }

        /// <summary>Handle text of the last entity added.</summary>
        public string Last => Db.Entities().Last().Handle.ToString();

        public List<T> All<T>() where T : Entity => Db.Entities().OfType<T>().ToList();
    }
}
