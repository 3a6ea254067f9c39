using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.HoleDraw
{
    /// <summary>
    /// 板孔绘制窗口,在包围盒内画出边框和孔
    /// </summary>
    public class HoleDrawForm : Form
    {
        public HoleDrawForm(Point3d min, Point3d max, List<GraphicsPath> borders, List<GraphicsPath> holes)
        {
            Text = "板孔绘制";
            ClientSize = new Size(600, 600);
            StartPosition = FormStartPosition.CenterScreen;
            double w = max.X - min.X;
            double h = max.Y - min.Y;
            float scale = (float)(599 / Math.Max(w, h));
            Bitmap pic = new Bitmap((int)Math.Ceiling(w * scale) + 1, (int)Math.Ceiling(h * scale) + 1);
            using (Graphics g = Graphics.FromImage(pic))
            {
                g.Clear(Color.White);
                g.ScaleTransform(scale, scale);
                g.TranslateTransform((float)-min.X, (float)-min.Y);
                Pen pen = new Pen(Color.Black, 1 / scale);
                foreach (GraphicsPath pa in borders)
                {
                    g.FillPath(Brushes.LightGray, pa);
                    g.DrawPath(pen, pa);
                }
                foreach (GraphicsPath pa in holes)
                {
                    g.FillPath(Brushes.Black, pa);
                }
            }
            Controls.Add(new PictureBox()
            {
                Image = pic,
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom
            });
        }
    }
}
