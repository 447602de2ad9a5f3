/*
 * Lets the user pick the program's language: the window reads the Lang key of the Settings section
 * in languages.ini, selects the matching name in the combo box, and writes the chosen code back
 * when OK is pressed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace PanelScanApp
{
    /// <summary>
    /// The program's setting: its language, kept in languages.ini beside the executable, where
    /// Localization reads it at the next start.
    /// </summary>
    public partial class SettingWindow : Window
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// The two arrays are parallel, the code at each index belonging to the name at the same
        /// index, so both must keep the same length and order.
        /// </summary>
        private string[] m_strLangCodes = { "en", "de", "es", "fr", "it", "ja", "ko", "nl", "pt", "ru", "sc", "tc", "tr" };
        private string[] m_strLangNames = { "English", "Deutsch", "Español", "Français", "Italiano", "日本語", "한국어", "Nederlands", "Português", "Русский", "简体中文", "繁體中文", "Türkçe" };
        private string m_strLanguagesIni = AppDomain.CurrentDomain.BaseDirectory + "languages.ini";

        public SettingWindow()
        {
            InitializeComponent();
            Localization local = new Localization();
            Title = local.GetString("strSetting");
            lblLanguage.Content = local.GetString("strLanguage");
            btnOK.Content = local.GetString("strOK");
            btnCancel.Content = local.GetString("strCancel");

            StringBuilder sb = new StringBuilder(255);
            // A missing file or key yields the default "en".
            GetPrivateProfileString("Settings", "Lang", "en", sb, 255, m_strLanguagesIni);
            cmbLanguage.ItemsSource = m_strLangNames;
            // A stored code not in the list makes IndexOf return -1, which Math.Max turns into 0,
            // so an unknown "xx" selects English.
            cmbLanguage.SelectedIndex = Math.Max(0, Array.IndexOf(m_strLangCodes, sb.ToString()));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The combo box is filled from the name array, so its selected index picks the
            // matching code directly.
            WritePrivateProfileString("Settings", "Lang", m_strLangCodes[cmbLanguage.SelectedIndex], m_strLanguagesIni);
            DialogResult = true;
        }
    }
}
