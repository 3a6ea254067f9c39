// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.DoubleCollection (a list of doubles).
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public partial class DoubleCollection : IList<double>
    {
        private readonly List<double> _items = new List<double>();

        public DoubleCollection() { }
        public DoubleCollection(double[] values) { _items.AddRange(values); }

        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public double this[int index] { get => _items[index]; set => _items[index] = value; }

        public int Add(double value) { _items.Add(value); return _items.Count - 1; }
        void ICollection<double>.Add(double item) => _items.Add(item);
        public void Insert(int index, double value) => _items.Insert(index, value);
        public int IndexOf(double value) => _items.IndexOf(value);
        public bool Contains(double value) => _items.Contains(value);
        public bool Remove(double value) => _items.Remove(value);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void Clear() => _items.Clear();
        public void CopyTo(double[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public double[] ToArray() => _items.ToArray();

        public IEnumerator<double> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
