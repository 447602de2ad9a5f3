namespace WpfPanel3
{
    /// <summary>
    /// Scan modes: the scanner's own codes (COLOR 2, GRAY 1, BW 0, which is scanned in gray and
    /// thresholded), and the same codes under the names the preview uses.
    /// </summary>
    enum SCAN_MODE
    {
        BW = 0,
        GRAY = 1,
        COLOR = 2,
        MODE_MONOCHROME = 0,
        MODE_GRAY = 1,
        MODE_SHADES = 1,
        MODE_COLOR = 2,
        MODE_RGB = 2
    }

    /// <summary>
    /// The scanner's sources: flatbed, feeder front (simplex) and both sides (duplex); the
    /// offsets are added to a feeder source for the name-card and long-sheet sizes.
    /// </summary>
    enum SCAN_SOURCE
    {
        FB = 0,
        ADFF = 4,
        ADFT = 5,
        OFFSET_MAGA_P = 16,
        OFFSET_MAGA_L = 32
    }

    /// <summary>
    /// The scanner's file format for BMP pages (JPEG is 0).
    /// </summary>
    enum FILE_FORMAT
    {
        BMP = 1
    }

    /// <summary>
    /// What ScanImageReady reports: the run is over, feeder pages are ready while scanning goes
    /// on, or all pages are processed and ready.
    /// </summary>
    enum IMAGE_PROCESSING_STATUS : byte
    {
        FINISH = 0,
        SCANNING = 1,
        IMAGE_PROCESSING_FINISH = 2
    }

    class CSI
    {
        /// <summary>
        /// Scan-size indices of the size list (Auto, A4, A5, B5, Letter, Custom, NameCard,
        /// LongSheet) that change how the scan is made.
        /// </summary>
        public enum SCAN_SIZE
        {
            AUTO = 0,
            MANGA_P = 6,
            MANGA_L = 7
        }
    }
}
