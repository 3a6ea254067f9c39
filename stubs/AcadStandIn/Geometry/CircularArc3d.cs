// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.CircularArc3d (a circular arc in 3d).
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public partial class CircularArc3d
    {
        /// <summary>The arc runs counter-clockwise about <paramref name="normal"/> from <paramref name="startAngle"/>
        /// to <paramref name="endAngle"/>, both measured from <paramref name="referenceVector"/> (made perpendicular to the normal).</summary>
        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            var n = normal.GetNormal();
            if (n.Length == 0) throw new ArgumentException("Normal has zero length.", nameof(normal));
            var r = referenceVector - n * referenceVector.DotProduct(n);
            if (r.Length == 0) throw new ArgumentException("Reference vector is zero or parallel to the normal.", nameof(referenceVector));
            Center = center;
            Normal = n;
            ReferenceVector = r.GetNormal();
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        /// <summary>The arc from <paramref name="startPoint"/> through <paramref name="point"/> to <paramref name="endPoint"/>.
        /// Its normal makes the arc counter-clockwise; the reference vector points at the start, so StartAngle is 0.</summary>
        public CircularArc3d(Point3d startPoint, Point3d point, Point3d endPoint)
        {
            Vector3d a = startPoint - endPoint, b = point - endPoint;
            var axb = a.CrossProduct(b);
            double d = 2 * axb.DotProduct(axb);
            if (d == 0) throw new ArgumentException("The three points are collinear or coincide.");
            // Circumcentre relative to endPoint: ((|a|²b − |b|²a) × (a × b)) / (2|a × b|²).
            var rel = (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / d;
            Center = endPoint + rel;
            Radius = rel.Length;
            Normal = (point - startPoint).CrossProduct(endPoint - point).GetNormal();
            ReferenceVector = (startPoint - Center).GetNormal();
            StartAngle = 0;
            EndAngle = ReferenceVector.GetAngleTo(endPoint - Center, Normal);
        }

        public Point3d Center { get; }
        public double Radius { get; }
        /// <summary>Unit normal.</summary>
        public Vector3d Normal { get; }
        /// <summary>Unit vector, perpendicular to the normal, from which the angles are measured.</summary>
        public Vector3d ReferenceVector { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }

        public Point3d StartPoint => PointAtAngle(StartAngle);
        public Point3d EndPoint => PointAtAngle(EndAngle);

        private Point3d PointAtAngle(double angle) =>
            Center + (ReferenceVector * Math.Cos(angle) + Normal.CrossProduct(ReferenceVector) * Math.Sin(angle)) * Radius;
    }
}
