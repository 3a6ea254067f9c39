// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry.Tolerance (the equal-point / equal-vector tolerances).
namespace Autodesk.AutoCAD.Geometry
{
    public partial struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }
        public double EqualPoint { get; }

        /// <summary>The tolerance used by ==, != and the overloads without a Tolerance; settable as in AutoCAD.</summary>
        public static Tolerance Global { get; set; } = new Tolerance(1e-10, 1e-10);

        public override string ToString() => $"(EqualPoint={EqualPoint}, EqualVector={EqualVector})";
    }
}
