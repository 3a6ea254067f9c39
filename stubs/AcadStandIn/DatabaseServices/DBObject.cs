// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices DBObject and Entity base classes:
// the members the plug-in calls, with the undo snapshot that transactions use.
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public abstract partial class DBObject : GraphicsInterface.Drawable, IDisposable, ICloneable
    {
        public ObjectId ObjectId { get; internal set; }
        public ObjectId Id => ObjectId;
        public Handle Handle => ObjectId.Handle;
        public Database Database => ObjectId.Database;
        public bool IsErased { get; internal set; }
        public bool IsDisposed { get; private set; }
        public bool IsWriteEnabled { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public ResultBuffer XData { get; set; }

        public void UpgradeOpen() { if (!IsWriteEnabled) { Transaction.Top?.Track(this); IsWriteEnabled = true; } }
        public void DowngradeOpen() => IsWriteEnabled = false;

        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            // Unlike AutoCAD, which throws when the object is not open for write, this stub erases
            // or unerases it whatever its write state.
            if (ObjectId.IsNull) throw new Runtime.Exception(Runtime.ErrorStatus.NotInDatabase);
            if (erasing == IsErased) return;
            Transaction.Top?.Track(this);
            IsErased = erasing;
        }

        public void Dispose() => IsDisposed = true;

        /// <summary>A copy of this object, outside the database.</summary>
        public virtual object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.ObjectId = ObjectId.Null;
            copy.OwnerId = ObjectId.Null;
            copy.IsErased = false;
            copy.IsDisposed = false;
            copy.IsWriteEnabled = true;
            copy.CopyDeep();
            return copy;
        }

        /// <summary>Gives a member-wise copy its own copies of mutable state (lists, buffers).</summary>
        protected virtual void CopyDeep()
        {
            if (XData != null) XData = new ResultBuffer(XData.AsArray());
        }

        internal DBObject Snapshot()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.CopyDeep();
            return copy;
        }

        internal void RestoreFrom(DBObject snapshot)
        {
            for (var t = GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(snapshot));
        }
    }

    public abstract partial class Entity : DBObject
    {
        private string layer = "0";
        private Color color = Color.FromColorIndex(ColorMethod.ByLayer, 256);

        public string Layer
        {
            get => layer;
            // This setter does not check that the entity is open for write, which AutoCAD requires
            // of an entity in a database, and neither do the other setters here.
            set { if (ObjectId.Database != null && !ObjectId.Database.LayerExists(value)) throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound); layer = value; }
        }

        public Color Color { get => color; set => color = value; }

        public int ColorIndex
        {
            get => color.ColorIndex;
            set => color = Color.FromColorIndex(value == 256 ? ColorMethod.ByLayer : value == 0 ? ColorMethod.ByBlock : ColorMethod.ByAci, (short)value);
        }

        public string Linetype { get; set; } = "ByLayer";

        /// <summary>
        /// Empty here, so the field defaults stay; in AutoCAD it sets the entity's layer, color,
        /// linetype and similar properties from the database's current settings.
        /// </summary>
        public void SetDatabaseDefaults() { }

        /// <summary>The entity's geometry as LIST shows it.</summary>
        internal virtual string ListGeometry => "";
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract partial class Entity
    {
        /// <summary>The DXF name that selection filters match.</summary>
        internal virtual string DxfName
        {
            get
            {
                switch (GetType().Name)
                {
                    case "Polyline": return "LWPOLYLINE";
                    case "Polyline2d": return "POLYLINE";
                    case "DBPoint": return "POINT";
                    case "RasterImage": return "IMAGE";
                    // Other types just use their class name in capitals, so a class named
                    // BlockReference would give BLOCKREFERENCE where AutoCAD's DXF name is INSERT.
                    default: return GetType().Name.ToUpperInvariant();
                }
            }
        }

        /// <summary>Where a pick by handle lands: a point on the entity.</summary>
        internal virtual Point3d PickPoint()
        {
            if (this is Curve c) return c.StartPoint;
            if (this is DBPoint p) return p.Position;
            return Point3d.Origin;
        }
    }
}
