// Stand-in for AutoCAD itself: a console that loads the plug-in (mono AcadHost.exe MELROLOR.dll),
// takes typed commands, and offers a few drawing commands to make input and read results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AcadHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            // The host's folder comes first on PATH, so that the stand-in launcher beside it is found.
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var table = new CommandTable();
            foreach (var path in args) table.Load(Assembly.LoadFrom(path));
            Editor.Output.WriteLine("Commands: " + string.Join(" ", table.Names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase)));
            MenuBar.Print(Editor.Output);
            Loop(table);
            return 0;
        }

        /// <summary>Reads commands until QUIT or the end of input.</summary>
        public static void Loop(CommandTable table)
        {
            while (true)
            {
                var ed = Application.DocumentManager.MdiActiveDocument.Editor;
                var line = ed.GetString("\n命令").StringResult;
                if (line == null || line.Equals("QUIT", StringComparison.OrdinalIgnoreCase)) return;
                if (line.Length == 0) continue;
                try
                {
                    if (!Drawing.Run(line))
                    {
                        if (table.Has(line)) table.Run(line);
                        else ed.WriteMessage("\n未知命令“{0}”。", line);
                    }
                }
                catch (System.Exception e)
                {
                    ed.WriteMessage("\n{0}: {1}\n", e.GetType().Name, e.Message);
                }
            }
        }
    }

    /// <summary>The host's own drawing commands: POINT, LINE, CIRCLE, ARC, PLINE, SPLINE, ELLIPSE, LIST.</summary>
    public static class Drawing
    {
        private static Editor Ed => Application.DocumentManager.MdiActiveDocument.Editor;

        public static bool Run(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "POINT": return Add(PointCmd());
                case "LINE": return Add(LineCmd());
                case "CIRCLE": return Add(CircleCmd());
                case "ARC": return Add(ArcCmd());
                case "PLINE": return Add(PlineCmd());
                case "SPLINE": return Add(SplineCmd());
                case "ELLIPSE": return Add(EllipseCmd());
                case "LIST": List(); return true;
                case "MENU": MenuBar.Pick(); return true;
                default: return false;
            }
        }

        private static bool Add(Entity e)
        {
            if (e == null) return true;
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                space.AppendEntity(e);
                tr.AddNewlyCreatedDBObject(e, true);
                tr.Commit();
            }
            // Echoing the new entity's DXF name and handle is this host's own output; AutoCAD's
            // drawing commands print no such line.
            Ed.WriteMessage("{0} {1}\n", e.DxfName, e.Handle);
            return true;
        }

        private static Point3d? Pt(string message, bool allowNone = false)
        {
            var r = Ed.GetPoint(new PromptPointOptions(message) { AllowNone = allowNone });
            return r.Status == PromptStatus.OK ? r.Value : (Point3d?)null;
        }

        private static double? Num(string message)
        {
            var r = Ed.GetDouble(message);
            return r.Status == PromptStatus.OK ? r.Value : (double?)null;
        }

        private static Entity PointCmd() => Pt("点 x,y") is Point3d p ? new DBPoint(p) : null;

        private static Entity LineCmd() => Pt("起点") is Point3d a && Pt("终点") is Point3d b ? new Line(a, b) : null;

        private static Entity CircleCmd() => Pt("圆心") is Point3d c && Num("半径") is double r ? new Circle(c, Vector3d.ZAxis, r) : null;

        /// <summary>An arc through three points: start, a point on it, end.</summary>
        private static Entity ArcCmd()
        {
            if (!(Pt("起点") is Point3d a) || !(Pt("第二点") is Point3d m) || !(Pt("终点") is Point3d b)) return null;
            var g = new CircularArc3d(a, m, b);
            double sa = Math.Atan2(a.Y - g.Center.Y, a.X - g.Center.X), ea = Math.Atan2(b.Y - g.Center.Y, b.X - g.Center.X);
            return g.Normal.Z >= 0 ? new Arc(g.Center, g.Radius, sa, ea) : new Arc(g.Center, g.Radius, ea, sa);
        }

        /// <summary>Vertices "x,y" or "x,y bulge" (the bulge of the segment that starts there); Enter ends it open, C closes it.</summary>
        private static Entity PlineCmd()
        {
            // Arcs come only from a bulge typed after a vertex, where AutoCAD's PLINE switches to
            // an Arc option with prompts of its own.
            var pl = new Polyline();
            while (true)
            {
                var r = Ed.GetString(new PromptStringOptions("顶点 x,y [凸度] 或 [闭合(C)]") { AllowSpaces = true });
                if (r.Status != PromptStatus.OK) return null;
                var text = r.StringResult.Trim();
                if (text.Length == 0 || text.Equals("C", StringComparison.OrdinalIgnoreCase))
                {
                    pl.Closed = text.Length > 0;
                    return pl.NumberOfVertices >= 2 ? pl : null;
                }
                var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (!Editor.TryPoint(parts[0], out var p)) { Ed.WriteMessage("需要点。\n"); continue; }
                double bulge = parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
                pl.AddVertexAt(pl.NumberOfVertices, new Point2d(p.X, p.Y), bulge, 0, 0);
            }
        }

        /// <summary>Fit points until Enter.</summary>
        private static Entity SplineCmd()
        {
            var pts = new Point3dCollection();
            while (Pt("拟合点", true) is Point3d p) pts.Add(p);
            return pts.Count >= 2 ? new Spline(pts, 3, 0) : null;
        }

        /// <summary>Centre, end of the major axis, and the ratio of minor to major.</summary>
        private static Entity EllipseCmd()
        {
            // Asks for the centre first and the other axis as a ratio, where AutoCAD's ELLIPSE
            // starts from an axis endpoint by default and takes the other axis as a distance.
            if (!(Pt("中心点") is Point3d c) || !(Pt("长轴端点") is Point3d m) || !(Num("短轴比例") is double ratio)) return null;
            return new Ellipse(c, Vector3d.ZAxis, m - c, ratio, 0, 2 * Math.PI);
        }

        /// <summary>Every live entity: handle, type, layer, colour, geometry, XData.</summary>
        public static void List()
        {
            // Lists every entity without asking for a selection, where AutoCAD's LIST first asks
            // which objects to list.
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            foreach (var e in db.Entities())
                Ed.WriteMessage("{0} {1} layer={2} color={3} {4}{5}\n", e.Handle, e.DxfName, e.Layer, e.Color, e.ListGeometry, e.XData == null ? "" : " xdata=" + e.XData);
        }
    }
}
