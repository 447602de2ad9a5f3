/*
 * Shows the prescan image in a fixed-size window placed beside the scan settings window, with a
 * draggable crop rectangle drawn over it by a CroppingAdorner. On load and after each prescan, the
 * scan-size object reads the prescan file and converts the current scan size name into a crop
 * rectangle in preview coordinates. The crop is never moved in place: each change removes the old
 * adorner and builds a new one at the new position. DisplayPreviewImageByScanMode reloads the
 * file, recolours its pixels for the scan mode and keeps a bitmap that other code fetches through
 * GetThePreviewImage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using DAP.Adorners;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.Windows.Markup;


namespace WpfPanel3
{
    public partial class PreviewUI : Window
    {
        /// <summary>
        /// The element that currently carries the crop adorner; RemoveCropFromCur needs it to find
        /// the adorner layer to remove the adorner from.
        /// </summary>
        private FrameworkElement _felCur = null;
        /// <summary>
        /// The single live crop adorner, replaced on every crop move; null until the window has
        /// loaded.
        /// </summary>
        private CroppingAdorner _clp;
        private Brush _brOriginal;

        internal System.Windows.Media.Imaging.BitmapSource previewBitmap = null;

        /// <summary>
        /// Crop rectangle at the last mouse-down or drag step, in Image_Preview coordinates.
        /// </summary>
        private Rect m_rcDragCrop;
        /// <summary>
        /// Last mouse position during a drag; each move is measured from it and then resets it, so
        /// moves add up step by step.
        /// </summary>
        private Point m_ptDragMouseDown;
        private bool m_bDragCrop = false;
        /// <summary>
        /// Snapshot of the crop rectangle, refreshed when a new adorner is built and on mouse
        /// moves; GetCropRegion returns this snapshot, not the adorner's live value.
        /// </summary>
        private Rect m_rcCurrentCrop;
        private PanelScanApp.ImageProcess imgProcess;

        public PreviewUI()
        {
            InitializeComponent();
            imgProcess = new PanelScanApp.ImageProcess();
        }

        /// <summary>
        /// Can lag behind the adorner until the next mouse move syncs it; GetCurrentCropRect reads
        /// the adorner directly.
        /// </summary>
        public Rect GetCropRegion()
        {
            return m_rcCurrentCrop;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int nPreviewWindowWidth = 466;
            int nPreviewWindowHeight = 615;
            int nPreviewImageLeft = 10;
            int nPreviewImageTop = 10;
            int nPreviewImageWidth = 425;
            int nPreviewImageHeight = 592;

            // Places the window 10 px to the right of the scan settings window, top edges aligned.
            Left = Prescan.scanUI.Left + Prescan.scanUI.Width + 10;
            Top = Prescan.scanUI.Top;
            this.Width = nPreviewWindowWidth;
            this.Height = nPreviewWindowHeight;

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            //preview image position and size
            this.Image_Preview.Margin = new System.Windows.Thickness(nPreviewImageLeft, nPreviewImageTop, 0, 0);
            this.Image_Preview.Width = nPreviewImageWidth;
            this.Image_Preview.Height = nPreviewImageHeight;
            // The scan-size object must be given the prescan file before ToCrop is called, because
            // ToCrop is asked for a rectangle in preview coordinates.
            Prescan.scanUI.m_ScanSize.PrescanAutoCrop_SetPreviewFile(Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile);
            // The stored scan-size index selects the size name that ToCrop turns into a rectangle.
            string strCurrentScanSizeName = Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize];
            Rect rScreenRect = Prescan.scanUI.m_ScanSize.ToCrop(strCurrentScanSizeName);
            MoveCropToElement(Image_Preview, rScreenRect.Left, rScreenRect.Top, rScreenRect.Width, rScreenRect.Height);

            //save the color
            this._brOriginal = _clp.Fill;

            RefreshCropImage();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Dropping the source releases the displayed bitmap, and clearing the static reference
            // stops other code from reaching this closed window.
            Image_Preview.Source = null;
            Prescan.previewUI = null;
        }

        private void RefreshCropImage()
        {
            if (_clp != null)
            {
                Rect r = _clp.ClippingRectangle;
            }
        }

        /// <summary>
        /// Assumes _clp is still on _felCur's adorner layer; removing it first keeps one crop
        /// adorner on screen at a time.
        /// </summary>
        private void RemoveCropFromCur()
        {
            AdornerLayer aly;

            aly = AdornerLayer.GetAdornerLayer(_felCur);
            aly.Remove(_clp);
        }

        private void AddCropToElement(FrameworkElement fel)
        {
            Rect r;
            AdornerLayer aly;

            if (_felCur != null)
                RemoveCropFromCur();

            // Covers the whole preview, one pixel in from the right and bottom: a 425 by 592 image
            // gives Rect(0, 0, 424, 591). Sizes come from Image_Preview whatever fel is.
            r = new Rect(0, 0, Image_Preview.Width-1, Image_Preview.Height-1);

            aly = AdornerLayer.GetAdornerLayer(fel);
            _clp = new CroppingAdorner(fel, r);
            aly.Add(_clp);
            // Each new adorner needs its own subscription, since the old adorner and its handler
            // are dropped.
            _clp.CropChanged += new RoutedEventHandler(CropChanged);

            _felCur = fel;
            SetClipColorGrey();
            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// The rectangle is in fel's coordinates; the adorner builds its own ClippingRectangle from
        /// it, and m_rcCurrentCrop records that value.
        /// </summary>
        private void MoveCropToElement(FrameworkElement fel, double dbLeft, double dbTop, double dbWidth, double dbHeight)
        {
            Rect r;
            AdornerLayer aly;

            if (_felCur != null)
                RemoveCropFromCur();

            r = new Rect(dbLeft, dbTop, dbWidth, dbHeight);

            aly = AdornerLayer.GetAdornerLayer(fel);
            _clp = new CroppingAdorner(fel, r);
            aly.Add(_clp);
            _clp.CropChanged += new RoutedEventHandler(CropChanged);

            _felCur = fel;
            SetClipColorGrey();
            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// Does the same as MoveCropToElement but always targets Image_Preview, so other windows
        /// can set the crop without reaching that element.
        /// </summary>
        internal void ScanSizeCrop(double dbLeft, double dbTop, double dbWidth, double dbHeight)
        {
            Rect r;
            AdornerLayer aly;

            if (_felCur != null)
                RemoveCropFromCur();

            r = new Rect(dbLeft, dbTop, dbWidth, dbHeight);

            aly = AdornerLayer.GetAdornerLayer(Image_Preview);
            _clp = new CroppingAdorner(Image_Preview, r);
            aly.Add(_clp);
            _clp.CropChanged += new RoutedEventHandler(CropChanged);

            _felCur = Image_Preview;
            SetClipColorGrey();
            m_rcCurrentCrop = _clp.ClippingRectangle;
        }

        /// <summary>
        /// Returns an empty rectangle at the origin when no adorner exists yet.
        /// </summary>
        internal Rect GetCurrentCropRect()
        {
            Rect r;
            if (_clp != null)
            {
                r = _clp.ClippingRectangle;
            }
            else
            {
                r = new Rect(0, 0, 0, 0);
            }
            return r;
        }

        private void CropChanged(object sender, RoutedEventArgs rea)
        {
            RefreshCropImage();
        }

        /// <summary>
        /// Black at alpha 110 of 255, about 43 percent opacity, darkens the area outside the crop.
        /// </summary>
        private void SetClipColorGrey()
        {
            if (_clp != null)
            {
                Color clr;
                clr = Colors.Black;
                clr.A = 110;

                _clp.Fill = new SolidColorBrush(clr);
            }
        }

        /// <summary>
        /// OnLoad, set last, decodes the whole file during EndInit so the file is not held open
        /// afterwards; IgnoreImageCache and BypassCache force a fresh read rather than a cached
        /// image for the same path. Uri needs an absolute path here.
        /// </summary>
        public static BitmapImage LoadImage(string fileName)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.None;
            image.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.UriSource = new Uri(fileName);
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Needs _clp to exist. The file is read into memory first, and ms is disposed only after
        /// bmImage, because a GDI+ Bitmap built from a stream keeps using that stream.
        /// </summary>
        internal void DisplayPreviewImageByScanMode(int nScanMode)
        {
            Rect rScreenRect = _clp.ClippingRectangle;
            string szPreviewFile = Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile;
            System.IO.MemoryStream ms = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(szPreviewFile));
            System.Drawing.Bitmap bmImage = new System.Drawing.Bitmap(ms);

            if (nScanMode != (int)PanelScanApp.SettingDefine.nScanMode.Binary)
            {
                // Every mode except Binary goes through ContrastAndBrightnessAndGamma with
                // arguments 0, 0 and 1.8 before display.
                System.Drawing.Bitmap bmAdjusted = imgProcess.ContrastAndBrightnessAndGamma(bmImage, 0, 0, 1.8);
                bmImage.Dispose();
                bmImage = bmAdjusted;
            }
            BitmapImage bitmapImage = new BitmapImage();
            // OnLoad copies the PNG bytes during EndInit, so the memory stream can be disposed
            // when the using block ends.
            using (MemoryStream memory = new MemoryStream())
            {
                bmImage.Save(memory, ImageFormat.Png);
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
            }
            bmImage.Dispose();
            ms.Dispose();
            // The loops below take 4-byte BGRA pixels; the image above is 24-bit, so it is
            // converted first.
            BitmapSource bgra = new FormatConvertedBitmap(bitmapImage, PixelFormats.Bgra32, null, 0);

            int width = bgra.PixelWidth;
            int height = bgra.PixelHeight;
            // For Bgra32 this gives (32 + 7) / 8 = 4 bytes per pixel, so a 425-pixel row is 1700
            // bytes; each pixel's bytes are blue, green, red, alpha.
            int stride = width * ((bgra.Format.BitsPerPixel + 7) / 8);
            byte[] pixelData = new byte[(height) * stride];
            byte TmpC;

            WriteableBitmap wBitmap = new WriteableBitmap(bgra);
            wBitmap.CopyPixels(pixelData, stride, 0);

            // Image and BW keep the converted bitmap untouched.
            if ((nScanMode == (int)PanelScanApp.SettingDefine.nScanMode.Image) || (nScanMode == (int)PanelScanApp.SettingDefine.nScanMode.BW))
            {
                previewBitmap = wBitmap;
            }
            else if ((nScanMode == (int)PanelScanApp.SettingDefine.nScanMode.Color) || (nScanMode == (int)PanelScanApp.SettingDefine.nScanMode.Grey))
            {
                // Copies each pixel's green byte into blue and red and leaves alpha alone, giving
                // a grey image made from the green channel.
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < stride; x++)
                    {
                        if (x % 4 == 0)
                            pixelData[x + y * stride] = pixelData[x + y * stride + 1]; //B
                        if (x % 4 == 1)
                            pixelData[x + y * stride] = pixelData[x + y * stride]; //G
                        if (x % 4 == 2)
                            pixelData[x + y * stride] = pixelData[x + y * stride - 1]; //R
                    }
                }
                wBitmap.WritePixels(new Int32Rect(0, 0, width, height), pixelData, stride, 0);
                previewBitmap = wBitmap;
            }
            else if (nScanMode == (int)PanelScanApp.SettingDefine.nScanMode.Binary)
            {
                // Thresholds each pixel's green byte: above 127 gives 255 and anything else gives
                // 0. Blue and green take that result from green, and red copies it from the
                // already-thresholded green, so a pixel with green 128 turns white and one with
                // 127 turns black.
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < stride; x++)
                    {
                        if ((x % 4) == 0)
                        {
                            TmpC = pixelData[x + y * stride + 1];
                            if (TmpC > 127)
                                TmpC = 255;
                            else
                                TmpC = 0;
                            pixelData[x + y * stride] = TmpC; //B
                        }
                        if (x % 4 == 1)
                        {
                            TmpC = pixelData[x + y * stride];
                            if (TmpC > 127)
                                TmpC = 255;
                            else
                                TmpC = 0;
                            pixelData[x + y * stride] = TmpC; //G
                        }
                        if (x % 4 == 2)
                        {
                            TmpC = pixelData[x + y * stride - 1];
                            if (TmpC > 127)
                                TmpC = 255;
                            else
                                TmpC = 0;
                            pixelData[x + y * stride] = TmpC; //R
                        }
                    }
                }
                wBitmap.WritePixels(new Int32Rect(0, 0, width, height), pixelData, stride, 0);
                // In Binary mode the thresholded bitmap is only shown; the bitmap kept for
                // GetThePreviewImage is the prescan file reloaded without changes.
                previewBitmap = LoadImage(szPreviewFile);
            }
            // The screen always shows wBitmap; a mode that matches no branch leaves previewBitmap
            // as it was.
            Image_Preview.Source = wBitmap;
        }

        internal System.Windows.Media.Imaging.BitmapSource GetThePreviewImage()
        {
            return previewBitmap;
        }

        internal void DisplayPreviewImage(int nScanMode)
        {
            // Runs the work on the window's thread through a synchronous Dispatcher.Invoke, so
            // callers on other threads block until the image and crop are updated.
            Action a = delegate()
            {
                string szPreviewFile = Prescan.scanUI.m_strLocalAppDataScannerDir + "\\" + Prescan.scanUI.m_strMtwmIni_PreScanFile;

                DisplayPreviewImageByScanMode(nScanMode);
                // The scan-size object gets the file only after the image is shown, and must have
                // it before ToCrop below.
                Prescan.scanUI.m_ScanSize.PrescanAutoCrop_SetPreviewFile(szPreviewFile);
                string strCurrentScanSizeName = Prescan.scanUI.m_strScanUI_ScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize];
                Rect rScreenRect = Prescan.scanUI.m_ScanSize.ToCrop(strCurrentScanSizeName);
                this.MoveCropToElement(this.Image_Preview, rScreenRect.Left, rScreenRect.Top, rScreenRect.Width, rScreenRect.Height);
                //save the color
                this._brOriginal = _clp.Fill;

                this.RefreshCropImage();
            };
            this.Dispatcher.Invoke(a, null);
        }

        internal void ClearPreviewImage()
        {
            Image_Preview.Source = null;
        }

        /// <summary>
        /// A drag begins only when the press is strictly inside the crop rectangle; a press on its
        /// edge or outside leaves dragging off.
        /// </summary>
        private void Image_Preview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_clp != null)
            {
                m_rcDragCrop = _clp.ClippingRectangle;

                if ((e.GetPosition(Image_Preview).X > m_rcDragCrop.Left) && (e.GetPosition(Image_Preview).X < m_rcDragCrop.Right) && (e.GetPosition(Image_Preview).Y > m_rcDragCrop.Top) && (e.GetPosition(Image_Preview).Y < m_rcDragCrop.Bottom))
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
                if (m_bDragCrop == true)
                {
                    m_bDragCrop = false;
                }
            }
        }

        /// <summary>
        /// While dragging, the crop moves by the mouse offset since the last step, checked per
        /// axis: an axis moves only if the whole rectangle stays inside the image, with no partial
        /// move. For example, with Right 410 in a 425-wide image, a move of +20 would reach 430, so
        /// the horizontal position is kept for that step.
        /// </summary>
        private void Image_Preview_MouseMove(object sender, MouseEventArgs e)
        {
            if (_clp != null)
            {
                if ((m_bDragCrop == true) && (e.LeftButton == MouseButtonState.Pressed))
                {
                    int i;
                    Rect rScreenRect = _clp.ClippingRectangle;
                    double dbLeft;
                    double dbTop;
                    double dbWidth;
                    double dbHeight;

                    dbLeft = rScreenRect.Left;
                    dbTop = rScreenRect.Top;
                    dbWidth = rScreenRect.Width;
                    dbHeight = rScreenRect.Height;

                    double dbMouseGapLeftX = e.GetPosition(Image_Preview).X - m_ptDragMouseDown.X;
                    double dbMouseGapTopY = e.GetPosition(Image_Preview).Y - m_ptDragMouseDown.Y;

                    if (dbMouseGapLeftX > 0)
                    {
                        if ((rScreenRect.Right + dbMouseGapLeftX) <= Image_Preview.Width)
                        {
                            dbLeft = dbLeft + dbMouseGapLeftX;
                        }
                    }
                    if (dbMouseGapLeftX < 0)
                    {
                        if ((rScreenRect.Left + dbMouseGapLeftX) >= 0)
                        {
                            dbLeft = dbLeft + dbMouseGapLeftX;
                        }
                    }
                    if (dbMouseGapTopY > 0)
                    {
                        if ((rScreenRect.Bottom + dbMouseGapTopY) <= Image_Preview.Height)
                        {
                            dbTop = dbTop + dbMouseGapTopY;
                        }
                    }
                    if (dbMouseGapTopY < 0)
                    {
                        if ((rScreenRect.Top + dbMouseGapTopY) >= 0)
                        {
                            dbTop = dbTop + dbMouseGapTopY;
                        }
                    }
                    // The crop is moved by rebuilding the adorner at the new position, at its
                    // unchanged size.
                    MoveCropToElement(this.Image_Preview, dbLeft, dbTop, dbWidth, dbHeight);

                    //save the color
                    this._brOriginal = _clp.Fill;

                    this.RefreshCropImage();
                    // The reference point is reset even when an axis was blocked, so motion
                    // refused at a border is not applied later.
                    m_ptDragMouseDown = e.GetPosition(Image_Preview);
                    m_rcDragCrop = _clp.ClippingRectangle;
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
                    // When not dragging, this picks up changes the adorner made itself, such as a
                    // resize, into the snapshot.
                    if (m_rcCurrentCrop.Equals(_clp.ClippingRectangle) == false)
                    {
                        m_rcCurrentCrop = _clp.ClippingRectangle;
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the snapshot for mouse moves anywhere in the window, not only over the image.
        /// </summary>
        private void Window_Mouse_Move(object sender, MouseEventArgs e)
        {
            if (_clp != null)
            {
                if (m_rcCurrentCrop.Equals(_clp.ClippingRectangle) == false)
                    m_rcCurrentCrop = _clp.ClippingRectangle;
            }
        }
    }
}
