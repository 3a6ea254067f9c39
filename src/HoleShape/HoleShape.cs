/*
 * Replaces each selected hole outline with a regular shape of matching width, centred on the
 * outline's bounding box and placed on its own layer. The NHS command does this in order. It
 * collects the selection, makes sure the layer exists, and asks whether to erase the originals and
 * which shape to draw. It then maps the shape keyword to one of the builder methods and calls that
 * builder once per hole, all inside a single DBTrans. Each builder used by NHS takes a centre and
 * a half-width and returns a new entity that NHS adds to the current space.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using IFoxCAD.Cad;
using MELROLOR.BaseTools;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.HoleShape.HoleShape))]


namespace MELROLOR.HoleShape
{
    public static class HoleShape
    {
        //统一孔形状
        [CommandMethod("NHS")]
        public static void NHS()
        {
            // The selection accepts only ellipses, old-style polylines, lightweight polylines and
            // splines; the "<or" and "or>" entries wrap the type tests so that matching any one of
            // them is enough.
            SelectionFilter selectionFilter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "Ellipse"),
                new TypedValue((int)DxfCode.Start, "POLYLINE"),
                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Start, "Spline"),
                new TypedValue((int)DxfCode.Operator, "or>"),
            });
            //选取孔洞
            PromptSelectionOptions selectOpts = new PromptSelectionOptions();
            selectOpts.MessageForAdding = "请选择要转换的孔<回车结束>";
            // Any status other than OK ends the command before a transaction is opened or the
            // layer is created.
            PromptSelectionResult ptRSelection = Env.Editor.GetSelection(selectOpts, selectionFilter);
            if (ptRSelection.Status != PromptStatus.OK)
                return;
            string layer = "dorneria-holes";
            using (DBTrans docDBT = new DBTrans())
            {
                LayerTable layerTable = docDBT.GetObject<LayerTable>(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForWrite);
                SymbolTable<LayerTable, LayerTableRecord> symbolTable = docDBT.LayerTable;
                // The layer and its colour are added only when the layer is missing, so running
                // the command again leaves an existing layer's colour as it is.
                if (!symbolTable.Has(layer))
                {
                    symbolTable.Add(layer, Autodesk.AutoCAD.Colors.Color.FromRgb(Convert.ToByte(230), Convert.ToByte(240), Convert.ToByte(20)));
                }
                Env.Editor.WriteMessage("\n共选择({0})个孔", ptRSelection.Value.Count);
                PromptKeywordOptions pKeyOpts = new PromptKeywordOptions("\n将生成规则孔径，是否要删除原孔径");
                pKeyOpts.Keywords.Add("n", "n", "否(n)", true, true);
                pKeyOpts.Keywords.Add("y", "y", "是(y)", true, true);
                pKeyOpts.Keywords.Default = "y";
                pKeyOpts.AllowNone = true;
                PromptResult pKeyRes = Env.Editor.GetKeywords(pKeyOpts);
                bool isErase = false;
                // Only an OK result carrying "y" turns erasing on; any other status or keyword
                // keeps the original outlines.
                if (pKeyRes.Status == PromptStatus.OK && pKeyRes.StringResult == "y")
                {
                    isErase = true;
                }
                PromptKeywordOptions shapeOpts = new PromptKeywordOptions("\n选择孔形状");
                shapeOpts.Keywords.Add("s", "s", "三角形(S)", true, true);
                shapeOpts.Keywords.Add("z", "z", "正方形(Z)", true, true);
                shapeOpts.Keywords.Add("l", "l", "六边形(L)", true, true);
                shapeOpts.Keywords.Add("y", "y", "圆(Y)", true, true);
                shapeOpts.Keywords.Add("t", "t", "椭圆(T)", true, true);
                shapeOpts.Keywords.Default = "y";
                shapeOpts.AllowNone = true;
                PromptResult shapeRes = Env.Editor.GetKeywords(shapeOpts);
                CreateEntityDelegate createEntityDelegate;
                // When the shape prompt does not return OK, no shape is built and the command only
                // prints its exit message.
                if (shapeRes.Status == PromptStatus.OK)
                {
                    // Any keyword other than s, z, l and t selects the circle builder.
                    if (shapeRes.StringResult == "s")
                        createEntityDelegate = CreatTriangle;
                    else if (shapeRes.StringResult == "z")
                        createEntityDelegate = CreatSquare;
                    else if (shapeRes.StringResult == "l")
                        createEntityDelegate = CreatPolygen;
                    else if (shapeRes.StringResult == "t")
                        createEntityDelegate = CreatEllipse;
                    else
                        createEntityDelegate = CreatCircle;
                    for (int o = ptRSelection.Value.GetObjectIds().Length - 1; o >= 0; o--)
                    {
                        ObjectId item = ptRSelection.Value.GetObjectIds()[o];
                        Extents3d extents3D = ((Entity)item.GetObject(OpenMode.ForRead)).GeometricExtents;
                        Point3d lowerLeft = extents3D.MinPoint;
                        Point3d uperRight = extents3D.MaxPoint;
                        // Only the box width sets the new shape's size; the height is used just to
                        // find the centre. Example: extents (0,0)-(20,10) give radius 10,
                        // halfHeight 5 and centre (10,5,0), so choosing the circle draws one of
                        // radius 10 there. Z is set to 0 whatever the source's elevation.
                        double radius = (uperRight.X - lowerLeft.X) / 2.0;
                        double halfHeight = (uperRight.Y - lowerLeft.Y) / 2.0;
                        Point3d centerPoint = new Point3d(lowerLeft.X + radius, lowerLeft.Y + halfHeight, 0.0);
                        Entity entity = createEntityDelegate(centerPoint, Math.Abs(radius));
                        entity.Layer = layer;
                        docDBT.CurrentSpace.AddEntity(entity);
                        if (isErase)
                        {
                            // The source outline is erased only after its replacement has been
                            // added to the current space.
                            item.Erase();
                        }
                    }
                }
                else
                    Env.Editor.WriteMessage("\n退出");
            }

        }

        /// <summary>
        /// Returns a circle in the XY plane whose radius is the half-width, so its diameter equals
        /// the source box width; ent is not read.
        /// </summary>
        public static Entity CreatCircle(Point3d centerPoint, double radius, Entity ent = null)
        {
            return new Circle(centerPoint, Vector3d.ZAxis, radius);
        }

        /// <summary>
        /// The major semi-axis lies along X with length radius, and the fixed ratio sets the minor
        /// semi-axis as that fraction of it; start angle 0 and end angle 2π make the ellipse
        /// complete. Example: radius 10 gives a major semi-axis of 10 along X and a minor semi-axis
        /// of about 6.30.
        /// </summary>
        public static Entity CreatEllipse(Point3d centerPoint, double radius, Entity ent = null)
        {
            return new Ellipse(centerPoint, Vector3d.ZAxis, new Vector3d(radius, 0, 0), 0.6296296296296297, 0, Math.PI * 2);
        }

        /// <summary>
        /// Builds a closed four-vertex polyline from the top-left corner clockwise, with sides of 2
        /// × radius, so it spans the source width. Example: radius 5 at (0,0) gives (-5,5), (5,5),
        /// (5,-5), (-5,-5).
        /// </summary>
        public static Entity CreatSquare(Point3d centerPoint, double radius, Entity ent = null)
        {
            Polyline polyline = new Polyline();
            polyline.SetDatabaseDefaults();
            polyline.AddVertexAt(0, new Point2d(centerPoint.X - radius, centerPoint.Y + radius), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(centerPoint.X + radius, centerPoint.Y + radius), 0, 0, 0);
            polyline.AddVertexAt(2, new Point2d(centerPoint.X + radius, centerPoint.Y - radius), 0, 0, 0);
            polyline.AddVertexAt(3, new Point2d(centerPoint.X - radius, centerPoint.Y - radius), 0, 0, 0);
            polyline.Closed = true;
            return polyline;
        }

        /// <summary>
        /// The base is 2 × radius wide, matching the source width, and the apex and base sit 0.433
        /// × 2 × radius above and below the centre. Example: radius 10 at (0,0) gives apex (0,8.66)
        /// and base corners (-10,-8.66) and (10,-8.66).
        /// </summary>
        public static Entity CreatTriangle(Point3d centerPoint, double radius, Entity ent=null)
        {
            Polyline polyline = new Polyline();
            polyline.SetDatabaseDefaults();
            polyline.AddVertexAt(0, new Point2d(centerPoint.X, centerPoint.Y + 0.433 * radius * 2), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(centerPoint.X - 0.5 * radius * 2, centerPoint.Y - 0.433 * radius * 2), 0, 0, 0);
            polyline.AddVertexAt(2, new Point2d(centerPoint.X + 0.5 * radius * 2, centerPoint.Y - 0.433 * radius * 2), 0, 0, 0);
            polyline.Closed = true;
            return polyline;
        }

        /// <summary>
        /// Places six vertices every 60° on a circle of the given radius, starting on +X, so the
        /// width across the left and right corners equals 2 × radius. Example: radius 10 at (0,0)
        /// starts at (10,0), then (5,8.66).
        /// </summary>
        public static Entity CreatPolygen(Point3d centerPoint, double radius, Entity ent = null)
        {
            Polyline polyline = new Polyline();
            polyline.SetDatabaseDefaults();
            double angle = 0;
            for (int i = 0; i < 6; i++)
            {
                Point2d point = new Point2d(centerPoint.X + radius * Math.Cos(angle), centerPoint.Y + radius * Math.Sin(angle));
                polyline.AddVertexAt(i, point, 0, 0, 0);
                angle = angle + Math.PI / 3;
            }
            polyline.Closed = true;
            return polyline;
        }

        //克隆样式
        public static Entity CreatCurve(Point3d centerPoint, double radius, Entity ent = null)
        {
            // Requires ent. The copy is translated by the vector from middleP, derived from ent's
            // bounding-box corners, to centerPoint, so its shape and size come from ent and radius
            // is not read.
            IFoxCAD.Cad.BoundingInfo extent = ent.GetBoundingBoxEx();
            Point3d middleP = BaseTool.GetCenterPointBetweenTwoPoint(extent.Min, extent.Max);
            var matrix = Matrix3d.Displacement(middleP.GetVectorTo(centerPoint));
            return ent.GetTransformedCopy(matrix);
        }

        //干扰孔形
        public static Entity CreatCombPolygen(Point3d centerPoint, double radius, Entity ent)
        {
            // Builds the same hexagon as CreatPolygen; ent is accepted but not read.
            Polyline polyline = new Polyline();
            polyline.SetDatabaseDefaults();
            double angle = 0;
            for (int i = 0; i < 6; i++)
            {
                Point2d point = new Point2d(centerPoint.X + radius * Math.Cos(angle), centerPoint.Y + radius * Math.Sin(angle));
                polyline.AddVertexAt(i, point, 0, 0, 0);
                angle = angle + Math.PI / 3;
            }
            polyline.Closed = true;
            return polyline;
        }
    }
}
