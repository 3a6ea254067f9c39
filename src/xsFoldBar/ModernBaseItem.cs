/*
 * A label styled as a fold-bar row: docked to the top, 32 pixels high, text indented 16 pixels and
 * centred vertically, colours taken from ThemePalette.
 */
using System.Windows.Forms;
using System.Drawing;

namespace MELROLOR.xsFoldBar
{
    //折叠栏中的一项
    public class ModernBaseItem : Label
    {
        public ModernBaseItem(string text)
        {
            Text = text;
            Dock = DockStyle.Top;
            Height = 32;
            Padding = new Padding(16, 0, 0, 0);
            TextAlign = ContentAlignment.MiddleLeft;
            ForeColor = ThemePalette.ItemForeColor;
            BackColor = ThemePalette.ItemBackColor;
            Font = new Font("Segoe UI", 9);
        }
    }
}
