/*
 * Crops the shared ImageHandler's bitmap to a pixel rectangle by storing a clipped copy as
 * CurrentBitmap, which also clears its saved pre-adjustment bitmap.
 */
using System.Drawing;

namespace ImageFunctions
{
    public class CropHandler
    {
        private ImageHandler imageHandler;

        public CropHandler(ImageHandler imageHandler)
        {
            this.imageHandler = imageHandler;
        }

        /// <summary>
        /// Keeps the part of the bitmap inside the rectangle, in pixels.
        /// </summary>
        public void Crop(int x, int y, int width, int height)
        {
            Bitmap bitmap = imageHandler.CurrentBitmap;
            // Clips the request to the bitmap's bounds, e.g. (-10,0,50,50) on a 40x30 bitmap
            // becomes (0,0,40,30).
            Rectangle rect = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            imageHandler.CurrentBitmap = bitmap.Clone(rect, bitmap.PixelFormat);
        }
    }
}
