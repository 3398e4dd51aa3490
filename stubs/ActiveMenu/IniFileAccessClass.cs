//*****************************************************************
// Part of the ActiveMenu stand-in: reads an ini file
// ([section], key=value, and comment lines starting with ; or #).
//*****************************************************************
using System;
using System.Collections.Generic;
using System.IO;

namespace ActiveMenu
{
    public class IniFileAccessClass
    {
        public string Filename = "";
        public bool Enable = false;							// true once a file was read

        private Dictionary<string, Dictionary<string, string>> m_sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        //******************************************
        // Reads the file.
        //-
        public void Read()
        {
            m_sections.Clear();
            Enable = File.Exists(Filename);
            if (Enable == false)
            {
                return;
            }

            Dictionary<string, string> section = null;
            foreach (string strRaw in File.ReadAllLines(Filename))
            {
                string strLine = strRaw.Trim();
                if (strLine.Length == 0 || strLine[0] == ';' || strLine[0] == '#')
                {
                    continue;
                }
                if (strLine[0] == '[' && strLine.EndsWith("]"))
                {
                    string strName = strLine.Substring(1, strLine.Length - 2).Trim();
                    if (m_sections.TryGetValue(strName, out section) == false)
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        m_sections.Add(strName, section);
                    }
                    continue;
                }
                int nEqual = strLine.IndexOf('=');
                if (section != null && nEqual > 0)
                {
                    section[strLine.Substring(0, nEqual).Trim()] = strLine.Substring(nEqual + 1).Trim();
                }
            }
        }

        //******************************************
        // The value, or an empty string for a missing section or key.
        //-
        public string GetString(string strSection, string strKey)
        {
            Dictionary<string, string> section;
            string strValue;
            if (m_sections.TryGetValue(strSection, out section) && section.TryGetValue(strKey, out strValue))
            {
                return strValue;
            }
            return "";
        }

        //******************************************
        // The number, or nDefault when the key is missing or not a number.
        //-
        public int GetInt(string strSection, string strKey, int nDefault)
        {
            int nValue;
            if (int.TryParse(GetString(strSection, strKey), out nValue))
            {
                return nValue;
            }
            return nDefault;
        }
    }
}
