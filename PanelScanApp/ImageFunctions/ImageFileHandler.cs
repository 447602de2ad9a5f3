using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace ImageFunctions
{
    /// <summary>
    /// Loads an image file into a Bitmap handed to the ImageHandler, and writes the current bitmap
    /// back out in a format picked from the file extension.
    /// </summary>
    public class ImageFileHandler
    {
        ImageHandler imageHandler;

        internal Bitmap currBitmap = null;
        MemoryStream ms = null;

        public ImageFileHandler(ImageHandler imageHandler)
        {
            this.imageHandler = imageHandler;
        }

        /// <summary>
        /// Reading the whole file into memory first means the file on disk is not held open, so
        /// Save can later delete or overwrite that same path.
        /// </summary>
        public void Load(string bitmapPath)
        {
            // The fields drop the earlier image, which stays the handler's current one until this
            // load succeeds, so a failed load frees only what it made.
            ms = null;
            currBitmap = null;
            try
            {
                //////////////////////////////////////////////////////////////////////////////////////////
                // Note: The bitmap object is hold the stream.
                // To free the memeory, dispose the object and release the stream.

                ms = new MemoryStream(File.ReadAllBytes(bitmapPath));
                //this.ms is holding the internal data.
                currBitmap = new Bitmap(ms);
                //////////////////////////////////////////////////////////////////////////////////////////
                imageHandler.CurrentBitmap = currBitmap;
                imageHandler.CurrentBitmapPath = bitmapPath;
            }
            catch (Exception e)
            {
                // On failure, whatever was created is released and the error is shown instead of
                // thrown, so callers get no exception and the handler's bitmap is left as it was.
                FreeInternalMemory();

                ResourceManager res = new ResourceManager("PanelScanApp.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
                MessageBox.Show(res.GetString("strErrorOccured") + e.Message, res.GetString("strImageProcessing"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void Save(string filePath)
        {
            // The new path is recorded before writing, so it changes even if the write fails.
            imageHandler.CurrentBitmapPath = filePath;
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                Debug.WriteLine("Delete file in ImageFileHandler---" + filePath);
            }

            // The extension is lower-cased, so ".JPG" and ".jpg" both select the JPEG encoder;
            // any extension with no encoder of its own is written as JPEG.
            string strExtension = Path.GetExtension(filePath).ToLower();
            if (strExtension == ".jpg")
                imageHandler.CurrentBitmap.Save(filePath, ImageFormat.Jpeg);
            else if (strExtension == ".bmp")
                imageHandler.CurrentBitmap.Save(filePath, ImageFormat.Bmp);
            else if (strExtension == ".tif")
                imageHandler.CurrentBitmap.Save(filePath, ImageFormat.Tiff);
            else if (strExtension == ".png")
                imageHandler.CurrentBitmap.Save(filePath, ImageFormat.Png);
            else
                imageHandler.CurrentBitmap.Save(filePath, ImageFormat.Jpeg);
        }

        /// <summary>
        /// The bitmap is disposed before the stream because it still reads its pixel data from that
        /// stream.
        /// </summary>
        public void FreeInternalMemory()
        {
            if (currBitmap != null)
                currBitmap.Dispose();

            if (ms != null)
                ms.Dispose();
        }
    }
}
