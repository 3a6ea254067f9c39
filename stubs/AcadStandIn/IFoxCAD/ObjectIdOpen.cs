// Stand-in for the IFoxCAD library's ObjectId.GetObject<T> in its long form: an optional
// transaction to open through (null: the top one) and the erased/locked-layer switches.
using Autodesk.AutoCAD.DatabaseServices;

namespace IFoxCAD.Cad
{
    public static partial class EntityEx
    {
        public static T GetObject<T>(this ObjectId id, OpenMode mode, Transaction trans, bool openErased, bool openLockedLayer) where T : DBObject
            => (trans == null ? id.GetObject(mode, openErased) : trans.GetObject(id, mode, openErased)) as T;
    }
}
