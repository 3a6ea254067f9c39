/*
 * Registers itself with AutoCAD as both extension application and command class. The palette field
 * is static and created lazily, so showMenu builds one palette holding one fold-bar page, and
 * later calls only make it visible again; Terminate hides it only if it was ever made.
 */
using System.Diagnostics;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using MELROLOR.BaseTools;
using MELROLOR.UserLogin;
using MELROLOR.xsFoldBar;

[assembly: ExtensionApplication(typeof(FoldBarApp))]
[assembly: CommandClass(typeof(FoldBarApp))]
namespace MELROLOR.xsFoldBar
{
    //插件入口:加载时检查本地登录并加入菜单
    public class FoldBarApp : IExtensionApplication
    {
        private static PaletteSet palette;

        public void Initialize()
        {
            CheckFun.CheckState();
            CadVersionHandle.addMenu1();
        }

        public void Terminate()
        {
            if (palette != null)
                palette.Visible = false;
        }

        //开启侧边菜单
        [CommandMethod("showMenu")]
        public static void ShowMenu()
        {
            if (palette == null)
            {
                palette = new PaletteSet("侧边菜单");
                palette.Add("菜单", new ModernFoldBar());
            }
            palette.Visible = true;
        }

        //访问官网(登录校验地址所在的站点),交给系统浏览器打开
        [CommandMethod("openUrl")]
        public static void OpenUrl()
        {
            Process.Start("explorer.exe", "https://www.hole-portal.example/");
        }
    }
}
