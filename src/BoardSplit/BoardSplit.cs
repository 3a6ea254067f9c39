/*
 * Turns a user's selection of lines, arcs, circles and polylines into closed polyline outlines of
 * the regions they enclose, and replaces the picked curves with those outlines. SplitBoard drives
 * the command: CurveToPoints breaks the curves into pieces and records two endpoint entries per
 * piece, and pLineBulid walks from piece to piece, using NextCurve to choose the sharpest turn at
 * each junction, until a loop closes. CurveReverse flips the loops found by one of the two walk
 * directions. The global tolerance set at the start governs the point equality tests inside the
 * walk and is restored on every exit path.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using IFoxCAD.Cad;
using System;
using System.Collections.Generic;
using System.Linq;


using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

using MELROLOR.BaseTools;
using Autodesk.AutoCAD.Runtime;

namespace MELROLOR.BoardSplit
{
    /// <summary>
    /// 切图类
    /// </summary>
    public static class BoardSplit
    {
        /// <summary>
        /// 自动切图主类
        /// </summary>
        /// <param name="minArea">切图的最小面积</param>
        /// <param name="minSpliteWidth">切图的最小间距</param>
        public static void SplitBoard(double minArea,double minSpliteWidth)
        {
        
            // Sets the global point/vector tolerance to 0.01 before splitting and equality checks
            // run; the previous one is put back when the command ends.
            Tolerance tolerance = Tolerance.Global;
            // The looser tolerance matters for the Point3d == tests in pLineBulid, which decide
            // when a walk has returned to its first vertex.
            Tolerance.Global = new Tolerance(0.01, 0.01);
            // 获取所有需要切图的曲线
            PromptSelectionOptions selectOpts = new PromptSelectionOptions();
            // The wildcard matches any entity type name ending in LINE, such as LINE and
            // LWPOLYLINE, plus ARC and CIRCLE.
            SelectionFilter filter = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "*line,arc,circle") });
            selectOpts.MessageForAdding = "请选择曲线";
            PromptSelectionResult entitySet = Env.Editor.GetSelection(selectOpts, filter);

            List<PointProperty> LArc = new List<PointProperty>(); //创建点属性列表
            List<Polyline> pLineTotal = new List<Polyline>();  //创建pLine包，存储曲线
            // A cancelled or empty pick leaves before any transaction opens, so the tolerance is
            // restored here by hand.
            if (entitySet.Status != PromptStatus.OK) { Tolerance.Global = tolerance; return; }
            using (DBTrans trans = new DBTrans())
            {
                DateTime dtStart = DateTime.Now;  //获取开始时间;
                // The curves are opened for write so that they can be erased later in this same
                // transaction.
                var pickedCurves = entitySet.Value.GetEntities<Curve>(OpenMode.ForWrite).ToList();  //获取所有选中的线条
                LArc = CurveToPoints(pickedCurves); //将所有线条分段
                // CurveToPoints returns either an empty list or at least four entries, so this
                // check stops the command whenever splitting leaves fewer than two pieces.
                if (LArc.Count < 3)
                {
                    Env.Editor.WriteMessage("线条数不满足要求.");
                    Tolerance.Global = tolerance;
                    return;
                }
                
                // The outlines returned here are not yet in the drawing, and only those that pass
                // the size filter below are added.
                pLineTotal = pLineBulid(LArc);
                int added = 0;
                if (pLineTotal.Count > 0)
                {
                    //根据设置，细化切图
                    for (int i = pLineTotal.Count - 1; i >= 0; i--)
                    {
                        BoundingInfo bi=pLineTotal[i].GetBoundingBoxEx();
                        double area = pLineTotal[i].Area;
                        // Uses the shorter side of the bounding box as the width. For example, a
                        // 300×40 outline has dis 40, so with minSpliteWidth 50 it is dropped even
                        // if its area passes minArea.
                        double dis = Math.Min(Math.Abs(bi.MaxX - bi.MinX), Math.Abs(bi.MaxY - bi.MinY));
                        if (!(area < minArea || dis < minSpliteWidth))
                        {
                            // Rejected outlines are never added to the database and are simply
                            // discarded.
                            trans.CurrentSpace.AddEntity(pLineTotal[i]);
                            added++;
                        }
                        
                    }
                }
                
                // The picked curves are erased only when at least one outline was added, so a pick
                // that yields none keeps the user's geometry.
                if (added > 0)
                for (int i = 0; i < pickedCurves.Count; i++)
                {
                    pickedCurves[i].Erase();
                }

       
                DateTime dtEnd = DateTime.Now;
                TimeSpan ts = dtEnd.Subtract(dtStart);
                // Reports the elapsed time rounded to two decimals, measured from just after the
                // pick.
                Env.Editor.WriteMessage("运行结束，耗时{0}秒.", Math.Round(ts.TotalSeconds,2));
            }
            Tolerance.Global = tolerance;
        }



        /// <summary>
        /// 将曲线线段切分成点的集合，每条线段采用Pline表示，bulge记录起点弧线数据，同时进行反方向线条，
        /// </summary>
        /// <param name="originalCurves"></param>
        /// <returns></returns>
        private static List<PointProperty> CurveToPoints(List<Curve> originalCurves)
        {
       
            List<PointProperty> lAllArc = new List<PointProperty>();
            List<Curve> lExplodedCurve = new List<Curve>();   //拆开Polyline后的曲线
            List<Curve> lsplitCurve = new List<Curve>();  //切分线条后的曲线

            foreach (Curve curve in originalCurves)  //把原始的曲线，如果是poyline，就拆分成线段
            {
                lExplodedCurve.AddRange(curve.polyLineExplode());
            }
            foreach (Curve curve in lExplodedCurve)
            {
                List<Curve> splitCurve = curve.CurvesplitOperation(lExplodedCurve);
                lsplitCurve.AddRange(splitCurve);
            }

            using (DBTrans tr = new DBTrans())
            {
                // With fewer than two split pieces, no entries are produced and the caller aborts.
                if (lsplitCurve.Count >= 2)
                {

                    // Piece i yields its start entry at index 2i and its end entry at 2i+1.
                    // pLineBulid and its ±1 endIndex arithmetic depend on this pairing, and the
                    // stable OrderBy afterwards keeps it.
                    for (int i = 0; i < lsplitCurve.Count; i++)  //pline是创建的中间Polyline        
                    {
                        double dbulge = 0;
                        // Only arcs carry a bulge; every other piece is treated as a straight
                        // segment with bulge 0.
                        if (typeof(Arc).IsInstanceOfType(lsplitCurve[i]))
                        {
                            dbulge = ((Arc)lsplitCurve[i]).GetBulge();  //计算弧线的bulge
                        }

                        //将切分后的每一段弧线，作为一个点属性添加到pointProperty类型的列表中
                        lAllArc.Add(new PointProperty()
                        {
                            curverNumber = i,
                            point = lsplitCurve[i].StartPoint,
                            angle = new Line(lsplitCurve[i].StartPoint, lsplitCurve[i].GetPointAtDist(0.005)).Angle.AngleToDegree(),
                            dBulge = dbulge,
                            plusMinus = 1,
                            color=lsplitCurve[i].Color
                        });
                        // The end entry's angle points from the end back into the curve, measured
                        // along a 0.005 chord. Its bulge is negated because a walk leaving from
                        // this point traverses the piece backwards.
                        lAllArc.Add(new PointProperty()
                        {
                            curverNumber = i,
                            point = lsplitCurve[i].EndPoint,
                            angle = new Line(lsplitCurve[i].EndPoint, lsplitCurve[i].GetPointAtDist(lsplitCurve[i].CurveLength() - 0.005)).Angle.AngleToDegree(),
                            dBulge = -dbulge,
                            plusMinus = -1,
                            color = lsplitCurve[i].Color
                        });//计算弧线的bulge,取负数，用于顺向拼接曲线时候使用
                    }
                    //对切分后的弧线设置顺序，为后一步闭合曲线做准备

                    lAllArc = lAllArc.OrderBy(v => v.curverNumber).ToList();
                }

                return lAllArc;

            }
        }


        /// <summary>
        /// 将设置好的切图线条拼合成闭合曲线
        /// </summary>
        /// <param name="pointPro">切分后的子线段</param>
        /// <returns></returns>
        public static List<Polyline> pLineBulid(List<PointProperty> pointPro)
        {
            List<Polyline> lpLineTotal = new List<Polyline>();  //创建pLine包，存储曲线
            // Holds one key per accepted loop, built from its sorted curve numbers, so the same
            // region found from another start curve or direction is added once.
            List<string> lCheck = new List<string>();
         
            // j always lands on a start entry, and j + 1 is the same piece's end entry.
            for (int j = 0; j < pointPro.Count; j += 2)  //两两拆分，起始点-顺延线
            {
                // i takes only the values −1 and 1, running one walk with each turning sense from
                // every piece.
                for (int i = -1; i < 2; i += 2)
                {
                    int nextCurveNumber = pointPro[j].curverNumber;
                    int endIndex = j;

                    Polyline lpl = new Polyline();   //创建临时线条，两两拆分后合并线条

                    List<PointProperty> lPointPro = new List<PointProperty>();   //创建点线条的包
                    List<int> lindex = new List<int>();    //记录不同曲线的编号

                    // The walk starts at the end entry (j + 1), so the first vertex is the curve's
                    // end and the search turns from its start (endIndex = j).
                    lPointPro.Add(pointPro[j + 1]);     //先填的终点
                    lindex.Add(pointPro[j].curverNumber);

                    while (nextCurveNumber != -1)
                    {
                        // NextCurve looks at entries within 0.1 of the current junction and
                        // returns the piece's number and the index of its entry at that junction,
                        // or −1 when none is found.
                        int[] nextCurveInfo = NextCurve(endIndex, pointPro, i);
                        nextCurveNumber = nextCurveInfo[0];
                        // The walk also stops if the chosen piece was already used, which leaves
                        // an open chain that is rejected below.
                        if (nextCurveNumber != -1 && !lindex.Contains(nextCurveNumber))
                        {
                            lPointPro.Add(pointPro[nextCurveInfo[1]]);    //线条储存
                            lindex.Add(nextCurveNumber);   //线条index储存
                            // Jumps to the chosen piece's far end: from a start entry (+1) to its
                            // end, or from an end entry (−1) to its start.
                            if (pointPro[nextCurveInfo[1]].plusMinus == 1)
                            {
                                endIndex = nextCurveInfo[1] + 1;      //循环前的endIndex设置
                            }
                            else
                            {
                                endIndex = nextCurveInfo[1] - 1;
                            }
                            // Point3d equality uses Tolerance.Global, here 0.01, so
                            // near-coincident endpoints close the loop.
                            if (pointPro[endIndex].point == lPointPro[0].point)
                            {
                                nextCurveNumber = -1;
                                // The closing vertex repeats the first point with bulge 0, so
                                // after Closed is set the final segment has zero length.
                                lPointPro.Add(new PointProperty()
                                {
                                    curverNumber = pointPro[endIndex].curverNumber,
                                    point = pointPro[endIndex].point,
                                    angle = pointPro[endIndex].angle,
                                    dBulge = 0
                                });    //部分闭合曲线的收尾点           
                            }
                        }
                        else
                        {
                            nextCurveNumber = -1;

                        }
                    }

                    // At least two pieces plus the closing vertex are needed for a loop.
                    if (lPointPro.Count > 2)
                    {
                        if (lPointPro[lPointPro.Count - 1].point == lPointPro[0].point)
                        {
                            // For example, pieces 7, 2 and 5 give the key "X2X5X7" in whatever
                            // order they were walked.
                            lindex.Sort();
                            string strindex = "";
                            foreach (var item in lindex)
                            {
                                strindex += ("X" + item);
                            }
                            if (!lCheck.Contains(strindex))
                            {
                                for (int k = 0; k < lPointPro.Count; k++)
                                {
                                    lpl.AddVertexAt(k, lPointPro[k].point.Point3dTo2d(), lPointPro[k].dBulge, 0, 0);
                                }
                                lpl.Closed = true;
                                // Loops of area 500 or less are dropped here without recording
                                // their key, before SplitBoard's own size filter applies.
                                if (lpl.Area > 500)  //去除面积过小的切图
                                {
                                    if (i == -1)
                                    {
                                        // Only loops from the −1 walk are reversed; the +1 walk
                                        // keeps its traced order.
                                        lpl = CurveReverse(lpl);
                                    }
                                    lCheck.Add(strindex);
                                    lpLineTotal.Add(lpl);
                                }
                            }
                        }
                    }
                }
            }
            return lpLineTotal;
        }


        /// <summary>
        /// 寻找头连尾的方法
        /// </summary>
        /// <param name="i">原始线条编号</param>
        /// <param name="pointPro">曲线线唔包</param>
        /// <param name="direction">顺折方向</param>
        /// <returns></returns>
        public static int[] NextCurve(int i, List<PointProperty> pointPro, int direction)
        {
            int[] res = new int[2];
            // −1 signals that nothing is connected. res[1] is then left at 0 and is not read by
            // the caller.
            res[0] = -1;
            double angleSub;

            double angleMin = 360;
            for (int j = 0; j < pointPro.Count; j++)
            {
                // The junction test uses a fixed distance of 0.1, independent of the global
                // tolerance. i != j skips the entry that asked.
                if (pointPro[i].point.GetDistanceBetweenTwoPoint(pointPro[j].point) < 0.1 
                    && i != j)
                {
                    // Angles are in degrees; multiplying by direction (−1 or 1) flips the sweep
                    // direction, and adding 360 keeps the difference in [0, 360), so the smallest
                    // value is the tightest turn in that direction.
                    if (direction * pointPro[i].angle - direction * pointPro[j].angle >= 0)  //取得两线之间的角度差
                    {
                        // Example with direction 1 and angle 90 at i: candidates at 30 and 200
                        // give 60 and 250, so 30 wins. With direction −1 they give 300 and 110, so
                        // 200 wins.
                        angleSub = direction * pointPro[i].angle - direction * pointPro[j].angle;
                    }
                    else
                    {
                        angleSub = direction * pointPro[i].angle - direction * pointPro[j].angle + 360;
                    }

                    // The strict < keeps the earliest entry on ties, and a difference of 0, such
                    // as an overlapping edge, always wins.
                    if (angleSub < angleMin)  //将锐角最小的线条编号储存，并返回
                    {
                        angleMin = angleSub;
                        res[0] = pointPro[j].curverNumber;
                        res[1] = j;
                    }
                }
            }
            return res;
        }



        /// <summary>
        /// 曲线反转
        /// </summary>
        /// <param name="pl"></param>
        /// <returns></returns>
        private static Polyline CurveReverse(Polyline pl)  //对曲线的方向进行调换
        {
            Polyline plt = new Polyline();
            // Segment i runs from vertex i to i+1, so the reversed copy starts each segment at i+1
            // with the bulge negated. Vertices A,B,C,A with bulges b0,b1,b2,0 become A,C,B,A with
            // −b2,−b1,−b0,0.
            for (int i = pl.NumberOfVertices - 2; i >= 0; i--)
            {
                if (pl.GetBulgeAt(i) != 0)
                {
                    plt.AddVertexAt(plt.NumberOfVertices, pl.GetPoint2dAt(i + 1), -pl.GetBulgeAt(i), 0, 0);
                }
                else
                {
                    plt.AddVertexAt(plt.NumberOfVertices, pl.GetPoint2dAt(i + 1), 0, 0, 0);
                }
            }
            // Re-adding vertex 0 keeps the duplicated closing point that pLineBulid builds into
            // every loop.
            plt.AddVertexAt(plt.NumberOfVertices, pl.GetPoint2dAt(0), 0, 0, 0);
            plt.Closed = pl.Closed;

            return plt;
        }
    }
}
