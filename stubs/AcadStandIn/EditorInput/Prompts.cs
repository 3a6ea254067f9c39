// Stand-in for AutoCAD's prompt options and results (Autodesk.AutoCAD.EditorInput).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public sealed partial class Keyword
    {
        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    public sealed partial class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> items = new List<Keyword>();
        public void Add(string globalName) => Add(globalName, globalName, globalName);
        public void Add(string globalName, string localName) => Add(globalName, localName, localName);
        public void Add(string globalName, string localName, string displayName) => Add(globalName, localName, displayName, true, true);
        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled) => items.Add(new Keyword { GlobalName = globalName, LocalName = localName, DisplayName = displayName, Visible = visible, Enabled = enabled });
        public void Clear() => items.Clear();
        public int Count => items.Count;
        public Keyword this[int index] => items[index];
        public string Default { get; set; }
        public IEnumerator<Keyword> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The keyword the typed word names (global or local name, any case), or null.</summary>
        internal Keyword Match(string word) => items.FirstOrDefault(k => k.Enabled && (string.Equals(k.GlobalName, word, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, word, StringComparison.OrdinalIgnoreCase)));

        public string GetDisplayString(bool showNoDefault) => items.Count == 0 ? "" : "[" + string.Join("/", items.Where(k => k.Visible).Select(k => k.DisplayName)) + "]";
    }

    public abstract partial class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;

        /// <summary>The message as the command line shows it: keywords and default appended.</summary>
        internal virtual string FullMessage(string defaultText)
        {
            var text = Message ?? "";
            if (AppendKeywordsToMessage && Keywords.Count > 0) text += " " + Keywords.GetDisplayString(true);
            if (!string.IsNullOrEmpty(defaultText)) text += " <" + defaultText + ">";
            return WithColon(text);
        }

        /// <summary>Ends a prompt with ": " unless it already ends with a colon.</summary>
        internal static string WithColon(string text)
        {
            var trimmed = text.TrimEnd();
            return trimmed.EndsWith(":") || trimmed.EndsWith("：") ? text : text + ": ";
        }
    }

    public partial class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
    }

    public partial class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public partial class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool AllowArbitraryInput { get; set; }
    }

    public abstract partial class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool AllowArbitraryInput { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public partial class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        private double defaultValue;
        public double DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
    }

    public partial class PromptDistanceOptions : PromptDoubleOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool Only2d { get; set; }
    }

    public partial class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        private int defaultValue;
        public int DefaultValue { get => defaultValue; set { defaultValue = value; UseDefaultValue = true; } }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public partial class PromptEntityOptions : PromptOptions
    {
        internal readonly List<(Type type, bool exact)> Allowed = new List<(Type, bool)>();
        internal string RejectMessage = "";
        public PromptEntityOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public void SetRejectMessage(string message) => RejectMessage = message;
        /// <summary>
        /// Unlike AutoCAD, this stub adds the class without checking anything. AutoCAD's
        /// AddAllowedClass throws unless SetRejectMessage has already been called, so code that
        /// works against this stub can still fail there if the calls come in the other order.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch) => Allowed.Add((type, exactMatch));
    }

    public partial class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool SingleOnly { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public partial class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
        public override string ToString() => $"({Status},{StringResult})";
    }

    public partial class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value, string keyword = null) : base(status, keyword) { Value = value; }
        public Point3d Value { get; }
    }

    public partial class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value, string keyword = null) : base(status, keyword) { Value = value; }
        public double Value { get; }
    }

    public partial class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value, string keyword = null) : base(status, keyword) { Value = value; }
        public int Value { get; }
    }

    public partial class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id, Point3d picked, string keyword = null) : base(status, keyword) { ObjectId = id; PickedPoint = picked; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public partial class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public partial class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public partial class SelectionSet : IEnumerable
    {
        private readonly List<SelectedObject> items;
        internal SelectionSet(IEnumerable<ObjectId> ids) { items = ids.Select(id => new SelectedObject(id)).ToList(); }
        public int Count => items.Count;
        public SelectedObject this[int index] => items[index];
        public ObjectId[] GetObjectIds() => items.Select(i => i.ObjectId).ToArray();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class SelectionFilter
    {
        public SelectionFilter(TypedValue[] values) { Values = values; }
        internal TypedValue[] Values { get; }
    }
}
