// Stand-in for AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices): handles and
// ObjectIds, model space in the block table, layer and regapp tables, the named objects
// dictionary, and nested transactions that keep or undo their work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(Handle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is Handle h && Equals(h);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(Database db, long handle) { Database = db; Handle = new Handle(handle); }
        public static ObjectId Null => default(ObjectId);
        public Database Database { get; }
        public Handle Handle { get; }
        public bool IsNull => Database == null;
        public bool IsValid => !IsNull && Database.Find(Handle.Value) != null;
        public bool IsErased => IsValid && Database.Find(Handle.Value).IsErased;

        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);

        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            var top = TransactionManager.Top;
            if (top == null) throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, "no transaction is open");
            return top.GetObject(this, mode, openErased);
        }

        public bool Equals(ObjectId other) => Database == other.Database && Handle.Equals(other.Handle);
        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
        public override int GetHashCode() => Handle.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => IsNull ? "(0)" : $"({Handle})";
    }

    public partial class DBObjectCollection : System.Collections.ObjectModel.Collection<DBObject>, IDisposable
    {
        public void Dispose() { }
    }

    public partial class ObjectIdCollection : System.Collections.ObjectModel.Collection<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { foreach (var id in ids) Add(id); }
    }

    public partial class Database : IDisposable
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 1;

        /// <summary>
        /// Builds only the block, layer and regapp tables, model space, layer 0 and the named
        /// objects dictionary; a new AutoCAD database also has paper space layouts and further
        /// symbol tables such as linetypes and text styles.
        /// </summary>
        public Database()
        {
            TransactionManager = new TransactionManager(this);
            BlockTableId = AddObject(new BlockTable());
            LayerTableId = AddObject(new LayerTable());
            RegAppTableId = AddObject(new RegAppTable());
            NamedObjectsDictionaryId = AddObject(new DBDictionary());
            var modelSpace = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            CurrentSpaceId = AddObject(modelSpace);
            ((BlockTable)Find(BlockTableId.Handle.Value)).Set(modelSpace.Name, CurrentSpaceId);
            var layer0 = new LayerTableRecord { Name = "0" };
            ((LayerTable)Find(LayerTableId.Handle.Value)).Set(layer0.Name, AddObject(layer0));
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        /// <summary>
        /// Fixed to model space in this stub, whereas in AutoCAD it follows the active space and
        /// can be paper space.
        /// </summary>
        public ObjectId CurrentSpaceId { get; }
        public bool Orthomode { get; set; }

        public void Dispose() { }

        internal DBObject Find(long handle) => objects.TryGetValue(handle, out var o) ? o : null;

        /// <summary>Gives the object a handle in this database and returns its id.</summary>
        internal ObjectId AddObject(DBObject obj)
        {
            if (!obj.ObjectId.IsNull) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "object is already in a database");
            var id = new ObjectId(this, nextHandle++);
            objects[id.Handle.Value] = obj;
            obj.ObjectId = id;
            obj.IsWriteEnabled = true;
            TransactionManager.Top?.TrackAdded(obj);
            return id;
        }

        /// <summary>Takes an object out again (its transaction was undone).</summary>
        internal void RemoveObject(DBObject obj)
        {
            objects.Remove(obj.ObjectId.Handle.Value);
            if (Find(obj.OwnerId.Handle.Value) is BlockTableRecord owner) owner.Remove(obj.ObjectId);
            obj.ObjectId = ObjectId.Null;
            obj.IsErased = true;
        }

        internal bool LayerExists(string name) => ((LayerTable)Find(LayerTableId.Handle.Value)).Has(name);

        internal ObjectId LayerIdOf(string name) => ((LayerTable)Find(LayerTableId.Handle.Value))[name];

        /// <summary>Every live entity of model space, in the order they were added.</summary>
        public IEnumerable<Entity> Entities() => ((BlockTableRecord)Find(CurrentSpaceId.Handle.Value)).Cast<ObjectId>().Select(id => Find(id.Handle.Value)).OfType<Entity>().Where(e => !e.IsErased);

        public ObjectId GetObjectId(bool createIfNotFound, Handle handle, int reserved)
        {
            var obj = Find(handle.Value);
            return obj == null ? ObjectId.Null : obj.ObjectId;
        }
    }

    public partial class TransactionManager
    {
        /// <summary>
        /// The field is static, so every Database here shares one transaction stack, and a
        /// transaction started on one database becomes the top transaction for all of them; in
        /// AutoCAD each database's transaction manager keeps its own stack.
        /// </summary>
        private static readonly Stack<Transaction> stack = new Stack<Transaction>();

        internal TransactionManager(Database db) { Database = db; }
        internal Database Database { get; }
        internal static Transaction Top => stack.Count > 0 ? stack.Peek() : null;

        public Transaction StartTransaction()
        {
            var tr = new Transaction(Database);
            stack.Push(tr);
            return tr;
        }

        internal static void End(Transaction tr)
        {
            if (stack.Count > 0 && stack.Peek() == tr) stack.Pop();
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => Top?.AddNewlyCreatedDBObject(obj, add);
    }

    public partial class Transaction : IDisposable
    {
        private readonly Dictionary<DBObject, DBObject> snapshots = new Dictionary<DBObject, DBObject>();
        private readonly List<DBObject> added = new List<DBObject>();
        private bool ended;

        internal Transaction(Database db) { Database = db; }
        internal static Transaction Top => TransactionManager.Top;
        internal Database Database { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull) throw new Runtime.Exception(Runtime.ErrorStatus.NullObjectId);
            var obj = id.Database.Find(id.Handle.Value) ?? throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
            if (obj.IsErased && !openErased) throw new Runtime.Exception(Runtime.ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) obj.UpgradeOpen();
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (!add) return;
            if (obj.ObjectId.IsNull) throw new Runtime.Exception(Runtime.ErrorStatus.NotInDatabase);
            TrackAdded(obj);
        }

        internal void TrackAdded(DBObject obj)
        {
            if (!added.Contains(obj)) added.Add(obj);
        }

        /// <summary>Keeps the object's state before its first change in this transaction.</summary>
        internal void Track(DBObject obj)
        {
            if (obj.ObjectId.IsNull || added.Contains(obj) || snapshots.ContainsKey(obj)) return;
            snapshots[obj] = obj.Snapshot();
        }

        public void Commit()
        {
            if (ended) return;
            ended = true;
            TransactionManager.End(this);
            var parent = TransactionManager.Top;
            if (parent != null)
            {
                foreach (var o in added) parent.TrackAdded(o);
                foreach (var kv in snapshots)
                    if (!parent.snapshots.ContainsKey(kv.Key) && !parent.added.Contains(kv.Key)) parent.snapshots[kv.Key] = kv.Value;
            }
            foreach (var o in snapshots.Keys.Concat(added)) o.IsWriteEnabled = false;
        }

        public void Abort()
        {
            if (ended) return;
            ended = true;
            TransactionManager.End(this);
            foreach (var kv in snapshots) { kv.Key.RestoreFrom(kv.Value); kv.Key.IsWriteEnabled = false; }
            for (int i = added.Count - 1; i >= 0; i--)
                if (!added[i].ObjectId.IsNull) added[i].ObjectId.Database.RemoveObject(added[i]);
        }

        public void Dispose()
        {
            if (!ended) Abort();
        }
    }

    /// <summary>A named table of records (blocks, layers, registered applications).</summary>
    public abstract partial class SymbolTable : DBObject, IEnumerable
    {
        private Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name) => records.TryGetValue(name, out var id) && !id.IsErased;
        public ObjectId this[string name] => records.TryGetValue(name, out var id) ? id : throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
        internal void Set(string name, ObjectId id) => records[name] = id;

        public ObjectId Add(SymbolTableRecord record)
        {
            // No check that this table is open for write; AutoCAD throws when a record is added to
            // a table that was not opened for write.
            if (Has(record.Name)) throw new Runtime.Exception(Runtime.ErrorStatus.DuplicateKey);
            Transaction.Top?.Track(this);
            var id = Database.AddObject(record);
            record.OwnerId = ObjectId;
            records[record.Name] = id;
            return id;
        }

        public IEnumerator GetEnumerator() => records.Values.Where(id => !id.IsErased).GetEnumerator();

        protected override void CopyDeep()
        {
            base.CopyDeep();
            records = new Dictionary<string, ObjectId>(records, StringComparer.OrdinalIgnoreCase);
        }
    }

    public abstract partial class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public partial class BlockTable : SymbolTable { }
    public partial class LayerTable : SymbolTable { }
    public partial class RegAppTable : SymbolTable { }
    public partial class RegAppTableRecord : SymbolTableRecord { }

    public partial class LayerTableRecord : SymbolTableRecord
    {
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
    }

    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        private List<ObjectId> entities = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            // No check that this block record is open for write, which AutoCAD requires before an
            // entity can be appended.
            Transaction.Top?.Track(this);
            var id = Database.AddObject(entity);
            entity.OwnerId = ObjectId;
            entities.Add(id);
            return id;
        }

        internal void Remove(ObjectId id) => entities.Remove(id);

        /// <summary>The ids of the live entities, in the order they were added.</summary>
        public IEnumerator GetEnumerator() => entities.Where(id => !id.IsErased).ToList().GetEnumerator();

        protected override void CopyDeep()
        {
            base.CopyDeep();
            entities = new List<ObjectId>(entities);
        }
    }

    public partial class DBDictionary : DBObject, IEnumerable<KeyValuePair<string, ObjectId>>
    {
        private Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string key) => entries.TryGetValue(key, out var id) && !id.IsErased;
        public ObjectId GetAt(string key) => Contains(key) ? entries[key] : throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
        public int Count => entries.Count(e => !e.Value.IsErased);

        public ObjectId SetAt(string key, DBObject value)
        {
            // Like the other adds here, this skips AutoCAD's check that the dictionary is open for
            // write.
            Transaction.Top?.Track(this);
            var id = value.ObjectId.IsNull ? Database.AddObject(value) : value.ObjectId;
            value.OwnerId = ObjectId;
            entries[key] = id;
            return id;
        }

        public IEnumerator<KeyValuePair<string, ObjectId>> GetEnumerator() => entries.Where(e => !e.Value.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected override void CopyDeep()
        {
            base.CopyDeep();
            entries = new Dictionary<string, ObjectId>(entries, StringComparer.OrdinalIgnoreCase);
        }
    }
}
