using System.Runtime.InteropServices;
using System.Text;

namespace HotKeyApp
{
    /// <summary>
    /// Reads and writes one INI file through the Windows profile calls.
    /// </summary>
    public class IniFile
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        /// <summary>
        /// The value, or "" when the file or key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, path);
            return temp.ToString();
        }

        /// <summary>
        /// The leading digits of the value ("200 dpi" reads 200), or 0 when missing.
        /// </summary>
        public int IniReadValueNum(string Section, string Key)
        {
            return GetPrivateProfileInt(Section, Key, 0, path);
        }
    }
}
