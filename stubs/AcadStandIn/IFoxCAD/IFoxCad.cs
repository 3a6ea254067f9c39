// Stand-in for the IFoxCAD library's calls (IFoxCAD.Cad): Env, the DBTrans transaction wrapper,
// its symbol tables, BoundingInfo and the entity and id extension methods the plug-in uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace IFoxCAD.Basal { internal static class BasalNamespace { } }

namespace IFoxCAD.Cad
{
    public static partial class Env
    {
        public static Document Document => Application.DocumentManager.MdiActiveDocument;
        public static Editor Editor => Document.Editor;
        public static Database Database => Document.Database;
    }

    /// <summary>A transaction on the working database that commits when disposed, unless aborted.</summary>
    public sealed partial class DBTrans : IDisposable
    {
        private bool aborted, done;

        public DBTrans()
        {
            Database = Env.Database;
            Transaction = Database.TransactionManager.StartTransaction();
        }

        public Database Database { get; }
        public Transaction Transaction { get; }
        public BlockTableRecord CurrentSpace => (BlockTableRecord)Transaction.GetObject(Database.CurrentSpaceId, OpenMode.ForRead);
        public SymbolTable<LayerTable, LayerTableRecord> LayerTable => new SymbolTable<LayerTable, LayerTableRecord>(Transaction, Database.LayerTableId);
        public SymbolTable<RegAppTable, RegAppTableRecord> RegAppTable => new SymbolTable<RegAppTable, RegAppTableRecord>(Transaction, Database.RegAppTableId);

        /// <summary>
        /// The openLockedLayer argument is ignored here; IFoxCAD passes it on to
        /// Transaction.GetObject, which then opens objects on locked layers.
        /// </summary>
        public T GetObject<T>(ObjectId id, OpenMode mode = OpenMode.ForRead, bool openErased = false, bool openLockedLayer = false) where T : DBObject => Transaction.GetObject(id, mode, openErased) as T;
        public DBObject GetObject(ObjectId id, OpenMode mode = OpenMode.ForRead, bool openErased = false) => Transaction.GetObject(id, mode, openErased);

        public void Commit() { if (!done) { done = true; Transaction.Commit(); } }
        public void Abort() { if (!done) { done = true; aborted = true; Transaction.Abort(); } }

        public void Dispose()
        {
            if (!aborted) Commit();
        }
    }

    /// <summary>A symbol table seen through its transaction.</summary>
    public sealed partial class SymbolTable<TTable, TRecord> where TTable : Autodesk.AutoCAD.DatabaseServices.SymbolTable where TRecord : SymbolTableRecord, new()
    {
        private readonly Transaction transaction;

        internal SymbolTable(Transaction transaction, ObjectId tableId)
        {
            this.transaction = transaction;
            CurrentSymbolTable = (TTable)transaction.GetObject(tableId, OpenMode.ForRead);
        }

        public TTable CurrentSymbolTable { get; }
        public bool Has(string name) => CurrentSymbolTable.Has(name);
        public ObjectId this[string name] => Has(name) ? CurrentSymbolTable[name] : ObjectId.Null;

        /// <summary>The record's id; a new record is added when the name is not there yet.</summary>
        public ObjectId Add(string name, Action<TRecord> action = null)
        {
            if (Has(name)) return CurrentSymbolTable[name];
            // The table stays open for read and the new record is never given to
            // AddNewlyCreatedDBObject; IFoxCAD opens the table for write and registers the record
            // with the transaction.
            var record = new TRecord { Name = name };
            action?.Invoke(record);
            return CurrentSymbolTable.Add(record);
        }
    }

    public static partial class SymbolTableEx
    {
        /// <summary>Adds a layer with its colour.</summary>
        public static ObjectId Add(this SymbolTable<LayerTable, LayerTableRecord> table, string name, Color color) => table.Add(name, layer => layer.Color = color);
    }

    /// <summary>An axis-aligned box in the XY plane (Z kept).</summary>
    public partial struct BoundingInfo
    {
        public BoundingInfo(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            MinX = minX; MinY = minY; MinZ = minZ; MaxX = maxX; MaxY = maxY; MaxZ = maxZ;
        }

        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MinZ { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double MaxZ { get; set; }
        public Point3d Min => new Point3d(MinX, MinY, MinZ);
        public Point3d Max => new Point3d(MaxX, MaxY, MaxZ);
        public override string ToString() => $"{Min}-{Max}";
    }

    public static partial class EntityEx
    {
        public static BoundingInfo GetBoundingBoxEx(this Entity entity)
        {
            var ext = entity.GeometricExtents;
            return new BoundingInfo(ext.MinPoint.X, ext.MinPoint.Y, ext.MinPoint.Z, ext.MaxPoint.X, ext.MaxPoint.Y, ext.MaxPoint.Z);
        }

        /// <summary>The curve's length from start to end.</summary>
        public static double GetLength(this Curve curve) => curve.GetDistanceAtParameter(curve.EndParam) - curve.GetDistanceAtParameter(curve.StartParam);

        /// <summary>Moves the entity by the vector from one point to the other.</summary>
        public static void Move(this Entity entity, Point3d from, Point3d to) => entity.TransformBy(Matrix3d.Displacement(to - from));

        /// <summary>Scales the entity about a base point.</summary>
        public static void Scale(this Entity entity, Point3d basePoint, double factor) => entity.TransformBy(Matrix3d.Scaling(factor, basePoint));

        public static void Erase(this ObjectId id) => id.GetObject(OpenMode.ForWrite).Erase();

        /// <summary>
        /// The space is used as opened, read-only from CurrentSpace, with no
        /// AddNewlyCreatedDBObject; IFoxCAD upgrades it for write and registers each new entity.
        /// </summary>
        public static ObjectId AddEntity(this BlockTableRecord space, Entity entity) => space.AppendEntity(entity);

        public static List<ObjectId> AddEntity(this BlockTableRecord space, IEnumerable<Entity> entities) => entities.Select(space.AppendEntity).ToList();

        public static List<ObjectId> AddEntity(this BlockTableRecord space, params Entity[] entities) => AddEntity(space, (IEnumerable<Entity>)entities);

        public static T GetObject<T>(this ObjectId id, OpenMode mode = OpenMode.ForRead, bool openErased = false) where T : DBObject => id.GetObject(mode, openErased) as T;
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public static partial class HostApplicationServices
    {
        /// <summary>
        /// Always the active document's database here; in AutoCAD the working database is a
        /// separate, settable value that need not match it.
        /// </summary>
        public static Database WorkingDatabase => ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
    }
}
