/*
 * Registers a command that asks for two curves and opens both inside one transaction. It passes
 * them to a DualCurveBandJig along with four starting ratios and a fixed segment count of 50.
 * After a first drag of grip 1, the loop lets the user pick another grip and drag it again. This
 * repeats until the pick returns a negative index or a drag ends with a status other than OK. The
 * final ratios are then printed to the command line to four decimals, and the transaction is
 * committed.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcGeo = Autodesk.AutoCAD.Geometry;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Collections.Generic;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.InterpolateCurves.CurveDualBandJigCmd))]

namespace MELROLOR.InterpolateCurves
{
    public class CurveDualBandJigCmd
    {
        [CommandMethod("JigDualCurveBand")]
        public void JigDualCurveBand()
        {
            var doc = AcApplication.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;

            var opts1 = new PromptEntityOptions("\n请选择第1条曲线: ");
            opts1.SetRejectMessage("\n只能选择曲线！");
            // Passing false as the exact-match flag lets any class derived from Curve pass the
            // filter, not only Curve itself.
            opts1.AddAllowedClass(typeof(Curve), false);
            var per1 = ed.GetEntity(opts1);
            if (per1.Status != PromptStatus.OK)
                return;

            var opts2 = new PromptEntityOptions("\n请选择第2条曲线: ");
            opts2.SetRejectMessage("\n只能选择曲线！");
            opts2.AddAllowedClass(typeof(Curve), false);
            var per2 = ed.GetEntity(opts2);
            if (per2.Status != PromptStatus.OK)
                return;


            const int segments = 50;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var curve1 = tr.GetObject(per1.ObjectId, OpenMode.ForRead) as Curve;
                var curve2 = tr.GetObject(per2.ObjectId, OpenMode.ForRead) as Curve;

                // The as casts give null instead of throwing; returning here disposes the
                // transaction without a commit, which aborts it.
                if (curve1 == null || curve2 == null)
                {
                    ed.WriteMessage("\n不是支持的曲线类型！");
                    return;
                }

                // The starting ratios are thirds that include both ends, 0 and 1.
                var paramList = new List<double> { 0.0, 1.0 / 3.0, 2.0 / 3.0, 1.0 };
                var jig = new DualCurveBandJig(curve1, curve2, paramList, segments);

                ed.Drag(jig.SetActiveGrip(1));

                int nextGripIndex;
                // The grip pick runs before the drag is tested, so a negative index leaves at once
                // without another drag, while a cancelled drag ends the loop at the while test.
                do
                {
                    nextGripIndex = jig.SelectGrip(ed);
                    if (nextGripIndex < 0) break;
                }
                while (ed.Drag(jig.SetActiveGrip(nextGripIndex)).Status == PromptStatus.OK);

                ed.WriteMessage(
                    "\n最终分段比例: " +
                    string.Join(", ", jig.SegmentParams.ConvertAll(x => x.ToString("F4")).ToArray())
                );


                tr.Commit();
            }


        }
    }
}
