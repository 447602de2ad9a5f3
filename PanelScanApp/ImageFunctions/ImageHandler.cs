using System.Drawing;
using System.Drawing.Imaging;

namespace ImageFunctions
{
    /// <summary>
    /// Holds the bitmap being edited. Colour adjustments (ProcessBitmap) are made from the
    /// bitmap as it was before them, so RestorePrevious followed by a new adjustment replaces the
    /// last one instead of adding to it; setting CurrentBitmap (load, crop, rotate) keeps what
    /// has been done.
    /// </summary>
    public class ImageHandler
    {
        private Bitmap m_Bitmap;
        private Bitmap m_Previous;

        public Bitmap CurrentBitmap
        {
            get { return m_Bitmap; }
            set { m_Bitmap = value; m_Previous = null; }
        }

        public string CurrentBitmapPath { get; set; }

        public void RestorePrevious()
        {
            if (m_Previous == null) return;
            m_Bitmap.Dispose();
            m_Bitmap = m_Previous;
            m_Previous = null;
        }

        public void ProcessBitmap(ColorMatrix colorMatrix)
        {
            Bitmap adjusted = new Bitmap(m_Bitmap.Width, m_Bitmap.Height);
            if (m_Bitmap.HorizontalResolution > 0)
                adjusted.SetResolution(m_Bitmap.HorizontalResolution, m_Bitmap.VerticalResolution);
            using (ImageAttributes attributes = new ImageAttributes())
            using (Graphics g = Graphics.FromImage(adjusted))
            {
                attributes.SetColorMatrix(colorMatrix);
                g.DrawImage(m_Bitmap, new Rectangle(0, 0, m_Bitmap.Width, m_Bitmap.Height), 0, 0, m_Bitmap.Width, m_Bitmap.Height, GraphicsUnit.Pixel, attributes);
            }
            m_Previous = m_Bitmap;
            m_Bitmap = adjusted;
        }
    }
}
