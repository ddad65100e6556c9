using System;
using Microsoft.Win32;

namespace CommonLib
{
    /// <summary>
    /// The current model type names the config.ini section that SystemConfig reads.
    /// </summary>
    public enum MODEL_TYPE
    {
        COMMON = 0,
        MEDIAGATEWAY,
        MG,
        SYSTEM_MANAGER,
    }

    public class CommUtil
    {
        static readonly string m_strRegRoot = @"SOFTWARE\Quavilor\Velnelor\TSM-2100";
        static MODEL_TYPE m_ModelType = MODEL_TYPE.COMMON;

        /// <summary>
        /// strPath is "Key\Name" under the product root: the last part names the value. A found value
        /// sets strValue to its text and returns true; otherwise strValue is "No Value" and false is
        /// returned.
        /// </summary>
        public static bool GetRegValue(string strPath, ref string strValue)
        {
            int nPos = strPath.LastIndexOf('\\');
            RegistryKey key = null;

            try
            {
                key = Registry.LocalMachine.OpenSubKey(m_strRegRoot + "\\" + strPath.Substring(0, nPos), false);
                object obj = (key != null) ? key.GetValue(strPath.Substring(nPos + 1)) : null;

                if (obj != null)
                {
                    strValue = obj.ToString();
                    return true;
                }
            }
            catch
            {
            }
            finally
            {
                if (key != null) { key.Close(); key = null; }
            }

            strValue = "No Value";
            return false;
        }

        public static void SetRegValue(string strPath, string strValue)
        {
            int nPos = strPath.LastIndexOf('\\');

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(m_strRegRoot + "\\" + strPath.Substring(0, nPos)))
            {
                key.SetValue(strPath.Substring(nPos + 1), strValue);
            }
        }

        /// <summary>
        /// 0 when the value is missing or not a number.
        /// </summary>
        public static int GetRegIntValueEx(string strKey, string strName)
        {
            string strValue = "";
            int nValue = 0;

            if (GetRegValue(strKey + "\\" + strName, ref strValue))
                int.TryParse(strValue, out nValue);

            return nValue;
        }

        /// <summary>
        /// CALDAVIO's installed version, "" when it is not registered.
        /// </summary>
        public static string GetVersion()
        {
            string strValue = "";
            return GetRegValue("ServiceManager\\CALDAVIO\\Version", ref strValue) ? strValue : "";
        }

        /// <summary>
        /// The COMMON\DBPath folder, or the current folder when it is not registered.
        /// </summary>
        public static string GetDBPath()
        {
            string strValue = "";
            return GetRegValue("COMMON\\DBPath", ref strValue) ? strValue : Environment.CurrentDirectory;
        }

        public static void SetModelType(MODEL_TYPE type)
        {
            m_ModelType = type;
        }

        internal static MODEL_TYPE GetModelType()
        {
            return m_ModelType;
        }

        /// <summary>
        /// The font named for the language that Language holds now.
        /// </summary>
        public static string GetDefaultFont()
        {
            return Language.GetInstance().GetText("IDS_DEFAULT_FONT");
        }
    }
}
