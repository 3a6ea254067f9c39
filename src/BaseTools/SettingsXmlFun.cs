/*
 * Reads the hole radius limit from Settings.xml in the folder of the running assembly.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace MELROLOR.BaseTools
{
    /// <summary>
    /// 读取插件旁的设置文件
    /// </summary>
    public static class SettingsXmlFun
    {
        /// <summary>
        /// 获得孔半径上限，面积小于以其为半径的圆面积的视为孔，大于的视为边框
        /// </summary>
        public static double getRadiusLimtSize()
        {
            // 设置文件与插件dll在同一目录
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Settings.xml");
            // Expects a RadiusLimtSize element directly under the root. The explicit double
            // conversion throws if that element is missing or is not a number.
            return (double)XDocument.Load(file).Root.Element("RadiusLimtSize");
        }
    }
}
