/*
 * Adjusts brightness by having the shared ImageHandler restore its previous image and then apply a
 * ColorMatrix whose translation row adds one offset to red, green and blue.
 */
#region Using Directives

using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

#endregion

namespace ImageFunctions
{
    /// <summary>
    /// Implements the brightness handler exposed by the Image class
    /// </summary>
    public class BrightnessHandler
    {
        #region def

        private ImageHandler imageHandler;

        #endregion def

        #region init

        public BrightnessHandler(ImageHandler imageHandler)
        {
            this.imageHandler = imageHandler;
        }

        #endregion init

        public void SetBrightness(int brightness)
        {
            imageHandler.RestorePrevious();

            // Clamping keeps the offset within -1..1; for example 128 gives 128/255 ≈ 0.502, and
            // 300 is cut to 255, giving 1.0.
            if (brightness < -255) brightness = -255;
            if (brightness > 255) brightness = 255;

            // Create a ColorMatrix and test brightness.
            System.Drawing.Imaging.ColorMatrix colorMatrix = 
                new ColorMatrix(CurrentColorMatrix.Array);

            colorMatrix.Matrix40 = colorMatrix.Matrix41 = 
                colorMatrix.Matrix42 = (float)brightness / 255f;

            imageHandler.ProcessBitmap(colorMatrix);
        }
    }
}
