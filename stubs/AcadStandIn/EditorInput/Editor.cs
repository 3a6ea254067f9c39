// Stand-in for AutoCAD's command line (Autodesk.AutoCAD.EditorInput.Editor): each prompt prints its
// message and reads one line of input. A point is "x,y" or "x,y,z"; a number is a number; a keyword
// matches case-insensitively; a selection is "all" or handles; an entity is one handle. An empty line
// gives the default, or None where allowed, else the prompt asks again; "esc" or the end of input is Cancel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed partial class Editor
    {
        /// <summary>Where typed input comes from; the host and tests may set it.</summary>
        public static TextReader Input { get; set; } = Console.In;

        /// <summary>Where prompts and messages go.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Called while the editor waits for a line (the host keeps its windows painted).</summary>
        public static Func<TextReader, string> LineReader { get; set; } = r => r.ReadLine();

        internal Editor(ApplicationServices.Document document) { Document = document; }
        public ApplicationServices.Document Document { get; }

        public void WriteMessage(string message) => Output.Write(message);
        public void WriteMessage(string format, params object[] args) => Output.Write(args == null || args.Length == 0 ? format : string.Format(format, args));

        /// <summary>Prints the prompt and reads a line; null means cancel.</summary>
        private static string Ask(string prompt)
        {
            Output.Write(prompt);
            Output.Flush();
            var line = LineReader(Input);
            if (line == null) { Output.WriteLine(); return null; }
            line = line.Trim();
            if (Input != Console.In || Console.IsInputRedirected) Output.WriteLine(line);
            return line.Equals("esc", StringComparison.OrdinalIgnoreCase) ? null : line;
        }

        internal static bool TryPoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            var parts = text.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        private static bool TryNumber(string text, out double value) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                var line = Ask(options.FullMessage(options.Keywords.Default));
                if (line == null) return new PromptResult(PromptStatus.Cancel, null);
                if (line.Length == 0)
                {
                    if (!string.IsNullOrEmpty(options.Keywords.Default)) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    if (options.AllowNone) return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                var k = options.Keywords.Match(line);
                if (k != null) return new PromptResult(PromptStatus.OK, k.GlobalName);
                if (options.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, line);
                WriteLine("无效的选项关键字。");
            }
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));

        public PromptResult GetString(PromptStringOptions options)
        {
            var line = Ask(options.FullMessage(options.UseDefaultValue ? options.DefaultValue : null));
            if (line == null) return new PromptResult(PromptStatus.Cancel, null);
            if (line.Length == 0 && options.UseDefaultValue) return new PromptResult(PromptStatus.OK, options.DefaultValue);
            // Returns the whole trimmed line, spaces included, whatever the options say; in
            // AutoCAD, unless spaces are allowed, a space ends string input the way Enter does.
            return new PromptResult(PromptStatus.OK, line);
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                var line = Ask(options.FullMessage(null));
                if (line == null) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (line.Length == 0)
                {
                    if (options.AllowNone) return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                    continue;
                }
                if (TryPoint(line, out var p)) return new PromptPointResult(PromptStatus.OK, p);
                var k = options.Keywords.Match(line);
                if (k != null) return new PromptPointResult(PromptStatus.Keyword, Point3d.Origin, k.GlobalName);
                WriteLine("需要点或选项关键字。");
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));

        public PromptDoubleResult GetDouble(PromptDoubleOptions options) => GetNumber(options, options.UseDefaultValue ? options.DefaultValue : (double?)null, false, null);

        public PromptDoubleResult GetDistance(string message) => GetDistance(new PromptDistanceOptions(message));

        public PromptDoubleResult GetDistance(PromptDistanceOptions options) => GetNumber(options, options.UseDefaultValue ? options.DefaultValue : (double?)null, true, options.UseBasePoint ? options.BasePoint : (Point3d?)null);

        /// <summary>A number; for a distance also a point, measured from the base point or from a second point.</summary>
        private PromptDoubleResult GetNumber(PromptNumericalOptions options, double? defaultValue, bool distance, Point3d? basePoint)
        {
            while (true)
            {
                var line = Ask(options.FullMessage(defaultValue?.ToString(CultureInfo.InvariantCulture)));
                if (line == null) return new PromptDoubleResult(PromptStatus.Cancel, 0);
                if (line.Length == 0)
                {
                    if (defaultValue.HasValue) return new PromptDoubleResult(PromptStatus.OK, defaultValue.Value);
                    if (options.AllowNone) return new PromptDoubleResult(PromptStatus.None, 0);
                    continue;
                }
                var k = options.Keywords.Match(line);
                if (k != null) return new PromptDoubleResult(PromptStatus.Keyword, 0, k.GlobalName);
                double value;
                if (distance && TryPoint(line, out var first))
                {
                    if (basePoint.HasValue) value = basePoint.Value.DistanceTo(first);
                    else
                    {
                        var second = GetPoint(new PromptPointOptions("指定第二点"));
                        if (second.Status != PromptStatus.OK) return new PromptDoubleResult(second.Status, 0);
                        value = first.DistanceTo(second.Value);
                    }
                }
                else if (!TryNumber(line, out value)) { WriteLine("需要数值距离或两点。"); continue; }
                if (!CheckSign(options, value)) continue;
                return new PromptDoubleResult(PromptStatus.OK, value);
            }
        }

        private bool CheckSign(PromptNumericalOptions options, double value)
        {
            if (value == 0 && !options.AllowZero) { WriteLine("值必须非零。"); return false; }
            if (value < 0 && !options.AllowNegative) { WriteLine("值必须为正。"); return false; }
            return true;
        }

        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                var line = Ask(options.FullMessage(options.UseDefaultValue ? options.DefaultValue.ToString(CultureInfo.InvariantCulture) : null));
                if (line == null) return new PromptIntegerResult(PromptStatus.Cancel, 0);
                if (line.Length == 0)
                {
                    if (options.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK, options.DefaultValue);
                    if (options.AllowNone) return new PromptIntegerResult(PromptStatus.None, 0);
                    continue;
                }
                var k = options.Keywords.Match(line);
                if (k != null) return new PromptIntegerResult(PromptStatus.Keyword, 0, k.GlobalName);
                if (!int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)) { WriteLine("需要整数值。"); continue; }
                if (!CheckSign(options, value)) continue;
                if (value < options.LowerLimit || value > options.UpperLimit) { WriteLine("值超出范围。"); continue; }
                return new PromptIntegerResult(PromptStatus.OK, value);
            }
        }

        private static Entity FindEntity(string handleText)
        {
            if (!long.TryParse(handleText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h)) return null;
            var db = ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            return db.Find(h) is Entity e && !e.IsErased && db.Entities().Contains(e) ? e : null;
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                var line = Ask(options.FullMessage(null));
                if (line == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, Point3d.Origin);
                if (line.Length == 0)
                {
                    if (options.AllowNone) return new PromptEntityResult(PromptStatus.None, ObjectId.Null, Point3d.Origin);
                    continue;
                }
                var k = options.Keywords.Match(line);
                if (k != null) return new PromptEntityResult(PromptStatus.Keyword, ObjectId.Null, Point3d.Origin, k.GlobalName);
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var e = FindEntity(words[0]);
                if (e == null) { WriteLine("未找到对象。"); continue; }
                if (options.Allowed.Count > 0 && !options.Allowed.Any(a => a.exact ? e.GetType() == a.type : a.type.IsInstanceOfType(e)))
                {
                    WriteMessage(options.RejectMessage);
                    continue;
                }
                var picked = words.Length > 1 && TryPoint(words[1], out var p) ? p : e.PickPoint();
                return new PromptEntityResult(PromptStatus.OK, e.ObjectId, picked);
            }
        }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            while (true)
            {
                var line = Ask(PromptOptions.WithColon(options.MessageForAdding ?? "选择对象"));
                if (line == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
                if (line.Length == 0) return new PromptSelectionResult(PromptStatus.Error, null);
                var db = ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
                IEnumerable<Entity> picked;
                if (line.Equals("all", StringComparison.OrdinalIgnoreCase)) picked = db.Entities();
                else
                {
                    var found = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(FindEntity).ToList();
                    if (found.Contains(null)) { WriteLine("未找到对象。"); continue; }
                    picked = options.AllowDuplicates ? found : found.Distinct();
                }
                var ids = picked.Where(e => filter == null || Matches(e, filter.Values)).Select(e => e.ObjectId).ToList();
                WriteLine($"找到 {ids.Count} 个");
                if (ids.Count == 0) return new PromptSelectionResult(PromptStatus.Error, null);
                return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
            }
        }

        private void WriteLine(string text) => Output.WriteLine(text);

        /// <summary>Applies a selection filter: top-level conditions all hold; "&lt;or" ... "or&gt;" groups need one.</summary>
        internal static bool Matches(Entity e, TypedValue[] filter)
        {
            int i = 0;
            return EvalGroup(e, filter, ref i, "and", null);
        }

        private static bool EvalGroup(Entity e, TypedValue[] f, ref int i, string op, string end)
        {
            var results = new List<bool>();
            while (i < f.Length)
            {
                var tv = f[i++];
                if (tv.TypeCode == (short)DxfCode.Operator)
                {
                    var text = (tv.Value as string ?? "").Trim().ToLowerInvariant();
                    if (text.StartsWith("<")) { results.Add(EvalGroup(e, f, ref i, text.Substring(1), text.Substring(1) + ">")); continue; }
                    if (text == end) break;
                    continue;
                }
                results.Add(Condition(e, tv));
            }
            switch (op)
            {
                case "or": return results.Any(r => r);
                // Takes any number of operands and is true unless all of them hold; AutoCAD's NOT
                // group takes exactly one operand and its XOR group exactly two.
                case "not": return !results.All(r => r);
                case "xor": return results.Count(r => r) == 1;
                default: return results.All(r => r);
            }
        }

        private static bool Condition(Entity e, TypedValue tv)
        {
            switch (tv.TypeCode)
            {
                case (short)DxfCode.Start: return Wildcard(e.DxfName, tv.Value as string);
                case (short)DxfCode.LayerName: return Wildcard(e.Layer, tv.Value as string);
                case (short)DxfCode.Color: return e.ColorIndex == Convert.ToInt32(tv.Value);
                // Any other group code, such as a linetype or an XData code, counts as a match
                // here, so a filter on it passes every entity; AutoCAD compares the entity's value
                // for that code.
                default: return true;
            }
        }

        /// <summary>AutoCAD's wildcards: comma-separated patterns with * and ?, any case.</summary>
        internal static bool Wildcard(string name, string patterns)
        {
            if (patterns == null) return false;
            // Only * and ? are wildcards here, and every other character matches itself; AutoCAD's
            // wildcards also include #, @, ., ~, bracketed character sets and the backquote
            // escape.
            return patterns.Split(',').Any(p => Regex.IsMatch(name ?? "", "^" + Regex.Escape(p.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));
        }
    }
}
