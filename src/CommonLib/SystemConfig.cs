using System;
using System.IO;

namespace CommonLib
{
    /// <summary>
    /// Reads config.ini in the MediaGateway\Path folder, from the section named by the current
    /// model type.
    /// </summary>
    public class SystemConfig
    {
        /// <summary>
        /// The key's value in section [current model type], or strDefault when the file, the section
        /// or the key is missing.
        /// </summary>
        public static string GetValue(string strKey, string strDefault)
        {
            string strPath = "";
            if (CommUtil.GetRegValue("MediaGateway\\Path", ref strPath) == false)
                return strDefault;

            string strSection = "[" + CommUtil.GetModelType().ToString() + "]";
            bool bInSection = false;

            try
            {
                foreach (string strRaw in File.ReadAllLines(Path.Combine(strPath, "config.ini")))
                {
                    string strLine = strRaw.Trim();
                    int nPos = strLine.IndexOf('=');

                    if (strLine.StartsWith("["))
                        bInSection = strLine.Equals(strSection, StringComparison.OrdinalIgnoreCase);
                    else if (bInSection && nPos > 0 && strLine.Substring(0, nPos).Trim() == strKey)
                        return strLine.Substring(nPos + 1).Trim();
                }
            }
            catch
            {
            }

            return strDefault;
        }
    }

    public class INI_VALUE
    {
        public static bool SHOW_MULTICAST_INSERT_CONTROL = false;

        /// <summary>
        /// Reads the switches from config.ini under the current model type; "1" or "true" turns one on.
        /// </summary>
        public static void ReadIniConfig()
        {
            string strValue = SystemConfig.GetValue("SHOW_MULTICAST_INSERT_CONTROL", "0");
            SHOW_MULTICAST_INSERT_CONTROL = (strValue == "1" || strValue.Equals("true", StringComparison.OrdinalIgnoreCase));
        }
    }
}
