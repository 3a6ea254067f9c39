// Stand-in for AutoCAD's typed values (Autodesk.AutoCAD.DatabaseServices): TypedValue, ResultBuffer,
// the DXF codes that selection filters and XData use, and line weights.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only a few of AutoCAD's DXF codes are defined here, so code naming any other member will not
    /// build against this stub.
    /// </summary>
    public enum DxfCode
    {
        Start = 0, Text = 1, LayerName = 8, Color = 62, Operator = -4,
        ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071, ExtendedDataReal = 1040,
    }

    public enum LineWeight { ByLayer = -1, ByBlock = -2, ByLineWeightDefault = -3, LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13, LineWeight015 = 15, LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35, LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70, LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140, LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211 }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => $"({TypeCode},{Value})";
    }

    public sealed partial class ResultBuffer : IEnumerable<TypedValue>, System.IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) => values.Add(value);
        public TypedValue[] AsArray() => values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
        public override string ToString() => string.Join("", values);
    }
}
