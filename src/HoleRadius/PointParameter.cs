/*
 * Holds one hole's record: curve id, bounding-box centre, width and height, vertex count and
 * flags; the selection command sets every property except holeState.
 */
namespace MELROLOR.HoleRadius
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
  
    public struct PointParameter
    {
        public int holeState //孔状态,是否满足大小要求
        { get; set; }

        public ObjectId cuId
        { get; set; }

        public Point3d originalCenterPt //中心点
        { get; set; }

        public double[] size
        { get; set; }

        public bool holeExist
        { get; set; }

        public bool holeEdit
        { get; set; }

        public int vertexCount
        { get; set; }
    }
}
