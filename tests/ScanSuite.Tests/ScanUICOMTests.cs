/*
 * Tests ScanUICOM's scanner interface, feeder scanning and image conversion. Scratch points local
 * application data at an empty folder, so the Document Scanner and ADFScanner folders start empty.
 * The Scan helper sets the sheet count through ADFSPI_SHEETS, and Scratch clears it again. It
 * records each callback's status, mode and threshold in order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ScanUICOM;
using Xunit;

namespace ScanSuite.Tests
{
    public class ScanUICOMTests
    {
        [Fact]
        public void Initialize_and_ConnectScanner_read_the_ini_beside_the_dll()
        {
            using (Scratch scratch = new Scratch())
            {
                ScanInterface scanner = new ScanInterface();
                // Initialize runs before ConnectScanner, in that order.
                scanner.Initialize();
                // Both start true, so reading false afterwards shows that ConnectScanner set them.
                bool adfOnly = true, simplexOnly = true;

                Assert.True(scanner.ConnectScanner(ref adfOnly, ref simplexOnly));
                Assert.False(adfOnly);      // ADFOnly=FALSE
                Assert.False(simplexOnly);  // ADFDuplex=TRUE
                // Connecting is expected to leave MSTC0000.jpg in the redirected Document Scanner
                // folder.
                Assert.True(File.Exists(Path.Combine(scratch.LocalData("Document Scanner"), "MSTC0000.jpg")));
                scanner.CloseUI();  // no ScanUI was found: nothing to close, and no exception
            }
        }

        private static List<int[]> Scan(int sheets, ushort pixelType)
        {
            // The feeder offers this many sheets. The value is an environment variable, so it
            // holds until Scratch.Dispose clears it.
            System.Environment.SetEnvironmentVariable("ADFSPI_SHEETS", sheets.ToString());
            List<int[]> calls = new List<int[]>();
            CSpiScan scan = new CSpiScan();
            CSpiScan.ScanParameter parameter = new CSpiScan.ScanParameter();
            parameter.IsFeeder = 1;
            parameter.PixelType = pixelType;
            parameter.Resolution = 100;
            parameter.Brightness = 200;     // the scanner's 20: black and white cuts at 108
            parameter.UnitType = 1;         // a 10 x 15 cm frame
            parameter.RightFramesWhole = 10;
            parameter.BottomFramesWhole = 15;
            scan.SetParameter(parameter);
            // Each callback adds one status, mode, threshold triple to the list, in call order.
            scan.CallbackAfterScan((status, mode, threshold) => calls.Add(new[] { status, mode, threshold }));
            // The list is returned right after this call, so the tests expect every callback to
            // have run by the time NoUIScan returns.
            scan.NoUIScan(true);
            return calls;
        }

        [Fact]
        public void NoUIScan_leaves_each_sheet_in_ADFScanner_and_reports_1_then_0()
        {
            using (Scratch scratch = new Scratch())
            {
                // An old BMP is left in the folder beforehand, and it is expected to be gone after
                // the scan.
                scratch.TwoTone(Path.Combine(scratch.LocalData("ADFScanner"), "old_0001.bmp"), 0, 255, ImageFormat.Bmp);
                List<int[]> calls = Scan(2, 0);

                // Two sheets give status 1 for the first and 0 for the last. Each carries mode 0
                // (the pixel type) and threshold 108.
                Assert.Equal(new[] { new[] { 1, 0, 108 }, new[] { 0, 0, 108 } }, calls);
                Assert.Empty(Directory.GetFiles(scratch.LocalData("ADFScanner"), "*.bmp"));
                string[] pages = Directory.GetFiles(scratch.LocalData("ADFScanner"), "*.jpg");
                Assert.Equal(2, pages.Length);
                // 10 cm at 100 dpi is 393.7 px, which truncates to 393 and rounds down to the
                // multiple of 8, 392.
                using (Bitmap page = new Bitmap(pages[0])) Assert.Equal(392, page.Width); // 10 cm at 100 dpi, down to a multiple of 8
            }
        }

        [Fact]
        public void NoUIScan_with_an_empty_feeder_reports_no_paper()
        {
            using (new Scratch())
            {
                // With no sheets, a single callback reports status 3, with the requested pixel
                // type 2 as mode.
                Assert.Equal(new[] { new[] { 3, 2, 108 } }, Scan(0, 2));
            }
        }

        [Fact]
        public void CheckScannedFile_hands_out_a_waiting_page()
        {
            using (Scratch scratch = new Scratch())
            {
                string page = scratch.TwoTone(Path.Combine(scratch.LocalData("ADFScanner"), "page_0001.jpg"), 0, 255, ImageFormat.Jpeg);
                string handed = null;

                // With one JPEG waiting in ADFScanner, the call is expected to return true and
                // hand back that page's full path.
                Assert.True(new ScanInterface().CheckScannedFile(ref handed));
                Assert.Equal(page, handed);
            }
        }

        [Fact]
        public void ConvertImage_makes_a_colour_BMP_and_a_black_and_white_one_at_the_threshold()
        {
            using (Scratch scratch = new Scratch())
            {
                // Gray 100 in the left half and 160 in the right, as a JPEG.
                string jpg = scratch.TwoTone(Path.Combine(scratch.Root, "gray.jpg"), 100, 160, ImageFormat.Jpeg);
                string bmp = null;

                // The output path is expected beside the JPEG with a .bmp extension, keeping the
                // 64 px width.
                new ConvertImage().JPGConvertToBMP(jpg, ref bmp);
                using (Bitmap colour = new Bitmap(bmp))
                {
                    Assert.Equal(Path.Combine(scratch.Root, "gray.bmp"), bmp);
                    Assert.Equal(64, colour.Width);
                }

                // At threshold 130 the 100 half is expected black at (8, 8) and the 160 half white
                // at (56, 8), in a 1-bit BMP whose path comes back in bmp.
                new ConvertImage().JPGGrayConvertToBnWBMP(jpg, ref bmp, 130);
                using (Bitmap bnw = new Bitmap(bmp))
                {
                    Assert.Equal(PixelFormat.Format1bppIndexed, bnw.PixelFormat);
                    Assert.Equal(Color.Black.ToArgb(), bnw.GetPixel(8, 8).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bnw.GetPixel(56, 8).ToArgb());
                }
            }
        }
    }
}
