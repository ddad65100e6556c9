using System;
using System.Collections.Generic;
using System.IO;

namespace CommonLib
{
    /// <summary>
    /// UNKNOWN and MAX_LNG are no language: the callers use them to mean "take the registry's choice".
    /// </summary>
    public enum LANGUAGE_TYPE
    {
        UNKNOWN = 0,
        KOREAN,
        ENGLISH,
        MAX_LNG,
    }

    /// <summary>
    /// Which column of the language data file holds each language, from the file's header line.
    /// </summary>
    public class EX_LANGUAGE_TYPE
    {
        internal static Dictionary<LANGUAGE_TYPE, int> m_dicColumn = new Dictionary<LANGUAGE_TYPE, int>();

        public static void InitLanguageTypes()
        {
            string[] header = File.ReadAllLines(Language.GetDataFilePath())[0].Split('\t');
            LANGUAGE_TYPE type;

            m_dicColumn.Clear();
            for (int i = 1; i < header.Length; i++)
            {
                if (Enum.TryParse(header[i].Trim(), out type))
                    m_dicColumn[type] = i;
            }
        }
    }

    /// <summary>
    /// The texts of every language, from Language.txt beside this library: one line an id, its texts
    /// tab-separated in the columns that EX_LANGUAGE_TYPE names.
    /// </summary>
    public class Language
    {
        private static Language m_Instance = null;
        private Dictionary<string, string[]> m_dicText = new Dictionary<string, string[]>();
        private LANGUAGE_TYPE m_Language = LANGUAGE_TYPE.KOREAN;

        private Language() { }

        public static Language GetInstance()
        {
            if (m_Instance == null)
                m_Instance = new Language();
            return m_Instance;
        }

        internal static string GetDataFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Language).Assembly.Location), "Language.txt");
        }

        public void InitLanguage()
        {
            m_dicText.Clear();
            foreach (string strLine in File.ReadAllLines(GetDataFilePath(), System.Text.Encoding.UTF8))
            {
                string[] cols = strLine.Split('\t');
                if (cols.Length > 1)
                    m_dicText[cols[0]] = cols;
            }
        }

        public void SetLanguage(LANGUAGE_TYPE type)
        {
            m_Language = type;
        }

        /// <summary>
        /// The id itself when the id or the language has no text.
        /// </summary>
        public string GetText(string strID)
        {
            string[] cols;
            int nColumn;

            if (m_dicText.TryGetValue(strID, out cols) && EX_LANGUAGE_TYPE.m_dicColumn.TryGetValue(m_Language, out nColumn) && nColumn < cols.Length)
                return cols[nColumn];
            return strID;
        }
    }
}
