using System;
using System.Collections.Generic;
using System.Data.Common;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using IFoxCAD.Cad;

[assembly: CommandClass(typeof(MELROLOR.CurveSmooth.CurveSmooth))]
namespace MELROLOR.CurveSmooth
{
    public static class CurveSmooth
    {
        [CommandMethod("curveToSpline")]
        public static void curveToSpline()
        {
            PromptSelectionOptions ppo = new PromptSelectionOptions();
            ppo.MessageForAdding = "\n请选择需要转换成样条曲线的多段线";
            // The filter accepts both heavy POLYLINE and lightweight LWPOLYLINE entities, grouped
            // by an or operator.
            SelectionFilter sf = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "POLYLINE"),
                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });
            var returnResult = Env.Editor.GetSelection(ppo, sf);
            if (returnResult.Status != PromptStatus.OK) return;
            using (var trans = new DBTrans())
            {
                for (var index = 0; index < returnResult.Value.Count; index++)
                {
                    // Each polyline's vertices become fit points with order 1 and fit tolerance 1,
                    // so the spline passes near every vertex; arc bulges are not carried over.
                    // Read through Curve, so old-style 2D/3D polylines work too: a polyline's
                    // parameter is its vertex index, and a closed one ends back at vertex 0.
                    Curve pl = trans.GetObject<Curve>(returnResult.Value[index].ObjectId);
                    Point3dCollection pts = new Point3dCollection();
                    for (int i = 0; i < (int)pl.EndParam + (pl.Closed ? 0 : 1); i++)
                        pts.Add(pl.GetPointAtParameter(i));
                    Spline spline = new Spline(pts, 1, 1);
                    trans.CurrentSpace.AddEntity(spline);
                }
            }
        }
    }
}
