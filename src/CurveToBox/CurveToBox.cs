/*
 * Lets the user select curves, passes them to the BreakCurve extension, sets every returned piece
 * to color index 1, and adds the pieces to the current space, all within one DBTrans.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IFoxCAD.Cad;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.CurveToBox.CurveToBox))]

namespace MELROLOR.CurveToBox
{
    public class CurveToBox
    {
        [CommandMethod("Test_BreakCurve")]
        public static void Test_BreakCurve()
        {
            using (DBTrans dBTrans = new DBTrans())
            {
                IEnumerable<Curve> curs = Env.Editor.SSGet()?.Value.GetEntities<Curve>();
                // When the selection yields no value, curs is null and the command ends before
                // anything is added.
                if (curs == null) return;
                List<Curve> pieces = curs.ToList().BreakCurve();
                pieces.ForEach(t =>
                 {
                     t.ForWrite(e => e.ColorIndex = 1);
                 });
                // Pieces are colored before being added, so they enter the drawing already marked.
                dBTrans.CurrentSpace.AddEntity(pieces);
            }
        }
    }
}
