using ImageFunctions;

namespace ImageProcessingWPF4
{
    /// <summary>
    /// The image the edit window works on, with the handlers that load, adjust, crop, rotate and
    /// save it.
    /// </summary>
    public class CurrentImageHandler : ImageHandler
    {
        public CurrentImageHandler()
        {
            CurrentFileHandler = new ImageFileHandler(this);
            CurrentBrightnessHandler = new BrightnessHandler(this);
            CurrentContrastHandler = new ContrastHandler(this);
            CurrentCropHandler = new CropHandler(this);
            CurrentRotationHandler = new RotationHandler(this);
        }

        public ImageFileHandler CurrentFileHandler { get; private set; }
        public BrightnessHandler CurrentBrightnessHandler { get; private set; }
        public ContrastHandler CurrentContrastHandler { get; private set; }
        public CropHandler CurrentCropHandler { get; private set; }
        public RotationHandler CurrentRotationHandler { get; private set; }
    }
}
