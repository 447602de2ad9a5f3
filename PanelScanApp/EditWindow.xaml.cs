/*
 * Hosts the image editor opened from the main window. On load it asks MainWindow for a file path
 * and loads it into a CurrentImageHandler. Every edit (rotation, flip, crop, brightness, contrast)
 * goes through that handler's sub-handlers, and then PaintImage re-encodes the bitmap for the
 * image view. Zoom only changes the view's height, bounded between the scroll viewer's viewport
 * height and the bitmap's pixel height. Crop mode puts a cropping adorner over the view, moves it
 * by mouse drags, and on Apply maps its rectangle back to bitmap pixels. The static EditWnd lets
 * the Enhance dialog reach this window.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DAP.Adorners;
using ImageProcessingWPF4;

namespace PanelScanApp
{
    /// <summary>
    /// Interaction logic for EditWindow.xaml
    /// </summary>
    public partial class EditWindow : Window
    {
        /// <summary>
        /// Set by the constructor to the most recently created edit window; EnhanceWindow reads it
        /// to apply contrast changes here.
        /// </summary>
        public static EditWindow EditWnd;

        MainWindow MainWnd;
        /// <summary>
        /// The cropping adorner now shown; MoveCropToElement replaces it with a new instance on
        /// every drag step, so its identity changes while dragging.
        /// </summary>
        CroppingAdorner _clp = null;
        /// <summary>
        /// Element that holds the adorner; when it is non-null, RemoveCropFromCur has a layer to
        /// remove _clp from.
        /// </summary>
        FrameworkElement _felCur = null;
        Brush _brOriginal;

        CurrentImageHandler currImgHandler;
        string EditFilePath = null;
        /// <summary>
        /// Decides whether Exit asks for confirmation and whether SaveFile opens its dialog at all.
        /// </summary>
        bool IsModified = false;
        /// <summary>
        /// True while the left button is held on the image in crop mode; it is set on button down
        /// and cleared by StopDragging.
        /// </summary>
        bool _isDown;
        bool _isDragging;
        /// <summary>
        /// Pointer position, in image-view coordinates, at the previous drag step.
        /// </summary>
        Point _startPoint;
        /// <summary>
        /// True between the Crop button and Exit_CropMode; it keeps Exit_CropMode from detaching
        /// handlers that were never attached.
        /// </summary>
        internal bool bIsCropEnable = false;
        Localization local;

        public EditWindow()
        {
            InitializeComponent();
            EditWnd = this;

            MainWnd = MainWindow.MainWnd;
            // Centres this window horizontally over the main window; for example, a 1000-wide main
            // window and a 600-wide editor give an offset of 200.
            this.Left = MainWnd.Left + (MainWnd.Width - this.Width) / 2;
            this.Top = MainWnd.Top + 65;

            // The handler is created in Window_Loaded, so its cleanup is tied to Unloaded rather
            // than done in the constructor.
            this.Unloaded += delegate
            {
                currImgHandler.CurrentBitmap.Dispose();
                currImgHandler.CurrentFileHandler.FreeInternalMemory();
            };

            UpdateLocalizeUI();
        }

        private void UpdateLocalizeUI()
        {
            local = new Localization();

            this.Title = local.GetString("strEdit");
            cropbtn.ToolTip = local.GetString("strCrop");
            cw90.ToolTip = local.GetString("strCW90");
            ccw90.ToolTip = local.GetString("strCCW90");
            flip.ToolTip = local.GetString("strFlipV");
            mirror.ToolTip = local.GetString("strFlipH");
            zoom_in.ToolTip = local.GetString("strZoomIn");
            zoom_out.ToolTip = local.GetString("strZoomOut");
            fit.ToolTip = local.GetString("strFit");
            original.ToolTip = local.GetString("strOriginal");
            reset.Content = local.GetString("strReset");
            apply.Content = local.GetString("strApply");
            save.Content = local.GetString("strSave");
            cancel.Content = local.GetString("strExit");
        }

        /// <summary>
        /// Only updates the handler's state; callers must call PaintImage afterwards for the change
        /// to show.
        /// </summary>
        public void SetBrightness(int value)
        {
            currImgHandler.CurrentBrightnessHandler.SetBrightness(value);
        }

        public void SetContrast(int value)
        {
            currImgHandler.CurrentContrastHandler.SetContrast(value);
        }

        public void PaintImage()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // Encoding as BMP keeps the displayed pixels lossless; the stream is then decoded
                // into a WPF BitmapImage.
                currImgHandler.CurrentBitmap.Save(ms, ImageFormat.Bmp);
                ms.Position = 0;
                Byte[] bytes = new Byte[ms.Length];
                ms.Read(bytes, 0, Convert.ToInt32(ms.Length));
                // Read leaves it at its end again.
                ms.Position = 0;

                BitmapImage _src = new BitmapImage();
                _src.BeginInit();
                // OnLoad makes the image read the whole stream during EndInit, so the view does
                // not depend on the stream later.
                _src.CacheOption = BitmapCacheOption.OnLoad;
                _src.StreamSource = (ms);
                _src.EndInit();

                imgview1.Source = _src;
                imgview1.Stretch = Stretch.Uniform;
            }
            catch (Exception ex)
            {
                // On failure the view keeps its previous source and only the error text is shown.
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler must exist before anything else here touches currImgHandler, including
            // the Unloaded cleanup.
            currImgHandler = new CurrentImageHandler();
            EditFilePath = MainWnd.Edit_FilePath(String.Empty);
            currImgHandler.CurrentFileHandler.Load(EditFilePath);
            PaintImage();
            IsModified = false;
            // Starting at the viewport height is the fit zoom level and the lower bound that zoom
            // out keeps.
            imgview1.Height = scrollbar.ViewportHeight;
            bIsCropEnable = false;
            // Apply stays off until Crop is pressed, and Save stays off until an edit enables it.
            apply.IsEnabled = false;
            save.IsEnabled = false;
        }

        private void Window1_MouseLeave(object sender, MouseEventArgs e)
        {
            // Ends any drag; crop mode also wires this method to the image's left-button-up.
            StopDragging();
            e.Handled = true;
        }

        private void StopDragging()
        {
            if (_isDown)
            {
                _isDown = false;
                _isDragging = false;
            }
        }

        private void Window1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses on the image itself start a drag.
            if (e.Source == imgview1)
            {
                _isDown = true;
                _startPoint = e.GetPosition(imgview1);
                e.Handled = true;
            }
        }

        private void Window1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDown)
            {
                if ((_isDragging == false))
                    _isDragging = true;

                if (_isDragging == true)
                {
                    if (_clp != null)
                    {
                        Point ptMove = e.GetPosition(imgview1);
                        double rX = 0.0, rY = 0.0, rW = 0.0, rH = 0.0;
                        rX = _clp.ClippingRectangle.Left;
                        rY = _clp.ClippingRectangle.Top;
                        rW = _clp.ClippingRectangle.Width;
                        rH = _clp.ClippingRectangle.Height;

                        // Example: a rectangle at X 50 and width 200 on a 300-wide view, dragged
                        // right by 80, reaches X 130; because 130 + 200 exceeds 300, it is clamped
                        // back to X 100.
                        double diffX = ptMove.X - _startPoint.X;
                        double diffY = ptMove.Y - _startPoint.Y;
                        rX += diffX;
                        rY += diffY;
                        // Right and bottom edges are clamped first, then left and top, so a
                        // rectangle larger than the view ends up pinned at 0; the horizontal bound
                        // uses the rendered ActualWidth, the vertical bound the set Height.
                        if ((rW + rX) > imgview1.ActualWidth) { rX = imgview1.ActualWidth - rW; }
                        if (rX < 0) rX = 0;
                        if ((rH + rY) > imgview1.Height) { rY = imgview1.Height - rH; }
                        if (rY < 0) rY = 0;

                        MoveCropToElement(imgview1, rX, rY, rW, rH);
                        _brOriginal = _clp.Fill;

                        // Moving the start point makes each event apply only the distance since
                        // the previous event.
                        _startPoint = ptMove;
                    }
                }
            }
        }

        private void RemoveCropFromCur()
        {
            // The layer is looked up from the element the adorner was added to, since _clp belongs
            // to that layer.
            System.Windows.Documents.AdornerLayer _al = System.Windows.Documents.AdornerLayer.GetAdornerLayer(_felCur);
            _al.Remove(_clp);
        }

        private void AddCropToElement(FrameworkElement fel)
        {
            if (_felCur != null)
            {
                RemoveCropFromCur();
            }

            // The first crop rectangle covers the whole displayed image; for example, a 1200×800
            // source shown 400 high gives a width of 1200 × 400/800 = 600, so the rectangle is
            // 0,0,600,400.
            double h = imgview1.Height;
            double w = imgview1.Source.Width * (h / imgview1.Source.Height);

            Rect rc = new Rect(0, 0, w, h);
            System.Windows.Documents.AdornerLayer _al = System.Windows.Documents.AdornerLayer.GetAdornerLayer(fel);
            _clp = new CroppingAdorner(fel, rc);
            _al.Add(_clp);

            _felCur = fel;
            SetClipColorGrey();
        }

        private void SetClipColorGrey()
        {
            if (_clp != null)
            {
                Color c = Colors.Black;
                // Alpha 110 of 255 makes the fill a semi-transparent black.
                c.A = 110;
                _clp.Fill = new SolidColorBrush(c);
            }
        }

        private void MoveCropToElement(FrameworkElement fel, double dbLeft, double dbTop, double dbWidth, double dbHeight)
        {
            if (_felCur != null)
            {
                RemoveCropFromCur();
            }

            Rect rc = new Rect(dbLeft, dbTop, dbWidth, dbHeight);
            System.Windows.Documents.AdornerLayer _al = System.Windows.Documents.AdornerLayer.GetAdornerLayer(fel);
            // A fresh adorner is built for every move instead of resizing the old one; CropChanged
            // is hooked only on these moved adorners.
            _clp = new CroppingAdorner(fel, rc);
            _al.Add(_clp);

            _clp.CropChanged += new RoutedEventHandler(CropChanged);
            _felCur = fel;
            SetClipColorGrey();
        }

        private void Exit_CropMode()
        {
            // These three lines run on every call, even outside crop mode, so zoom and fit clicks
            // also mark the image modified and enable Save.
            apply.IsEnabled = false;
            IsModified = true;
            save.IsEnabled = true;

            // Outside crop mode there is no adorner or handler to remove.
            if (bIsCropEnable == false) return;
            bIsCropEnable = false;

            if (_felCur != null)
            {
                RemoveCropFromCur();
                // Dettach the handlers to the image view. 
                imgview1.MouseLeftButtonDown -= new MouseButtonEventHandler(Window1_MouseLeftButtonDown);
                // Removing with a new delegate works because delegates with the same target and
                // method compare equal.
                imgview1.MouseLeftButtonUp -= new MouseButtonEventHandler(Window1_MouseLeave);
                imgview1.MouseMove -= new MouseEventHandler(Window1_MouseMove);
            }
        }

        private void CropChanged(object sender, RoutedEventArgs rea)
        {
        }

        private void cropbtn_Click(object sender, RoutedEventArgs e)
        {
            apply.IsEnabled = true;
            bIsCropEnable = true;
            // The adorner must exist before its Fill is read on the next line.
            AddCropToElement(imgview1);
            _brOriginal = _clp.Fill;

            // Alloce the handlers to the image view. Detach the handlers when close the cropping mode
            imgview1.MouseLeftButtonDown += new MouseButtonEventHandler(Window1_MouseLeftButtonDown);
            imgview1.MouseLeftButtonUp += new MouseButtonEventHandler(Window1_MouseLeave);
            imgview1.MouseMove += new MouseEventHandler(Window1_MouseMove);
        }

        private void applyCrop_Click(object sender, RoutedEventArgs e)
        {
            Rect rect = _clp.ClippingRectangle;
            // One ratio serves both axes because the image is scaled uniformly; for example, a
            // 2000-pixel-high bitmap shown 500 high gives 4, so a view rectangle of 10,20,100,50
            // crops 40,80,400,200 pixels, with fractions truncated.
            double resizeRatio = currImgHandler.CurrentBitmap.Height / imgview1.Height;

            int x = (int)(rect.X * resizeRatio);
            int y = (int)(rect.Y * resizeRatio);
            int width = (int)(rect.Width * resizeRatio);
            int height = (int)(rect.Height * resizeRatio);

            currImgHandler.CurrentCropHandler.Crop(x, y, width, height);

            // The cropped bitmap is repainted before leaving crop mode, which removes the adorner
            // and detaches the drag handlers.
            PaintImage();
            Exit_CropMode();
        }

        private void zoom_in_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // Each click grows the view by 100, capped at the bitmap's pixel height.
            imgview1.Height = imgview1.Height + 100;
            if (imgview1.Height >= currImgHandler.CurrentBitmap.Height)
            {
                imgview1.Height = currImgHandler.CurrentBitmap.Height;
            }
        }

        private void zoom_out_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // Example: with a 450 viewport, a height of 500 drops to 400 and is raised back to
            // 450.
            imgview1.Height = imgview1.Height - 100;
            if (imgview1.Height <= scrollbar.ViewportHeight)
            {
                imgview1.Height = scrollbar.ViewportHeight;
            }
        }

        private void mirror_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // RotateNoneFlipX mirrors left to right.
            currImgHandler.CurrentRotationHandler.Flip(System.Drawing.RotateFlipType.RotateNoneFlipX);
            PaintImage();
            IsModified = true;
        }

        private void flip_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // Rotate180FlipX amounts to a top-to-bottom flip.
            currImgHandler.CurrentRotationHandler.Flip(System.Drawing.RotateFlipType.Rotate180FlipX);
            PaintImage();
            IsModified = true;
        }

        private void cw90_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // Rotate90FlipNone turns the image 90 degrees clockwise.
            currImgHandler.CurrentRotationHandler.Flip(System.Drawing.RotateFlipType.Rotate90FlipNone);
            PaintImage();
            IsModified = true;
        }

        private void ccw90_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // Rotate270FlipNone turns the image 90 degrees counter-clockwise.
            currImgHandler.CurrentRotationHandler.Flip(System.Drawing.RotateFlipType.Rotate270FlipNone);
            PaintImage();
            IsModified = true;
        }

        private void original_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // Makes the view height equal to the bitmap's pixel height.
            imgview1.Height = currImgHandler.CurrentBitmap.Height;
        }

        private void fit_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            imgview1.Height = scrollbar.ViewportHeight;
        }

        private void reset_Click(object sender, RoutedEventArgs e)
        {
            Exit_CropMode();
            // The current bitmap is disposed and the file handler's memory freed before a new
            // handler reloads the same path, discarding all edits.
            currImgHandler.CurrentBitmap.Dispose();
            currImgHandler.CurrentFileHandler.FreeInternalMemory();
            currImgHandler = new CurrentImageHandler();
            EditFilePath = MainWnd.Edit_FilePath(String.Empty);
            currImgHandler.CurrentFileHandler.Load(EditFilePath);

            PaintImage();
            // These must follow Exit_CropMode, which sets IsModified and enables Save.
            IsModified = false;
            save.IsEnabled = false;
            imgview1.Height = scrollbar.ViewportHeight;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            if (IsModified)
            {
                // Choosing No keeps the window open with its edits.
                if (MessageBoxResult.No == MessageBox.Show(local.GetString("strImageChanged"), local.GetString("strExit"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk))
                    return;
            }
            this.Close();
        }

        private void SaveFile()
        {
            string strDir = Path.GetDirectoryName(EditFilePath);
            string strPreName = Path.GetFileNameWithoutExtension(EditFilePath);

            // Create a new instance of the SaveFileDialog class and set properties.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.RestoreDirectory = true;
            dlg.InitialDirectory = strDir;
            dlg.FilterIndex = 1;
            Console.WriteLine("The file extension is {0}", Path.GetExtension(EditFilePath).ToLower());
            // The dialog offers only the source file's type: .tif and .bmp keep theirs, and
            // anything else is offered as .jpg.
            if (Path.GetExtension(EditFilePath).ToLower() == ".tif")
                dlg.Filter = "tif Files (*.tif)|*.tif";
            else if (Path.GetExtension(EditFilePath).ToLower() == ".bmp")
                dlg.Filter = "bmp Files (*.bmp)|*.bmp";
            else
                dlg.Filter = "jpg Files (*.jpg)|*.jpg";

            // Suggests the source's base name, and the filter supplies the extension.
            dlg.FileName = strPreName;
            try
            {
                // When nothing has changed, no dialog appears and Save stays disabled.
                if (IsModified)
                {
                    if (dlg.ShowDialog() == true)
                    {
                        currImgHandler.CurrentFileHandler.Save(dlg.FileName);
                        // After a successful save, Save stays disabled until another edit enables
                        // it.
                        IsModified = false;
                    }
                    else
                    {
                        save.IsEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                // The image is still unsaved, so Save is offered again.
                save.IsEnabled = true;
                MessageBox.Show(local.GetString("strErrorOccured") + e.Message, local.GetString("strImageProcessing"), MessageBoxButton.OK);
            }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // Save is disabled while saving; SaveFile enables it again only if the dialog is
            // cancelled or the save fails.
            save.IsEnabled = false;
            SaveFile();
        }

        private void enhance_Click(object sender, RoutedEventArgs e)
        {
            EnhanceWindow scWnd = new EnhanceWindow();
            // Shown modally; the dialog works on this window through EditWnd.
            scWnd.ShowDialog();
        }

        private void filter_Click(object sender, RoutedEventArgs e)
        {
            FilterWindow flWnd = new FilterWindow();
            flWnd.ShowDialog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to int, and the repaint shows the new brightness.
            SetBrightness((int)(e.NewValue));	// Using Slider control for brightness
            PaintImage();
        }
    }
}
