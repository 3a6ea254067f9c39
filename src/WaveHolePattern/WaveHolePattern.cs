/*
 * Two commands blend between a pair of picked curves. Each samples both curves at the same evenly
 * spaced fractions of their parameter range and builds splines through weighted averages of
 * matching samples. InterpolateSplines accepts any Curve and draws only the curves between the two
 * picks for a chosen number of divisions. BandLines accepts only splines and draws a family whose
 * first and last members follow the picked edges. Both commands read the picks and append the new
 * splines to the current space within one transaction that is committed once at the end.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.WaveHolePattern.WaveHolePattern))]
namespace MELROLOR.WaveHolePattern
{
    public class WaveHolePattern
    {

        [CommandMethod("InterpolateSplines")]
        public void InterpolateSplines()
        {
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            // Prompt the user to select two existing curves
            PromptEntityOptions promptOptions1 = new PromptEntityOptions("请选择第1条曲线:\n ");
            promptOptions1.SetRejectMessage("只能选择多段线/圆/圆弧/椭圆/样条曲线/直线！\n");
            // False lets subclasses such as lines, arcs and polylines through, so the later direct
            // cast to Curve cannot fail for these picks.
            promptOptions1.AddAllowedClass(typeof(Curve), false);
            PromptEntityResult promptResult1 = ed.GetEntity(promptOptions1);
            if (promptResult1.Status != PromptStatus.OK)
                return;

            PromptEntityOptions promptOptions2 = new PromptEntityOptions("请选择第2条曲线:\n ");
            promptOptions2.SetRejectMessage("只能选择多段线/圆/圆弧/椭圆/样条曲线/直线！\n");
            promptOptions2.AddAllowedClass(typeof(Curve), false);
            PromptEntityResult promptResult2 = ed.GetEntity(promptOptions2);
            if (promptResult2.Status != PromptStatus.OK)
                return;

            // Prompt the user to select the number of interpolated Splines
            PromptIntegerOptions promptInterpolatedCurveSegmentNumberOption = new PromptIntegerOptions("请输入等分数量（例如20）:\n ");
            // With AllowNone and a default, pressing Enter returns OK with 20; the value is not
            // range-checked here.
            promptInterpolatedCurveSegmentNumberOption.DefaultValue = 20;
            promptInterpolatedCurveSegmentNumberOption.AllowNone = true;
            PromptIntegerResult divisionsResult = ed.GetInteger(promptInterpolatedCurveSegmentNumberOption);
            if (divisionsResult.Status != PromptStatus.OK)
                return;
            int divisions = divisionsResult.Value;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Curve baseCurve = (Curve)tr.GetObject(promptResult1.ObjectId, OpenMode.ForRead);
                Curve refCurve = (Curve)tr.GetObject(promptResult2.ObjectId, OpenMode.ForRead);
                // Because the loop runs through i == sampleCount inclusive, each list holds 201
                // points including both endpoints, and sample k on one curve is paired with sample
                // k on the other.
                const int sampleCount = 200;
                List<Point3d> basePts = new List<Point3d>();
                List<Point3d> refPts = new List<Point3d>();

                double basestartParam = baseCurve.StartParam;
                double baseEndParam= baseCurve.EndParam;
                double refstartParam = refCurve.StartParam;
                double refEndParam = refCurve.EndParam;
                for (int i = 0; i <= sampleCount; i++)
                {
                    double t = (double)i / sampleCount;
                    // Spacing is uniform in parameter, not in length, so samples bunch where a
                    // curve's parameter changes speed; for a curve with parameters 0 to 4, i = 50
                    // gives t = 0.25 and parameter 1.0.
                    double baseparam = basestartParam + (baseEndParam - basestartParam) * t;
                    double refparam = refstartParam + (refEndParam - refstartParam) * t;
                    basePts.Add(baseCurve.GetPointAtParameter(baseparam));
                    refPts.Add(refCurve.GetPointAtParameter(refparam));
                }

                // Create N interpolated splines between A and B
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                // Starting at 1 and stopping before divisions draws only the inner curves: with
                // 20 divisions that is 19 splines and neither picked curve is copied. A value of 1
                // or less draws nothing.
                for (int j =1; j< divisions; j++)
                {
                    // For example, j = 5 with 20 divisions gives u = 0.25, which places that
                    // spline a quarter of the way from the first curve toward the second at every
                    // sample.
                    double u = (double)j / divisions; 
                    Point3dCollection pts = new Point3dCollection();
                    for (int k = 0; k < basePts.Count; k++)
                    {
                        // Subtracting two points yields a Vector3d that is scaled by u; both lists
                        // have the same length, so index k is always valid in refPts.
                        Point3d interp = basePts[k] + (refPts[k] - basePts[k]) * u;
                        pts.Add(interp);
                    }

                    // The samples are used as fit points with a fit tolerance of 0.0, so the new
                    // spline is asked to pass through every sample.
                    Spline newSpline = new Spline(pts, 3, 0.0);
                    btr.AppendEntity(newSpline);
                    tr.AddNewlyCreatedDBObject(newSpline, true);
                }

                // Without this commit, disposing the transaction would roll back every appended
                // spline.
                tr.Commit();
            }

        }


        [CommandMethod("BandLines")]
        public void BandLines()
        {
            Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            PromptEntityOptions opt1 = new PromptEntityOptions("\n请选择第1条样条曲线（带子一边）: ");
            opt1.SetRejectMessage("\n只能选样条曲线(Spline)！");
            // Unlike InterpolateSplines, this command accepts only Spline entities.
            opt1.AddAllowedClass(typeof(Spline), false);
            PromptEntityResult res1 = ed.GetEntity(opt1);
            if (res1.Status != PromptStatus.OK) return;

            PromptEntityOptions opt2 = new PromptEntityOptions("\n请选择第2条样条曲线（带子另一边）: ");
            opt2.SetRejectMessage("\n只能选样条曲线(Spline)！");
            opt2.AddAllowedClass(typeof(Spline), false);
            PromptEntityResult res2 = ed.GetEntity(opt2);
            if (res2.Status != PromptStatus.OK) return;

            PromptIntegerOptions numOpt = new PromptIntegerOptions("\n请输入总带线数量（含两边界，建议8-20）: ");
            numOpt.DefaultValue = 8;
            numOpt.AllowNone = true;
            PromptIntegerResult numRes = ed.GetInteger(numOpt);
            if (numRes.Status != PromptStatus.OK) return;
            int totalCount = numRes.Value;
            // Requiring at least 2 keeps totalCount - 1 in the ratio below from being zero; with 1
            // it would compute 0/0 as NaN.
            if (totalCount < 2) return;

            // The inclusive loop below yields 151 points per spline.
            int sampleCount = 150;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Spline splineA = (Spline)tr.GetObject(res1.ObjectId, OpenMode.ForRead);
                Spline splineB = (Spline)tr.GetObject(res2.ObjectId, OpenMode.ForRead);

                List<Point3d> pts1 = new List<Point3d>();
                List<Point3d> pts2 = new List<Point3d>();
                double startParamA = splineA.StartParam;
                double endParamA = splineA.EndParam;
                double startParamB = splineB.StartParam;
                double endParamB = splineB.EndParam;

                for (int i = 0; i <= sampleCount; i++)
                {
                    double t = (double)i / sampleCount;
                    double paramA = startParamA + (endParamA - startParamA) * t;
                    double paramB = startParamB + (endParamB - startParamB) * t;
                    pts1.Add(splineA.GetPointAtParameter(paramA));
                    pts2.Add(splineB.GetPointAtParameter(paramB));
                }

                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                for (int count = 0; count < totalCount; ++count)
                {
                    // The ratio runs from 0 at the first count to exactly 1 at the last, so the
                    // outer splines follow the picked edges; with 8 lines, count 3 gives 3/7 ≈
                    // 0.4286.
                    double ratio = (double)count / (totalCount - 1);
                    Point3dCollection pts = new Point3dCollection();
                    for (int k = 0; k < pts1.Count; k++)
                    {
                        Point3d midPt = pts1[k] + (pts2[k] - pts1[k]) * ratio;
                        pts.Add(midPt);
                    }
                    // As in InterpolateSplines, the blended samples become fit points with zero
                    // tolerance.
                    Spline newSpline = new Spline(pts, 3, 0.0);
                    btr.AppendEntity(newSpline);
                    tr.AddNewlyCreatedDBObject(newSpline, true);
                }

                // Committing once after the loop keeps all the new splines in a single
                // transaction.
                tr.Commit();
            }
        }
    }
}
