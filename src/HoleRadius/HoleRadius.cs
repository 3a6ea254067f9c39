/*
 * Lets the user select circles, polylines and ellipses, keeps those with an area below that of a
 * circle of the configured limit radius, and groups them for review. Each kept curve gets a record
 * with its bounding-box centre, width, height and vertex count. Records are grouped under a key
 * built from the width rounded to four places and the vertex count. The groups are sorted by
 * vertex count, then by width, and handed to a modal dialog shown inside the transaction's using
 * block.
 */
#region  Using
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using MELROLOR.BaseTools;
using IFoxCAD.Basal;
using IFoxCAD.Cad;

using MELROLOR.HoleRadius;
using System.Windows.Forms;

using StreamReader = System.IO.StreamReader;
using FileStream = System.IO.FileStream;
using FileMode = System.IO.FileMode;
using FileAccess = System.IO.FileAccess;
#endregion

[assembly:CommandClass(typeof(HoleRadius))]
namespace MELROLOR.HoleRadius
{
    public static class HoleRadius
    {
        /// <summary>
        /// 孔半径抽查
        /// </summary>
        [CommandMethod("TZKJ")]
        public static void tzkj()
        {
            //获得面积阈值,小于该阈值的都视为孔,单位㎡无论是pl,pline,circil都是面积
            double CirArea = Math.PI * Math.Pow(SettingsXmlFun.getRadiusLimtSize(), 2);
            // 选择圆
            List<Curve> CurveLineList = new List<Curve>();
            //编辑字典
            Dictionary<string, List<PointParameter>> pointDic = new Dictionary<string, List<PointParameter>>();
            PromptSelectionOptions pso = new PromptSelectionOptions()
            {
                MessageForAdding = "\n请选择需要查看的孔"
            };

            // The "<or" and "or>" pair makes an entity pass the filter if its type name matches
            // any one of the four listed.
            TypedValue[] tvs1 = new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "circle"),
                new TypedValue((int)DxfCode.Start, "POLYLINE"),
                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Start, "ELLIPSE"),
                new TypedValue((int)DxfCode.Operator, "or>")
            };

            SelectionFilter sf1 = new SelectionFilter(tvs1);

            PromptSelectionResult psr = Env.Editor.GetSelection(pso, sf1);

            // A cancelled or failed selection ends the command before any transaction is opened.
            if (psr.Status != PromptStatus.OK)
                return;

            using (DBTrans tr = new DBTrans())
            {
                for (int i = 0; i < psr.Value.Count; i++)
                {
                    Curve curvelin = tr.GetObject<Curve>(psr.Value[i].ObjectId)
                                ;
                    // This uses a strict less-than, so a shape whose area equals that of a circle
                    // of the limit radius is not counted as a hole.
                    if (curvelin.Area < CirArea)
                        CurveLineList.Add(curvelin);
                }

                // The warning shows only when every selected curve is at or above the area
                // threshold.
                if (CurveLineList.Count == 0)
                {
                    MessageBox.Show("没有选中合适的孔!", "注意");
                    return;
                }
                for (int i = 0; i < CurveLineList.Count; i++)
                {
                    Curve curveLin = CurveLineList[i];
                    int bulgeNum = 0;//获取多段线bug数 单位
                    // Circles and ellipses keep a vertex count of 0, so they are grouped by width
                    // alone.
                    if (curveLin.GetType() == typeof(Circle))
                    {
                    }
                    else if (curveLin.GetType() != typeof(Ellipse))//多段线类型
                    {
                        // Read through Curve, so old-style 2D/3D polylines count too: a polyline's
                        // parameter is its vertex index, and a closed one ends back at vertex 0.
                        bulgeNum = (int)curveLin.EndParam + (curveLin.Closed ? 0 : 1);//bug 数,并不是顶点数,因为顶点会重顶点,或者有伪bug
                        Point3d startPoint = curveLin.StartPoint;
                        // A polyline whose last counted vertex lies on its start point loses that
                        // duplicate; an open five-vertex polyline ending at its start gives
                        // EndParam 4, bulgeNum 5, then 4.
                        if (startPoint.IsEqualTo(curveLin.GetPointAtParameter(bulgeNum - 1)))
                            bulgeNum--;
                    }
                    // The centre is the middle of the curve's extents, with Z forced to 0.
                    BoundingInfo bi = curveLin.GetBoundingBoxEx();
                    var width = bi.MaxX - bi.MinX;
                    var height = bi.MaxY - bi.MinY;
                    Point3d originalCenterPt = new Point3d
                    (
                        bi.MinX + width / 2,
                        bi.MinY + height / 2,
                        0
                    );
                    PointParameter newParam;
                    // Only the width goes into the key, so shapes with equal rounded width and
                    // vertex count share a group even if their heights differ.
                    double roundedWidth = Math.Round(width, 4);
                    PointParameter pointParam = new PointParameter()
                    {
                        cuId = curveLin.ObjectId,
                        originalCenterPt = originalCenterPt,
                        holeExist = true,
                        holeEdit = false,
                        size = new[] { width, height },
                        vertexCount = bulgeNum,

                    };

                    string key = roundedWidth + "_" + pointParam.vertexCount;

                    // The key already holds the vertex count, so a curve with an existing key
                    // matches the first entry's count and is appended to that group.
                    if (pointDic.ContainsKey(key))
                    {
                        newParam = pointDic[key][0];
                        if (newParam.vertexCount == pointParam.vertexCount)
                        {
                            pointDic[key].Add(pointParam);
                            continue;
                        }
                    }
                    pointDic.Add(key, new List<PointParameter>() { pointParam });
                }
                // Each key is split back into its two parts: after the underscore is the vertex
                // count, before it is the width. So "6_0", "10_4" and "8_4" come out as "6_0",
                // "8_4", "10_4".
                var sortedDic = pointDic.OrderBy(o => double.Parse(o.Key.Split('_')[1]))
                    .ThenBy(o => double.Parse(o.Key.Split('_')[0]))
                    .ToDictionary(o=>o.Key,t=>t.Value);

                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(new HoleRadiusShow(sortedDic));

            }
        }
    }
}
