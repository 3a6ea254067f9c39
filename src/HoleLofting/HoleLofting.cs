using System;

using IFoxCAD.Cad;	// CAD 拓展方法
using IFoxCAD.Basal; // 基本拓展方法

using Autodesk.AutoCAD.ApplicationServices;
using Acap = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

//Acad程序集要加载入 AutoCAD, 用的是安装目录的, 而不是 AutoCAD\x64\ObjectARX的, accoremgd.dll,
//应用别名更方便
using Env = IFoxCAD.Cad.Env;

//增加 CAD工具需要的3个引用
using Acgi = Autodesk.AutoCAD.GraphicsInterface;
using Acmgd = Autodesk.AutoCAD.Runtime;

using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

[assembly: CommandClass(typeof(MELROLOR.HoleLofting.HoleLofting))]
namespace MELROLOR.HoleLofting
{
    public class HoleLofting
    {
        /// <summary>
        /// 曲线等距孔放样
        /// </summary>
        [CommandMethod("hl")]
        public static void hl()
        {
            //选择曲线
            PromptSelectionOptions ppo = new PromptSelectionOptions()
            {
                MessageForAdding = "\n请选择曲线"     //添加提示
            };
            //选择部分条件           
            SelectionFilter filter = new SelectionFilter(
                    new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.Operator, "<or"),
                        new TypedValue((int)DxfCode.Start , "circle"),
                        new TypedValue((int)DxfCode.Start , "arc"),
                        new TypedValue((int)DxfCode.Start , "line"),
                        new TypedValue((int)DxfCode.Start , "POLYLINE"),
                        new TypedValue((int)DxfCode.Start , "LWPOLYLINE"),
                        new TypedValue((int)DxfCode.Start , "ELLIPSE"),
                        new TypedValue((int)DxfCode.Start , "SPLINE"),
                        new TypedValue((int)DxfCode.Operator, "or>")
                    }
             );
            PromptSelectionResult ssPrompt = Env.Editor.GetSelection(ppo, filter);
            if (ssPrompt.Status != PromptStatus.OK)
                return;
            //指定孔半径
            PromptDoubleResult rad = Env.Editor.GetDouble("请输入孔半径");
            if (rad.Status != PromptStatus.OK)
                return;
            double radius = rad.Value;
            // 指定间距
            // Zero and negative spacings are refused at the prompt, so the loops below always end.
            PromptDoubleResult spacingRes = Env.Editor.GetDouble(new PromptDoubleOptions("请输入孔间距") { AllowZero = false, AllowNegative = false });
            if (spacingRes.Status != PromptStatus.OK)
                return;
            // 指定排布方式  固定孔距还是平均分布
            PromptKeywordOptions pKeyOpts = new PromptKeywordOptions("\n选择排布形式");
            pKeyOpts.Keywords.Add("g", "g", "固定孔距(g)", true, true);
            pKeyOpts.Keywords.Add("j", "j", "均布长度(j)", true, true);
            pKeyOpts.Keywords.Default = "g";
            // Pressing Enter accepts the default keyword "g", which means fixed spacing.
            pKeyOpts.AllowNone = true;
            PromptResult pKeyRes = Env.Editor.GetKeywords(pKeyOpts);
            if (pKeyRes.Status != PromptStatus.OK)
                return;

            // All holes are added inside this one transaction.
            using (DBTrans tr = new DBTrans())
            {
                //依次添加圆到图上
                for (int i = 0; i < ssPrompt.Value.Count; ++i)
                {
                    // The spacing is re-read for every curve because the even-spread mode
                    // overwrites it per curve.
                    double spacing = spacingRes.Value;
                    Curve cur = tr.GetObject<Curve>(ssPrompt.Value[i].ObjectId, OpenMode.ForRead);
                    double distance = 0;
                    // The loop below places holes up to this distance along the curve.
                    double lastDist = cur.GetLength();

                    // O 均布长度时
                    if (pKeyRes.StringResult == "j")
                    {
                        // Number of whole gaps that fit on the curve, truncated toward zero.
                        // Example: length 100, spacing 30 gives n = 3.
                        int n = (int)(cur.GetLength() / spacing);
                        // Spreads the length evenly over n gaps, so length 100 with n = 3 gives a
                        // spacing of about 33.33. If the curve is shorter than the spacing, n is 0
                        // and the spacing becomes infinite, so only the start hole is placed.
                        spacing = cur.GetLength() / n;
                        // Adds a hole at the end point, because accumulated floating-point steps
                        // can overshoot the length and the loop below may then skip the last
                        // position; the loop stops half a gap short of the end (but always places
                        // the start hole), so it adds no second hole there either. A curve that
                        // ends where it starts, such as a circle, has its end hole at the start.
                        lastDist = Math.Max(0, lastDist - spacing / 2);
                        if (!cur.EndPoint.IsEqualTo(cur.StartPoint))
                            tr.CurrentSpace.AddEntity(new Circle(cur.EndPoint, Vector3d.ZAxis, radius));
                    }

                    //固定孔距
                    while (distance <= lastDist)
                    {
                        // 第一步 创建实体
                        Point3d ptx = cur.GetPointAtDist(distance);
                        // The holes are drawn in the XY plane, whatever plane the curve lies in.
                        Circle circle = new Circle(ptx, Vector3d.ZAxis, radius);                        
                        // 第二步 插入实体
                        tr.CurrentSpace.AddEntity(circle);
                        distance += spacing;
                    }
                }                
            }
        }
    }
}
