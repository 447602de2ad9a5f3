/*
 * Checks the hot-key program's INI helper and its scan, PDF and Word settings dialogs. Each dialog
 * test finds controls by name, sets them, clicks the named OK button, then reads back the
 * HotKeySetting.ini beside the test host. Because every dialog writes that one shared file,
 * KeepingTheIni copies its text first and writes it back afterwards. EditAndConfirm closes the
 * form before it returns a fresh reader on the file.
 */
extern alias HotKey;
using System;
using System.IO;
using System.Windows.Forms;
using HotKey::HotKeyApp;
using Xunit;

namespace ScanSuite.Tests
{
    /// <summary>
    /// The settings dialogs run under Xvfb; they edit HotKeySetting.ini beside the program, which
    /// each test puts back as it was.
    /// </summary>
    public class HotKeyAppTests
    {
        /// <summary>
        /// The file the dialogs write to. KeepingTheIni expects it to exist already, because it
        /// reads the file before anything else happens.
        /// </summary>
        private static readonly string IniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini");

        [Fact]
        public void IniFile_reads_writes_and_reads_the_number_in_front_of_a_unit()
        {
            using (Scratch scratch = new Scratch())
            {
                // The file does not exist yet, so the first read shows that a missing key comes
                // back as the empty string.
                IniFile ini = new IniFile(Path.Combine(scratch.Root, "new.ini"));

                Assert.Equal("", ini.IniReadValue("ScanSettings", "SavePath"));
                ini.IniWriteValue("ScanSettings", "ScanResolutionString", "200 dpi");
                ini.IniWriteValue("ScanSettings", "SavePath", "C:\\Scans");
                ini.IniWriteValue("scansettings", "savepath", "D:\\Scans");   // names match without case

                // "200 dpi" reads as 200, the number in front of the unit. A key that was never
                // written reads as 0.
                Assert.Equal(200, ini.IniReadValueNum("ScanSettings", "ScanResolutionString"));
                Assert.Equal("D:\\Scans", ini.IniReadValue("ScanSettings", "SavePath"));
                Assert.Equal(0, ini.IniReadValueNum("ScanSettings", "Missing"));
            }
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested containers too and takes the first match. A wrong name throws
            // IndexOutOfRangeException, which fails the test at the lookup.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Showing the form runs its load handlers before the optional check and the edits. The
        /// edits choose scan mode index 2 and resolution index 3, set Deskew and a path, and pick
        /// language index 1 where there is one. The using block disposes the form before the INI is
        /// reopened.
        /// </summary>
        private static IniFile EditAndConfirm(Form form, string okButton, Action<Form> check = null)
        {
            using (form)
            {
                form.Show();
                if (check != null) check(form);
                Find<ComboBox>(form, "comboBox_scanMode").SelectedIndex = 2;
                Find<ComboBox>(form, "comboBox_scanResolution").SelectedIndex = 3;
                Find<CheckBox>(form, "checkBox_Deskew").Checked = true;
                Find<TextBox>(form, "textFilePath").Text = "/tmp/scans";
                // Only some dialogs have a language list. Find would throw on the others, so the
                // name is checked first.
                if (form.Controls.Find("comboBox_Lang", true).Length > 0)
                    Find<ComboBox>(form, "comboBox_Lang").SelectedIndex = 1;
                Find<Button>(form, okButton).PerformClick();
            }
            return new IniFile(IniPath);
        }

        private static void KeepingTheIni(Action test)
        {
            // The saved text goes back in the finally block, so a failed assertion still leaves
            // the file as it was.
            string saved = File.ReadAllText(IniPath);
            try { test(); }
            finally { File.WriteAllText(IniPath, saved); }
        }

        [Fact]
        public void The_scan_settings_dialog_writes_what_its_controls_hold()
        {
            KeepingTheIni(() =>
            {
                IniFile ini = EditAndConfirm(new ScanSetting(), "Btn_ScanSettingOK");

                // The expected values trace the controls set in EditAndConfirm. Mode index 2 is
                // stored as 2, resolution index 3 as "600 dpi", a checked Deskew as 1, and the
                // path as typed.
                Assert.Equal(2, ini.IniReadValueNum("ScanSettings", "ScanMode"));
                Assert.Equal("600 dpi", ini.IniReadValue("ScanSettings", "ScanResolutionString"));
                Assert.Equal(1, ini.IniReadValueNum("ScanSettings", "Deskew"));
                Assert.Equal("/tmp/scans", ini.IniReadValue("ScanSettings", "SavePath"));
            });
        }

        [Fact]
        public void The_PDF_and_Word_dialogs_write_their_own_sections_with_an_OCR_language()
        {
            KeepingTheIni(() =>
            {
                IniFile ini = EditAndConfirm(new PDFSetting(), "Btn_PDFSettingOK");
                Assert.Equal(2, ini.IniReadValueNum("PDFSettings", "ScanMode"));
                // Language index 1 is expected to be stored as "German".
                Assert.Equal("German", ini.IniReadValue("PDFSettings", "OCR_Lang"));
                // The PDF dialog is expected to leave WordSettings alone, so its ScanMode still
                // reads 0 here.
                Assert.Equal(0, ini.IniReadValueNum("WordSettings", "ScanMode"));

                // Word scans always run OCR: the language list stays enabled, also after Default.
                EditAndConfirm(new WordSetting(), "Btn_PDFSettingOK", form =>
                {
                    // The check runs before the edits, so it sees the list as the freshly shown
                    // form has it, and again right after Default is clicked.
                    Assert.True(Find<ComboBox>(form, "comboBox_Lang").Enabled);
                    Find<Button>(form, "Btn_PDFSettingDefault").PerformClick();
                    Assert.True(Find<ComboBox>(form, "comboBox_Lang").Enabled);
                });
                // This reuses the reader opened after the PDF dialog. It is expected to see what
                // the Word dialog wrote afterwards, and the edits applied after Default win.
                Assert.Equal(2, ini.IniReadValueNum("WordSettings", "ScanMode"));
                Assert.Equal("600 dpi", ini.IniReadValue("WordSettings", "ScanResolutionString"));
                Assert.Equal(1, ini.IniReadValueNum("WordSettings", "Deskew"));
                Assert.Equal("German", ini.IniReadValue("WordSettings", "OCR_Lang"));
            });
        }

        [Fact]
        public void A_stored_duplex_source_on_a_simplex_scanner_is_kept_as_the_ADF_simplex_shown()
        {
            KeepingTheIni(() =>
            {
                IniFile ini = new IniFile(IniPath);
                // The scanner is marked as having no duplex feeder, while the stored PDF source is
                // index 2.
                ini.IniWriteValue("ScannerSettings", "ADFDuplex", "0");
                ini.IniWriteValue("PDFSettings", "ScanSource", "2");
                // The form is only constructed and disposed, never shown or confirmed. Even so, it
                // is expected to both show index 1 and write 1 back to the file.
                using (PDFSetting form = new PDFSetting())
                    Assert.Equal(1, Find<ComboBox>(form, "comboBox_scanSource").SelectedIndex);
                Assert.Equal(1, ini.IniReadValueNum("PDFSettings", "ScanSource"));
            });
        }
    }
}
