/*
 * Geometry helpers for AutoCAD curves: measuring length, finding crossings, splitting curves at
 * points or at other curves, merging overlapping lines and same-circle arcs, turning curves or
 * chains of curves into bulged polylines, and testing whether a point lies inside a boundary. No
 * state is kept between calls. The curve-based split gathers crossings and hands them to the
 * point-based split, CurveToPolyLine divides its curve using CurveLength, and both polyline
 * builders take arc bulges from BulgeFromCurve. The two merge methods add new entities to the
 * current space through DBTrans and return the curves they replace, and several methods remove
 * items from the lists they receive.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using IFoxCAD.Cad;
using System;
using System.Collections.Generic;
using System.Linq;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace MELROLOR.BaseTools
{
    /// <summary>
    /// 曲线操作类
    /// </summary>
    public static class CurveOperationtools
    {
        /// <summary>
        /// 获得曲线长度
        /// </summary>
        /// <param name="curve"></param>
        public static double CurveLength(this Curve curve)
        {
            // Splits the curve at three interior parameters spaced a quarter of the parameter
            // range apart and sums the lengths of the four pieces, each measured as GetDistAtPoint
            // at its own end. For example, a parameter range of 0 to 8 gives a step of 2 and split
            // points at 2, 4 and 6. A range shorter than 0.004, where the step falls below 0.001,
            // returns 0 without measuring anything.
            double total = 0;
            double paramStep = (curve.EndParam - curve.StartParam) / 4;
            if (paramStep < 0.001)
                return total;
            Point3dCollection p3DC = new Point3dCollection();
            p3DC.Add(curve.GetPointAtParameter(curve.StartParam + paramStep));
            p3DC.Add(curve.GetPointAtParameter(curve.StartParam + 2 * paramStep));
            p3DC.Add(curve.GetPointAtParameter(curve.StartParam + 3 * paramStep));
            DBObjectCollection objCols = curve.GetSplitCurves(p3DC);
            foreach (Curve c in objCols)
            {
                total += c.GetDistAtPoint(c.EndPoint);
                // The split pieces are new objects created here, so each is disposed as soon as
                // its length has been added.
                c.Dispose();
            }
            return total;
        }
        /// <summary>
        /// 求交点(去除重复)
        /// </summary>
        /// <param name="curves"></param>
        public static Point3dCollection CrossPoints(List<Curve> curves)
        {
            // Each unordered pair of curves is intersected once, because j starts after i, and
            // only points lying on both curves are asked for.
            Point3dCollection pts = new Point3dCollection();
            // pts2 is the result; pts keeps whatever each intersection call leaves in it and is
            // not cleared here, so points from earlier pairs are seen again on later pairs and the
            // Contains check keeps each one once.
            Point3dCollection pts2 = new Point3dCollection();
            for (int i = 0; i < curves.Count; i++)
            {
                Curve curve = curves[i];
                for (int j = i + 1; j < curves.Count; j++)
                {
                    Curve curve2 = curves[j];
                    CadVersionHandle.H_IntersectWith(curve, curve2, Intersect.OnBothOperands, pts);
                    // A point is added only if pts2 does not already contain it, so a crossing
                    // shared by three or more curves is returned once.
                    for (int k = 0; k < pts.Count; k++)
                        if (!pts2.Contains(pts[k]))
                            pts2.Add(pts[k]);
                }
            }
            return pts2;
        }
        /// <summary>
        /// 根据分割点对曲线分割
        /// </summary>
        /// <param name="points"></param>
        /// <param name="curve"></param>
        /// <param name="checkon"> 检查是否在曲线上</param>
        public static List<Curve> CurvesplitOperation(Point3dCollection points, Curve curve, bool checkon)
        {
            // Returns the pieces of curve cut at the given points; when nothing usable is left to
            // cut at, the list holds the input curve itself rather than a copy, so it must not be
            // disposed as though it were a new piece.
            List<Curve> result = new List<Curve>();
            Point3dCollection pt = new Point3dCollection();
            // With checkon, each point is projected onto the curve along the Z axis and the
            // projection is kept only if it lies within 0.01 of the original point, so points off
            // the curve are dropped and near points are snapped onto it.
            if (checkon)
            {
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    Point3d cp3 = curve.GetClosestPointTo(points[i], Vector3d.ZAxis, false);
                    if (cp3.DistanceTo(points[i]) < 0.01)
                        pt.Add(cp3);
                }
            }
            else pt = points;
            if (pt.Count > 0)
            {
                // ds receives one parameter per usable point; coll later carries the cleaned
                // parameters to GetSplitCurves.
                List<double> ds = new List<double>();
                DoubleCollection coll = new DoubleCollection();
                foreach (Point3d point in pt)
                {
                    //获得交点的参数值(有时希望相交的点但却不在所分割的线上)
                    //所以有时会报错
                    try
                    {
                        ds.Add(curve.GetParameterAtPoint(point));
                    }
                    catch
                    {

                        // A point whose parameter cannot be found is skipped and reported on the
                        // command line together with the first input point and the curve ends, and
                        // splitting goes on with the remaining points.
                        Env.Editor.WriteMessage($"{points[0]}\n");
                        Env.Editor.WriteMessage($"{point}\n");
                        Env.Editor.WriteMessage($"{curve.StartPoint}\n");
                        Env.Editor.WriteMessage($"{curve.EndPoint}\n");
                    }
                }
                // Sorting puts the parameters in curve order so near-equal values sit next to each
                // other; walking backwards, the later of two values closer than 0.0001 is removed.
                // For example, [3, 3.00005, 10] becomes [3, 10].
                ds.Sort();
                for (int i = ds.Count - 1; i > 0; i--)
                {
                    if (Math.Abs(ds[i] - ds[i - 1]) < 0.0001)
                        ds.RemoveAt(i);
                }
                // A parameter at the start or end would cut off a zero-length piece, so it is
                // removed. Continuing the example on a curve from 0 to 10, [3, 10] leaves [3],
                // giving the two pieces 0 to 3 and 3 to 10.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    if (Math.Abs(ds[i] - curve.StartParam) < 0.0001 || Math.Abs(ds[i] - curve.EndParam) < 0.0001)
                        ds.RemoveAt(i);
                }
                if (ds.Count > 0)
                {
                    foreach (double d in ds)
                    {
                        coll.Add(d);
                    }
                    // Pieces of length 0.01 or less are dropped, so cut points very close together
                    // leave no sliver in the result.
                    foreach (Curve c in curve.GetSplitCurves(coll))
                    {
                        if (c.GetLength() > 0.01)
                            result.Add(c);
                    }
                }
                else
                {
                    // Every parameter fell on an end or failed, so the curve is returned whole.
                    result.Add(curve);
                }
            }
            else
            {
                result.Add(curve);
            }

            return result;
        }
        /// <summary>
        /// 重载，根据相交曲线对分割
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="curves"></param>
        public static List<Curve> CurvesplitOperation(this Curve curve, List<Curve> curves)
        {
            // Collects, over all the cutting curves, the points where each crosses this curve,
            // then lets the point-based overload cut at them with checkon set, so each point is
            // snapped onto this curve first.
            List<Curve> result = new List<Curve>();
            Point3dCollection pc = new Point3dCollection();
            foreach (Curve crv in curves)
            {
                Point3dCollection pt = new Point3dCollection();
                CadVersionHandle.H_IntersectWith(curve, crv, Intersect.OnBothOperands, pt);
                if (pt.Count > 0)
                {
                    // A point of this crossing curve within 0.01 of a collected point is skipped;
                    // its other points are still added.
                    foreach (Point3d p3 in pt)
                    {
                        bool isNew = true;
                        for (int k = 0; k < pc.Count; k++)
                        {
                            if (BaseTool.GetDistanceBetweenTwoPoint(p3, pc[k]) < 0.01)
                            {
                                isNew = false;
                                break;
                            }
                        }
                        if (isNew)
                            pc.Add(p3);
                    }
                }
            }
            if (pc.Count > 0)
            {
                // The 0.01 distance test above only thins the points; the called overload still
                // removes parameters at the curve ends and those within 0.0001 of one another.
                result = BaseTools.CurveOperationtools.CurvesplitOperation(pc, curve, true);
            }
            else
            {
                // With no crossings the list holds the input curve itself.
                List<Curve> l = new List<Curve>();
                l.Add(curve);
                result = l;
            }
            return result;
        }
        /// <summary>
        /// 分解多段线
        /// </summary>
        /// <param name="ent"></param>
        public static List<Curve> polyLineExplode(this Curve ent)
        {
            // Only a Polyline or a type derived from it is exploded; Explode fills coll with new
            // curves and leaves the polyline in place, while any other curve comes back as the
            // same object in a one-item list.
            List<Curve> l = new List<Curve>();
            if (typeof(Polyline).IsInstanceOfType(ent))
            {
                DBObjectCollection coll = new DBObjectCollection();
                ent.Explode(coll);
                foreach (Curve curve in coll)
                {
                    l.Add(curve);
                }
            }
            else l.Add(ent);
            return l;
        }
        /// <summary>
        /// 清理重复的线
        /// </summary>
        /// <param name="set1"></param>
        public static List<Curve> LineOutRepeat(this Database db, LinkedList<Curve> set1)
        {
            // Merges collinear lines that overlap or touch into one longer line. i walks the list
            // and every later node j is compared with the current line; a merged j is removed from
            // set1 at once, and the merged line is appended at the end of set1 so later passes
            // compare it again. The returned list holds each original curve that was replaced.
            LinkedListNode<Curve> i = set1.First;
            LinkedListNode<Curve> end = set1.Last;
            List<Curve> _repeat = new List<Curve>();

            // The loop stops at the last node, so that node never serves as i but is still
            // compared as a j; an empty or one-item list returns an empty result.
            while (i != set1.Last)
            {
                // Each curve is treated as a straight line between its start and end points after
                // Point3dZToZero, so arcs or polylines in set1 are compared by their chords.
                Line line = new Line(i.Value.StartPoint.Point3dZToZero(), i.Value.EndPoint.Point3dZToZero());
                double angle1 = line.Angle;
                // mid1 and line describe the growing merged extent; both are replaced after each
                // merge below.
                Point3d mid1 = line.GetPointAtDist(line.Length / 2);
                Line joined = new Line();
                bool merged = false;
                LinkedListNode<Curve> j = i.Next;
                while (j != null)
                {
                    Line line2 = new Line(j.Value.StartPoint.Point3dZToZero(), j.Value.EndPoint.Point3dZToZero());
                    Point3d mid2 = line2.GetPointAtDist(line2.Length / 2);
                    //容差
                    Tolerance tol = new Tolerance(0.0001, 0.0001);
                    // First test: the vector from one midpoint to the other is parallel to this
                    // line, so the second midpoint lies on the first line's supporting line; equal
                    // midpoints are accepted directly.
                    if ((mid1 - mid2).IsParallelTo((line.StartPoint - line.EndPoint), tol) || mid1 == mid2)
                    {
                        // Second test: the segments are parallel and their midpoints are no
                        // farther apart than half their total length, so they overlap or touch.
                        // For example, (0,0)-(4,0) and (3,0)-(6,0) have midpoints (2,0) and
                        // (4.5,0), 2.5 apart against a half total of 3.5, so they merge.
                        if ((line.StartPoint - line.EndPoint).IsParallelTo((line2.StartPoint - line2.EndPoint),tol)
                            && (mid1.DistanceTo(mid2) - (line.Length + line2.Length) / 2 < 0.0001))
                        {
                            if (!_repeat.Contains(j.Value))
                            {
                                _repeat.Add(j.Value);
                            }
                            // The next node is taken before j is removed, and continue skips the j
                            // = j.Next at the bottom, which would otherwise advance a second time.
                            LinkedListNode<Curve> s = j.Next;
                            set1.Remove(j);
                            j = s;
                            List<Point3d> l = new List<Point3d>();
                            l.Add(line.StartPoint);
                            l.Add(line.EndPoint);
                            l.Add(line2.StartPoint);
                            l.Add(line2.EndPoint);
                            List<Point3d> ls;
                            // The four end points are ordered along X for a line parallel to the X
                            // axis and along Y otherwise, so the first and last span the union; in
                            // the example the sort by X gives (0,0) and (6,0).
                            if ((line.StartPoint - line.EndPoint).IsParallelTo(Vector3d.XAxis,tol))
                            {
                                ls =
                                   l.OrderBy(p => p.X).ToList();
                            }
                            else
                            {
                                ls =
                                    l.OrderBy(p => p.Y).ToList();
                            }
                            joined = new Line(ls[0], ls[3]);
                            // line and mid1 now describe the joined line, so later nodes are
                            // tested against the whole merged extent rather than the first line
                            // alone.
                            mid1 = joined.GetPointAtDist(joined.Length / 2);
                            line = joined;
                            merged = true;
                            continue;
                        }
                    }

                    j = j.Next;
                }
                // After a merge, the original i is recorded, the joined line is added to the
                // current space, and the database object opened for write is appended to set1 in
                // place of the separate pieces.
                if (merged)
                {
                    if (!_repeat.Contains(i.Value))
                    {
                        _repeat.Add(i.Value);
                    }
                    using (DBTrans tr = new DBTrans())
                    {
                        var id = tr.CurrentSpace.AddEntity(joined);
                        Curve c = (Curve)id.GetObject(OpenMode.ForWrite);
                        set1.AddLast(c);
                    }
                    // The next node is taken before i is removed; Remove by value drops the first
                    // node holding i's curve.
                    LinkedListNode<Curve> t = i.Next;
                    set1.Remove(i.Value);
                    i = t;

                }
                else
                {
                    i = i.Next;
                }
            }
            return _repeat;
        }
        /// <summary>
        /// 清理重复的弧线
        /// </summary>
        /// <param name="set"></param>
        public static List<Curve> ArcOutRepeat(this Database db, LinkedList<Curve> set)
        {
            // Splits set into arcs and circles; any member that is not an Arc is cast to Circle,
            // so set must hold only arcs and circles. Delcurves gathers the curves that are
            // superseded, while new merged arcs and full circles are added to the current space as
            // they are made.
            LinkedList<Curve> arcs = new LinkedList<Curve>();
            List<Circle> circles = new List<Circle>();
            List<Curve> Delcurves = new List<Curve>();
            List<Curve> Originalcurves = new List<Curve>();
            foreach (Curve cc in set)
            {
                if(cc is Arc)
                arcs.AddLast(cc);
                else
                    circles.Add((Circle)cc);
            }
            // First pass: arcs lying on the same circle, with centers and radii within 0.001, are
            // merged pairwise.
            if (arcs.Count > 1)
            {
                LinkedListNode<Curve> i = arcs.First;
                LinkedListNode<Curve> end = arcs.Last;
                while (i != null && i != arcs.Last)
                {
                    // a1 is an Arc rebuilt in the XY plane from i's center and radius and the
                    // directions from the center to i's end points, as Line.Angle measures them.
                    Arc a1 = new Arc(((Arc)i.Value).Center, ((Arc)i.Value).Radius, new Line(((Arc)i.Value).Center, ((Arc)i.Value).StartPoint).Angle, new Line(((Arc)i.Value).Center, ((Arc)i.Value).EndPoint).Angle);
                    Point3d c1 = a1.Center;
                    double r1 = a1.Radius;
                    Point3d s1 = a1.StartPoint;
                    Point3d e1 = a1.EndPoint;
                    // circle is the full circle both arcs would lie on; it is cut at the end
                    // points of the two arcs to find the uncovered parts.
                    Circle circle = new Circle(c1, Vector3d.ZAxis, r1);
                    bool merged = false;
                    LinkedListNode<Curve> j = i.Next;
                    // Arcs merged in this pass are appended after end and wait for later passes;
                    // merging them again here would append copies without end.
                    end = arcs.Last;
                    bool pastEnd = false;
                    while (j != null && !pastEnd)
                    {
                        pastEnd = j == end;
                        Point3d c2 = ((Arc)j.Value).Center;
                        double r2 = ((Arc)j.Value).Radius;
                        if (Math.Abs(c1.DistanceTo(c2)) < 0.001 && Math.Abs(r1 - r2) < 0.001)
                        {
                            // The four end-point parameters on the circle become cut points; exact
                            // duplicates are removed, since arcs sharing an end would otherwise
                            // cut a zero-length piece.
                            List<double> doub = new List<double>();
                            doub.Add(circle.GetParameterAtPoint(((Arc)j.Value).StartPoint));
                            doub.Add(circle.GetParameterAtPoint(((Arc)j.Value).EndPoint));
                            doub.Add(circle.GetParameterAtPoint(a1.StartPoint));
                            doub.Add(circle.GetParameterAtPoint(a1.EndPoint));

                            for (int m = 0; m < doub.Count - 1; m++)
                            {
                                for (int n = doub.Count - 1; n > m; n--)
                                {
                                    if (doub[n] == doub[m])
                                    {
                                        doub.Remove(doub[n]);
                                    }
                                }
                            }
                            // The sorted parameters cut the circle into as many arcs as there are
                            // distinct values.
                            doub.Sort();
                            DBObjectCollection curves = circle.GetSplitCurves(new Autodesk.AutoCAD.Geometry.DoubleCollection(doub.ToArray()));
                            List<Curve> gaps = new List<Curve>();
                            foreach (Curve cv in curves)
                            {
                                // A piece is a gap when its middle point is more than 0.001 from
                                // both i's curve and j's curve, that is, neither arc covers it.
                                Point3d p = cv.GetPointAtDist(((Arc)cv).Length / 2);
                                if (BaseTool.GetDistanceBetweenTwoPoint(i.Value.GetClosestPointTo(p, false), p) > 0.001
                                    && BaseTool.GetDistanceBetweenTwoPoint(j.Value.GetClosestPointTo(p, false), p) > 0.001)
                                {
                                    gaps.Add(cv);
                                }
                            }
                            // Worked case: arcs from 0° to 90° and from 45° to 180° cut the circle
                            // at 0°, 45°, 90° and 180°; the middles at 22.5°, 67.5° and 135° are
                            // covered but 270° is not, so there is one gap, 180° to 360°.
                            switch (gaps.Count)
                            {
                                case 0:
                                    //两个弧重合
                                    LinkedListNode<Curve> k = j.Next;
                                    // No gap means the two arcs cover the whole circle: j is
                                    // dropped from arcs and marked, and the full circle is added
                                    // to the drawing and to circles, where the later circle pass
                                    // also matches arcs still lying on it.
                                    Delcurves.Add(j.Value);
                                    Originalcurves.Add(circle);
                                    using (DBTrans tr = new DBTrans())
                                    {
                                        var id = tr.CurrentSpace.AddEntity(circle);
                                        Circle c = (Circle)id.GetObject(OpenMode.ForWrite);
                                        circles.Add(c);
                                    }
                                    merged = true;
                                    arcs.Remove(j);
                                    j = k;
                                    break;
                                case 1:
                                    // One gap means the union is the circle minus that gap, so the
                                    // merged arc runs counterclockwise from the gap's end angle to
                                    // its start angle; in the worked case that is 0° to 180°. Arcs
                                    // touching at one end leave three pieces and one gap, so they
                                    // merge too.
                                    k = j.Next;
                                    if (!Delcurves.Contains(j.Value))
                                        Delcurves.Add(j.Value);
                                    arcs.Remove(j);
                                    merged = true;
                                    j = k;
                                    Arc t = new Arc(c1, r1, ((Arc)gaps[0]).EndAngle, ((Arc)gaps[0]).StartAngle);
                                    using (DBTrans tr = new DBTrans())
                                    {
                                        var id = tr.CurrentSpace.AddEntity(t);
                                        Arc c = (Arc)id.GetObject(OpenMode.ForWrite);
                                        // The new arc is appended after end, so this pass does not
                                        // reach it; a later outer step compares it with the arcs
                                        // after it.
                                        arcs.AddLast(c);
                                    }
                                    // Later j arcs take their end points from the merged arc
                                    // through a1, while the gap test still measures against i's
                                    // own curve.
                                    a1 = t;
                                    break;
                                default:
                                    // Two or more gaps mean the arcs lie apart on the circle, so j
                                    // is left alone.
                                    j = j.Next;
                                    break;
                            }
                        }
                        else
                        {
                            j = j.Next;
                        }
                    }
                    // The outer arc is marked only when at least one merge used it.
                    if (merged)
                        Delcurves.Add(i.Value);
                    i = i.Next;
                }
            }
            // Circle pass: for each circle, later circles with an equal center and radius are
            // marked and removed, with j walking downward so RemoveAt does not shift items not yet
            // visited.
            if (circles.Count > 1)
            {
                for (int i = 0; i < circles.Count; i++)
                {
                    for (int j = circles.Count - 1; j > i; j--)
                    {
                        if (circles[i].Center == circles[j].Center && circles[i].Radius == circles[j].Radius)
                        {
                            if (!Delcurves.Contains(circles[j]))
                                Delcurves.Add(circles[j]);
                            circles.RemoveAt(j);
                        }
                    }
                }
            }
            // Arc pass: any remaining arc whose center equals a circle's center and whose radius
            // is within 0.0001 of it is covered by that circle and marked.
            if (circles.Count > 0 && arcs.Count > 0)
            {
                //防止修改原来集合中的数据
                List<Curve> arcsT = arcs.ToList();
                foreach (Circle cc in circles)
                {
                    Point3d c3d = cc.Center;
                    double r = cc.Radius;
                    // Each arc found is removed from arcsT, so a second identical circle does not
                    // mark it again.
                    for (int i = arcsT.Count - 1; i >= 0;i--)
                    {
                        if (c3d == ((Arc)arcsT[i]).Center && Math.Abs(r - ((Arc)arcsT[i]).Radius )<0.0001)
                        {
                            if (!Delcurves.Contains(arcsT[i]))
                                Delcurves.Add(arcsT[i]);
                            arcsT.RemoveAt(i);
                        }
                    }

                }
            }
            // Only curves to be removed are returned; the merged arcs and circles were already
            // added to the current space.
            return Delcurves;

        }
    /// <summary>
    /// 曲线转换为多段线
    /// </summary>
    /// <param name="curve"></param>
    public static Polyline CurveToPolyLine(Curve curve, int num)
        {
            // Approximates the curve by a polyline of arcs. Start parameters divide the curve into
            // num equal lengths; each piece is fitted with an arc through its two end points, and
            // a piece whose middle strays more than 0.3 from that arc is halved by parameter until
            // it fits. For example, num = 4 on a curve 20 long starts at distances 0, 5, 10, 15
            // and 20.
            DoubleCollection ParameterCollection = new DoubleCollection();
            Polyline py = new Polyline();

            double length = CurveLength(curve) / num;
            ParameterCollection.Add(curve.StartParam);
            for (int i = 1; i < num; i++)
            {
                ParameterCollection.Add(curve.GetParameterAtDistance(length * i));
            }
            ParameterCollection.Add(curve.EndParam);

            // ParameterCollection can grow inside this loop, so Count is read again on every step
            // and inserted pieces are handled in order.
            for (int i = 0; i < ParameterCollection.Count - 1; i++)
            {
                Point3dCollection InterPtCollection = new Point3dCollection();
                //bulge 值
                Arc arc2 = null;
                double bulge = 0;
                Point3d ptnow = curve.GetPointAtParameter(ParameterCollection[i]);

                // The normal at ptnow is a line one unit long, perpendicular to the first
                // derivative there; the same is built at ptnow2, and the two normals, extended,
                // meet at the center of the fitting arc.
                Vector3d vecgs = curve.GetFirstDerivative(ParameterCollection[i]);
                Vector3d vec3d = vecgs.GetPerpendicularVector();
                Point3d ptmore = new Point3d(ptnow.X + vec3d.X, ptnow.Y + vec3d.Y, ptnow.Z + vec3d.Z);
                Line lineVerti = new Line(ptnow, ptmore);

                bool between = true;
                while (between)
                {
                    between = false;
                    Point3d ptnow2 = curve.GetPointAtParameter(ParameterCollection[i + 1]);

                    Vector3d vecgs2 = curve.GetFirstDerivative(ParameterCollection[i + 1]);
                    Vector3d vec3d2 = vecgs2.GetPerpendicularVector();
                    Point3d ptmore2 = new Point3d(ptnow2.X + vec3d2.X, ptnow2.Y + vec3d2.Y, ptnow2.Z + vec3d2.Z);
                    Line lineVerti2 = new Line(ptnow2, ptmore2);

                    InterPtCollection.Clear();
                    CadVersionHandle.H_IntersectWith(lineVerti, lineVerti2, Intersect.ExtendBoth, InterPtCollection);
                    // Parallel normals never meet: the piece is straight and keeps bulge 0.
                    if (InterPtCollection.Count == 0)
                        break;

                    // The sign of this cross product gives the turning direction: with the center
                    // at the origin, ptnow at (1,0) and ptnow2 at (0,1), the vectors are (-1,0)
                    // and (0,1), giving Z = -1, a counterclockwise turn, which takes the first
                    // branch with a positive bulge.
                    Vector3d vc3d = (InterPtCollection[0] - ptnow).CrossProduct(ptnow2 - InterPtCollection[0]);

                    if (vc3d.Z < 0)
                    {
                        arc2 = new Arc(InterPtCollection[0], InterPtCollection[0].DistanceTo(ptnow), BaseTool.AngleFromXAxis(ptnow, InterPtCollection[0]), BaseTool.AngleFromXAxis(ptnow2, InterPtCollection[0]));
                        // The midpoint is taken by parameter, not by distance, and the curve point
                        // there is measured against the fitted arc.
                        double parameter = (ParameterCollection[i + 1] - ParameterCollection[i]) / 2 + ParameterCollection[i];
                        Point3d ptn = curve.GetPointAtParameter(parameter);
                        if ((arc2.GetClosestPointTo(ptn, false)).GetDistanceBetweenTwoPoint(ptn) > 0.3)
                        {
                            // Inserting the midpoint parameter shortens the current piece; the
                            // while loop then refits it from the same ptnow to the new next
                            // parameter.
                            ParameterCollection.Insert(i + 1, parameter);
                            between = true;
                        }
                        else
                        {
                            bulge = BulgeFromCurve(arc2, false);
                        }
                    }
                    else
                    {
                        // Clockwise turn: the arc is built from ptnow2 to ptnow so that it still
                        // runs counterclockwise, and the bulge is negated.
                        arc2 = new Arc(InterPtCollection[0], InterPtCollection[0].DistanceTo(ptnow), BaseTool.AngleFromXAxis(ptnow2, InterPtCollection[0]), BaseTool.AngleFromXAxis(ptnow, InterPtCollection[0]));
                        double parameter = (ParameterCollection[i + 1] - ParameterCollection[i]) / 2 + ParameterCollection[i];
                        Point3d ptn = curve.GetPointAtParameter(parameter);
                        if ((arc2.GetClosestPointTo(ptn, false)).GetDistanceBetweenTwoPoint(ptn) > 0.3)
                        {
                            ParameterCollection.Insert(i + 1, parameter);
                            between = true;
                        }
                        else
                        {
                            bulge = BulgeFromCurve(arc2, true);
                        }
                    }

                }
                // Vertex i carries the bulge of the piece that starts at it.
                py.AddVertexAt(i, BaseTool.Point3dTo2d((curve.GetPointAtParameter(ParameterCollection[i]))), bulge, 0, 0);


            }
            // The last vertex only ends the polyline and takes bulge 0; Closed is not set here.
            py.AddVertexAt(ParameterCollection.Count - 1, BaseTool.Point3dTo2d((curve.GetPointAtParameter(ParameterCollection[ParameterCollection.Count - 1]))), 0, 0, 0);
            return py;
        }
        /// <summary>
        /// 通过第一个线段的终点和其他线段始末点的比较将线段排序
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="tol"></param>
        /// <param name="close"></param>
        /// <returns></returns>
        public static List<Curve> CurveToOrder(List<Curve> curves, Tolerance tol, bool close)
        {
            // Builds a chain starting with the first curve and moving from its end point to any
            // curve whose start or end equals the current point exactly, then on to that curve's
            // other end. For example, A from P0 to P1, B from P2 to P1 and C from P2 to P3 chain
            // as A, B, C. Chained curves are removed from the input list, and curves joined only
            // at the first curve's start are not reached.
            List<Curve> vs = new List<Curve>();
            Point3d p3D = curves[0].EndPoint;
            vs.Add(curves[0]);
            curves.Remove(curves[0]);
            int countBefore = curves.Count + 1;
            // The loop runs while each pass finds a match; a pass without one leaves Count equal
            // to countBefore and ends it, leaving the unconnected curves in the input list.
            while (curves.Count > 0 && curves.Count < countBefore)
            {
                countBefore = curves.Count;
                foreach (Curve cv in curves)
                {
                    if (cv.StartPoint == p3D || cv.EndPoint == p3D)
                    {
                        if (cv.StartPoint == p3D)
                            p3D = cv.EndPoint;
                        else p3D = cv.StartPoint;
                        vs.Add(cv);
                        curves.Remove(cv);
                        // The list was just changed, so the foreach must stop before its
                        // enumerator moves on; the next pass starts a fresh one.
                        break;
                    }
                }
            }
            return vs;
        }
        /// <summary>
        /// 曲线转换为多段线
        /// </summary>
        /// <param name="curve"></param>
        public static Polyline CurvesToPolyLine(List<Curve> curve)
        {
            // Chains the curves the same way as CurveToOrder, adding one polyline vertex per end
            // point reached and setting the bulge of the segment leading to it. Each curve used is
            // removed from the input list.
            Polyline py = new Polyline();
            Curve first = curve[0];
            // The first curve is walked from start to end, so an arc keeps its positive bulge.
            py.AddVertexAt(py.NumberOfVertices, BaseTool.Point3dTo2d(first.StartPoint), CurveOperationtools.BulgeFromCurve(first, false), 0, 0);
            py.AddVertexAt(py.NumberOfVertices, BaseTool.Point3dTo2d(first.EndPoint), 0, 0, 0);
            curve.Remove(first);

            Point3d pEnd = first.EndPoint;
            int countBefore = curve.Count + 1;
            while (curve.Count > 0 && curve.Count < countBefore)
            {
                countBefore = curve.Count;

                foreach (Curve cv in curve)
                {
              
                        if (cv.StartPoint == pEnd || cv.EndPoint == pEnd)
                        {
                            // A curve met at its end point is walked backwards, so its bulge is
                            // negated; a counterclockwise arc walked from end to start becomes a
                            // clockwise segment.
                            double bulge = CurveOperationtools.BulgeFromCurve(cv, cv.EndPoint == pEnd);
                            py.SetBulgeAt(py.NumberOfVertices - 1, bulge);
                            if (cv.StartPoint == pEnd)
                                pEnd = cv.EndPoint;
                            else pEnd = cv.StartPoint;
                            py.AddVertexAt(py.NumberOfVertices, BaseTool.Point3dTo2d(pEnd), 0, 0, 0);
                            curve.Remove(cv);

                            break;
                        }
     
                }
            }
            // When the last pass found no match while curves remain, the polyline is disposed and
            // still returned, so IsDisposed shows a broken chain; a list used up completely,
            // including a one-curve list, returns a usable polyline.
            if (curve.Count >= countBefore)
                py.Dispose();
            return py;
        }
        /// <summary>
        /// 计算隆度
        /// </summary>
        /// <param name="cv"></param>
        /// <param name="clockwise"></param>
        public static double BulgeFromCurve(Curve cv, bool clockwise)
        {
            // Bulge is the tangent of a quarter of the included angle, and only arcs get one; any
            // other curve gives 0.
            double bulge = 0.0;
            if (cv is Arc arc)
            {
                // For StartAngle 3π/2 and EndAngle π/2 the start becomes -π/2, the included angle
                // π, and the bulge tan(π/4) = 1, a half circle.
                double start;
                if (arc.StartAngle > arc.EndAngle) // 跨过0度
                    start = arc.StartAngle - 2 * Math.PI;
                else
                    start = arc.StartAngle;

                // 角度/4的正切
                bulge = Math.Tan((arc.EndAngle - start) / 4.0);
                if (clockwise) // 如果是顺时针，取负值
                    bulge = -bulge;
            }
            return bulge;
        }

        /// <summary>
        /// 判断点在内部
        /// </summary>
        /// <param name="p"></param>
        /// <param name="pl"></param>
        /// <param name="onBoundary">是否算计边线上</param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        // 转化为正多边形 使用射线法 来判断点在不在自定义多边形内部
        public static bool InBoundary(this Point3d p, Curve pl, bool onBoundary = true, double tolerance = 0.000001)
        {
            // Counts crossings of a ray running from p toward +X against straight edges between
            // consecutive stretch points, so arc segments are taken as their chords; each crossing
            // to the right of p flips inside.
            bool Eq(double a, double s) => Math.Abs(a - s) <= tolerance; // a==s

            var pts = new Point3dCollection();
            pl.GetStretchPoints(pts);
            bool inside = false;

            double px = p.X;
            double py = p.Y;

            for (var i = 0; i < pts.Count - 1; i++)// 最后一个点[PL.GetStretchPoints]已经获取第一个点,不需要更多一个循环
            {
                double x1 = pts[i].X;
                double y1 = pts[i].Y;

                double x2 = pts[i + 1].X;
                double y2 = pts[i + 1].Y;

                // A point on a vertex is on the boundary, so it counts as inside only when
                // onBoundary is set.
                if (Eq(x1, px) && Eq(y1, py) || Eq(x2, px) && Eq(y2, py))
                {
                    inside = onBoundary;
                    break;
                }

                // The half-open test, with one end strictly below py and the other at or above it,
                // counts a vertex shared by two edges once and ensures y1 and y2 differ, so the
                // slope division is defined.
                if (y1 < py && y2 >= py || y1 >= py && y2 < py)
                {
                    double inverseSlope = (x2 - x1) / (y2 - y1); // 分母唯一可能为0
                    double diffy = py - y1;
                    // xt is where the edge meets the horizontal line through p. For a square with
                    // corners (0,0), (10,0), (10,10), (0,10) and p at (5,5), the right edge gives
                    // xt = 10 > 5 and flips inside to true, while the left edge gives xt = 0 and
                    // does not.
                    double xt = x1 + diffy * inverseSlope;

                    // A point on an edge is inside when onBoundary is set; otherwise the
                    // right-of-p test decides.
                    if (Eq(xt, px) && onBoundary)
                    {
                        inside = true;
                        break;
                    }

                    if (xt > px)
                        inside = !inside;
                }
            }

            return inside;
        }
        /// <summary>
        /// 判断点是否在多段线的边界线上
        /// </summary>
        /// <param name="point"></param>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static bool IsPointOnPolyline(Polyline polyline, Point3d point)
        {
            // On the boundary means within 0.001 of the closest point, measured in three
            // dimensions.
            Point3d p3d = polyline.GetClosestPointTo(point, false);
            return point.DistanceTo(p3d) < 0.001;
        }
        /// <summary>
        /// 判断点是否在多段线里面
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool IsPointInsidePolyline(Polyline polyline, Point3d point)
        {
            // Ray casting toward +X with a line segment 200000 long, so only boundary parts within
            // that distance are counted; an odd number of crossings means inside.
            int intersections = 0;
            Line ray = new Line(point, new Point3d(point.X + 200000, point.Y, point.Z));

            // Points within 0.01 of the boundary count as outside, unlike InBoundary with its
            // default onBoundary.
            if (polyline.GetClosestPointTo(point, Vector3d.ZAxis, false).DistanceTo(point) < 0.01)
                return false;
            // Segment i runs from vertex i to the next vertex, the index wrapping to 0 after the
            // last.
            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                Point3d pt = polyline.GetPoint3dAt(i);
                Point3d pt2 = polyline.GetPoint3dAt((i + 1) % polyline.NumberOfVertices);
                // Segments shorter than 0.01 are skipped.
                if (pt.GetDistanceBetweenTwoPoint(pt2) < 0.01) continue;
                Point3d ptPrev = polyline.GetPoint3dAt((polyline.NumberOfVertices + i - 1) % polyline.NumberOfVertices);
                // The boundary crosses the ray at pt when the vertices before and after it lie on
                // opposite sides of the ray.
                bool crossesAtStart = (ptPrev.Y - pt.Y) * (pt2.Y - pt.Y) < 0;
                if (polyline.GetSegmentType(i) == Autodesk.AutoCAD.DatabaseServices.SegmentType.Line)
                {
                    // An edge lying along the ray counts once when the vertices before and after
                    // it lie on opposite sides of the ray, and not at all when both lie on one
                    // side, where the boundary only touches the ray.
                    if (IsRayAndSegmentCoincident(ray, new Line(pt, pt2)))
                    {
                        // The index expression reduces to i - 1 modulo the vertex count, the same
                        // vertex as ptPrev.
                        Point3d p3d1 = polyline.GetPoint3dAt(((polyline.NumberOfVertices) * 2 + i - 1) % polyline.NumberOfVertices);
                        Point3d p3d2 = polyline.GetPoint3dAt((i + 2) % polyline.NumberOfVertices);
                        if ((p3d1.Y > pt.Y && p3d2.Y > pt.Y) || (p3d1.Y < pt.Y && p3d2.Y < pt.Y))
                        {
                            continue;
                        }
                        else
                        {
                            intersections++;
                        }
                    }
                    Point3dCollection p3C = new Point3dCollection();
                    CadVersionHandle.H_IntersectWith(new Line(pt, pt2), ray, Intersect.OnBothOperands, p3C);
                    // A crossing near pt2 is left to the next segment, for which that vertex is
                    // the start, so each vertex is judged once.
                    if (p3C.Count > 0)
                    {
                        foreach (Point3d p3d in p3C)
                        {
                            // Crossings within 0.01 of either segment end are not counted as such;
                            // a crossing at the start vertex counts once, here, when the boundary
                            // crosses there.
                            if (!IsIntersectionOnVertex(p3d, pt) && !IsIntersectionOnVertex(p3d, pt2))
                            {
                                intersections++;
                            }
                            else if (crossesAtStart && IsIntersectionOnVertex(p3d, pt))
                            {
                                intersections++;
                            }
                        }
                    }

                }
                else if (polyline.GetSegmentType(i) == Autodesk.AutoCAD.DatabaseServices.SegmentType.Arc)
                {
                    // Arc segments are rebuilt as an Arc so they can be intersected with the ray
                    // line; the angles from Atan2 are shifted into the range 0 to 2π.
                    CircularArc3d arcSegment = polyline.GetArcSegmentAt(i);
                    Point3d center = arcSegment.Center;
                    Point3d ptStart = arcSegment.StartPoint;
                    Point3d ptEnd = arcSegment.EndPoint;

                    double startAngle = Math.Atan2(ptStart.Y - center.Y, ptStart.X - center.X);
                    double endAngle = Math.Atan2(ptEnd.Y - center.Y, ptEnd.X - center.X);

                    if (startAngle < 0)
                        startAngle += 2 * Math.PI;
                    if (endAngle < 0)
                        endAngle += 2 * Math.PI;

                    // CW or CCW determination
                    Vector3d vectorStart = center.GetVectorTo(ptStart);
                    Vector3d vectorEnd = center.GetVectorTo(ptEnd);

                    double cross = vectorStart.X * vectorEnd.Y - vectorStart.Y * vectorEnd.X;
                    // An Arc always runs counterclockwise from start angle to end angle, so for a
                    // negative bulge, a clockwise segment, the two angles are swapped to cover the
                    // same points.
                    if (polyline.GetBulgeAt(i) < 0) // CW
                    {
                        // Swap start and end angles to ensure CCW order
                        double temp = startAngle;
                        startAngle = endAngle;
                        endAngle = temp;
                    }
                    else // CCW
                    {
                        // Ensure start angle is less than end angle
                        if (endAngle < startAngle)
                            endAngle += 2 * Math.PI;
                    }

                    Arc arc = new Arc(center, arcSegment.Radius, startAngle, endAngle);

                    Point3dCollection p3C = new Point3dCollection();
                    CadVersionHandle.H_IntersectWith(arc, ray, Intersect.OnBothOperands, p3C);
                    if (p3C.Count > 0)
                    {
                        foreach (Point3d p3d in p3C)
                        {
                            // Arc crossings follow the same vertex rule as straight segments.
                            if (!IsIntersectionOnVertex(p3d, pt) && !IsIntersectionOnVertex(p3d, pt2))
                            {
                                intersections++;
                            }
                            else if (crossesAtStart && IsIntersectionOnVertex(p3d, pt))
                            {
                                intersections++;
                            }
                        }
                    }
                }
            }

            // Odd means inside: a point in a square meets only the right edge, one crossing, so it
            // returns true.
            return intersections % 2 == 1;
        }
        /// <summary>
        /// 射线和线段是否重合
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="segment"></param>
        /// <returns></returns>
        private static bool IsRayAndSegmentCoincident(Line ray, Line segment)
        {
            // 判断射线和线段是否共线
            Vector3d rayDelta = ray.Delta;
            // Coincident means parallel within a tolerance of 0.01 with the segment's start within
            // 0.01 of the ray segment; the segment's end is not checked.
            Vector3d segmentDelta = segment.Delta;
            if (rayDelta.IsParallelTo(segmentDelta, new Tolerance(0.01, 0.01)) && ray.GetClosestPointTo(segment.StartPoint, false).GetDistanceBetweenTwoPoint(segment.StartPoint) < 0.01)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 交点是否在顶点上
        /// </summary>
        /// <param name="intersection"></param>
        /// <param name="vertex"></param>
        /// <returns></returns>
        private static bool IsIntersectionOnVertex(Point3d intersection, Point3d vertex)
        {
            // 判断交点是否在顶点上
            return intersection.DistanceTo(vertex) < 0.01;
        }
        /// <summary>
        /// 一个点可能参数有多个值，此方法获得第一个有效值
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="p"></param>
        /// <param name="sampleCount"></param>
        /// <returns></returns>
        public static double GetParameterOnCurveSafe(Curve curve, Point3d p, int sampleCount = 100)
        {
            // The input point is first moved to its closest point on the curve; if
            // GetParameterAtPoint accepts that point, its parameter is returned directly.
            Point3d closest = curve.GetClosestPointTo(p, false);
            try
            {
                return curve.GetParameterAtPoint(closest);
            }
            catch { }
            // Otherwise the parameter range is sampled at sampleCount + 1 evenly spaced values,
            // ends included, and the one whose point is nearest the closest point wins, ties
            // keeping the earlier value. With a range of 0 to 1 and 100 samples the step is 0.01,
            // so the result is only as exact as that step.
            double start = curve.StartParam;
            double end = curve.EndParam;
            double bestParam = start;
            double minDist = double.MaxValue;

            // 离散采样寻找最小距离对应的参数
            for (int i = 0; i <= sampleCount; i++)
            {
                double t = start + (end - start) * i / sampleCount;
                Point3d pt = curve.GetPointAtParameter(t);
                double dist = pt.GetDistanceBetweenTwoPoint(closest);

                if (dist < minDist)
                {
                    minDist = dist;
                    bestParam = t;
                }
            }

            return bestParam;
        }

    }
}
