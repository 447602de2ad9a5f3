/*
 * Shows a scanner's prescan image in a preview window and lets the user move a shaded crop
 * rectangle over it. The static Prescan class holds the main window, this preview and the scanning
 * dialog so they can reach one another; most values, such as the prescan file path and the chosen
 * scan size, are read from Prescan.scanUI. Every change of crop position removes the
 * CroppingAdorner and builds a new one from a rectangle, and m_rcCurrentCrop keeps a copy of the
 * last rectangle. Preview images are recoloured per scan mode by editing a BGRA pixel buffer and
 * writing it back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DAP.Adorners;
using System.Windows.Documents;
using System.Windows.Input;

namespace WpfPanel3
{
    /// <summary>
    /// Shared references between the scan windows; scanUI must be set before a PreviewUI loads,
    /// because Window_Loaded reads it without a null check.
    /// </summary>
    public class Prescan
    {
        internal static MainWindow scanUI = null;
        /// <summary>
        /// Set back to null by PreviewUI.Window_Closed, so a null value means no preview window is
        /// open.
        /// </summary>
        internal static PreviewUI previewUI = null;
        internal static ScanningDlg scanningDlg = null;
    }
    /// <summary>
    /// Interaction logic for PreviewUI.xaml
    /// </summary>
    public partial class PreviewUI : Window
    {
        /// <summary>
        /// Element that currently carries the crop adorner; RemoveCropFromCur needs it set, which
        /// is why callers check it first.
        /// </summary>
        private FrameworkElement _felCur = null;
        private CroppingAdorner _clp;
        /// <summary>
        /// Holds the fill read after SetClipColorGrey has run, so it stores the grey brush.
        /// </summary>
        private Brush _brOriginal;

        /// <summary>
        /// True from a left press inside the crop until release; only then does MouseMove shift the
        /// crop.
        /// </summary>
        private bool m_bDragCrop = false;
        private Rect m_rcDragCrop;
        /// <summary>
        /// Last pointer position during a drag, reset on each move so every offset is counted from
        /// the previous move.
        /// </summary>
        private Point m_ptDragMouseDown;

        /// <summary>
        /// Cached crop, refreshed when an adorner is built and when MouseMove sees the size change;
        /// GetCurrentCropRect reads the live adorner instead.
        /// </summary>
        private Rect m_rcCurrentCrop;

        internal BitmapSource previewBitmap = null;

        public PreviewUI()
        {
            InitializeComponent();
        }

        public Rect GetCropRegion()
        {
            Rect rcCrop = m_rcCurrentCrop;

            return rcCrop;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The image box is 10 units in from the window's top-left corner, which leaves a
            // border around the 425 by 592 image inside the 466 by 615 window.
            int nWidthx = 466; //show scale 466*615  size rate 46/61.5   Image 425*592
            int nHeightx = 615;

            int nImageLeftMarginx = 10;
            int nImageTopMarginx = 10;

            int nImageWidth = 425;
            int nImageHeight = 592;

            // Places the preview 10 units right of the main window, level with its top; for
            // example Left 100 and Width 500 give 610.
            Left = Prescan.scanUI.Left + Prescan.scanUI.Width + 10;
            Top = Prescan.scanUI.Top + 0;

            Width = nWidthx;
            Height = nHeightx;

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            Image_Preview.Margin = new Thickness(nImageLeftMarginx, nImageTopMarginx, 0, 0);
            Image_Preview.Width = nImageWidth;
            Image_Preview.Height = nImageHeight;

            Prescan.scanUI.m_ScanSize.PrescanAutoCrop_SetPreviewFile(Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile);
            string strScanSize = Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize];
            Rect rect = Prescan.scanUI.m_ScanSize.ToCrop(strScanSize);
            // Must run before the next line, which reads _clp and would throw while it is still
            // null.
            MoveCropToElement(Image_Preview, rect.Left, rect.Top, rect.Width, rect.Height);//368 506
            _brOriginal = _clp.Fill;
            // refresh image
            RefreshCropImage();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Image_Preview.Source = null;
            // Tells the other windows there is no preview any more.
            Prescan.previewUI = null;
        }

        private void RefreshCropImage()
        {
            if (_clp != null)
            {
                Rect rect = _clp.ClippingRectangle;
            }
        }

        private void RemoveCropFromCur()
        {
            // Uses _felCur, so it fails if no adorner has been added yet; callers check that
            // first.
            AdornerLayer adl = AdornerLayer.GetAdornerLayer(_felCur);
            adl.Remove(_clp);
        }

        private void AddCropToElement(FrameworkElement fel)
        {
            if (_felCur != null)
                RemoveCropFromCur();

            // Covers the whole image, one unit short on each side: a 425 by 592 image gives a 424
            // by 591 crop at 0,0.
            Rect rectFit = new Rect(0, 0, Image_Preview.Width - 1, Image_Preview.Height - 1);
            AdornerLayer adl = AdornerLayer.GetAdornerLayer(fel);
            _clp = new CroppingAdorner(fel, rectFit);
            adl.Add(_clp);

            _clp.CropChanged += new RoutedEventHandler(CropChanged);
            _felCur = fel;

            SetClipColorGrey();

            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// Replaces the adorner rather than moving it; the old one is taken off its layer and the
        /// new one gets its own CropChanged handler.
        /// </summary>
        private void MoveCropToElement(FrameworkElement fel, double dbLeft, double dbTop, double dbWidth, double dbHeight)
        {
            if (_felCur != null)
                RemoveCropFromCur();

            Rect rectFit = new Rect(dbLeft, dbTop, dbWidth, dbHeight);
            AdornerLayer adl = AdornerLayer.GetAdornerLayer(fel);
            _clp = new CroppingAdorner(fel, rectFit);
            adl.Add(_clp);

            _clp.CropChanged += new RoutedEventHandler(CropChanged);
            _felCur = fel;

            SetClipColorGrey();

            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// Same rebuild as MoveCropToElement, always on Image_Preview.
        /// </summary>
        internal void ScanSizeCrop(double dbLeft, double dbTop, double dbWidth, double dbHeight)
        {
            if (_felCur != null)
                RemoveCropFromCur();

            Rect rectFit = new Rect(dbLeft, dbTop, dbWidth, dbHeight);
            AdornerLayer adl = AdornerLayer.GetAdornerLayer(Image_Preview);
            _clp = new CroppingAdorner(Image_Preview, rectFit);
            adl.Add(_clp);

            _clp.CropChanged += new RoutedEventHandler(CropChanged);
            _felCur = Image_Preview;

            SetClipColorGrey();

            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// Returns an empty rectangle at 0,0 before any adorner exists.
        /// </summary>
        internal Rect GetCurrentCropRect()
        {
            if (_clp != null)
                return _clp.ClippingRectangle;
            else
                return new Rect(0, 0, 0, 0);
        }

        private void CropChanged(object sender, RoutedEventArgs rea)
        {
            // refresh image

            RefreshCropImage();
        }

        private void SetClipColorGrey()
        {
            if (_clp != null)
            {
                Color col = Colors.Black;
                // Alpha 110 of 255 gives black at about 43 percent opacity, so the shading over
                // the image stays see-through.
                col.A = 110;

                _clp.Fill = new SolidColorBrush(col);
            }
        }
        public static BitmapImage LoadImage(string fileName)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The second CacheOption assignment wins: OnLoad decodes the whole file in EndInit so
            // the file is not held open afterwards.
            bitmap.CacheOption = BitmapCacheOption.None;
            bitmap.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            // The prescan is written again and again to the same path, so the image cache and URI
            // cache are bypassed to read the current file contents. new Uri needs an absolute
            // path.
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = new Uri(fileName);
            bitmap.EndInit();
            return bitmap;
        }

        internal void DisplayPreviewImageByScanMode(int nScanMode)
        {
            // Reads _clp, so a crop adorner must already exist when this is called.
            Rect rcImage = _clp.ClippingRectangle;

            string fileName = Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile;
            // The loops below take 4-byte BGRA pixels; a decoded JPEG is 24-bit, so it is
            // converted first.
            BitmapSource image = new FormatConvertedBitmap(LoadImage(fileName), PixelFormats.Bgra32, null, 0);

            int width = image.PixelWidth;
            int height = image.PixelHeight;
            // With Bgra32 this is 4 bytes per pixel: a width of 425 gives a stride of 1700.
            int stride = width * ((image.Format.BitsPerPixel + 7) / 8);
            byte[] bits = new byte[height * stride];
            WriteableBitmap bmp = new WriteableBitmap(image);

            //Get the buffer from the image
            bmp.CopyPixels(bits, stride, 0);

            byte oneByte;

            // Colour modes show the converted image unchanged; modes not listed here leave
            // previewBitmap as it was.
            if (nScanMode == (int)SCAN_MODE.MODE_COLOR || nScanMode == (int)SCAN_MODE.MODE_RGB)
            {
                previewBitmap = bmp;
            }
            else if (nScanMode == (int)SCAN_MODE.MODE_GRAY || nScanMode == (int)SCAN_MODE.MODE_SHADES)
            {
                // In BGRA order byte 0 is blue, 1 green, 2 red and 3 alpha; the loop copies green
                // into blue and then into red, so each pixel becomes grey from its green value and
                // alpha is kept.
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < stride; x++)
                    {
                        if ((x % 4) == 0)
                        {
                            //green
                            bits[x + y * stride] = bits[x + y * stride + 1];
                        }
                        if ((x % 4) == 1)
                        {
                            //red
                            bits[x + y * stride] = bits[x + y * stride];
                        }
                        if ((x % 4) == 2)
                        {
                            //blue
                            bits[x + y * stride] = bits[x + y * stride - 1];
                        }

                    }
                }
                bmp.WritePixels(new Int32Rect(0, 0, width, height), bits, stride, 0);
                previewBitmap = bmp;
            }
            else if (nScanMode == (int)SCAN_MODE.MODE_MONOCHROME)
            {
                // Green is cut to 0 or 255, with values over 128 giving 255 and 128 giving 0, and
                // the result goes to all three colour bytes; red copies the green byte after it
                // has been cut, so cutting it again changes nothing.
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < stride; x++)
                    {
                        if ((x % 4) == 0)
                        {
                            //green
                            oneByte = bits[x + y * stride + 1];
                            if (oneByte > 128) oneByte = 255;
                            else oneByte = 0;
                            bits[x + y * stride] = oneByte;
                        }
                        if ((x % 4) == 1)
                        {
                            //red
                            oneByte = bits[x + y * stride];
                            if (oneByte > 128) oneByte = 255;
                            else oneByte = 0;
                            bits[x + y * stride] = oneByte;
                        }
                        if ((x % 4) == 2)
                        {
                            //blue
                            oneByte = bits[x + y * stride - 1];
                            if (oneByte > 128) oneByte = 255;
                            else oneByte = 0;
                            bits[x + y * stride] = oneByte;
                        }

                    }
                }
                bmp.WritePixels(new Int32Rect(0, 0, width, height), bits, stride, 0);

                // In this mode the stored preview is the file reloaded from disk, while the screen
                // shows the black-and-white buffer.
                previewBitmap = LoadImage(fileName);
            }
            Image_Preview.Source = bmp;
        }

        internal BitmapSource GetThePreviewImage()
        {
            return previewBitmap;
        }
        internal void DisplayPreviewImage(int nScanMode)
        {
            // Invoke runs the work on the window's UI thread and waits for it, so callers on other
            // threads can use this.
            this.Dispatcher.Invoke(new Action(() =>
            {
                string fileName = Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile;
                DisplayPreviewImageByScanMode(nScanMode);

                Prescan.scanUI.m_ScanSize.PrescanAutoCrop_SetPreviewFile(fileName);
                string strScanSize = Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize];
                Rect rect = Prescan.scanUI.m_ScanSize.ToCrop(strScanSize);
                // The image is shown first and the crop is then rebuilt from the scan size chosen
                // in the main window.
                MoveCropToElement(Image_Preview, rect.Left, rect.Top, rect.Width, rect.Height);
                _brOriginal = _clp.Fill;
                // refresh image
                RefreshCropImage();
            }));
        }

        internal void ClearPreviewImage()
        {
            Image_Preview.Source = null;
        }

        private void Image_Preview_MouseMove(object sender, MouseEventArgs e)
        {
            // to prevent run error
            if (_clp == null)
                return;
            // Each axis moves only if the whole offset keeps that edge inside the image. For
            // example, with the right edge at 420, a width of 425 and an offset of 10, the x
            // position stays put.
            if (m_bDragCrop && e.LeftButton == MouseButtonState.Pressed)
            {
                Rect rcImage = _clp.ClippingRectangle;
                double dx, dy, dw, dh;

                dx = rcImage.Left;
                dy = rcImage.Top;
                dw = rcImage.Width;
                dh = rcImage.Height;
                double dbOffX = e.GetPosition(Image_Preview).X - m_ptDragMouseDown.X;
                double dbOffY = e.GetPosition(Image_Preview).Y - m_ptDragMouseDown.Y;  
                if (dbOffX > 0)  //right
                {
                    if (rcImage.Right + dbOffX <= Image_Preview.Width)
                    {
                        dx = dx + dbOffX;
                    }
                }
                if (dbOffX < 0)  //left
                {
                    if (rcImage.Left + dbOffX >= 0)
                    {
                        dx = dx + dbOffX;
                    }
                }
                if (dbOffY > 0)  //bottom
                {
                    if (rcImage.Bottom + dbOffY <= Image_Preview.Height)
                    {
                        dy = dy + dbOffY;
                    }
                }
                if (dbOffY < 0)  //top
                {
                    if (rcImage.Top + dbOffY >= 0)
                    {
                        dy = dy + dbOffY;
                    }
                }
                MoveCropToElement(Image_Preview, dx, dy, dw, dh);
                _brOriginal = _clp.Fill;

                // refresh image
                RefreshCropImage();
                // Resetting the anchor makes the next offset relative to this move rather than to
                // the first press.
                m_ptDragMouseDown = e.GetPosition(Image_Preview);

                m_rcDragCrop = _clp.ClippingRectangle;

                if (Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize] != "Custom")
                {
                    for (int i = Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize; i < Prescan.scanUI.m_nMtwmIni_SupportSizeCount; i++)
                    {
                        if (Prescan.scanUI.m_strScanUI_ScanSize[i] == "Custom")
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // When not dragging, a size change can only come from the adorner itself, so the
                // cache is updated to match.
                Rect rcTemp = _clp.ClippingRectangle;
                if (rcTemp.Width != m_rcCurrentCrop.Width || rcTemp.Height != m_rcCurrentCrop.Height)
                {
                    m_rcCurrentCrop = _clp.ClippingRectangle;

                    if (Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize] != "Custom")
                    {
                        for (int i = Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize; i < Prescan.scanUI.m_nMtwmIni_SupportSizeCount; i++)
                        {
                            if (Prescan.scanUI.m_strScanUI_ScanSize[i] == "Custom")
                            {
                                break;
                            }
                        }
                    }

                }
            }
        }

        private void Image_Preview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_clp != null)
            {
                m_rcDragCrop = _clp.ClippingRectangle;
                // Strict comparisons mean a press exactly on the crop border does not start a
                // drag.
                if (e.GetPosition(Image_Preview).X > m_rcDragCrop.Left &&
                    e.GetPosition(Image_Preview).X < m_rcDragCrop.Right &&
                    e.GetPosition(Image_Preview).Y > m_rcDragCrop.Top &&
                    e.GetPosition(Image_Preview).Y < m_rcDragCrop.Bottom)
                {
                    m_bDragCrop = true;
                    m_ptDragMouseDown = e.GetPosition(Image_Preview);
                }
                else
                {
                    m_bDragCrop = false;
                }
            }
        }

        private void Image_Preview_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_clp != null)
            {
                if (m_bDragCrop)
                {
                    m_bDragCrop = false;
                }
            }
        }

     
    }
}
