// Stand-in for the geometric members of AutoCAD's Autodesk.AutoCAD.DatabaseServices.Entity
// (IntersectWith, GeometricExtents, TransformBy, GetTransformedCopy, Explode, GetStretchPoints)
// and the Intersect and SegmentType enums.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }

    public enum SegmentType { Line = 0, Arc = 1, Coincident = 2, Point = 3, Empty = 4 }

    public abstract partial class Entity
    {
        /// <summary>The entity's bounding box in WCS.</summary>
        public virtual Extents3d GeometricExtents => throw new Runtime.Exception(Runtime.ErrorStatus.InvalidExtents);

        public virtual void TransformBy(Matrix3d transform) => throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable);

        public virtual Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = (Entity)Clone();
            copy.TransformBy(transform);
            return copy;
        }

        /// <summary>Adds the simpler entities this one breaks into (new, not in the database).</summary>
        public virtual void Explode(DBObjectCollection entitySet) => throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable);

        public virtual void GetStretchPoints(Point3dCollection stretchPoints) { }

        /// <summary>Adds the points where this entity meets another; the extend modes extend lines
        /// to infinite lines, arcs to full circles and an open polyline's end segments.</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            if (entityPointer == null) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            bool extThis = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth;
            bool extArg = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
            var a = IntersectionPieces(extThis);
            var b = entityPointer.IntersectionPieces(extArg);
            if (a == null || b == null) return;
            var found = new List<V3>();
            Intersections.Find(a, b, found);
            foreach (var p in found) points.Add(p.P);
        }

        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
            => IntersectWith(entityPointer, intersectType, points, IntPtr.Zero, IntPtr.Zero);

        /// <summary>The line, arc and chord pieces used for intersections and extents; null for
        /// entities that take no part in intersections.</summary>
        internal virtual List<Piece> IntersectionPieces(bool extend) => null;
    }
}
