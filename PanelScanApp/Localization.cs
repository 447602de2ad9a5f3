/*
 * Picks the thread's culture from the Lang key of languages.ini beside the executable, then serves
 * strings from the assembly's resource table. Each new instance therefore also resets the calling
 * thread's culture and UI culture. GetString looks strings up in whatever UI culture the thread
 * has when it is called.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Reflection;


namespace PanelScanApp
{
    public class Localization
    {
        private ResourceManager rm = null;

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
         string section,
         string key,
         string def,
         StringBuilder retVal,
         int size,
         string filePath);

        public Localization()
        {
            int ret = 0;
            StringBuilder sb = new StringBuilder(255);
            string strAppPath = AppDomain.CurrentDomain.BaseDirectory;
            string strMtwmIni = strAppPath + "languages.ini";

            ret = GetPrivateProfileString("Settings", "Lang", "", sb, 255, strMtwmIni);

            string szLangSupport = sb.ToString();
            // The two arrays are parallel: a match at index i selects lang_id[i], so "sc" at index
            // 10 gives zh-Hans.
            string[] lang_str_Support = { "en", "de", "es", "fr", "it", "ja", "ko", "nl", "pt", "ru", "sc", "tc", "tr" };
            string[] lang_id = { "en-US", "de-DE", "es-ES", "fr-FR", "it-IT", "ja-JP", "ko-KR", "nl-NL", "pt-PT", "ru-RU", "zh-Hans", "zh-Hant", "tr-TR" };

            int i = 0;

            for (i = 0; i < lang_str_Support.Length; i++)
            {
                if (0 == szLangSupport.CompareTo(lang_str_Support[i]))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(lang_id[i]);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang_id[i]);
                    break;
                }
            }

            // The loop's break leaves i below the array length, so i equals the length only when
            // nothing matched, including an empty or missing Lang value; English is then used.
            if (i == lang_str_Support.Length)
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }

            rm = new ResourceManager("PanelScanApp.Properties.Resources", Assembly.GetExecutingAssembly());
        }

        public string GetString(string strForLocalization)
        {
            return rm.GetString(strForLocalization);
        }
    }
}
