/*
 * Window that previews board outlines and holes, scaled so the box from min to max fits the client
 * area. Borders are filled light gray and outlined first, then holes are filled black over them.
 * The paths must use the same coordinates as min and max.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;

namespace MELROLOR.HoleDraw
{
    /// <summary>
    /// 板孔绘制窗口,把包围盒内的边框和孔按窗口大小画出
    /// </summary>
    public class HoleDrawForm : Form
    {
        private readonly Point3d min;
        private readonly Point3d max;
        private readonly List<GraphicsPath> borders;
        private readonly List<GraphicsPath> holes;

        public HoleDrawForm(Point3d min, Point3d max, List<GraphicsPath> borders, List<GraphicsPath> holes)
        {
            this.min = min;
            this.max = max;
            this.borders = borders;
            this.holes = holes;
            Text = "板孔绘制";
            ClientSize = new Size(600, 600);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            DoubleBuffered = true;
            // With ResizeRedraw, every resize triggers a repaint, so the scale follows the window
            // size.
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // One scale serves both axes to keep proportions. Example: a 200 by 100 box in the 600
            // by 600 client gives min(3, 6) = 3.
            float scale = (float)Math.Min(ClientSize.Width / (max.X - min.X), ClientSize.Height / (max.Y - min.Y));
            e.Graphics.ScaleTransform(scale, scale);
            // With the default prepend order, points are shifted by -min before they are scaled,
            // so min lands at the top-left corner.
            e.Graphics.TranslateTransform((float)-min.X, (float)-min.Y);
            // A width of 1/scale gives a line one device pixel wide after scaling.
            Pen pen = new Pen(Color.Black, 1 / scale);
            foreach (GraphicsPath pa in borders)
            {
                e.Graphics.FillPath(Brushes.LightGray, pa);
                e.Graphics.DrawPath(pen, pa);
            }
            foreach (GraphicsPath pa in holes)
            {
                e.Graphics.FillPath(Brushes.Black, pa);
            }
        }
    }
}
