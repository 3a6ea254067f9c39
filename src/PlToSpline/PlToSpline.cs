using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using MELROLOR;
using MELROLOR.StarlitSky;
using IFoxCAD.Cad;
using Autodesk.AutoCAD.Colors;

namespace MELROLOR.PlToSpline
{
    internal class PlToSpline
    {
    }
}
