// Stand-in for the IFoxCAD library's curve and selection helpers (IFoxCAD.Cad): BreakCurve,
// GetPoints, ToCollection, ForWrite, SSGet and GetEntities<T>.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace IFoxCAD.Cad
{
    public static partial class CurveEx
    {
        /// <summary>New pieces of every curve, cut wherever another curve of the list crosses it; the originals are left as they are.</summary>
        public static List<Curve> BreakCurve(this List<Curve> curves)
        {
            var pieces = new List<Curve>();
            for (int i = 0; i < curves.Count; i++)
            {
                var cuts = new Point3dCollection();
                for (int j = 0; j < curves.Count; j++)
                    if (j != i) curves[i].IntersectWith(curves[j], Intersect.OnBothOperands, cuts, IntPtr.Zero, IntPtr.Zero);
                foreach (Curve piece in curves[i].GetSplitCurves(cuts)) pieces.Add(piece);
            }
            return pieces;
        }

        /// <summary>The polyline's vertices in order.</summary>
        public static List<Point3d> GetPoints(this Polyline polyline) => Enumerable.Range(0, polyline.NumberOfVertices).Select(polyline.GetPoint3dAt).ToList();

        public static Point3dCollection ToCollection(this IEnumerable<Point3d> points) => new Point3dCollection(points.ToArray());

        /// <summary>Runs the action with the object open for write, then leaves it open as it was.</summary>
        public static void ForWrite<T>(this T obj, Action<T> action) where T : DBObject
        {
            bool upgrade = !obj.IsWriteEnabled;
            if (upgrade) obj.UpgradeOpen();
            action(obj);
            if (upgrade) obj.DowngradeOpen();
        }

        /// <summary>Asks for a selection; null unless it succeeded.</summary>
        public static PromptSelectionResult SSGet(this Editor editor)
        {
            var result = editor.GetSelection();
            return result.Status == PromptStatus.OK ? result : null;
        }

        /// <summary>The selected entities of type T, opened in the current transaction.</summary>
        public static IEnumerable<T> GetEntities<T>(this SelectionSet selection, OpenMode mode = OpenMode.ForRead) where T : Entity
            => selection.GetObjectIds().Select(id => id.GetObject(mode) as T).Where(e => e != null).ToList();
    }
}
