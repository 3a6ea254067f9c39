using System.Drawing;
using System.Windows.Forms;

namespace MELROLOR.HolePixe
{
    /// <summary>
    /// 孔阵图片显示窗口,一个像素一个孔
    /// </summary>
    public class HolePixeShow : Form
    {
        public HolePixeShow(Bitmap pic)
        {
            Text = "孔阵图片";
            ClientSize = new Size(400, 400);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new PictureBox()
            {
                Image = pic,
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom
            });
        }
    }
}
