/*
 * Works out crop rectangles for a prescan preview shown in a display control. The constructor fits
 * the original image into the control by orientation and converts each fixed paper size to that
 * display scale; ToCrop returns one of those sizes by name, capped at the cardboard size.
 * PrescanAutoCrop reads the preview file and walks inward from each edge until ten adjacent rows
 * or columns each hold about 5% or more non-background pixels. It uses the background color and
 * threshold from PrescanAutoCrop_SetBGInfo and the file from PrescanAutoCrop_SetPreviewFile, so
 * both should be set first.
 */
using System;

namespace WpfPanel3
{
    class CScanSize
    {
        // Predefined Paper Size (Width, Height) in Pixel@96DPI
        private int A3_W = 1169;
        private int A3_H = 1652;
        private int A4_W = 826;
        private int A4_H = 1169;
        private int A5_W = 582;
        private int A5_H = 826;
        private int B5_W = 693;
        private int B5_H = 984;
        private int LETTER_W = 850;
        private int LETTER_H = 1100;
        private int NAMECARD_W = 216;
        private int NAMECARD_H = 354;
        private int CARDBOARD_W = 850;
        private int CARDBOARD_H = 1184;
        /// <summary>
        /// Paper sizes scaled to display-image pixels by the constructor; the arithmetic is
        /// integer, so each value is a whole number stored as a double.
        /// </summary>
        private double m_dbA3DisplayW;
        private double m_dbA3DisplayH;
        private double m_dbA4DisplayW;
        private double m_dbA4DisplayH;
        private double m_dbA5DisplayW;
        private double m_dbA5DisplayH;
        private double m_dbB5DisplayW;
        private double m_dbB5DisplayH;
        private double m_dbLetterDisplayW;
        private double m_dbLetterDisplayH;
        private double m_dbNameCardDisplayW;
        private double m_dbNameCardDisplayH;
        private double m_dbCardBoardDisplayW;
        private double m_dbCardBoardDisplayH;

        // Original Image Size & Resolution
        private int m_nOriginalImageDPI;
        private int m_nOriginalImageW;
        private int m_nOriginalImageH;
        // Display Canvas Size
        private int m_nDisplayControlW;
        private int m_nDisplayControlH;
        /// <summary>
        /// Size of the original image after fitting it into the control, keeping its aspect ratio
        /// up to integer truncation.
        /// </summary>
        private int m_nDisplayImageW;
        private int m_nDisplayImageH;

        // Color to be removed by "Auto Crop"
        private byte m_nBgR;
        private byte m_nBgG;
        private byte m_nBgB;
        /// <summary>
        /// Radius of the RGB sphere around the background color within which IsBgColor24 treats a
        /// pixel as background.
        /// </summary>
        private float m_fColorThreshold;
        private float m_fGrayThreshold;

        // Prescan Preview Image File Name
        private string m_strPreviewFile;

        public CScanSize(int nOriginalImageDPI, int nOriginalImageW, int nOriginalImageH,
                        int nDisplayControlW, int nDisplayControlH)
        {
            // Original Image Size & Resolution
            m_nOriginalImageDPI = nOriginalImageDPI;
            m_nOriginalImageW = nOriginalImageW;
            m_nOriginalImageH = nOriginalImageH;
            // Display Canvas Size
            m_nDisplayControlW = nDisplayControlW;
            m_nDisplayControlH = nDisplayControlH;
            // Only orientation picks the fit: a portrait image fills the control height and any
            // other image fills the width, without checking that the other side fits; a square
            // image takes the landscape branch.
            if (nOriginalImageW < nOriginalImageH) // Portrait Document
            {
                // Example: a 1000×2000 original in a 400×600 control gives 1000·600/2000 = 300 by
                // 600.
                m_nDisplayImageW = nOriginalImageW * nDisplayControlH / nOriginalImageH;
                m_nDisplayImageH = nDisplayControlH;
            }
            else  // Landscape Document
            {
                m_nDisplayImageW = nDisplayControlW;
                m_nDisplayImageH = nOriginalImageH * nDisplayControlW / nOriginalImageW;
            }

            // Convert Papersize to Display Image Size. (98/98 ==> WPF Display 96/96)
            m_dbA3DisplayW = m_nDisplayImageW * A3_W / m_nOriginalImageW;
            m_dbA3DisplayH = m_nDisplayImageH * A3_H / m_nOriginalImageH;
            m_dbA4DisplayW = m_nDisplayImageW * A4_W / m_nOriginalImageW;
            m_dbA4DisplayH = m_nDisplayImageH * A4_H / m_nOriginalImageH;
            m_dbA5DisplayW = m_nDisplayImageW * A5_W / m_nOriginalImageW;
            m_dbA5DisplayH = m_nDisplayImageH * A5_H / m_nOriginalImageH;
            m_dbB5DisplayW = m_nDisplayImageW * B5_W / m_nOriginalImageW;
            m_dbB5DisplayH = m_nDisplayImageH * B5_H / m_nOriginalImageH;
            m_dbLetterDisplayW = m_nDisplayImageW * LETTER_W / m_nOriginalImageW;
            m_dbLetterDisplayH = m_nDisplayImageH * LETTER_H / m_nOriginalImageH;
            m_dbNameCardDisplayW = m_nDisplayImageW * NAMECARD_W / m_nOriginalImageW;
            m_dbNameCardDisplayH = m_nDisplayImageH * NAMECARD_H / m_nOriginalImageH;
            m_dbCardBoardDisplayW = m_nDisplayImageW * CARDBOARD_W / m_nOriginalImageW;
            m_dbCardBoardDisplayH = m_nDisplayImageH * CARDBOARD_H / m_nOriginalImageH;
        }

        /// <summary>
        /// Stores the background color and color threshold that IsBgColor24 reads during
        /// PrescanAutoCrop.
        /// </summary>
        public void PrescanAutoCrop_SetBGInfo(byte R, byte G, byte B, float fColorThreshold, float fGrayThreshold)
        {
            m_nBgR = R;
            m_nBgG = G;
            m_nBgB = B;
            m_fColorThreshold = fColorThreshold;
            m_fGrayThreshold = fGrayThreshold;
        }

        public void PrescanAutoCrop_SetPreviewFile(string strPreviewFile)
        {
            m_strPreviewFile = strPreviewFile;
        }

        /// <summary>
        /// Returns the detected paper area in preview-image pixel coordinates, an empty rect at the
        /// origin when no top or right edge is found, or the display-scaled A4 size when no preview
        /// UI exists.
        /// </summary>
        public System.Windows.Rect PrescanAutoCrop()
        {
              string strPreviewFile = m_strPreviewFile;

              // With no preview UI the file is not read at all and the A4 size in display units is
              // returned.
              if (WpfPanel3.Prescan.previewUI is null)
              {
                return new System.Windows.Rect(0, 0, m_dbA4DisplayW, m_dbA4DisplayH);
              }

              System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
              bitmapImage.BeginInit();
              // new Uri throws if the preview file name was never set or is not an absolute path
              // or URI.
              bitmapImage.UriSource = new Uri(strPreviewFile);
              bitmapImage.EndInit();

              int nImageW = bitmapImage.PixelWidth;
              int nImageH = bitmapImage.PixelHeight;
              // Row length in bytes is width times bytes per pixel, rounded up from bits; a 24-bit
              // image 1000 wide gives 3000, with no padding added.
              int nStride = nImageW * ((bitmapImage.Format.BitsPerPixel + 7) / 8);
              byte[] pixels = new byte[nImageH * nStride];
              System.Windows.Media.Imaging.WriteableBitmap wrbitmapImage
                       = new System.Windows.Media.Imaging.WriteableBitmap(bitmapImage);
              wrbitmapImage.CopyPixels(pixels, nStride, 0);

              // Width and height are one less than the image size so Right and Bottom equal the
              // last pixel indices, matching the inclusive loops below.
              System.Windows.Rect rect = new System.Windows.Rect(0, 0, nImageW - 1, nImageH - 1);

              // k/256 is the per-line foreground fraction (13/256 ≈ 5.1%), and m is how many
              // adjacent qualifying lines mark an edge.
              long k = 13, m = 10;
              long nConsecutiveBgCount = 0;
              long nForeColorCount = 0;
              long x, y;
              long l = (long)rect.Left, r = (long)rect.Right;
              long t = (long)rect.Top, b = (long)rect.Bottom;
              // Thresholds are in pixels: a 1000-pixel row needs 1000·13 >> 8 = 50 foreground
              // pixels.
              long cnt50x = (r - l + 1) * k >> 8, cnt50y = (b - t + 1) * k >> 8;
              // Detect the region of true paper image
              //   Search for the highest Row which consist of more than 5% of front color pixels
              //   At least 10 rows are continuously true
              nConsecutiveBgCount = 0;
              byte R, G, B;
              // Top edge: nConsecutiveBgCount here counts consecutive rows that meet the
              // foreground threshold; a row below it resets the run.
              for (y = t; y <= b; y++)
              {
                   nForeColorCount = 0;
                   for (x = l; x <= r; x++)
                   {
                        // The first three bytes of each pixel are read as blue, green and red; any
                        // bytes past the third are ignored.
                        B = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x];
                        G = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 1];
                        R = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 2];
                        if (!IsBgColor24(R, G, B))
                        {
                             nForeColorCount++;
                        }
                   }

                   if (nForeColorCount >= cnt50x)
                   {
                        nConsecutiveBgCount++;
                   }
                   else
                   {
                        nConsecutiveBgCount = 0;
                   }

                   if (nConsecutiveBgCount >= m)
                   {
                        // The edge is the first row of the run: if rows 40 to 49 qualify, the
                        // break happens at y = 49 and t = 49 - 10 + 1 = 40.
                        t = y - m + 1;
                        cnt50y = (b - t + 1) * k >> 8;
                        break;
                   }
              }
              // Without a break the loop leaves y at b + 1, meaning no run was found, so an empty
              // rect at the origin is returned.
              if (y > b) // Cannot be true!
              {
                   rect.X = 0;
                   rect.Y = 0;
                   rect.Width = 0;
                   rect.Height = 0;
                   return rect;
              }

              // Detect the region of true paper image
              //   Search for the rightmost Column which consist of more than 5% of front color pixels
              nConsecutiveBgCount = 0;
              // Right edge: columns are scanned from the right inward over rows t to b only, each
              // needing cnt50y foreground pixels.
              for (x = r; x >= l; x--)
              {
                   nForeColorCount = 0;
                   for (y = t; y <= b; y++)
                   {
                        B = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x];
                        G = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 1];
                        R = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 2];
                        if (!IsBgColor24(R, G, B))
                        {
                             nForeColorCount++;
                        }
                   }

                   if (nForeColorCount >= cnt50y)
                   {
                        nConsecutiveBgCount++;
                   }
                   else
                   {
                        nConsecutiveBgCount = 0;
                   }

                   if (nConsecutiveBgCount >= m)
                   {
                        // The run's outermost column is x + m - 1, e.g. a break at x = 890 gives r
                        // = 899; cnt50x is then refreshed for the narrowed width.
                        r = x + m - 1;
                        cnt50x = (r - l + 1) * k >> 8;
                        break;
                   }
              }
              if (x < l) // Cannot be true!
              {
                   rect.X = 0;
                   rect.Y = 0;
                   rect.Width = 0;
                   rect.Height = 0;
                   return rect;
              }

              // Detect the region of true paper image
              //   Search for the lowest Row which consist of more than 5% of front color pixels
              nConsecutiveBgCount = 0;
              // Bottom edge: unlike the top and right scans, a failed search leaves b unchanged
              // instead of returning an empty rect.
              for (y = b; y >= t; y--)
              {
                   nForeColorCount = 0;
                   for (x = l; x <= r; x++)
                   {
                        B = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x];
                        G = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 1];
                        R = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 2];
                        if (!IsBgColor24(R, G, B))
                        {
                             nForeColorCount++;
                        }
                   }

                   if (nForeColorCount >= cnt50x)
                   {
                        nConsecutiveBgCount++;
                   }
                   else
                   {
                        nConsecutiveBgCount = 0;
                   }

                   if (nConsecutiveBgCount >= m)
                   {
                        // b = y + m - 1 is the run's lowest row; cnt50y is refreshed for the new
                        // height used by the left scan.
                        b = y + m - 1;
                        cnt50y = (b - t + 1) * k >> 8;
                        break;
                   }
              }

              // Detect the region of true paper image
              //   Search for the leftmost Column which consist of more than 5% of front color pixels
              nConsecutiveBgCount = 0;
              // Left edge: scans l to r over rows t to b; if no run is found, l stays at 0.
              for (x = l; x <= r; x++)
              {
                   nForeColorCount = 0;
                   for (y = t; y <= b; y++)
                   {
                        B = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x];
                        G = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 1];
                        R = pixels[y * nStride + (bitmapImage.Format.BitsPerPixel + 7) / 8 * x + 2];
                        if (!IsBgColor24(R, G, B))
                        {
                             nForeColorCount++;
                        }
                   }

                   if (nForeColorCount >= cnt50y)
                   {
                        nConsecutiveBgCount++;
                   }
                   else
                   {
                        nConsecutiveBgCount = 0;
                   }

                   if (nConsecutiveBgCount >= m)
                   {
                        // l = x - m + 1 is the run's leftmost column; e.g. a break at x = 29 gives
                        // l = 20.
                        l = x - m + 1;
                        break;
                   }
              }

              // Width and height add one because l, t, r and b are inclusive pixel indices; the
              // values are in preview pixels, not display units.
              rect.X = l;
              rect.Y = t;
              rect.Width = r - l + 1;
              rect.Height = b - t + 1;


              return rect;
        }

        /// <summary>
        /// Background test by squared Euclidean RGB distance, compared with the squared threshold
        /// to avoid a square root; e.g. background (255,255,255), threshold 30 and pixel
        /// (240,240,240) give 3·225 = 675 ≤ 900, so it counts as background.
        /// </summary>
        private bool IsBgColor24(byte R, byte G, byte B)
        {
            float fColorDistance = 0;
            fColorDistance += (R - m_nBgR) * (R - m_nBgR);
            fColorDistance += (G - m_nBgG) * (G - m_nBgG);
            fColorDistance += (B - m_nBgB) * (B - m_nBgB);
            if (fColorDistance <= m_fColorThreshold * m_fColorThreshold)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a rect at the origin sized to the named paper in display units; unknown names
        /// give the full display image, subject to the cardboard cap below.
        /// </summary>
        public System.Windows.Rect ToCrop(string strPaper)
        {
            System.Windows.Rect rcCropArea
                    = new System.Windows.Rect(0, 0, m_nDisplayImageW, m_nDisplayImageH);

            double dbCropW = m_nDisplayImageW;
            double dbCropH = m_nDisplayImageH;

            // Update cropping rect
            rcCropArea.X = 0;
            rcCropArea.Y = 0;
            switch (strPaper)
            {
                case "A3":
                    dbCropW = m_dbA3DisplayW;
                    dbCropH = m_dbA3DisplayH;
                    break;
                case "A4":
                    dbCropW = m_dbA4DisplayW;
                    dbCropH = m_dbA4DisplayH;
                    break;
                case "A5":
                    dbCropW = m_dbA5DisplayW;
                    dbCropH = m_dbA5DisplayH;
                    break;
                case "B5":
                    dbCropW = m_dbB5DisplayW;
                    dbCropH = m_dbB5DisplayH;
                    break;
                case "Letter":
                    dbCropW = m_dbLetterDisplayW;
                    dbCropH = m_dbLetterDisplayH;
                    break;
                // Custom keeps the position from the preview UI's current crop rect but still
                // takes the A4 size; without a preview UI it keeps the full display image size.
                case "Custom":
                    if (!(WpfPanel3.Prescan.previewUI is null))
                    {
                        rcCropArea = WpfPanel3.Prescan.previewUI.GetCurrentCropRect();
                        dbCropW = m_dbA4DisplayW;
                        dbCropH = m_dbA4DisplayH;
                    }
                    break;
                case "Auto":
                case "Automatic":   // Wait PrescanAutoCrop() to tell the Details!
                    dbCropW = m_dbCardBoardDisplayW;     
                    dbCropH = m_dbCardBoardDisplayH;
                    break;
                case "NameCard":
                    dbCropW = m_dbNameCardDisplayW;     
                    dbCropH = m_dbNameCardDisplayH;
                    break;
                case "Cardboard":
                    dbCropW = m_dbCardBoardDisplayW;     
                    dbCropH = m_dbCardBoardDisplayH;
                    break;
                default:    // Already selected!
                    dbCropW = m_nDisplayImageW;
                    dbCropH = m_nDisplayImageH;
                    break;
            }

            // Cropping Width cannot > Paper Image Width
            if (dbCropW > m_dbCardBoardDisplayW)
            {
                dbCropW = m_dbCardBoardDisplayW;
            }
            // Cardboard is the cap, so A3, wider and taller than cardboard, is cut to the
            // cardboard size, and so is a full image larger than cardboard.
            rcCropArea.Width = dbCropW;

            // Cropping Height cannot > Paper Image Height
            if (dbCropH > m_dbCardBoardDisplayH)
            {
                dbCropH = m_dbCardBoardDisplayH;
            }
            rcCropArea.Height = dbCropH;

            return rcCropArea;
        }
    }
}
