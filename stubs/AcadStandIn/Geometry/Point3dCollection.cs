// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Point3dCollection (a list of Point3d).
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public partial class Point3dCollection : IList<Point3d>
    {
        private readonly List<Point3d> _items = new List<Point3d>();

        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { _items.AddRange(points); }

        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public Point3d this[int index] { get => _items[index]; set => _items[index] = value; }

        public int Add(Point3d value) { _items.Add(value); return _items.Count - 1; }
        void ICollection<Point3d>.Add(Point3d item) => _items.Add(item);
        public void Insert(int index, Point3d value) => _items.Insert(index, value);
        /// <summary>Index of the first point == <paramref name="value"/> (within Tolerance.Global), or -1.</summary>
        public int IndexOf(Point3d value)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i] == value) return i;
            return -1;
        }
        public bool Contains(Point3d value) => IndexOf(value) >= 0;
        public bool Remove(Point3d value)
        {
            int i = IndexOf(value);
            if (i < 0) return false;
            _items.RemoveAt(i);
            return true;
        }
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void Clear() => _items.Clear();
        public void CopyTo(Point3d[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public Point3d[] ToArray() => _items.ToArray();

        public IEnumerator<Point3d> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
