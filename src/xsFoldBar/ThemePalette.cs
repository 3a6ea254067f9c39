/*
 * Light colours shared by fold bar controls for item and group backgrounds, hover and selected
 * highlights, text and split lines. The fields are static and not readonly, so reassigning one
 * affects controls built afterwards.
 */
using System.Drawing;

namespace MELROLOR.xsFoldBar
{
    public static class ThemePalette
    {
        public static Color ItemBackColor = Color.FromArgb(245, 245, 245);
        public static Color ItemHoverColor = Color.FromArgb(234, 246, 255);      // 鼠标悬停
        public static Color ItemSelectedColor = Color.FromArgb(220, 239, 255);  // 被选中的背景色（高亮）
        public static Color ItemForeColor = Color.FromArgb(68, 68, 68);

        /// <summary>
        /// Group colours repeat the item values, so titles and items share the same grey and blue.
        /// </summary>
        public static Color GroupTitleBackColor = Color.FromArgb(245, 245, 245);
        public static Color GroupHoverColor = Color.FromArgb(234, 246, 255);     // 鼠标悬停
        public static Color GroupSelectedColor = Color.FromArgb(220, 239, 255);  // 被选中的背景色（高亮）
        public static Color GroupTitleForeColor = Color.FromArgb(51, 51, 51);

        public static Color SplitLineColor = Color.FromArgb(204, 204, 204); // 分割线颜色 #ccc
    }
}
