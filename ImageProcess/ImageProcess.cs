using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;

namespace PanelScanApp
{
    /// <summary>
    /// Image processing shared by the scanning parts: gamma tables, grayscale, 1-bit conversion,
    /// deskew, crop to the page, blank-page detection, resampling and TIFF writing. The analysis
    /// steps (crop, deskew, blank) work on a reduced copy; their results are applied to the
    /// full-size image.
    /// </summary>
    public class ImageProcess
    {
        private int m_nResolution = 200;
        // Set by GetSkewAngle7 and applied by DoSkew, in degrees.
        private double m_dSkewAngle = 0;
        // The open multi-page TIFF between MakeFirstTiffPage and EndTiffImage.
        private Tiff m_MultiTiff = null;

        public ImageProcess()
        {
        }

        public ImageProcess(int nResolution, int nScanMode)
        {
            m_nResolution = nResolution;
        }

        #region Binary Convert

        #region API
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hwnd);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
        [DllImport("gdi32.dll")]
        public static extern int DeleteDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("gdi32.dll")]
        public static extern int BitBlt(
        IntPtr hdcDst,  // target DC
        int xDst,  // x - coord of destination upper - left corner    
        int yDst,  // y - coord of destination upper - left corner    
        int w,  // width of destination rectangle    
        int h,  // height of destination rectangle    
        IntPtr hdcSrc,  // source DC    
        int xSrc,  // x - coordinate of source upper - left corner    
        int ySrc,  // y - coordinate of source upper - left corner    
        int rop // raster operation code
        );
        const int SRCCOPY = 13369376;
        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi,
            uint Usage, out IntPtr bits,
            IntPtr hSection, uint dwOffset);
        const uint BI_RGB = 0;
        const uint DIB_RGB_COLORS = 0;

        /// <summary>
        /// Header followed by a 256-entry colour table, laid out for CreateDIBSection. biSize 40
        /// covers the header fields only.
        /// </summary>
        public struct BITMAPINFO
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] cols;
        }
        #endregion
        /// <summary>
        /// Threshold is 0 - 255, default is 128.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="nThreshold"></param>
        /// <returns></returns>
        public static Bitmap GrayConvertTo1Bit(Bitmap input, int nThreshold)
        {
            // Input must be readable as 8 bpp indexed. Values above nThreshold become palette
            // index 1 in the output, and the rest stay 0.
            Byte[] bitMask = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
            Bitmap output = new Bitmap(input.Width, input.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            output.SetResolution(input.HorizontalResolution, input.VerticalResolution);
            Byte[,] inputData = new Byte[input.Width, input.Height];
            System.Drawing.Imaging.BitmapData inputBmData = input.LockBits(
                new System.Drawing.Rectangle(0, 0, input.Width, input.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            try
            {
                System.IntPtr Scan0 = inputBmData.Scan0;
                // Rows are padded to Stride bytes, so the buffer is stride-long, but only the
                // first Width bytes are pixels.
                Byte[] inputLineData = new Byte[inputBmData.Stride];
                for (int y = 0; y < inputBmData.Height; y++, Scan0 += inputBmData.Stride)
                {
                    System.Runtime.InteropServices.Marshal.Copy(Scan0, inputLineData, 0, inputLineData.Length);
                    for (int x = 0; x < input.Width; x++)
                    {
                        inputData[x, y] = inputLineData[x];
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                input.UnlockBits(inputBmData);
            }
            Debug.WriteLine("GrayConvertTo1Bit outputData width = {0}, height={1}", output.Width, output.Height);
            System.Drawing.Imaging.BitmapData outputBmData = output.LockBits(
                new System.Drawing.Rectangle(0, 0, output.Width, output.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            try
            {
                System.IntPtr Scan0 = outputBmData.Scan0;
                for (int y = 0; y < outputBmData.Height; y++, Scan0 += outputBmData.Stride)
                {
                    // A fresh zeroed row each time, so unset bits stay index 0.
                    Byte[] outputLineData = new Byte[outputBmData.Stride];
                    for (int x = 0; x < input.Width; x++)
                    {
                        // Pixel x goes to byte x / 8 under bitMask[x % 8], most significant bit
                        // first. For example, x = 10 sets 0x20 in byte 1.
                        if (inputData[x, y] > nThreshold)
                            outputLineData[x / 8] |= bitMask[x % 8];
                    }
                    System.Runtime.InteropServices.Marshal.Copy(outputLineData, 0, Scan0, outputBmData.Stride);

                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                output.UnlockBits(outputBmData);
            }
            return output;
        }

        public static Bitmap ColorConvertTo1Bit(Bitmap input, int nThreshold)
        {
            // Same as GrayConvertTo1Bit, but reads 24 bpp input.
            Byte[] bitMask = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
            Bitmap output = new Bitmap(input.Width, input.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            output.SetResolution(input.HorizontalResolution, input.VerticalResolution);
            Byte[,] inputData = new Byte[input.Width, input.Height];
            System.Drawing.Imaging.BitmapData inputBmData = input.LockBits(
                new System.Drawing.Rectangle(0, 0, input.Width, input.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            try
            {
                System.IntPtr Scan0 = inputBmData.Scan0;
                Byte[] inputLineData = new Byte[inputBmData.Stride];
                for (int y = 0; y < inputBmData.Height; y++, Scan0 += inputBmData.Stride)
                {
                    System.Runtime.InteropServices.Marshal.Copy(Scan0, inputLineData, 0, inputLineData.Length);
                    for (int x = 0; x < input.Width; x++)
                    {
                        // 24 bpp rows are stored B, G, R, so offset 1 is green, and green alone
                        // decides the threshold. For example, x = 4 reads byte 13.
                        inputData[x, y] = inputLineData[x * 3 + 1];
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                input.UnlockBits(inputBmData);
            }
            System.Drawing.Imaging.BitmapData outputBmData = output.LockBits(
                new System.Drawing.Rectangle(0, 0, output.Width, output.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            try
            {
                System.IntPtr Scan0 = outputBmData.Scan0;
                for (int y = 0; y < outputBmData.Height; y++, Scan0 += outputBmData.Stride)
                {
                    Byte[] outputLineData = new Byte[outputBmData.Stride];
                    for (int x = 0; x < input.Width; x++)
                    {
                        if (inputData[x, y] > nThreshold)
                            outputLineData[x / 8] |= bitMask[x % 8];
                    }
                    System.Runtime.InteropServices.Marshal.Copy(outputLineData, 0, Scan0, outputBmData.Stride);

                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                output.UnlockBits(outputBmData);
            }
            return output;
        }

        public static Bitmap CopyToBpp(Bitmap b, int bpp)
        {
            // Only 1 or 8 bpp are accepted. A new bitmap is returned and b is left as it is.
            if (bpp != 1 && bpp != 8) throw new System.ArgumentException("1 or 8", "bpp");

            // Plan: built into Windows GDI is the ability to convert
            // bitmaps from one format to another.
            // (1) Convert our Bitmap into a GDI hbitmap
            // (2) Create a GDI monochrome hbitmap
            // (3) Use GDI "bitblt" function to copy from hbitmap into monochrome (as above)
            // (4) Convert the monochrome hbitmap into a Bitmap

            int w = b.Width, h = b.Height;
            IntPtr hbm = b.GetHbitmap(); // this is step (1)
            //
            // Step (2): create the monochrome bitmap.
            // "BITMAPINFO" is an interop-struct which we define below.
            // In GDI terms, it's a BITMAPHEADERINFO followed by an array of two RGBQUADs
            BITMAPINFO bmi = new BITMAPINFO();
            bmi.biSize = 40;  // the size of the BITMAPHEADERINFO struct
            bmi.biWidth = w;
            bmi.biHeight = h;
            bmi.biPlanes = 1;
            bmi.biBitCount = (short)bpp; // ie. 1bpp or 8bpp
            bmi.biCompression = BI_RGB; // ie. the pixels in our RGBQUAD table are stored as RGBs, not palette indexes
            // Width rounded up to a multiple of 8 pixels, times height, in bytes: w = 10 and h = 4
            // give 16 * 4 / 8 = 8.
            bmi.biSizeImage = (uint)((((w + 7) & 0xFFFFFFF8) * h) / 8);
            // dpi to pixels per metre: 200 dpi gives 7874.
            bmi.biXPelsPerMeter = (int)(b.HorizontalResolution * 39.37);
            bmi.biYPelsPerMeter = (int)(b.VerticalResolution * 39.37);
            // 2 palette entries for 1 bpp, 256 for 8 bpp.
            bmi.biClrUsed = (uint)(1 << bpp);
            bmi.biClrImportant = bmi.biClrUsed;
            // Now for the colour table.
            uint ncols = (uint)1 << bpp;
            // The array must hold all 256 slots because the field is marshaled as a fixed
            // 256-entry array; a shorter array fails to marshal.
            bmi.cols = new uint[256];

            // For 1 bpp, index 0 is black and index 1 is white, the same bit sense
            // GrayConvertTo1Bit uses.
            if (bpp == 1) { bmi.cols[0] = MAKERGB(0, 0, 0); bmi.cols[1] = MAKERGB(255, 255, 255); }
            else for (int i = 0; i < (int)ncols; i++) bmi.cols[i] = MAKERGB(i, i, i);
            //
            // For 8bpp bitmaps, we're not actually creating a monochrome bitmap.
            // We're still creating an 8bpp bitmap, but one whose colour table is
            // grayscale rather than the random colours Windows would ordinarily give.

            IntPtr bits0; // not used for our purposes. It returns a pointer to the raw bits that make up the bitmap.
            // DIB_RGB_COLORS tells GDI the colour table holds RGB values. bits0 is not read
            // because BitBlt fills the section.
            IntPtr hbm0 = CreateDIBSection(IntPtr.Zero, ref bmi, DIB_RGB_COLORS, out bits0, IntPtr.Zero, 0); // this is step (2)
            //
            // Step (3): use GDI's BitBlt function to copy from the original bitmap into the monochrome bitmap
            IntPtr sdc = GetDC(IntPtr.Zero);       // First we obtain the DC for the screen

            // Next, create a DC for the original hbitmap
            IntPtr hdc = CreateCompatibleDC(sdc); SelectObject(hdc, hbm);
            // and create a DC for the monochrome hbitmap
            IntPtr hdc0 = CreateCompatibleDC(sdc); SelectObject(hdc0, hbm0);

            // Now we can do the BitBlt:
            BitBlt(hdc0, 0, 0, w, h, hdc, 0, 0, SRCCOPY);

            // Step (4): convert this monochrome hbitmap back into a Bitmap:
            System.Drawing.Bitmap b0 = System.Drawing.Image.FromHbitmap(hbm0);

            // Finally some cleanup.
            DeleteDC(hdc);
            // Both memory DCs, the screen DC and both GDI bitmaps are released before returning
            // b0.
            DeleteDC(hdc0);
            ReleaseDC(IntPtr.Zero, sdc);
            DeleteObject(hbm);
            DeleteObject(hbm0);
            return b0;
        }

        static uint MAKERGB(int r, int g, int b)
        {
            // Packs three bytes into one colour-table entry. For gray entries all three are equal,
            // e.g. (128, 128, 128) gives 0x00808080.
            return ((uint)(b & 255) | (uint)((r & 255) << 8) | (uint)((g & 255) << 16));
        }
        #endregion

        /// <summary>
        /// Three 256-entry tables (red, green, blue) for the scanner's ADF_SetGamma and for
        /// ContrastAndBrightnessAndGamma: the gamma curve first, then contrast (-128 flattens, 0
        /// keeps, 127 doubles) around the middle gray, then brightness added.
        /// </summary>
        public void GetGammaTable(ref UInt32[] nTable, int nContrast, int nBrightness, double dGamma)
        {
            for (int i = 0; i < 256; i++)
            {
                double v = 255.0 * Math.Pow(i / 255.0, 1.0 / dGamma);
                v = (v - 128) * (nContrast + 128) / 128.0 + 128 + nBrightness;
                UInt32 n = (UInt32)Math.Max(0, Math.Min(255, Math.Round(v)));
                nTable[i] = nTable[256 + i] = nTable[512 + i] = n;
            }
        }

        public Bitmap ContrastAndBrightnessAndGamma(Bitmap image, int nContrast, int nBrightness, double dGamma)
        {
            UInt32[] table = new UInt32[768];
            GetGammaTable(ref table, nContrast, nBrightness, dGamma);
            byte[] argb = ReadArgb(image);
            for (int i = 0; i < argb.Length; i += 4)
            {
                argb[i] = (byte)table[512 + argb[i]];
                argb[i + 1] = (byte)table[256 + argb[i + 1]];
                argb[i + 2] = (byte)table[argb[i + 2]];
            }
            return WriteArgb(argb, image);
        }

        public Bitmap Contrast(Bitmap image, int nBrightness, int nContrast)
        {
            return ContrastAndBrightnessAndGamma(image, nContrast, nBrightness, 1.0);
        }

        /// <summary>
        /// A gray copy (each channel set to the pixel's luminance), 24 bits per pixel.
        /// </summary>
        public Bitmap MakeGrayscale(Bitmap original)
        {
            byte[] argb = ReadArgb(original);
            for (int i = 0; i < argb.Length; i += 4)
                argb[i] = argb[i + 1] = argb[i + 2] = (byte)((argb[i + 2] * 299 + argb[i + 1] * 587 + argb[i] * 114) / 1000);
            return WriteArgb(argb, original);
        }

        /// <summary>
        /// The reduced copy the analysis runs on: about 100 dpi, from the image's resolution or,
        /// where it has none, the scan resolution.
        /// </summary>
        public Bitmap CreateSmallImage(Bitmap image)
        {
            double dScale = Math.Min(1.0, 100.0 / Resolution(image));
            return Resample(image, dScale, InterpolationMode.HighQualityBilinear);
        }

        public Bitmap CreateSmallImageForDeskew6(Bitmap image)
        {
            return MakeGrayscale(CreateSmallImage(image));
        }

        /// <summary>
        /// Enlarges an image scanned at a lower resolution to nResolution.
        /// </summary>
        public Bitmap CreateLargeScaleImage(Bitmap image, int nResolution)
        {
            Bitmap large = Resample(image, nResolution / Resolution(image), InterpolationMode.HighQualityBicubic);
            large.SetResolution(nResolution, nResolution);
            return large;
        }

        /// <summary>
        /// Enlarges the file in place; line art (mode 2) keeps hard edges. Returns 0, or 1 when
        /// the image could not be made (the callers report insufficient memory).
        /// </summary>
        public int CreateLargeScaleImage(string strFileName, int nScanMode, int nResolution)
        {
            try
            {
                Bitmap large;
                ImageFormat format;
                using (Bitmap image = new Bitmap(new MemoryStream(File.ReadAllBytes(strFileName))))
                {
                    format = image.RawFormat;
                    InterpolationMode mode = nScanMode == 2 ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
                    large = Resample(image, nResolution / Resolution(image), mode);
                }
                using (large)
                {
                    large.SetResolution(nResolution, nResolution);
                    large.Save(strFileName, format);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                return 1;
            }
        }

        public Bitmap ConvolutionFilterForMean3x3Blur(Bitmap image, double dFactor, int nOffset)
        {
            double[,] mean = { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
            return Convolve(image, mean, null, dFactor, nOffset);
        }

        /// <summary>
        /// Sobel edge strength, per channel or, with bGrayscale, on the luminance.
        /// </summary>
        public Bitmap ConvolutionFilter(Bitmap image, bool bGrayscale)
        {
            double[,] sobelX = { { -1, 0, 1 }, { -2, 0, 2 }, { -1, 0, 1 } };
            double[,] sobelY = { { 1, 2, 1 }, { 0, 0, 0 }, { -1, -2, -1 } };
            return Convolve(bGrayscale ? MakeGrayscale(image) : image, sobelX, sobelY, 1.0, 0);
        }

        /// <summary>
        /// Finds the angle of the page's lines (degrees, clockwise positive) by projecting the
        /// ink along each angle within ±10° and keeping the sharpest row profile; DoSkew then
        /// turns the image back by it. Ink is the bright pixels of an edge image (dark on
        /// average) or the dark pixels of a page.
        /// </summary>
        public double GetSkewAngle7(Bitmap image)
        {
            int w = image.Width, h = image.Height;
            byte[] gray = ReadGray(image);
            long sum = 0;
            foreach (byte g in gray) sum += g;
            bool bBrightInk = sum < 128L * gray.Length;
            System.Collections.Generic.List<Point> ink = new System.Collections.Generic.List<Point>();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (bBrightInk ? gray[y * w + x] > 128 : gray[y * w + x] < 128) ink.Add(new Point(x, y));
            double dBest = 0;
            for (double dStep = 0.5, dFrom = -10, dTo = 10; dStep >= 0.05; dStep /= 5)
            {
                double dBestScore = -1;
                for (double a = dFrom; a <= dTo + 1e-9; a += dStep)
                {
                    double t = Math.Tan(a * Math.PI / 180);
                    int nOffset = (int)Math.Ceiling(w * Math.Abs(t)) + 1;
                    int[] rows = new int[h + 2 * nOffset];
                    foreach (Point p in ink) rows[(int)(p.Y - p.X * t) + nOffset]++;
                    double dScore = 0;
                    foreach (int n in rows) dScore += (double)n * n;
                    if (dScore > dBestScore) { dBestScore = dScore; dBest = a; }
                }
                dFrom = dBest - dStep;
                dTo = dBest + dStep;
            }
            m_dSkewAngle = dBest;
            return dBest;
        }

        /// <summary>
        /// Turns the image back by the angle GetSkewAngle7 found; the corners that come in take
        /// the colour of the top-left pixel, so they match the background.
        /// </summary>
        public Bitmap DoSkew(Bitmap image)
        {
            int w = image.Width, h = image.Height;
            Bitmap output = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            KeepResolution(output, image);
            using (Graphics g = Graphics.FromImage(output))
            {
                g.Clear(image.GetPixel(0, 0));
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                g.TranslateTransform(w / 2f, h / 2f);
                g.RotateTransform((float)-m_dSkewAngle);
                g.TranslateTransform(-w / 2f, -h / 2f);
                g.DrawImage(image, new Rectangle(0, 0, w, h));
            }
            return output;
        }

        /// <summary>
        /// On an edge image, the bounds (bottom and right exclusive) of the pixels whose edge
        /// strength passes nMargin, brought in by the two pixels the callers' 3x3 blur and 3x3
        /// Sobel spread an edge outwards (a side at the image border stays); with none, the whole
        /// image, which the callers take as nothing to crop.
        /// </summary>
        public Bitmap CalculateCropPosColorWithFilter(Bitmap image, int nMargin, ref int nTop, ref int nBottom, ref int nLeft, ref int nRight)
        {
            int w = image.Width, h = image.Height;
            byte[] gray = ReadGray(image);
            nTop = h; nBottom = 0; nLeft = w; nRight = 0;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (gray[y * w + x] > nMargin)
                    {
                        nTop = Math.Min(nTop, y);
                        nBottom = Math.Max(nBottom, y + 1);
                        nLeft = Math.Min(nLeft, x);
                        nRight = Math.Max(nRight, x + 1);
                    }
            const int nSpread = 2;
            if (nTop > 0) nTop += nSpread;
            if (nLeft > 0) nLeft += nSpread;
            if (nBottom < h) nBottom -= nSpread;
            if (nRight < w) nRight -= nSpread;
            if (nBottom <= nTop || nRight <= nLeft)
            {
                nTop = 0; nBottom = h; nLeft = 0; nRight = w;
            }
            return image;
        }

        /// <summary>
        /// Cuts the bounds found on the reduced image out of the full-size one.
        /// </summary>
        public Bitmap CropWhiteSpace(Bitmap small, Bitmap image, int nTop, int nBottom, int nLeft, int nRight)
        {
            double sx = (double)image.Width / small.Width, sy = (double)image.Height / small.Height;
            Rectangle rect = Rectangle.FromLTRB((int)(nLeft * sx), (int)(nTop * sy),
                Math.Min(image.Width, (int)Math.Ceiling(nRight * sx)), Math.Min(image.Height, (int)Math.Ceiling(nBottom * sy)));
            return image.Clone(rect, image.PixelFormat);
        }

        /// <summary>
        /// A page is blank when under 0.2% of its inner part (a 5% border left aside) is ink.
        /// </summary>
        public bool IsBlankPage(Bitmap image)
        {
            int w = image.Width, h = image.Height, nInk = 0, nAll = 0;
            byte[] gray = ReadGray(image);
            for (int y = h / 20; y < h - h / 20; y++)
                for (int x = w / 20; x < w - w / 20; x++, nAll++)
                    if (gray[y * w + x] < 128) nInk++;
            return nInk * 500 < nAll;
        }

        public Bitmap AutoDeskewCropOnFlatbedScan(Bitmap image)
        {
            return Straighten(image, true, true);
        }

        /// <summary>
        /// Processes one scanned page from strSrcFileName into strDstFileName, in the source's
        /// format; with neither crop nor deskew the page is only tested for blank and nothing is
        /// written. Returns 0 for a page kept, 1 for a blank page left out, -1 on failure.
        /// </summary>
        public int vImageProcessForOneImage(string strSrcFileName, string strDstFileName, bool bCrop, bool bDeskew, bool bBlankPageRemoval)
        {
            try
            {
                using (Bitmap image = new Bitmap(new MemoryStream(File.ReadAllBytes(strSrcFileName))))
                using (Bitmap page = bCrop || bDeskew ? Straighten(image, bCrop, bDeskew) : null)
                {
                    if (bBlankPageRemoval)
                        using (Bitmap small = CreateSmallImage(page ?? image))
                            if (IsBlankPage(small)) return 1;
                    if (page != null) page.Save(strDstFileName, image.RawFormat);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                return -1;
            }
        }

        public void MakeOneTiff1bppFile(Bitmap image, string strFileName)
        {
            using (Tiff tiff = Tiff.Open(strFileName, "w"))
            {
                WriteTiffPage(tiff, image);
            }
        }

        public void MakeFirstTiffPage(Bitmap image, string strFileName)
        {
            m_MultiTiff = Tiff.Open(strFileName, "w");
            WriteTiffPage(m_MultiTiff, image);
        }

        /// <summary>
        /// Adds a page to the file MakeFirstTiffPage opened, which stays open until EndTiffImage.
        /// </summary>
        public void AddTiffPage(Bitmap image, string strFileName)
        {
            WriteTiffPage(m_MultiTiff, image);
        }

        /// <summary>
        /// Closes the file MakeFirstTiffPage opened; with no page written there is none to close.
        /// </summary>
        public void EndTiffImage()
        {
            if (m_MultiTiff == null) return;
            m_MultiTiff.Close();
            m_MultiTiff = null;
        }

        private Bitmap Straighten(Bitmap image, bool bCrop, bool bDeskew)
        {
            Bitmap small = ConvolutionFilter(ConvolutionFilterForMean3x3Blur(CreateSmallImageForDeskew6(image), 1.0 / 9, 0), false);
            Bitmap page = image;
            if (bDeskew)
            {
                GetSkewAngle7(small);
                small = DoSkew(small);
                page = DoSkew(page);
            }
            if (!bCrop) return page;
            int nTop = 0, nBottom = 0, nLeft = 0, nRight = 0;
            CalculateCropPosColorWithFilter(small, 100, ref nTop, ref nBottom, ref nLeft, ref nRight);
            return CropWhiteSpace(small, page, nTop, nBottom, nLeft, nRight);
        }

        private static void WriteTiffPage(Tiff tiff, Bitmap image)
        {
            int w = image.Width, h = image.Height;
            bool bBilevel = image.PixelFormat == PixelFormat.Format1bppIndexed;
            tiff.SetField(TiffTag.IMAGEWIDTH, w);
            tiff.SetField(TiffTag.IMAGELENGTH, h);
            tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.ROWSPERSTRIP, h);
            tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
            tiff.SetField(TiffTag.XRESOLUTION, (double)image.HorizontalResolution);
            tiff.SetField(TiffTag.YRESOLUTION, (double)image.VerticalResolution);
            tiff.SetField(TiffTag.BITSPERSAMPLE, bBilevel ? 1 : 8);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, bBilevel ? 1 : 3);
            tiff.SetField(TiffTag.COMPRESSION, bBilevel ? Compression.CCITTFAX4 : Compression.LZW);
            if (bBilevel)
            {
                bool bZeroIsWhite = image.Palette.Entries[0].GetBrightness() > 0.5f;
                tiff.SetField(TiffTag.PHOTOMETRIC, bZeroIsWhite ? Photometric.MINISWHITE : Photometric.MINISBLACK);
                BitmapData data = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);
                byte[] row = new byte[(w + 7) / 8];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    tiff.WriteScanline(row, y);
                }
                image.UnlockBits(data);
            }
            else
            {
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                byte[] argb = ReadArgb(image);
                byte[] row = new byte[w * 3];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int i = (y * w + x) * 4;
                        row[x * 3] = argb[i + 2];
                        row[x * 3 + 1] = argb[i + 1];
                        row[x * 3 + 2] = argb[i];
                    }
                    tiff.WriteScanline(row, y);
                }
            }
            tiff.WriteDirectory();
        }

        private double Resolution(Bitmap image)
        {
            return image.HorizontalResolution > 1 ? image.HorizontalResolution : m_nResolution;
        }

        public static void KeepResolution(Bitmap output, Bitmap source)
        {
            if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
                output.SetResolution(source.HorizontalResolution, source.VerticalResolution);
        }

        private Bitmap Resample(Bitmap image, double dScale, InterpolationMode mode)
        {
            Bitmap output = new Bitmap(Math.Max(1, (int)(image.Width * dScale)), Math.Max(1, (int)(image.Height * dScale)), PixelFormat.Format24bppRgb);
            output.SetResolution((float)(Resolution(image) * dScale), (float)(Resolution(image) * dScale));
            using (Graphics g = Graphics.FromImage(output))
            {
                g.InterpolationMode = mode;
                g.DrawImage(image, new Rectangle(0, 0, output.Width, output.Height));
            }
            return output;
        }

        /// <summary>
        /// The pixels as B, G, R, A bytes, row after row, whatever the image's pixel format.
        /// </summary>
        private static byte[] ReadArgb(Bitmap image)
        {
            int w = image.Width, h = image.Height;
            byte[] argb = new byte[w * h * 4];
            using (Bitmap copy = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(copy)) g.DrawImage(image, new Rectangle(0, 0, w, h));
                BitmapData data = copy.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++) Marshal.Copy(data.Scan0 + y * data.Stride, argb, y * w * 4, w * 4);
                copy.UnlockBits(data);
            }
            return argb;
        }

        private static byte[] ReadGray(Bitmap image)
        {
            byte[] argb = ReadArgb(image);
            byte[] gray = new byte[argb.Length / 4];
            for (int i = 0; i < gray.Length; i++)
                gray[i] = (byte)((argb[i * 4 + 2] * 299 + argb[i * 4 + 1] * 587 + argb[i * 4] * 114) / 1000);
            return gray;
        }

        /// <summary>
        /// A 24-bit image of the source's size and resolution from B, G, R, A bytes.
        /// </summary>
        private static Bitmap WriteArgb(byte[] argb, Bitmap like)
        {
            int w = like.Width, h = like.Height;
            Bitmap output = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            KeepResolution(output, like);
            BitmapData data = output.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[w * 3];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < 3; c++) row[x * 3 + c] = argb[(y * w + x) * 4 + c];
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            output.UnlockBits(data);
            return output;
        }

        /// <summary>
        /// Applies a 3x3 kernel to each colour channel, or with a second kernel the magnitude of
        /// the two (edge strength); pixels past the border repeat the border.
        /// </summary>
        private static Bitmap Convolve(Bitmap image, double[,] kernelX, double[,] kernelY, double dFactor, int nOffset)
        {
            int w = image.Width, h = image.Height;
            byte[] src = ReadArgb(image), dst = new byte[src.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        double gx = 0, gy = 0;
                        for (int ky = -1; ky <= 1; ky++)
                            for (int kx = -1; kx <= 1; kx++)
                            {
                                int v = src[(Math.Min(h - 1, Math.Max(0, y + ky)) * w + Math.Min(w - 1, Math.Max(0, x + kx))) * 4 + c];
                                gx += v * kernelX[ky + 1, kx + 1];
                                if (kernelY != null) gy += v * kernelY[ky + 1, kx + 1];
                            }
                        double d = (kernelY == null ? gx : Math.Sqrt(gx * gx + gy * gy)) * dFactor + nOffset;
                        dst[(y * w + x) * 4 + c] = (byte)Math.Max(0, Math.Min(255, d));
                    }
            return WriteArgb(dst, image);
        }
    }
}
