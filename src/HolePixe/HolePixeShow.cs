/*
 * Window that shows a bitmap enlarged to fit the client area while keeping its aspect ratio, with
 * each pixel standing for one hole.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MELROLOR.HolePixe
{
    /// <summary>
    /// 孔阵图片显示窗口,一个像素一个孔,按窗口大小放大
    /// </summary>
    public class HolePixeShow : Form
    {
        private readonly Bitmap pic;

        public HolePixeShow(Bitmap pic)
        {
            this.pic = pic;
            Text = "孔阵图片";
            ClientSize = new Size(400, 400);
            StartPosition = FormStartPosition.CenterScreen;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            //放大时保持每个孔为一个方块
            float scale = Math.Min((float)ClientSize.Width / pic.Width, (float)ClientSize.Height / pic.Height);
            // Nearest-neighbour sampling keeps each pixel a sharp square, and the half-pixel
            // offset stops the edge rows and columns from being drawn at half size.
            e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            // The image is drawn from the top-left corner. Example: a 50 by 100 image in 400 by
            // 400 gives scale 4 and is drawn 200 by 400.
            e.Graphics.DrawImage(pic, 0, 0, pic.Width * scale, pic.Height * scale);
        }
    }
}
