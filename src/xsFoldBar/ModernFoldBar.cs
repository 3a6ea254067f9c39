/*
 * Fills its parent with a fold bar made of a bold title label above a fixed list of ModernBaseItem
 * entries, coloured from this namespace's ThemePalette.
 */
using System.Windows.Forms;
using System.Drawing;


namespace MELROLOR.xsFoldBar
{
    public class ModernFoldBar : UserControl
    {
        public ModernFoldBar()
        {

            Dock = DockStyle.Fill;
            BackColor = ThemePalette.ItemBackColor;


            Label l = new Label()
            {
                Text = "信手调孔",
                Dock = DockStyle.Top,
                Height = 40,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = ThemePalette.GroupTitleForeColor,
                BackColor = ThemePalette.GroupTitleBackColor,
                Font = new Font("Segoe UI", 10, FontStyle.Bold)
            };

            Controls.Add(new ModernBaseItem("+ 轮廓线条"));
            Controls.Add(new ModernBaseItem("+ 孔径修改"));
            Controls.Add(new ModernBaseItem("+ 特殊排孔"));
            Controls.Add(new ModernBaseItem("- 功能说明 -"));
            Controls.Add(new ModernBaseItem("流水布孔"));
            Controls.Add(new ModernBaseItem("波纹布孔"));
            Controls.Add(new ModernBaseItem("抖动布孔"));
            Controls.Add(new ModernBaseItem("曲线布孔"));
            Controls.Add(new ModernBaseItem("+ 板块处理"));
            Controls.Add(new ModernBaseItem("+ 孔彩图片"));
            Controls.Add(new ModernBaseItem("+ 孔图处理"));
            // The label is added last; WinForms docks the last-added control first, so this
            // Top-docked title sits above the items.
            Controls.Add(l);

        }
    }


}
