/*
 * Converts a scanned JPEG page to BMP in one of two ways, a straight re-save or gray levels
 * thresholded into a 1-bit image; both hand the written path back through the ref argument.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using PanelScanApp;

namespace ScanUICOM
{
    /// <summary>
    /// Turns a scanned JPEG into the BMP the host takes, written beside it under the same name.
    /// </summary>
    public class ConvertImage
    {
        public void JPGConvertToBMP(string strJPGFileName, ref string strBMPFileName)
        {
            // Only the extension changes, so C:\scan\p1.jpg becomes C:\scan\p1.bmp.
            strBMPFileName = Path.ChangeExtension(strJPGFileName, ".bmp");
            using (Bitmap bitmap = new Bitmap(strJPGFileName))
            {
                bitmap.Save(strBMPFileName, ImageFormat.Bmp);
            }
        }

        /// <summary>
        /// A pixel whose gray level is at least nThreshold becomes white, any other black; the page
        /// keeps its resolution.
        /// </summary>
        public void JPGGrayConvertToBnWBMP(string strJPGFileName, ref string strBMPFileName, int nThreshold)
        {
            strBMPFileName = Path.ChangeExtension(strJPGFileName, ".bmp");
            using (Bitmap source = new Bitmap(strJPGFileName))
            using (Bitmap gray = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
            using (Bitmap bnw = new Bitmap(source.Width, source.Height, PixelFormat.Format1bppIndexed))
            {
                // Drawing the JPEG onto a 32bpp ARGB bitmap gives a known byte layout of blue,
                // green, red and alpha, whatever format the file decoded to.
                using (Graphics g = Graphics.FromImage(gray)) g.DrawImage(source, 0, 0, source.Width, source.Height);
                Rectangle rect = new Rectangle(0, 0, source.Width, source.Height);
                BitmapData src = gray.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                BitmapData dst = bnw.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
                // Rows can carry padding, so both buffers are sized stride times height and
                // indexed by stride rather than width.
                byte[] pixels = new byte[src.Stride * source.Height];
                byte[] bits = new byte[dst.Stride * source.Height];
                Marshal.Copy(src.Scan0, pixels, 0, pixels.Length);
                for (int y = 0; y < source.Height; y++)
                {
                    for (int x = 0; x < source.Width; x++)
                    {
                        int i = y * src.Stride + x * 4;
                        // Weighted luminance from the blue, green and red bytes (0.114, 0.587,
                        // 0.299): white gives 255, while pure red gives 255 * 299 / 1000 = 76,
                        // which turns black at a threshold of 128.
                        int level = (pixels[i] * 114 + pixels[i + 1] * 587 + pixels[i + 2] * 299) / 1000;
                        // The zeroed buffer starts all black and a set bit marks white, the most
                        // significant bit being the leftmost of each eight pixels, so x = 10 sets
                        // 0x20 in byte 1 of the row.
                        if (level >= nThreshold) bits[y * dst.Stride + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                Marshal.Copy(bits, 0, dst.Scan0, bits.Length);
                gray.UnlockBits(src);
                bnw.UnlockBits(dst);
                ImageProcess.KeepResolution(bnw, source);
                bnw.Save(strBMPFileName, ImageFormat.Bmp);
            }
        }
    }
}
