/*
 * Defines the AHC command, which lines up a selection of hole outlines (circles, polylines and
 * ellipses) on a grid and can add holes where some are missing. After the user picks the holes, an
 * alignment mode and a tolerance, each hole is reduced to the centre of its bounding box. Mode s
 * passes the curves to YAxisOrder to level each row, and mode z passes them to XAxisOrder to line
 * up each column. The default mode runs DividePoints, pListYAlign and pListRowOrder, in that
 * order, on PointParameter rows; these only compute target centres and placeholder entries.
 * Entities are moved, and fill holes added, only afterwards in AHC, and the topmost row (row 0) is
 * the reference every other row is matched against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using IFoxCAD.Cad;
using Autodesk.AutoCAD.Runtime;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.HoleAlign.HoleAlign))]

namespace MELROLOR.HoleAlign
{
  /// <summary>
  /// Static command class; all state is passed between its methods as lists, and nothing is kept
  /// between calls.
  /// </summary>
  public static class HoleAlign
  {
    /// <summary>
    /// Entry point of the AHC command. It runs the whole prompt sequence (selection, mode,
    /// tolerance, and optionally fill size and shape) inside one DBTrans, then applies the computed
    /// moves and adds any fill holes.
    /// </summary>
    [CommandMethod("AHC")]
    public static void AHC()
    {
      //选择孔-自动对齐
      //已选择的孔集合
      List<Curve> selectCurveList = new List<Curve>();
      //默认的孔间距为5，只要是小于5mm都当成同一行孔
      double LineSpacing = 5;
      //选择孔图元
      PromptSelectionOptions result1 = new PromptSelectionOptions
      {
        MessageForAdding = "\n请选择需要对齐的孔"
      };
      // The <or … or> pair makes the filter accept an entity of any one of the listed types, so
      // only circles, polylines, lightweight polylines and ellipses can be picked.
      SelectionFilter sf = new SelectionFilter(new TypedValue[]
      {
        new TypedValue((int)DxfCode.Operator, "<or"),
        new TypedValue((int)DxfCode.Start, "circle"),
        new TypedValue((int)DxfCode.Start, "POLYLINE"),
        new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
        new TypedValue((int)DxfCode.Start, "ELLIPSE"),
        new TypedValue((int)DxfCode.Operator, "or>")
      });
      // Cancelling or an empty pick ends the command before any transaction is opened.
      PromptSelectionResult selectionResult = Env.Editor.GetSelection(result1, sf);
      if (selectionResult.Status != PromptStatus.OK)
      {
        return;
      }

      using (DBTrans tr = new DBTrans())
      {
        for (int i = 0; i < selectionResult.Value.Count; i++)
        {
          SelectedObject selectedObject = selectionResult.Value[i];
          // Curves are opened only for reading here; each later move reopens its hole for writing
          // by ObjectId.
          Curve curve = tr.GetObject<Curve>(selectedObject.ObjectId, OpenMode.ForRead, false, false);
          selectCurveList.Add(curve);
        }
        PromptKeywordOptions pKeyOpts = new PromptKeywordOptions("\n选择对齐方式");
        pKeyOpts.Keywords.Add("s", "s", "水平对齐(S)", true, true);
        pKeyOpts.Keywords.Add("z", "z", "竖直对齐(Z)", true, true);
        pKeyOpts.Keywords.Add("a", "a", "全部对齐(A)", true, true);
        pKeyOpts.Keywords.Default = "a";
        pKeyOpts.AllowNone = true;
        // Every following step runs only when this prompt returns OK; any other status leaves the
        // drawing untouched.
        PromptResult pKeyRes = Env.Editor.GetKeywords(pKeyOpts);
        if (pKeyRes.Status == PromptStatus.OK)
        {
          //孔间距输入
          PromptDoubleResult PromptLineSpacing = Env.Editor.GetDistance("设置容差(建议不大于孔距)");
          // Cancelling the tolerance prompt ends the command before anything is changed.
          if (PromptLineSpacing.Status != PromptStatus.OK) return;
          LineSpacing = PromptLineSpacing.Value;

          // Both single-axis modes return straight away, so the grid, fill and tempHole logic
          // below is used only by the full-alignment mode.
          if (pKeyRes.StringResult == "s")
          {
            //水平对齐
            YAxisOrder(selectCurveList, LineSpacing);
            return;
          }
          else if (pKeyRes.StringResult == "z")
          {
            //竖直对齐
            XAxisOrder(selectCurveList, LineSpacing);
            return;
          }
          //孔位序列化
          double smallHoleRadius = 0.0;
          // minRadius and maxRadius collect the smallest and largest bounding-box widths, which
          // are shown as a range in the fill-diameter prompt. The large start value lets the first
          // width replace it.
          double minRadius = 1000000.0;
          double maxRadius = 0.0;
          List<PointParameter> plist = new List<PointParameter>();
          List<List<PointParameter>> rows = new List<List<PointParameter>>();
          for (int i = 0; i < selectCurveList.Count; i++)
          {
            Curve curve = selectCurveList[i];
            BoundingInfo info = curve.GetBoundingBoxEx();
            double x = info.MaxX - info.MinX;
            double y = info.MaxY - info.MinY;
            // The hole's reference point is the centre of its bounding box, flattened to Z = 0.
            // For example, a box from (10, 20) to (14, 26) gives (12, 23).
            Point3d p = new Point3d(info.MinX + x / 2, info.MinY + y / 2, 0);
            plist.Add(new PointParameter
            {
              cuId = curve.ObjectId,
              centerPt = p,
              originalCenterPt = new Point3d(p.X, p.Y, 0),
              holeExist = true,
              size = new double[] { x, y }
            });
            if (x < minRadius)
              minRadius = x;
            if (x > maxRadius)
              maxRadius = x;
          }
          // DividePoints expects descending Y order, so rows come out from top to bottom and row 0
          // is the topmost row.
          List<PointParameter> sortedPoints = plist.OrderByDescending(o => o.centerPt.Y).ToList();
          rows = DividePoints(sortedPoints, LineSpacing);
          // After this step, every hole in a row except the leftmost has the leftmost hole's Y as
          // its target Y.
          rows = pListYAlign(rows);
          //检查孔位，是否度缺失分孔，提示是否需要补孔
          bool judge = false;
          // The default template is a copy of the first selected hole; the chosen fill shape replaces
          // it before any hole is filled.
          Entity tempHole = selectCurveList[0].Clone() as Entity;
          // Holes are counted as missing only when some row's length differs from row 0's. A
          // selection that forms a single row never reaches the fill prompt.
          for (int i = 1; i < rows.Count; i++)
          {
            if (rows[0].Count != rows[i].Count)
            {
              judge = true;
              break;
            }
          }
          if (judge)
          {
            PromptKeywordOptions fillKeyOpts = new PromptKeywordOptions("\n" + "部分位置孔缺失，是否需要补全");
            fillKeyOpts.Keywords.Add("n", "n", "否(N)", true, true);
            fillKeyOpts.Keywords.Add("y", "y", "是(Y)", true, true);
            fillKeyOpts.Keywords.Default = "y";
            fillKeyOpts.AllowNone = true;
            PromptResult fillKeyRes = Env.Editor.GetKeywords(fillKeyOpts);
            if (fillKeyRes.Status == PromptStatus.OK)
            {
              if (fillKeyRes.StringResult == "y")
              {
                //选择补孔直径
                PromptDoubleOptions promptDouble1 = new PromptDoubleOptions("\n请输入补孔的直径尺寸, 现有孔径区间为" +
                  Math.Round(minRadius, 2).ToString() + "~" +
                  Math.Round(maxRadius, 2).ToString());
                PromptDoubleResult promptValue1 = Env.Editor.GetDouble(promptDouble1);
                // Cancelling the size prompt releases the unused template clone before returning.
                if (promptValue1.Status != PromptStatus.OK) { tempHole.Dispose(); return; }
                smallHoleRadius = promptValue1.Value;
                //选择补孔形状
                PromptKeywordOptions shapeKeyOpts = new PromptKeywordOptions("\n" + "选择孔形状");
                shapeKeyOpts.Keywords.Add("s", "s", "三角形(S)", true, true);
                shapeKeyOpts.Keywords.Add("z", "z", "正方形(Z)", true, true);
                shapeKeyOpts.Keywords.Add("l", "l", "六边形(L)", true, true);
                shapeKeyOpts.Keywords.Add("y", "y", "圆(Y)", true, true);
                shapeKeyOpts.Keywords.Add("d", "d", "与现有孔一致(d)", true, true);
                shapeKeyOpts.Keywords.Default = "d";
                shapeKeyOpts.AllowNone = true;
                PromptResult shapeKeyRes = Env.Editor.GetKeywords(shapeKeyOpts);
                if (shapeKeyRes.Status == PromptStatus.OK)
                {
                  //设立临时Hole
                  Entity hole = rows[0][0].cuId.GetObject(OpenMode.ForWrite) as Entity;
                  tempHole.Dispose();
                  if (shapeKeyRes.StringResult == "s")
                  {
                    // The entered value is a diameter, so half of it is passed. For example, 6
                    // gives 3, and Math.Abs turns a negative entry positive.
                    tempHole = HoleShape.HoleShape.CreatTriangle(new Point3d(0, 0, 0), Math.Abs(smallHoleRadius / 2), null);
                  }
                  else if (shapeKeyRes.StringResult == "z")
                  {
                    tempHole = HoleShape.HoleShape.CreatSquare(new Point3d(0, 0, 0), Math.Abs(smallHoleRadius / 2), null);
                  }
                  else if (shapeKeyRes.StringResult == "l")
                  {
                    tempHole = HoleShape.HoleShape.CreatPolygen(new Point3d(0, 0, 0), Math.Abs(smallHoleRadius / 2), null);
                  }
                  else if (shapeKeyRes.StringResult == "y")
                  {
                    tempHole = HoleShape.HoleShape.CreatCircle(new Point3d(0, 0, 0), Math.Abs(smallHoleRadius / 2), null);
                  }
                  else
                  {
                    // Shape d copies the reference hole and scales it about its own centre by
                    // entered size / current width. For example, a width of 8 with an entry of 4
                    // gives a factor of 0.5. The copy is then moved so that its centre sits at the
                    // origin.
                    tempHole = hole.Clone() as Entity;
                    Extents3d extent = tempHole.GeometricExtents;
                    Point3d pt1 = extent.MinPoint;
                    Point3d pt2 = extent.MaxPoint;
                    double width = Math.Abs(pt2.X - pt1.X);
                    double height = Math.Abs(pt2.Y - pt1.Y);
                    Point3d center = new Point3d(pt1.X + width / 2, pt1.Y + height / 2, 0);
                    tempHole.Scale(center, smallHoleRadius / width);
                    tempHole.Move(center, new Point3d(0, 0, 0));
                  }
                  // Each shape branch leaves the template positioned around the origin, which is
                  // what the origin-to-target move at placement relies on.
                  tempHole.Layer = hole.Layer;
                }
                else
                {
                  // Cancelling the shape, like cancelling the size, ends the command unchanged.
                  tempHole.Dispose();
                  return;
                }
              }
            }
          }
          // This runs whether or not filling was chosen. X snapping still happens, and placeholder
          // entries are still inserted; they are simply skipped below while smallHoleRadius is 0.
          rows = pListRowOrder(rows, LineSpacing, smallHoleRadius);
          for (int i = 0; i < rows.Count; i++)
          {
            for (int j = 0; j < rows[i].Count; j++)
            {
              PointParameter pointParameter = rows[i][j];
              if (pointParameter.holeExist)
              {
                //孔存在且需要重排
                if (pointParameter.holeEdit)
                {
                  // The move is a translation from where the hole is now to its computed target.
                  // Because of this, the Y correction from pListYAlign and the X correction from
                  // pListRowOrder are applied together in one step.
                  pointParameter.cuId.GetObject<Entity>(OpenMode.ForWrite)
                    .Move(pointParameter.originalCenterPt, pointParameter.centerPt);
                }
              }
              else
              {
                //孔不存在且有补偿
                if (smallHoleRadius != 0)
                {
                  // Each fill is a fresh clone, so the template itself is never added to the
                  // drawing and can be disposed afterwards.
                  Entity newHole = tempHole.Clone() as Entity;
                  newHole.Move(new Point3d(0, 0, 0), pointParameter.centerPt);
                  tr.CurrentSpace.AddEntity(newHole);
                }
              }
            }
          }
          // Every exit after the template was cloned disposes it, here or at one of the two
          // earlier returns.
          tempHole.Dispose();

        }
      }
    }
    /// <summary>
    /// Levels rows of holes. Centres are sorted top to bottom and grouped into rows by the gap
    /// between neighbours, and every later hole in a row is moved vertically onto the Y of the
    /// row's first (highest) hole. X positions are not changed.
    /// </summary>
    public static void YAxisOrder(List<Curve> curves, double LineSpacing)
    {
      // The edits below are made while this DBTrans is open, and it is separate from the caller's.
      using (new DBTrans())
      {
        List<PointSimpleParameter> plist = new List<PointSimpleParameter>();
        List<PointSimpleParameter> sortedPoints = new List<PointSimpleParameter>();
        List<PointSimpleParameter> group = new List<PointSimpleParameter>();
        List<List<PointSimpleParameter>> rows = new List<List<PointSimpleParameter>>();
        for (int i = 0; i < curves.Count; i++)
        {
          Curve curve = curves[i];
          BoundingInfo info = curve.GetBoundingBoxEx();
          double x = (info.MaxX - info.MinX) / 2;
          double y = (info.MaxY - info.MinY) / 2;
          Point3d p = new Point3d(info.MinX + x, info.MinY + y, 0);
          plist.Add(new PointSimpleParameter
          {
            cuId = curve.ObjectId,
            centerPt = p
          });
        }
        sortedPoints = plist.OrderByDescending(o => o.centerPt.Y).ToList();
        // The loop inspects neighbouring pairs, so a selection of a single hole forms no row and
        // nothing moves. For example, with tolerance 5, Y values 100, 98, 50, 49 give the rows
        // [100, 98] and [50, 49].
        for (int i = 0; i < sortedPoints.Count - 1; i++)
        {
          if (Math.Abs(sortedPoints[i].centerPt.Y - sortedPoints[i + 1].centerPt.Y) <= LineSpacing)
          {

            if (group.Count > 0)
            {
              // A point that is near its neighbour but more than the tolerance from the group's
              // first point starts a new row, so a drifting chain of holes is not merged into one
              // row.
              if (Math.Abs(sortedPoints[i].centerPt.Y - group[0].centerPt.Y) > LineSpacing)
              {
                rows.Add(group.ToList());
                group.Clear();
              }
            }
            group.Add(sortedPoints[i]);
            // At the last pair, the final point is added here, because the loop never visits it as
            // sortedPoints[i].
            if (sortedPoints.Count - 2 == i)
            {
              group.Add(sortedPoints[i + 1]);
              rows.Add(group.ToList());
              group.Clear();
            }
          }
          else
          {
            // A gap right after the first point leaves that point alone in its own row.
            if (i == 0)
            {
              rows.Add(new List<PointSimpleParameter>() { sortedPoints[i] });
            }
            else
            {
              group.Add(sortedPoints[i]);
              rows.Add(group.ToList());
              group.Clear();
              if (sortedPoints.Count - 2 == i)
              {
                // If the final gap is larger than the tolerance, the last point becomes its own
                // single-hole row.
                rows.Add(new List<PointSimpleParameter>() { sortedPoints[i + 1] });
              }
            }
          }
        }
        //和addin封闭，不可能复用内部函数，排序算法主要就几行，所以有点重复就懒得写子程序
        for (int i = 0; i < rows.Count; i++)
        {
          PointSimpleParameter start = rows[i][0];
          double rowY = start.centerPt.Y;
          for (int j = 1; j < rows[i].Count; j++)
          {
            PointSimpleParameter pointParameter = rows[i][j];

            // Only Y changes. The hole is translated from its computed centre to the same X at the
            // row's Y.
            pointParameter.cuId.GetObject<Entity>(OpenMode.ForWrite)
              .Move(pointParameter.centerPt, new Point3d(pointParameter.centerPt.X, rowY, 0));
          }
        }
      }
    }
    /// <summary>
    /// Mirrors YAxisOrder on the other axis. Centres are sorted by descending X, grouped into
    /// columns by the X gap, and each column is moved horizontally onto the X of its first
    /// (rightmost) hole.
    /// </summary>
    public static void XAxisOrder(List<Curve> curves, double LineSpacing)
    {
      using (new DBTrans())
      {
        List<PointSimpleParameter> plist = new List<PointSimpleParameter>();
        List<PointSimpleParameter> sortedPoints = new List<PointSimpleParameter>();
        List<PointSimpleParameter> group = new List<PointSimpleParameter>();
        List<List<PointSimpleParameter>> columns = new List<List<PointSimpleParameter>>();
        for (int i = 0; i < curves.Count; i++)
        {
          Curve curve = curves[i];
          BoundingInfo info = curve.GetBoundingBoxEx();
          double x = (info.MaxX - info.MinX) / 2;
          double y = (info.MaxY - info.MinY) / 2;
          Point3d p = new Point3d(info.MinX + x, info.MinY + y, 0);
          plist.Add(new PointSimpleParameter
          {
            cuId = curve.ObjectId,
            centerPt = p
          });
        }
        sortedPoints = plist.OrderByDescending(o => o.centerPt.X).ToList();
        // The grouping rules match the row grouping in YAxisOrder, with X in place of Y.
        for (int i = 0; i < sortedPoints.Count - 1; i++)
        {
          if (Math.Abs(sortedPoints[i].centerPt.X - sortedPoints[i + 1].centerPt.X) <= LineSpacing)
          {

            if (group.Count > 0)
            {
              if (Math.Abs(sortedPoints[i].centerPt.X - group[0].centerPt.X) > LineSpacing)
              {
                columns.Add(group.ToList());
                group.Clear();
              }
            }
            group.Add(sortedPoints[i]);
            if (sortedPoints.Count - 2 == i)
            {
              group.Add(sortedPoints[i + 1]);
              columns.Add(group.ToList());
              group.Clear();
            }
          }
          else
          {
            if (i == 0)
            {
              columns.Add(new List<PointSimpleParameter>() { sortedPoints[i] });
            }
            else
            {
              group.Add(sortedPoints[i]);
              columns.Add(group.ToList());
              group.Clear();
              if (sortedPoints.Count - 2 == i)
              {
                columns.Add(new List<PointSimpleParameter>() { sortedPoints[i + 1] });
              }
            }
          }
        }
        for (int i = 0; i < columns.Count; i++)
        {
          PointSimpleParameter start = columns[i][0];
          double columnX = start.centerPt.X;
          for (int j = 1; j < columns[i].Count; j++)
          {
            PointSimpleParameter pointParameter = columns[i][j];
            // Only X changes. Each hole keeps its own Y.
            pointParameter.cuId.GetObject<Entity>(OpenMode.ForWrite)
              .Move(pointParameter.centerPt, new Point3d(columnX, pointParameter.centerPt.Y, 0));
          }
        }
      }

    }
    //根据图上所有的孔数据，上下分析相邻的孔值，
    /// <summary>
    /// 将点分行
    /// </summary>
    /// <param name="YSortedPointList">按照Y排序过得孔数据</param>
    /// <param name="tolerance">孔距</param>
    public static List<List<PointParameter>> DividePoints(List<PointParameter> YSortedPointList, double tolerance)
    {
      // The input must be sorted by descending Y. An empty input returns an empty list.
      var result = new List<List<PointParameter>>();
      var currentRow = new List<PointParameter>();
      foreach (var point in YSortedPointList)
      {
        //与当前行的最后一个点的距离
        if (currentRow.Count == 0)
        {
          currentRow.Add(point);
          continue;
        }
        double distanceUp = Math.Abs(point.centerPt.Y - currentRow[0].centerPt.Y);
        double distanceDown = Math.Abs(point.centerPt.Y - currentRow[currentRow.Count - 1].centerPt.Y);
        //如果两个距离都小于等于孔距，则认为是同一行，否则转向下一行
        if (distanceUp <= tolerance && distanceDown <= tolerance)
        {
          currentRow.Add(point);
        }
        else
        {
          //当前行排序
          currentRow = currentRow.OrderBy(o => o.centerPt.X).ToList();
          result.Add(currentRow);
          currentRow = new List<PointParameter> { point };
        }
      }
      //最后一行
      if (currentRow.Count > 0)
      {
        currentRow = currentRow.OrderBy(o => o.centerPt.X).ToList();
        result.Add(currentRow);
      }
      return result;
    }
    /// <summary>
    /// An older style of row splitting. It compares neighbours with a strict &lt; tolerance and
    /// splits once the next point is at least the tolerance from the row's first point, returning
    /// each row sorted by ascending X. An input of one point yields no rows.
    /// </summary>
    public static List<List<PointParameter>> pListToRow(List<PointParameter> YSortedPointList, double LineSpacing)
    {
      var result = new List<List<PointParameter>>();
      var currentRow = new List<PointParameter>();
      for (int i = 0; i < YSortedPointList.Count - 1; i++)
      {
        //与下一个点的距离
        if (Math.Abs(YSortedPointList[i].centerPt.Y - YSortedPointList[i + 1].centerPt.Y) < LineSpacing)
        {
          currentRow.Add(YSortedPointList[i]);
          if (currentRow.Count != 0)
          {
            // The next point is too far from the row's start, so the row is closed here even
            // though it is close to its neighbour.
            if (Math.Abs(currentRow[0].centerPt.Y - YSortedPointList[i + 1].centerPt.Y) >= LineSpacing)
            {
              //当前行排序
              List<PointParameter> p = currentRow.OrderBy(o => o.centerPt.X).ToList();
              result.Add(p);
              currentRow.Clear();
            }
          }
          // At the last pair, the final point joins the open row, because the loop never visits it
          // on its own.
          if (YSortedPointList.Count - 2 == i)
          {
            currentRow.Add(YSortedPointList[i + 1]);
            List<PointParameter> p1 = currentRow.OrderBy(o => o.centerPt.X).ToList();
            result.Add(p1);
            currentRow.Clear();
          }
        }
        else
        {
          //第一个单独占行
          if (i == 0)
          {
            result.Add(new List<PointParameter>() { YSortedPointList[i] });
          }
          else
          {
            currentRow.Add(YSortedPointList[i]);
            List<PointParameter> p = currentRow.OrderBy(o => o.centerPt.X).ToList();
            result.Add(p);
            currentRow.Clear();
            if (YSortedPointList.Count - 2 == i)
            {
              result.Add(new List<PointParameter>() { YSortedPointList[i + 1] });
            }
          }
        }
      }
      return result;
    }
    /// <summary>
    /// 针对点进行Y对齐
    /// </summary>
    public static List<List<PointParameter>> pListYAlign(List<List<PointParameter>> SortedPointList)
    {
      for (int i = 0; i < SortedPointList.Count; i++)
      {
        for (int j = 1; j < SortedPointList[i].Count; j++)
        {
          PointParameter p = SortedPointList[i][j];
          p.centerPt = new Point3d(p.centerPt.X, SortedPointList[i][0].centerPt.Y, 0);
          p.holeEdit = true;
          SortedPointList[i][j] = p;
        }
      }
      return SortedPointList;
    }
    /// <summary>
    /// 针对点进行X排序
    /// </summary>
    public static List<List<PointParameter>> pListRowOrder(List<List<PointParameter>> SortedPointList, double LineSpacing, double smallHoleRadius = 0)
    {
      bool judge = false;
      int count = 0;
      while (!judge && SortedPointList.Count > 1) //判断是否会出现死循环的情况
      {
        for (int i = 1; i < SortedPointList.Count; i++)
        {
          //如果该点集数量多于（孔列）
          if (SortedPointList[i].Count > count)
          {
            if (SortedPointList[0].Count > count)
            {
              //如果当前行的孔中心X与第一行同列的孔中心X相差小间隔值，则使用第一行的X作为当前孔X值
              if (Math.Abs(SortedPointList[i][count].centerPt.X - SortedPointList[0][count].centerPt.X) < LineSpacing)
              {
                PointParameter p = SortedPointList[i][count];
                p.centerPt = new Point3d(SortedPointList[0][count].centerPt.X, p.centerPt.Y, 0);
                p.holeEdit = true;
                SortedPointList[i][count] = p;
                continue;
              }
              else if
                (SortedPointList[i][count].centerPt.X <
                SortedPointList[0][count].centerPt.X)
              {
                // Row i has a hole to the left of row 0's hole in this column. Every row above it
                // gets a placeholder at that X, at its own row Y, so those rows' existing holes
                // shift one column to the right.
                for (int j = i - 1; j >= 0; j--)
                {
                  PointParameter p = new PointParameter();
                  p.centerPt = new Point3d(SortedPointList[i][count].centerPt.X,
                    SortedPointList[j][0].centerPt.Y, 0);
                  p.holeExist = false;
                  p.size = new double[] { smallHoleRadius, smallHoleRadius };
                  SortedPointList[j].Insert(count, p);
                }
              }
              else
              {
                // Row i's hole lies to the right, so row i itself gets a placeholder at row 0's X.
                // Its own hole is matched again at the next column.
                PointParameter p1 = new PointParameter();
                p1.centerPt = new Point3d(SortedPointList[0][count].centerPt.X,
                  SortedPointList[i][0].centerPt.Y, 0);
                p1.holeExist = false;
                p1.size = new double[] { smallHoleRadius, smallHoleRadius };
                SortedPointList[i].Insert(count, p1);
                continue;
              }
            }
            else
            {
              // Row 0 has already run out while row i still has holes, so each row above row i
              // gets a placeholder at row i's X.
              for (int i1 = 0; i1 < i; i1++)
              {
                PointParameter p1 = new PointParameter();
                p1.centerPt = new Point3d(SortedPointList[i][count].centerPt.X,
                  SortedPointList[i1][0].centerPt.Y, 0);
                p1.holeExist = false;
                p1.size = new double[] { smallHoleRadius, smallHoleRadius };
                //遍历 不到新增点，的和新增点都插入新孔，前提是增加点的长度大于等于已有的点
                SortedPointList[i1].Insert(count, p1);
              }

            }

          }
          else
          {
            // Row i is short in this column, so it is padded with a placeholder at row 0's X.
            // Inserting at an index equal to the row length appends.
            if (SortedPointList[0].Count > count)
            {
              PointParameter p1 = new PointParameter();
              p1.centerPt = new Point3d(SortedPointList[0][count].centerPt.X,
                SortedPointList[i][0].centerPt.Y, 0);
              p1.holeExist = false;
              p1.size = new double[] { smallHoleRadius, smallHoleRadius };
              SortedPointList[i].Insert(count, p1);
            }
            else if (i == SortedPointList.Count - 1)
            {
              // Neither row 0 nor the last row has this column, so the walk ends after this pass.
              judge = true;
            }
          }
        }
        count++;
      }
      return SortedPointList;
    }
  }
  /// <summary>
  /// Mutable value type describing one grid slot. Code that changes a copy taken from a list has to
  /// store it back into the list.
  /// </summary>
  public struct PointParameter
  {
    public int holeState { get; set; }
    public ObjectId cuId { get; set; }//孔ID
    //目标中心
    public Point3d centerPt { get; set; }
    /// <summary>
    /// Where the hole's bounding-box centre is now. AHC uses it as the start point of the move.
    /// </summary>
    public Point3d originalCenterPt { get; set; }//原始中心
    public double[] size { get; set; }//孔尺寸
    /// <summary>
    /// Placeholders inserted by pListRowOrder keep a default ObjectId, so they must never be
    /// opened. AHC creates a new entity for them instead.
    /// </summary>
    public bool holeExist { get; set; }//孔是否存在，若不存在，必须复制一个新对象
    public bool holeEdit { get; set; }//孔是否需要移动
  }
}
