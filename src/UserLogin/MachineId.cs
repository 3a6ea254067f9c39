/*
 * Reads hardware identifiers through WMI: each getter queries one property of one WMI class and
 * returns its first non-null value, trimmed.
 */
using System.Management;

namespace MELROLOR.UserLogin
{
    public static partial class CheckFun
    {
        //CPU 序列号,取不到时为空
        public static string GetCPUID()
        {
            return ReadWmi("Win32_Processor", "ProcessorId");
        }
        //硬盘序列号,取不到时为空
        public static string GetDiskSerialNumber()
        {
            return ReadWmi("Win32_PhysicalMedia", "SerialNumber");
        }
        private static string ReadWmi(string className, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + className))
                {
                    // With several processors or disks, only the first instance that reports the
                    // property counts.
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        if (mo[property] != null)
                            return mo[property].ToString().Trim();
                    }
                }
                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
