/*
 * Rotates or flips the edited image through the ImageHandler it is given.
 */
using System.Drawing;

namespace ImageFunctions
{
    public class RotationHandler
    {
        private ImageHandler imageHandler;

        public RotationHandler(ImageHandler imageHandler)
        {
            this.imageHandler = imageHandler;
        }

        public void Flip(RotateFlipType rotateFlipType)
        {
            // Works on a clone; assigning CurrentBitmap then clears the previous bitmap, so
            // RestorePrevious does nothing afterwards.
            Bitmap bitmap = (Bitmap)imageHandler.CurrentBitmap.Clone();
            bitmap.RotateFlip(rotateFlipType);
            imageHandler.CurrentBitmap = bitmap;
        }
    }
}
