using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace NorsaFen
{
    public class IniFile
    {
        public string path;

        /// <summary>
        ///     Set the INI file used to store or load data and create its directory
        /// </summary>
        public IniFile(string INIPath)
        {
            path = INIPath;
            string dir = path.Substring(0, path.LastIndexOf("\\"));
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        ///     Write Data to the INI File
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            IniWriteValue(path, Section, Key, Value);
        }

        /// <summary>
        ///     Write Data to the INI File
        /// </summary>
        public void IniWriteValue(string Filename, string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, Filename);
        }

        /// <summary>
        ///     Read Data Value From the Ini File
        /// </summary>
        public string IniReadValue(string Filename, string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, Filename);
            return temp.ToString();
        }

        /// <summary>
        ///     Read Data Value From the Ini File
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            return IniReadValue(path, Section, Key);
        }

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);
    }
}
