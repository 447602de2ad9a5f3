/*
 * Adjusts contrast by having the shared ImageHandler restore its previous image and then apply a
 * ColorMatrix that scales red, green and blue by one factor and offsets them by a matching amount.
 */
#region Using Directives

using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

#endregion

namespace ImageFunctions
{
    /// <summary>
    /// Implements the contrast handler exposed by the Image class
    /// </summary>
    public class ContrastHandler
    {
        #region def

        private ImageHandler imageHandler;

        #endregion def

        #region init

        public ContrastHandler(ImageHandler imageHandler)
        {
            this.imageHandler = imageHandler;
        }

        #endregion init

        public void SetContrast(float contrast)
        {
            imageHandler.RestorePrevious();

            if (contrast < -100) contrast = -100;
            if (contrast >  100) contrast =  100;

            // Scale the contrast
            contrast = (100.0f + contrast) / 100.0f;
            // The -100..100 input becomes the factor ((100 + c)/100)², which lies in 0..4; for
            // example 50 gives 1.5 and then 2.25, and -100 gives 0.
            contrast *= contrast;

            // Create a ColorMatrix and test contrast.
            System.Drawing.Imaging.ColorMatrix colorMatrix = 
                new ColorMatrix(CurrentColorMatrix.Array);

            // Scaling a channel by f and adding (1 - f)/2 leaves 0.5 at 0.5, so mid-gray is the
            // pivot; for f = 2.25 the offset is -0.625.
            float C = (1.0f - contrast) / 2.0f;

            colorMatrix.Matrix00 = 
                colorMatrix.Matrix11 = 
                colorMatrix.Matrix22 = contrast;
            colorMatrix.Matrix40 = 
                colorMatrix.Matrix41 = 
                colorMatrix.Matrix42 = C;

            imageHandler.ProcessBitmap(colorMatrix);
        }

    }
}
