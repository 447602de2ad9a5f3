/*
 * Runs the PanelScan editor, the PDF and OCR writers and Localization against real files in a
 * Scratch folder. Each result is read back from disk. The editor test chains crop, flip, rotate,
 * brightness, contrast and save on one CurrentImageHandler, tracing a known pixel through each
 * step. The Localization test edits languages.ini in the base directory and restores the thread's
 * UI culture afterwards.
 */
extern alias PanelScan;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PanelScan::ImageProcessingWPF4;
using PanelScan::PanelScanApp;
using Xunit;

namespace ScanSuite.Tests
{
    public class PanelScanAppTests
    {
        [Fact]
        public void The_editor_crops_turns_flips_adjusts_and_saves_a_real_image()
        {
            using (Scratch scratch = new Scratch())
            {
                // A 64 x 32 picture: gray 100 in columns 0 to 31, gray 200 in columns 32 to 63.
                string source = scratch.TwoTone(Path.Combine(scratch.Root, "page.bmp"), 100, 200, ImageFormat.Bmp);
                string saved = Path.Combine(scratch.Root, "edited.bmp");
                CurrentImageHandler editor = new CurrentImageHandler();

                // As ImageFileHandler.Load does; Load itself names WPF's MessageBox, which Mono lacks.
                editor.CurrentBitmap = new Bitmap(source);
                // The arguments are x, y, width and height. Columns 16 to 47 and rows 0 to 15 are
                // kept, giving 32 x 16 with the tone change in the middle.
                editor.CurrentCropHandler.Crop(16, 0, 32, 16);               // 16 columns of each tone
                editor.CurrentRotationHandler.Flip(RotateFlipType.RotateNoneFlipX);
                // After the horizontal flip, column 0 holds the 200 tone.
                Assert.Equal(200, editor.CurrentBitmap.GetPixel(0, 0).R);
                editor.CurrentRotationHandler.Flip(RotateFlipType.Rotate90FlipNone);
                // A 90-degree turn swaps 32 x 16 to 16 x 32.
                Assert.Equal(new Size(16, 32), editor.CurrentBitmap.Size);
                editor.CurrentBrightnessHandler.SetBrightness(51);
                editor.CurrentBrightnessHandler.SetBrightness(20);           // replaces the 51, adds nothing to it
                // After the turn, pixel (8, 0) comes from flipped column 0, which holds the 200
                // tone. 200 + 20 = 220 shows that only the last brightness was applied to the
                // unadjusted image.
                Assert.Equal(220, editor.CurrentBitmap.GetPixel(8, 0).R);
                // The save below writes the result, and the check after it expects mid-gray.
                editor.CurrentContrastHandler.SetContrast(-100);              // no contrast: all mid-gray
                editor.CurrentFileHandler.Save(saved);

                using (Bitmap result = new Bitmap(saved))
                {
                    Assert.Equal(new Size(16, 32), result.Size);
                    // Every pixel, from either tone, is expected near 127 to 128. The range allows
                    // for rounding.
                    Assert.InRange(result.GetPixel(8, 30).R, 126, 129);
                }

                // Saving over a file whose extension has no branch of its own still writes it.
                string png = Path.Combine(scratch.Root, "edited.png");
                // The existing file holds text rather than an image, and Save must still replace
                // it with a readable PNG.
                File.WriteAllText(png, "older copy");
                editor.CurrentFileHandler.Save(png);
                using (Bitmap result = new Bitmap(png))
                    Assert.Equal(ImageFormat.Png, result.RawFormat);
            }
        }

        [Fact]
        public void PDF_Execute_makes_a_PDF_with_a_page_for_each_image()
        {
            using (Scratch scratch = new Scratch())
            {
                string a = scratch.TwoTone(Path.Combine(scratch.Root, "a.jpg"), 0, 255, ImageFormat.Jpeg);
                string b = scratch.TwoTone(Path.Combine(scratch.Root, "b.bmp"), 0, 255, ImageFormat.Bmp);
                string pdf = Path.Combine(scratch.Root, "out.pdf");

                // The image list is pipe-separated with a trailing pipe. One JPEG and one BMP are
                // expected to give two pages.
                new PDF().PDF_Execute(new StringBuilder(a + "|" + b + "|"), new StringBuilder(pdf));

                string text = File.ReadAllText(pdf, Encoding.ASCII);
                Assert.StartsWith("%PDF-", text);
                // The \b keeps "/Type /Pages", the page tree, from being counted as a page.
                Assert.Equal(2, Regex.Matches(text, @"/Type /Page\b").Count);
                Assert.Contains("/Count 2", text);
            }
        }

        [Fact]
        public void OCR_Execute_writes_the_output_file_in_the_language_given()
        {
            using (Scratch scratch = new Scratch())
            {
                string a = scratch.TwoTone(Path.Combine(scratch.Root, "a.jpg"), 0, 255, ImageFormat.Jpeg);
                string rtf = Path.Combine(scratch.Root, "out.rtf");

                // The same image is listed twice, so the second page is expected to name a.jpg
                // along with the language passed in.
                new OCR().OCR_Execute(new StringBuilder(a + "|" + a + "|"), new StringBuilder(rtf), new StringBuilder("German"));

                string text = File.ReadAllText(rtf);
                Assert.StartsWith("{\\rtf1", text);
                Assert.Contains("Page 2: a.jpg (German)", text);
            }
        }

        [Fact]
        public void Localization_takes_the_culture_from_languages_ini_and_reads_the_string_table()
        {
            // Where Localization looks (the test host's base directory has no closing separator).
            string ini = AppDomain.CurrentDomain.BaseDirectory + "languages.ini";
            // Localization changes the thread's UI culture, so the old one is kept and put back in
            // the finally block. Otherwise it would carry into later tests on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                File.WriteAllText(ini, "[Settings]\nLang=de\n");
                Localization local = new Localization();
                // The two-letter code "de" is expected to become the full culture de-DE, and the
                // string table still answers for strNoPaper.
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("No Paper", local.GetString("strNoPaper"));

                File.WriteAllText(ini, "[Settings]\nLang=DE\n");              // codes are case-sensitive
                new Localization();
                // An unrecognised code such as "DE" is expected to fall back to en-US.
                Assert.Equal("en-US", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                File.Delete(ini);
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
