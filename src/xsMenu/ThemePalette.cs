/*
 * Dark colour set for the menu, covering group headers, borders, split lines and text, and item
 * backgrounds, hover, selection and text. The class shares its name with xsFoldBar's ThemePalette,
 * so a file using both namespaces must qualify it.
 */
using System.Drawing;

namespace MELROLOR.xsMenu
{
    public static class ThemePalette
    {
        public static Color Background = Color.FromArgb(50, 50, 50);      // 菜单整体背景

        public static Color GroupHeaderBackground = Color.FromArgb(50, 50, 50);   // 分组头背景色
        public static Color GroupHeaderHover = Color.FromArgb(55, 55, 55);        // 鼠标悬浮颜色
        public static Color GroupBorder = Color.LightGray;                   // 分组之间分割线颜色
        public static Color GroupSplitLine = Color.OrangeRed;

        public static Color GroupText = Color.FromArgb(255, 255, 255);      // 分组标题文字颜色

        public static Color ItemBackground = Color.FromArgb(50, 50, 50);          // 子项背景色
        public static Color ItemHoverBackground = Color.FromArgb(55, 55, 55);     // 子项鼠标悬浮颜色
        /// <summary>
        /// The selected colour is the same light blue as xsFoldBar's ItemSelectedColor, unlike the
        /// dark greys used elsewhere in this class.
        /// </summary>
        public static Color ItemSelectedBackground = Color.FromArgb(220, 239, 255); // 子项选中颜色（高亮）
        public static Color ItemText = Color.FromArgb(240, 240, 240);       // 子项文字颜色
        public static Color SplitLine = Color.FromArgb(220, 220, 220);      // 内部分割线颜色

    }
}
