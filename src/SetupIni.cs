/*
 * Reads and writes single keys of an ini file through the Windows kernel32 private profile
 * functions. The file name is resolved against the current working directory on every call, and
 * that directory is recorded in path.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IIoTEnablement
{
    public class SetupIni
    {
        public string path;
               

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        
        public void IniWriteValue(string Section, string Key, string Value, string inipath)
        {
            path = System.IO.Directory.GetCurrentDirectory();
            WritePrivateProfileString(Section, Key, Value, path + "\\" + inipath);
        }

        public string IniReadValue(string Section, string Key, string inipath)
        {
            path = System.IO.Directory.GetCurrentDirectory();
            StringBuilder temp = new StringBuilder(255);
            // A missing key or file yields the empty default, and values longer than the
            // 255-character buffer come back cut short.
            GetPrivateProfileString(Section, Key, "", temp, 255, path + "\\" + inipath);
            return temp.ToString();
        }
    }
}
