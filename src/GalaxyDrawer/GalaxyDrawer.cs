/*
 * The DrawGalaxy command places 4 spiral arms of 500 small circles each around the origin, 2000
 * circles in all. Each arm follows a spiral whose radius grows in step with the angle. Arms are
 * spaced evenly by a starting rotation, and each radius is scaled by a Perlin noise term to break
 * up the regular spacing. All circles are added in one DBTrans, which is committed before the
 * completion message is written.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using System;
using Autodesk.AutoCAD.Colors;
using System.Xml.Linq;
using IFoxCAD.Cad;
using System.Windows.Forms;
using System.Security.Policy;
[assembly: Autodesk.AutoCAD.Runtime.CommandClass(typeof(MELROLOR.GalaxyDrawer.GalaxyDrawer))]
namespace MELROLOR.GalaxyDrawer
{
    public class GalaxyDrawer
    {
        [CommandMethod("DrawGalaxy")]
        public void DrawGalaxy()
        {
            // 参数设定
            Point3d center = new Point3d(0, 0, 0);
            int arms = 4;
            int numPointsPerArm = 500;
            double armOffset = 0.0;          // 起始半径偏移
            double spreadFactor = 2.0;       // 半径展开
            double swirlFactor = 0.1;        // 螺旋角度系数
            double noiseScale = 0.2;         // Perlin噪声比例
            double noiseStrength = 0.4;      // 噪声扰动强度
            double pointRadius = 0.6;        // 每个点的半径（控制密度）

            using (var tr = new DBTrans())
            {
                for (int arm = 0; arm < arms; arm++)
                {
                    // Arms are rotated 2π/arms apart. With 4 arms, arm 1 starts at π/2.
                    double theta0 = (2 * Math.PI / arms) * arm;

                    for (int i = 0; i < numPointsPerArm; i++)
                    {
                        double angle = i * swirlFactor;
                        // With armOffset 0 each arm starts at the centre. At i = 10, angle is 1.0
                        // rad and radius is 2.0 before noise. At i = 499, angle is 49.9 rad and
                        // radius is 99.8.
                        double radius = armOffset + spreadFactor * angle;

                        // 加入 noise 使分布不均匀
                        double noise = Perlin.Noise(radius * noiseScale, angle * noiseScale);
                        // Noise is sampled at scaled radius and angle, so neighbouring samples get
                        // related offsets. noiseStrength sets how far the radius moves from the
                        // plain spiral.
                        radius *= (1 + noiseStrength * noise);

                        double x = center.X + radius * Math.Cos(angle + theta0);
                        double y = center.Y + radius * Math.Sin(angle + theta0);

                        // 创建圆点，代表一个点样本
                        Circle dot = new Circle(
                            new Point3d(x, y, 0),
                            Vector3d.ZAxis,
                            pointRadius
                        );

                        tr.CurrentSpace.AddEntity(dot);
                    }
                }
                // Commit is needed for the added circles to stay in the drawing after the using
                // block disposes the transaction.
                tr.Commit();
                Env.Editor.WriteMessage("\n✨ Galaxy drawing complete!");
            }
        }
    }
}
