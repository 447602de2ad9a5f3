/*
 * Shows the prescan image in a WPF window, with a crop rectangle drawn by a CroppingAdorner over
 * Image_Preview. Each crop change replaces the adorner: the old one is removed from the layer of
 * _felCur, and a new one is built at the wanted rectangle, shaded grey, and its rectangle
 * recorded. The first crop, and the crop after each prescan, come from Prescan.scanUI's scan size
 * settings, so scanUI must be set before this window loads. The scanning thread calls
 * DisplayPreviewImage, which runs the image reload and crop reset on this window's thread. Mouse
 * handlers let the user drag the crop inside the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using DAP.Adorners;


namespace WpfPanel3
{
    /// <summary>
    /// Interaction logic for PreviewUI.xaml
    /// </summary>
    public partial class PreviewUI : Window
    {
        /// <summary>
        /// The element the current adorner is attached to. It is null until the first crop is
        /// built, and it is checked so that removal only happens when an adorner exists.
        /// </summary>
        FrameworkElement _felCur = null;
        /// <summary>
        /// The live crop adorner, whose ClippingRectangle is the crop the user sees. It is
        /// replaced, not moved, on every crop change.
        /// </summary>
        CroppingAdorner _clp = null;
        /// <summary>
        /// The adorner's fill, captured after each crop is rebuilt and shaded.
        /// </summary>
        System.Windows.Media.Brush _brOriginal;
        /// <summary>
        /// Set only by a left-button press inside the crop and cleared on release; MouseMove drags
        /// the crop only while it is set.
        /// </summary>
        bool m_bDragCrop = false;
        Rect m_rcDragCrop;
        /// <summary>
        /// The mouse position at the previous drag step, so each MouseMove applies only the
        /// movement since the last event.
        /// </summary>
        Point m_ptDragMouseDown;
        /// <summary>
        /// The crop last recorded. It is set whenever an adorner is built and when a resize changes
        /// its width or height, and GetCropRegion returns it rather than the live rectangle.
        /// </summary>
        Rect m_rcCurrentCrop;

        public PreviewUI()
        {
            InitializeComponent();
        }

        public Rect GetCropRegion()
        {
            return m_rcCurrentCrop;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is the 426x585 image area plus 40 px across and 30 px down. The image
            // sits 10 px in from the left and top and is 425 px wide.
            int iWidth = 426 + 40;
            int iHeight = 585 + 30;
            int iLeftBorder = 10;
            int iTopBorder = 10;
            int iImageWidth = 426 - 1;
            int iImageHeight = 585;

            // Placed 10 px to the right of the scan window and level with its top, so
            // Prescan.scanUI must already be set when this window loads.
            Left = Prescan.scanUI.Left + Prescan.scanUI.Width + 10;
            Top = Prescan.scanUI.Top;
            Width = iWidth;
            Height = iHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;

            Image_Preview.Margin = new Thickness(iLeftBorder, iTopBorder, 0, 0);
            Image_Preview.Width = iImageWidth;
            Image_Preview.Height = iImageHeight;

            // Points the auto-crop logic at the prescan file before ToCrop turns the selected scan
            // size name into a crop rectangle.
            Prescan.scanUI.m_ScanSize.PrescanAutoCrop_SetPreviewFile(Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile);
            // Init crop area

            string strScanSize = Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize];
            Rect r = Prescan.scanUI.m_ScanSize.ToCrop(strScanSize);
            // Builds the first adorner. This must come before the next line reads _clp.Fill,
            // because _clp is null until then.
            MoveCropToElement(Image_Preview, r.Left, r.Top, r.Width, r.Height);
            _brOriginal = _clp.Fill;

            RefreshCropImage();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Drops the image source and clears the static slot, so code that checks
            // Prescan.previewUI sees no window after close.
            Image_Preview.Source = null;
            Prescan.previewUI = null;
        }

        private void RefreshCropImage()
        {
            if (_clp != null)
            {
                Rect r;
                r = _clp.ClippingRectangle;
            }
        }


        private void RemoveCropFromCur()
        {
            // Uses the layer of _felCur, the element the adorner was added to. The callers check
            // that _felCur is not null first.
            AdornerLayer al = AdornerLayer.GetAdornerLayer(_felCur);
            al.Remove(_clp);
        }

        /// <summary>
        /// The crop covers the whole image minus one pixel each way; for the 425x585 image set in
        /// Window_Loaded it is 0,0 with size 424x584.
        /// </summary>
        private void AddCropToElement(FrameworkElement fel)
        {
            if (_felCur != null)
            {
                RemoveCropFromCur();
            }

            // add cropping
            Rect rArea = new Rect(0, 0, (Image_Preview.Width - 1), (Image_Preview.Height - 1));

            AdornerLayer al = AdornerLayer.GetAdornerLayer(fel);
            _clp = new CroppingAdorner(fel, rArea);
            al.Add(_clp);
            _clp.CropChanged += new RoutedEventHandler(CropChanged);
            _felCur = fel;
            SetClipColorGrey();

            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// Moving works by replacement: the old adorner is removed, a new CroppingAdorner is
        /// attached at the given rectangle, CropChanged is hooked on it, it is shaded grey, and its
        /// rectangle is recorded. The event is hooked per adorner because each one is a new object.
        /// </summary>
        private void MoveCropToElement(FrameworkElement fel, double dbLeft, double dbTop, double dbWidth, double dbHeight)
        {
            if (_felCur != null)
            {
                RemoveCropFromCur();
            }

            // add cropping
            Rect rArea = new Rect(dbLeft, dbTop, dbWidth, dbHeight);

            AdornerLayer al = AdornerLayer.GetAdornerLayer(fel);
            _clp = new CroppingAdorner(fel, rArea);
            al.Add(_clp);
            _clp.CropChanged += new RoutedEventHandler(CropChanged);
            _felCur = fel;
            SetClipColorGrey();

            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// The same rebuild as MoveCropToElement, but always on Image_Preview, for internal callers
        /// that set the crop directly.
        /// </summary>
        internal void ScanSizeCrop(double dbLeft, double dbTop, double dbWidth, double dbHeight)
        {
            if (_felCur != null)
            {
                RemoveCropFromCur();
            }

            // add cropping
            Rect rScan = new Rect(dbLeft, dbTop, dbWidth, dbHeight);

            AdornerLayer alScan = AdornerLayer.GetAdornerLayer(Image_Preview);
            _clp = new CroppingAdorner(Image_Preview, rScan);
            alScan.Add(_clp);
            _clp.CropChanged += new RoutedEventHandler(CropChanged);
            _felCur = this.Image_Preview;
            SetClipColorGrey();

            m_rcCurrentCrop = _clp.ClippingRectangle;
        }


        /// <summary>
        /// Reads the live adorner rectangle, unlike GetCropRegion, which returns the last recorded
        /// one. Gives an empty rectangle at 0,0 when no adorner exists yet.
        /// </summary>
        internal Rect GetCurrentCropRect()
        {
            Rect r;

            if (_clp != null)
            {
                r = _clp.ClippingRectangle;
            }
            else {
                r = new Rect(0, 0, 0, 0);
            }
            return r;
        }

        void CropChanged(object sender, RoutedEventArgs rea)
        {
            RefreshCropImage();
        }

        void SetClipColorGrey()
        {
            if (_clp != null)
            {
                Color c = Colors.Black;
                // Alpha 110 of 255 makes the shading about 43% opaque black, so the image stays
                // visible under it.
                c.A = 110;
                _clp.Fill = new SolidColorBrush(c);
            }
        }

        /// <summary>
        /// Reloads the prescan file from disk and recolours it by scan mode: modes 1 and 9 give
        /// grey, mode 0 gives black and white, and any other mode keeps the decoded colours. It
        /// reads _clp on entry, so a crop must already exist.
        /// </summary>
        internal void DisplayPreviewImageByScanMode(int nScanMode)
        {
            byte val;

            Rect r;
            r = _clp.ClippingRectangle;
            string filename = Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile;

            BitmapImage src = new BitmapImage();
            src.BeginInit();
            // Each prescan rewrites the same file, so the cache is bypassed and the file is read
            // at once and closed.
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            src.UriSource = new Uri(filename);
            src.EndInit();
            // The loops below take 4-byte BGRA pixels; a decoded JPEG is 24-bit, so it is
            // converted first.
            BitmapSource bgra = new FormatConvertedBitmap(src, PixelFormats.Bgra32, null, 0);

            int width = bgra.PixelWidth;
            int height = bgra.PixelHeight;
            // Bytes per row: Bgra32 has 32 bits, and (32+7)/8 = 4 bytes per pixel, so a 425 px
            // wide image gives a 1700-byte stride.
            int stride = width * ((bgra.Format.BitsPerPixel + 7) / 8);
            byte[] bits = new byte[height * stride];


            // An editable copy of the converted image. Its pixels are copied into bits, changed
            // there, and written back.
            WriteableBitmap wb = new WriteableBitmap(bgra);

            // Copy the current pixels to the 'bits' array
            wb.CopyPixels(bits, stride, 0);

            // Grey: in each BGRA pixel the green byte is copied into blue and red, and alpha
            // (x%4==3) is left alone. Red reads index x-1, which is the still-unchanged green.
            // Example: (B,G,R,A) = (10,200,50,255) becomes (200,200,200,255).
            if (nScanMode == 9 || nScanMode == 1)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < stride; x++)
                    {
                        if ((x % 4) == 0) bits[x + y * stride] = bits[x + y * stride + 1];
                        if ((x % 4) == 1) bits[x + y * stride] = bits[x + y * stride];
                        if ((x % 4) == 2) bits[x + y * stride] = bits[x + y * stride - 1];
                    }
                }

                // Update writeable bitmap with the colorized image;
                wb.WritePixels(new Int32Rect(0, 0, width, height), bits, stride, 0);
            }

            // Black and white: green is thresholded at 127 and the result is written to blue,
            // green and red. Red reads the already-thresholded green, which thresholds to the same
            // 0 or 255. Example: green 128 gives white, and green 127 gives black.
            if (nScanMode == 0)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < stride; x++)
                    {
                        if ((x % 4) == 0)
                        {
                            val =  bits[x + y * stride + 1];
                            if (val > 127) val = 255; else val = 0;
                            bits[x + y * stride] = val;
                        }

                        if ((x % 4) == 1)
                        {
                            val =  bits[x + y * stride];
                            if (val > 127) val = 255; else val = 0;
                            bits[x + y * stride] = val;

                        }

                        if ((x % 4) == 2)
                        {
                            val =  bits[x + y * stride - 1];
                            if (val > 127) val = 255; else val = 0;
                            bits[x + y * stride] = val;

                        }
                    }
                }

                // Update writeable bitmap with the colorized image;
                wb.WritePixels(new Int32Rect(0, 0, width, height), bits, stride, 0);
            }

            // Shows the edited bitmap, or the unedited converted copy for other modes.
            Image_Preview.Source = wb;
        }

        internal void DisplayPreviewImage(int nScanMode)
        {
            // This function is called from scanning thread which is not the same thread as preview UI.
            // To prevent "Must create DependencySource on same Thread as the DependencyObject" exception, 
            // dispatcher is used to call display preview function from preview UI thread.  
            // http://social.msdn.microsoft.com/Forums/en-US/wpf/thread/20d9e6ef-e31f-4dda-8ff5-91f06216b9d2/

            Action fnFPrintfStatus = delegate()
            {
                string filename = Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile;

                // The image is reloaded first. Then the auto-crop file is set again and the crop
                // is rebuilt from the current scan size, which replaces any crop the user dragged.
                DisplayPreviewImageByScanMode(nScanMode);
                Prescan.scanUI.m_ScanSize.PrescanAutoCrop_SetPreviewFile(filename);
                string strScanSize = Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize];
                Rect r = Prescan.scanUI.m_ScanSize.ToCrop(strScanSize);
                MoveCropToElement(Image_Preview, r.Left, r.Top, r.Width, r.Height);
                _brOriginal = _clp.Fill;

                RefreshCropImage();
            };

            // Invoke waits until the delegate has run on the window's thread, so the scanning
            // thread continues only after the image and crop are reset.
            this.Dispatcher.Invoke(fnFPrintfStatus);
        }

        internal void ClearPreviewImage()
        {
            Image_Preview.Source = null;
        }

        /// <summary>
        /// A press strictly inside the crop starts a drag and records its point. A press on the
        /// crop's edge or outside it clears the drag flag.
        /// </summary>
        private void Image_Preview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_clp != null)
            {
                m_rcDragCrop = _clp.ClippingRectangle;

                if (e.GetPosition(Image_Preview).X > m_rcDragCrop.Left && e.GetPosition(Image_Preview).X < m_rcDragCrop.Right
                          && e.GetPosition(Image_Preview).Y > m_rcDragCrop.Top && e.GetPosition(Image_Preview).Y < m_rcDragCrop.Bottom)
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

        /// <summary>
        /// Ends a drag; the crop stays where the last MouseMove left it.
        /// </summary>
        private void Image_Preview_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_clp != null)
            {
                if (m_bDragCrop == true)
                {
                    m_bDragCrop = false;
                }
            }
        }

        private void Image_Preview_MouseMove(object sender, MouseEventArgs e)
        {
            if (_clp != null)
            {
                if (m_bDragCrop == true && e.LeftButton == MouseButtonState.Pressed)
                {
                    Rect r;
                    r = _clp.ClippingRectangle;

                    double db;
                    double dbLeft, dbTop, dbWidth, dbHeight;
                    dbLeft = r.Left;
                    dbTop = r.Top;
                    dbWidth = r.Width;
                    dbHeight = r.Height;

                    // Each axis moves only if the whole crop stays inside the image; otherwise
                    // that axis does not move for this event, and there is no partial move up to
                    // the edge. Example: with Right 420, image width 425 and delta +10, 430 > 425,
                    // so Left stays.
                    db = e.GetPosition(Image_Preview).X - m_ptDragMouseDown.X;
                    if (db > 0)
                    {
                        if ((r.Right + db) <= Image_Preview.Width) {
                            dbLeft += db;
                        }
                    }

                    if (db < 0)
                    {
                        if ((r.Left + db) >= 0)
                        {
                            dbLeft += db;
                        }
                    }

                    db = e.GetPosition(Image_Preview).Y - m_ptDragMouseDown.Y;
                    if (db > 0)
                    {
                        if ((r.Bottom + db) <= Image_Preview.Height)
                        {
                            dbTop += db;
                        }
                    }

                    if (db < 0)
                    {
                        if ((r.Top + db) >= 0)
                        {
                            dbTop += db;
                        }
                    }

                    // Rebuilds the adorner at the shifted position, keeping its width and height.
                    MoveCropToElement(Image_Preview, dbLeft, dbTop, dbWidth, dbHeight);

                    _brOriginal = _clp.Fill;

                    RefreshCropImage();

                    // Resets the anchor so that the next event's delta is measured from here.
                    m_ptDragMouseDown = e.GetPosition(Image_Preview);

                    m_rcDragCrop = _clp.ClippingRectangle;

                    // Check scan size matching2.
                    int i;
                    // Unless the chosen scan size is already Custom, searches forward from its
                    // index, up to m_nMtwmIni_SupportSizeCount, for the first entry named Custom.
                    // i ends at that index, or at the count if there is none.
                    if (Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize] != "Custom")
                    {
                        for (i = Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize; i < Prescan.scanUI.m_nMtwmIni_SupportSizeCount; i++)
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
                    // With no drag in progress, a resize of the adorner is found by comparing its
                    // size with the last recorded crop. A change of position alone leaves
                    // m_rcCurrentCrop unchanged.
                    Rect r;
                    r = _clp.ClippingRectangle;

                    if (r.Width != m_rcCurrentCrop.Width || r.Height != m_rcCurrentCrop.Height)
                    {
                        m_rcCurrentCrop = _clp.ClippingRectangle;

                        int i;
                        if (Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize] != "Custom")
                        {
                            for (i = Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize; i < Prescan.scanUI.m_nMtwmIni_SupportSizeCount; i++)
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
        }
    }
}
