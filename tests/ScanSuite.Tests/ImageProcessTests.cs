/*
 * Tests the PanelScanApp image pipeline on pages drawn in memory. Page paints a white sheet with
 * black bars standing for lines of text, turned about the image centre, over a chosen background.
 * Each test then checks one step: skew measurement and correction, crop to the page, the
 * single-page feeder pass with its blank test, multi-page TIFF output, the gamma table and 1-bit
 * thresholding. Files go to a Scratch folder or the temp directory.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;
using PanelScanApp;
using Xunit;

namespace ScanSuite.Tests
{
    public class ImageProcessTests
    {
        /// <summary>A white page with lines of "text", turned by fAngle degrees, on a background.</summary>
        private static Bitmap Page(int width, int height, Rectangle page, float fAngle, Color background, bool bText = true)
        {
            // The image is 24-bit RGB, with 200 dpi set as its resolution.
            Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            image.SetResolution(200, 200);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(background);
                // Moving to the centre, rotating, then moving back turns the page about the
                // image's middle; for 600 x 800 that point is (300, 400). In GDI+ a positive angle
                // turns clockwise.
                g.TranslateTransform(width / 2f, height / 2f);
                g.RotateTransform(fAngle);
                g.TranslateTransform(-width / 2f, -height / 2f);
                g.FillRectangle(Brushes.White, page);
                // Bars are 8 px tall every 24 px, 30 px in from each edge. On an 800 px page y
                // runs 30, 54, … 750, giving 31 bars. With bText false the page stays plain white.
                for (int y = page.Top + 30; bText && y < page.Bottom - 30; y += 24)
                    g.FillRectangle(Brushes.Black, page.Left + 30, y, page.Width - 60, 8);
            }
            return image;
        }

        [Fact]
        public void A_skewed_page_comes_back_straight()
        {
            ImageProcess process = new ImageProcess(200, 0);
            Bitmap skewed = Page(600, 800, new Rectangle(0, 0, 600, 800), 4f, Color.White);

            // The measured angle is expected within 0.3 degrees of the 4 drawn.
            Assert.InRange(process.GetSkewAngle7(skewed), 3.7, 4.3);
            Bitmap straight = process.DoSkew(skewed);
            // A separately built default ImageProcess measures the result, so the check does not
            // depend on state left by the first one.
            Assert.InRange(new ImageProcess().GetSkewAngle7(straight), -0.3, 0.3);
        }

        [Fact]
        public void A_page_on_a_dark_background_is_straightened_and_cropped_to_the_page()
        {
            // A 500 x 700 sheet sits at (150, 150) on an 800 x 1000 dark-gray image, turned 3
            // degrees.
            Bitmap scan = Page(800, 1000, new Rectangle(150, 150, 500, 700), 3f, Color.FromArgb(30, 30, 30));

            Bitmap page = new ImageProcess(200, 0).AutoDeskewCropOnFlatbedScan(scan);

            // The ranges allow for a few pixels lost or kept at each edge when the turned page is
            // straightened and cut out.
            Assert.InRange(page.Width, 490, 520);
            Assert.InRange(page.Height, 690, 720);
            // No strip of the background is left along any side.
            foreach (Point p in new[] { new Point(page.Width / 2, 0), new Point(page.Width / 2, page.Height - 1), new Point(0, page.Height / 2), new Point(page.Width - 1, page.Height / 2) })
                Assert.True(page.GetPixel(p.X, p.Y).GetBrightness() > 0.9f, p.ToString());
        }

        [Fact]
        public void One_feeder_page_is_written_processed_and_a_blank_one_is_left_out()
        {
            using (Scratch scratch = new Scratch())
            {
                ImageProcess process = new ImageProcess();
                string written = Path.Combine(scratch.Root, "written.jpg"), blank = Path.Combine(scratch.Root, "blank.jpg");
                // This is the dark-background page, so its processed copy is expected to be
                // cropped to about 500 px wide (checked below).
                Page(800, 1000, new Rectangle(150, 150, 500, 700), 0, Color.FromArgb(30, 30, 30)).Save(written, ImageFormat.Jpeg);
                Page(800, 1000, new Rectangle(0, 0, 800, 1000), 0, Color.White, false).Save(blank, ImageFormat.Jpeg);

                Assert.Equal(0, process.vImageProcessForOneImage(written, written + ".out.jpg", true, false, true));
                // A return of 1 marks the blank page, and no output file is written for it.
                Assert.Equal(1, process.vImageProcessForOneImage(blank, blank + ".out.jpg", true, false, true));

                Assert.False(File.Exists(blank + ".out.jpg"));
                // With neither crop nor deskew only the blank test runs and the page is not rewritten.
                Assert.Equal(0, process.vImageProcessForOneImage(written, written + ".kept.jpg", false, false, true));
                Assert.Equal(1, process.vImageProcessForOneImage(blank, blank + ".kept.jpg", false, false, true));
                Assert.False(File.Exists(written + ".kept.jpg"));
                // The processed copy keeps the JPEG format of its output name.
                using (Bitmap page = new Bitmap(written + ".out.jpg"))
                {
                    Assert.Equal(ImageFormat.Jpeg, page.RawFormat);
                    Assert.InRange(page.Width, 490, 520);
                }
            }
        }

        [Fact]
        public void Blank_and_written_pages_are_told_apart()
        {
            ImageProcess process = new ImageProcess();
            Rectangle whole = new Rectangle(0, 0, 300, 400);

            Assert.True(process.IsBlankPage(Page(300, 400, whole, 0, Color.White, false)));
            // The same white sheet differs only by its black bars, so the bars alone decide the
            // result.
            Assert.False(process.IsBlankPage(Page(300, 400, whole, 0, Color.White)));
        }

        [Fact]
        public void A_multi_page_TIFF_holds_its_pages_and_1_bit_ones_stay_1_bit()
        {
            // A unique name in the temp directory, deleted once the checks have run.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tif");
            ImageProcess process = new ImageProcess();
            Bitmap colour = Page(300, 400, new Rectangle(0, 0, 300, 400), 0, Color.White);

            process.MakeFirstTiffPage(colour, path);
            // The second page is the same drawing thresholded at 128, so it is 1-bit.
            process.AddTiffPage(ImageProcess.ColorConvertTo1Bit(colour, 128), path);
            process.EndTiffImage();
            // A Multi-TIFF scan whose pages were all blank ends with no file open.
            process.EndTiffImage();

            using (Tiff tiff = Tiff.Open(path, "r"))
            {
                Assert.Equal(2, tiff.NumberOfDirectories());
                // Directories are counted from 0, so 1 is the second page. It must keep 1 bit per
                // sample and all 400 rows.
                tiff.SetDirectory(1);
                Assert.Equal(1, tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
                Assert.Equal(400, tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
            }
            File.Delete(path);
        }

        [Fact]
        public void The_gamma_table_follows_contrast_and_brightness()
        {
            ImageProcess process = new ImageProcess();
            uint[] plain = new uint[768], brighter = new uint[768], steeper = new uint[768];

            // Each table holds 768 entries, three runs of 256. With both adjustments 0 and gamma
            // 1.0 the table is the identity, so entry 100 holds 100.
            process.GetGammaTable(ref plain, 0, 0, 1.0);
            process.GetGammaTable(ref brighter, 0, 20, 1.0);
            process.GetGammaTable(ref steeper, 64, 0, 1.0);

            Assert.Equal(100u, plain[100]);
            // A brightness of 20 adds 20 to entry 100, giving 120, and does the same in the second
            // run at 256 + 100.
            Assert.Equal(120u, brighter[100]);
            Assert.Equal(120u, brighter[256 + 100]);
            // A contrast of 64 pulls values below the middle down and pushes values above it up,
            // while 255 stays at 255.
            Assert.True(steeper[64] < 64 && steeper[192] > 192);
            Assert.Equal(255u, steeper[255]);
        }

        [Fact]
        public void One_bit_conversion_thresholds_on_the_green_channel()
        {
            Bitmap image = new Bitmap(16, 8, PixelFormat.Format24bppRgb);
            image.SetResolution(200, 200);
            using (Graphics g = Graphics.FromImage(image))
            {
                // The left half has green 100 under full red and blue; the right half has green
                // 160 with no red or blue.
                g.Clear(Color.FromArgb(255, 100, 255));
                g.FillRectangle(new SolidBrush(Color.FromArgb(0, 160, 0)), 8, 0, 8, 8);
            }

            Bitmap bits = ImageProcess.ColorConvertTo1Bit(image, 130);

            Assert.Equal(PixelFormat.Format1bppIndexed, bits.PixelFormat);
            // At threshold 130 green 100 turns black and green 160 white, whatever the other
            // channels hold, so only green decides.
            Assert.Equal(Color.Black.ToArgb(), bits.GetPixel(2, 2).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bits.GetPixel(12, 2).ToArgb());
        }
    }
}
