/*
 * Wraps the Windows profile functions GetPrivateProfileString and WritePrivateProfileString for
 * one INI file path, with overloads that take another file name.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace MOSCA_LCM_Web
{
    /// <summary>
    /// INIFile Class
    /// Create an New INI file to store or load data
    /// </summary>
    public class IniFile
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
            // Creates the folder that holds the file, so C:\Data\x.ini creates C:\Data. With no
            // separator (cut is -1) or only a leading one, nothing is created.
            int cut = path.LastIndexOfAny(new[] { '\\', '/' });
            if (cut > 0)
                Directory.CreateDirectory(path.Substring(0, cut));
        }
        public void IniWriteValue(string Section, string Key, string Value)
        {
            IniWriteValue(path, Section, Key, Value);
        }
        public void IniWriteValue(string Filename, string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, Filename);
        }

        public string IniReadValue(string Filename, string Section, string Key)
        {
            // Values are cut to fit the 255-character buffer; a missing section or key yields the
            // default ''.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, Filename);
            return temp.ToString();
        }

        public string IniReadValue(string Section, string Key)
        {
            return IniReadValue(path, Section, Key);
        }
    }
}
