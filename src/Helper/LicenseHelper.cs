/*
 * Builds a machine-bound key from WMI data. The licensed Windows product entries and the processor
 * id are concatenated, encrypted through DESHelper and stripped of some characters. The WMI
 * classes it queries exist only on Windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Management; 

namespace Cloud.Public
{
    /// <summary>
    /// 验证扩展
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// 获取win序列号
        /// </summary>
        public static string GetWindowsID()
        {
            // Only products with a partial product key are returned, and each adds its
            // ApplicationID and OfflineInstallationId as two labelled lines.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ID, ApplicationId, PartialProductKey, \r\nLicenseIsAddon, Description, Name, \r\nOfflineInstallationId FROM SoftwareLicensingProduct where PartialProductKey <> null"))
            {
                ManagementObjectCollection collection = searcher.Get();
                StringBuilder strb = new StringBuilder();
                foreach (ManagementObject wmi in collection)
                {
                    strb.AppendLine("ApplicationID:" + Convert.ToString(wmi.GetPropertyValue("ApplicationID")));
                    strb.AppendLine("OfflineInstallationId:" + Convert.ToString(wmi.GetPropertyValue("OfflineInstallationId")));
                }
                return strb.ToString();
            }
        }
        /// <summary> 
        /// 获取CPU的序列号 
        /// </summary> 
        /// <returns>CPU序列号</returns> 
        public static string GetCpuID()
        {
            string strCpuID = " ";
            using (ManagementClass mc = new ManagementClass("Win32_Processor"))
            {
                ManagementObjectCollection moc = mc.GetInstances();
                //获取CPU序列号  
                foreach (ManagementObject mo in moc)
                {
                    // With several processor instances only the last ProcessorId is kept, and with
                    // none the result stays a single space.
                    strCpuID = mo.Properties["ProcessorId"].Value.ToString();
                    mo.Dispose();
                }
            }
            return strCpuID.ToString();
        }
        /// <summary>
        /// 获取key
        /// </summary>
        public static string GetKey()
        {
            // The encrypted text is upper-cased and has _, = and / removed, so the key changes if
            // any of the WMI values change.
            return DESHelper.Encrypt(GetWindowsID() + GetCpuID()).ToUpper().Replace("_", "").Replace("=", "").Replace("/", "");
        }
    }
}
