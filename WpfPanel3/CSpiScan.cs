/*
 * Drives a document scanner through a native scanning library and post-processes the pages it
 * writes. StartScan and StartPreview each retry opening the device, build an ADF_SETPARAMETERS
 * block from the shared scan UI settings, and upload a gamma table. They then pass ScanImgCallback
 * to ADF_StartScan. The callback reacts to each status: it counts pages, sets the finish flag,
 * closes the progress dialog and shows messages, and either runs or starts DoImageProcess.
 * ImageProcessing polls the temp folder and crops, deskews, drops blank pages, upscales or
 * converts each page to 1 bit, then saves it to the UI save path, deletes the source and reports
 * through ScanImageReady. The worker thread and the callback share the page count, the finish flag
 * and the static processing flags.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;

namespace WpfPanel3
{
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Drawing.Imaging;
    using PanelScanApp;

    /// <summary>
    /// One instance owns the temp folder, the callback delegate and the single image-processing
    /// thread; the processing option flags below are static, so every instance reads and writes the
    /// same values.
    /// </summary>
    public class CSpiScan
    {
        /// <summary>
        /// Signature the native library calls with a status code and a file string;
        /// ScanImgCallback, the only handler shown, returns true for every status.
        /// </summary>
        public delegate bool PFSCANNINGCALLBACK(int nStatus, String strFile);

        /// <summary>
        /// Kept in a field so the delegate handed to ADF_StartScan stays referenced for as long as
        /// this object lives, rather than being a temporary the garbage collector could reclaim
        /// while native code still holds it.
        /// </summary>
        private PFSCANNINGCALLBACK m_fScanningCallback = null;
        /// <summary>
        /// Pages reported by the scanner in the current ADF run; reset to 0 by StartScan, raised in
        /// the callback, and compared with the processed-file count to decide when ImageProcessing
        /// may stop.
        /// </summary>
        private int m_nADFScanCount = 0;
        /// <summary>
        /// Folder under local application data that ImageProcessing reads scanned pages from; it is
        /// emptied at construction and at the start of each scan.
        /// </summary>
        private String m_strTempPath = String.Empty;
        /// <summary>
        /// Output mode chosen by the user; for B&amp;W the scanner is driven in gray and this field
        /// tells ImageProcessing to threshold the result to 1 bit.
        /// </summary>
        private int m_ScanMode = (int)SCAN_MODE.COLOR;
        /// <summary>
        /// Cut-off for the 1-bit conversion: a sample strictly above it becomes a set bit.
        /// StartScan derives it from brightness for flatbed and fixes it at 128 for ADF.
        /// </summary>
        private int m_nThreshold = 128;
        /// <summary>
        /// Resolution the user asked for, which can exceed the 1200 DPI sent to the scanner; it is
        /// written into saved images and passed on in ScanImageReady.
        /// </summary>
        private int m_nResolution = 200;
        /// <summary>
        /// True between StartPreview and the finish callback, so the callback knows to show the
        /// preview instead of processing pages.
        /// </summary>
        private bool m_bPreviewScan = false;
        /// <summary>
        /// Set by StartScan when the scan size is Auto; it makes ImageProcessing crop each page to
        /// its content.
        /// </summary>
        private static bool m_AutoCrop = false;
        private static bool m_AutoDeskew = false;
        private static bool m_AutoRemoveBlank = false;
        private static bool m_TextEnhanced = false;
        private static bool m_HighResolutionConvert = false;
        /// <summary>
        /// Set only for a flatbed scan at Auto size; it makes ImageProcessing handle just the first
        /// file with the flatbed deskew and crop, and then return.
        /// </summary>
        private static bool m_bIsAutoCropOnFlatbed = false;
        /// <summary>
        /// False while the scanner is still delivering pages; ImageProcessing keeps polling until
        /// this is true and every counted page has been handled.
        /// </summary>
        private bool m_bIsFinishScan = true;
        /// <summary>
        /// Raised when a scan or preview begins and cleared by StopScan or by a failed open;
        /// bIsScanBusy returns it.
        /// </summary>
        private bool m_bScanBusy = false;
        private PanelScanApp.Localization local = new PanelScanApp.Localization();
        
        /// <summary>
        /// Fills a SYSTEMTIME with the current local time; StartScan uses it to name the output
        /// file.
        /// </summary>
        [DllImport("kernel32")]
        private static extern void GetLocalTime(ref SYSTEMTIME lpSystemTime);
        /// <summary>
        /// The open-retry loops treat a return of 0 as the device not being available and any other
        /// value as success.
        /// </summary>
        [DllImport("ADFSpi.dll", EntryPoint = "ADF_Open", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Open();
        [DllImport("ADFSpi.dll", EntryPoint = "ADF_Close", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Close();
        /// <summary>
        /// Marshalled as Unicode; the two strings give the folder and base file name the scanner
        /// writes to, and the struct goes by value.
        /// </summary>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "ADF_SetParameters")]
        public static extern int ADF_SetParameters(String strSavePath, String strSaveFilename, ADF_SETPARAMETERS param);
        /// <summary>
        /// Receives m_fScanningCallback; the status codes handled in ScanImgCallback arrive through
        /// it.
        /// </summary>
        [DllImport("ADFSpi.dll", EntryPoint = "ADF_StartScan")]
        public static extern int ADF_StartScan(PFSCANNINGCALLBACK pfScanningCallback);
        [DllImport("ADFSpi.dll", EntryPoint = "ADF_StopScan")]
        public static extern int ADF_StopScan();
        /// <summary>
        /// Takes a pointer to an unmanaged copy of the gamma table; the callers free that memory
        /// right after this call returns.
        /// </summary>
        [DllImport("ADFSpi.dll", EntryPoint = "ADF_SetGamma")]
        public static extern int ADF_SetGamma(IntPtr nGamma);
        [DllImport("ADFSpi.dll", EntryPoint = "EjectPaper")]
        public static extern int EjectPaper();

        #region DeleteObject
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        #endregion
        #region GetDC
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hwnd);
        #endregion
        #region Bitmap
        // 建立兼容DC
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        // 释放DC
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
        // 删除DC
        [DllImport("gdi32.dll")]
        public static extern int DeleteDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        // 选DC资源
        public static extern IntPtr SelectObject( IntPtr hdc, IntPtr hgdiobj );
        [DllImport("gdi32.dll")]
        // 复制
        public static extern int BitBlt(IntPtr hdcDst, int xDst, int yDst, int w, int h, IntPtr hdcSrc, int xSrc, int ySrc, Int32 rop);
    
        /// <summary>
        /// Creates a device-independent bitmap with the bit depth and palette given in BITMAPINFO;
        /// CopyToBpp draws into it through a memory DC.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi, uint Usage, out IntPtr bits, IntPtr hSection, uint dwOffset);

        /// <summary>
        /// Raster-operation code passed to BitBlt in CopyToBpp for a straight source-to-destination
        /// copy.
        /// </summary>
        static int SRCCOPY = 13369376;
        /// <summary>
        /// Used as biCompression (uncompressed) and as the palette-usage argument of
        /// CreateDIBSection (palette holds RGB values).
        /// </summary>
        static uint BI_RGB = 0;
        static uint DIB_RGB_COLORS = 0;
        #endregion
        #region struct

        /// <summary>
        /// Field order matches the Win32 SYSTEMTIME layout that GetLocalTime fills through the ref
        /// parameter.
        /// </summary>
        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        /// <summary>
        /// Sequential layout passed by value to ADF_SetParameters, so fields must keep this order;
        /// the bool fields use the default struct marshalling as 4-byte Win32 BOOLs.
        /// </summary>
        public struct ADF_SETPARAMETERS
        {
            public int nScanMode;
            public int nScanDPI;
            /// <summary>
            /// Holds a SCAN_SOURCE value; for the manga sizes StartScan adds an offset to it on ADF
            /// sources.
            /// </summary>
            public int nScanSource;
            /// <summary>
            /// Scan-area corners in scanner pixels; StartScan sets x2 and y2 as x1 plus the width
            /// and height, rounded down to a multiple of 8.
            /// </summary>
            public int nScanArea_x1;
            public int nScanArea_y1;
            public int nScanArea_x2;
            public int nScanArea_y2;
            public int nBrightness;
            public int nContrast;
            public bool bAutoBrightnessContrast;
            public bool bUltrasonicDetect;
            public bool bStopScanOverlap;
            public bool bBlankPageRemoval;
            public bool bPreviewScan;
            public int nFileFormat;
        }

        /// <summary>
        /// A BITMAPINFOHEADER followed by a fixed 256-entry palette, so the one struct serves both
        /// the 1-bit and the 8-bit DIB in CopyToBpp.
        /// </summary>
        public struct BITMAPINFO
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;

            /// <summary>
            /// SizeConst 256 marshals the palette inline, so cols must hold exactly 256 elements
            /// before the struct is passed.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] cols;
        }
        #endregion
        /// <summary>
        /// Prepares an empty temp folder and binds the callback; the folder path ends with a
        /// backslash so file names can be appended directly.
        /// </summary>
        public CSpiScan()
        {
            m_bPreviewScan = false;
            m_nADFScanCount = 0;
            m_bScanBusy = false;
            m_strTempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ADFtemp\";
            Console.WriteLine("User local temp: {0}", m_strTempPath);

            // A missing folder is created; an existing one has every file deleted, so pages from
            // an earlier run are never picked up by ImageProcessing.
            if (!Directory.Exists(m_strTempPath))
            {
                Directory.CreateDirectory(m_strTempPath);
            }
            else
            {
                DirectoryInfo dir = new DirectoryInfo(m_strTempPath);
                foreach (FileInfo file in dir.GetFiles())
                {
                    file.Delete();
                }
            }
            // Bound once here and reused by both StartScan and StartPreview.
            m_fScanningCallback = new PFSCANNINGCALLBACK(ScanImgCallback);
        }
        /// <summary>
        /// Runs for each status the native library reports and routes it to the UI: it closes the
        /// device on end or error statuses, keeps m_bIsFinishScan and the page count current, and
        /// tells the scan UI what state the images are in. It returns true for every status,
        /// including unknown ones, which fall to default.
        /// </summary>
        private bool ScanImgCallback(int nStatus, String strFile)
        {
            // Local names for the integer status codes; the switch below is the only place they
            // are used.
            const int ADF_STATUS_FINISH = 0;
            const int ADF_STATUS_SCANNING = 1;
            const int ADF_STATUS_CANCEL = 2;
            const int ADF_STATUS_NO_PAPER = 3;
            const int ADF_STATUS_PAPER_SKEW = 4;
            const int ADF_STATUS_PAPER_JAM = 5;
            const int ADF_STATUS_COVER_OPEN = 6;
            const int ADF_STATUS_CALIBRATION = 7;
            const int ADF_STATUS_SCANNER_NOT_EXIST = 8;

            Debug.WriteLine("Check Scanner status:{0:G}", nStatus);

            // The title is read once so every message box in the switch uses the same caption.
            String strMsgTitle = Prescan.scanUI.getUiTitle();
            MessageBoxResult op;
            switch (nStatus)
            {
                // What finishing means depends on the preview flag and the selected source string;
                // a source other than the three listed only closes the device.
                case ADF_STATUS_FINISH:
                    ADF_Close();
                    // Flatbed preview end: the preview image is shown in the mode selected in the
                    // UI, then the dialog closes and FINISH is reported with a page count of 0.
                    if (m_bPreviewScan && Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "Flatbed")
                    {
                        m_bIsFinishScan = true;

                        m_bPreviewScan = false;
                        // Colour is the fallback if the UI mode string matches none of the three
                        // names.
                        int nScanMode = (int)SCAN_MODE.COLOR;
                        if (Prescan.scanUI.m_strScanUI_ScanMode[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode] == "Color") nScanMode = (int)SCAN_MODE.COLOR;
                        if (Prescan.scanUI.m_strScanUI_ScanMode[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode] == "Gray") nScanMode = (int)SCAN_MODE.GRAY;
                        if (Prescan.scanUI.m_strScanUI_ScanMode[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode] == "B&W") nScanMode = (int)SCAN_MODE.BW;

                        Prescan.previewUI.DisplayPreviewImage(nScanMode);
                        // The half-second pause comes after the preview display call and before
                        // the dialog is closed.
                        System.Threading.Thread.Sleep(500);

                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                            Prescan.scanUI.TerminateThread();
                        }
                        // Reports with the processing threshold and resolution from the last
                        // StartScan, since StartPreview does not change them.
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);

                    }
                    else if (!m_bPreviewScan && Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "Flatbed")
                    {
                        // Flatbed full scan end: the flag is set first so that ImageProcessing,
                        // which runs synchronously here on the callback thread, leaves its polling
                        // loop after the files are handled.
                        m_bIsFinishScan = true;
                        if (Prescan.scanningDlg != null)
                        {
                            String strDisplayMessage = local.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strDisplayMessage);
                            bool bResult = false;
                            // Only runs when a progress dialog exists; without one, the flatbed
                            // pages stay in the temp folder unprocessed.
                            DoImageProcess();
                            System.Threading.Thread.Sleep(500);
                            Prescan.scanUI.TerminateThread();
                        }
                    }
                    else if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Simplex)" ||
                        Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Duplex)")
                    {
                        // ADF end: the final status counts as one more page, and the processing
                        // thread is started if the scanning statuses have not already started it.
                        m_nADFScanCount++;

                        String strDisplayMessage = local.GetString("strScannedPages") + m_nADFScanCount.ToString();
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.DisplayMessage(strDisplayMessage);

                            strDisplayMessage = local.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strDisplayMessage);
                            bool bResult = false;
                            Debug.WriteLine("Auto Crop || AutoRemoveBlank= true.");
                            // Only one processing thread per scan; StartScan and StartPreview
                            // abort and clear it before the next run.
                            if (imgProcessThread == null)
                            {
                                imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                                imgProcessThread.Start();
                            }
                            System.Threading.Thread.Sleep(500);
                            Prescan.scanUI.TerminateThread();
                        }
                        // Set after the thread has been started, so a worker that is already
                        // polling keeps looping until it sees the run has ended.
                        m_bIsFinishScan = true;
                    }
                    break;
                // Sent per page while an ADF run is in progress: it clears the finish flag, bumps
                // the count and reports SCANNING with the running page number. For a flatbed
                // source only the flag changes.
                case ADF_STATUS_SCANNING:
                    m_bIsFinishScan = false;
                    if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Simplex)" ||
                        Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Duplex)")
                    {
                        m_nADFScanCount++;

                        String strDisplayMessage = local.GetString("strScannedPages") + m_nADFScanCount.ToString();
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.DisplayMessage(strDisplayMessage);
                        }
                        bool bResult = false;
                        Debug.WriteLine("Auto Crop = true.");
                        // The first page of a run starts the worker, which then polls the temp
                        // folder for later pages on its own.
                        if (imgProcessThread == null)
                        {
                            imgProcessThread = new Thread(new ThreadStart(DoImageProcess));
                            imgProcessThread.Start();
                        }
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.SCANNING, m_ScanMode, m_nThreshold, m_nADFScanCount, m_nResolution);
                    }
                    break;
                // Cancel, skew, jam and cover-open share one pattern. With no pages counted, the
                // dialog closes and FINISH is reported. With pages counted and no processing flag
                // set, IMAGE_PROCESSING_FINISH is reported with the page count.
                case ADF_STATUS_CANCEL:
                    ADF_Close();
                    m_bIsFinishScan = true;
                    if (m_nADFScanCount == 0)
                    {
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                            Prescan.scanUI.TerminateThread();
                        }
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);
                    }
                    // Example: three ADF pages counted and crop, blank removal, upscaling and
                    // flatbed crop all off gives IMAGE_PROCESSING_FINISH with a count of 3.
                    if (!m_AutoCrop && !m_AutoRemoveBlank && !m_HighResolutionConvert && !m_bIsAutoCropOnFlatbed && m_nADFScanCount != 0)
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH, m_ScanMode, m_nThreshold, m_nADFScanCount, m_nResolution);
                    // The message shown for this status is the one stored under the double-feed
                    // key.
                    MessageBox.Show(local.GetString("strDoubleFeedOccurred"), strMsgTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case ADF_STATUS_NO_PAPER:
                    ADF_Close();
                    m_bIsFinishScan = true;
                    if (Prescan.scanningDlg != null)
                    {
                        Prescan.scanningDlg.ScanningDlgClose();
                        Prescan.scanUI.TerminateThread();
                    }
                    Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);
                    MessageBox.Show(local.GetString("strNoPaper"), strMsgTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                // Same handling as cancel, differing only in the message shown last.
                case ADF_STATUS_PAPER_SKEW:
                    ADF_Close();
                    m_bIsFinishScan = true;
                    if (m_nADFScanCount == 0)
                    {
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                            Prescan.scanUI.TerminateThread();
                        }
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);
                    }
                    if (!m_AutoCrop && !m_AutoRemoveBlank && !m_HighResolutionConvert && !m_bIsAutoCropOnFlatbed && m_nADFScanCount != 0)
                            Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH, m_ScanMode, m_nThreshold, m_nADFScanCount, m_nResolution);
                    MessageBox.Show(local.GetString("strPaperSkew"), strMsgTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                // Same handling as cancel, with the page count logged before the branch.
                case ADF_STATUS_PAPER_JAM:
                    ADF_Close();
                    m_bIsFinishScan = true;
                    Debug.WriteLine("Paper Jam m_nADFScanCount = {0}", m_nADFScanCount);
                    if (m_nADFScanCount == 0)
                    {
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                            Prescan.scanUI.TerminateThread();
                        }
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);
                    }
                    if (!m_AutoCrop && !m_AutoRemoveBlank && !m_HighResolutionConvert && !m_bIsAutoCropOnFlatbed && m_nADFScanCount != 0)
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH, m_ScanMode, m_nThreshold, m_nADFScanCount, m_nResolution);
                    MessageBox.Show(local.GetString("strPaperJam"), strMsgTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                // Here the message box comes first and a one-second pause follows it, before the
                // dialog is closed and the state is reported.
                case ADF_STATUS_COVER_OPEN:
                    ADF_Close();
                    m_bIsFinishScan = true;
                    MessageBox.Show(local.GetString("strCoverOpen"), strMsgTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    System.Threading.Thread.Sleep(1000);
                    if (m_nADFScanCount == 0)
                    {
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                            Prescan.scanUI.TerminateThread();
                        }
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);
                    }
                    if (!m_AutoCrop && !m_AutoRemoveBlank && !m_HighResolutionConvert && !m_bIsAutoCropOnFlatbed && m_nADFScanCount != 0)
                        Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH, m_ScanMode, m_nThreshold, m_nADFScanCount, m_nResolution);
                    break;
                // The dialog closes after the user answers; answering OK launches the calibration
                // tool, and FINISH with 0 pages is reported either way.
                case ADF_STATUS_CALIBRATION:
                    ADF_Close();
                    m_bIsFinishScan = true;
                    op = MessageBox.Show(local.GetString("strCalibrationRequired"), strMsgTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (Prescan.scanningDlg != null)
                    {
                        Prescan.scanningDlg.ScanningDlgClose();
                        Prescan.scanUI.TerminateThread();
                    }
                    if (op == MessageBoxResult.OK)
                    {
                        // The tool is expected in the same folder as the running executable, under
                        // the name Calibration Utility.
                        String path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                        String CalFile = path + @"\Calibration Utility";
                        Process.Start(CalFile);
                    }
                    Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);
                    break;
                // Dialog closed and FINISH reported before the message box, so the UI is already
                // reset while the message is up.
                case ADF_STATUS_SCANNER_NOT_EXIST:
                    ADF_Close();
                    m_bIsFinishScan = true;
                    if (Prescan.scanningDlg != null)
                    {
                        Prescan.scanningDlg.ScanningDlgClose();
                        Prescan.scanUI.TerminateThread();
                    }
                    Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.FINISH, m_ScanMode, m_nThreshold, 0, m_nResolution);
                    MessageBox.Show(local.GetString("strScannerNotFound"), strMsgTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                default: break;
            }
            return true;
        }
       
        #region ImageProcessingFunction
        /// <summary>
        /// True when any of the five static processing flags is set; StartScan sets them, so the
        /// answer reflects the last scan's settings.
        /// </summary>
        public bool IsImageProcessNeeded()
        {
            if (m_AutoCrop == true ||
                m_AutoDeskew == true ||
                m_AutoRemoveBlank == true ||
                m_HighResolutionConvert == true ||
                m_bIsAutoCropOnFlatbed == true)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Simple readers of the static flags that StartScan set for the last scan.
        /// </summary>
        public bool IsRemoveBlankNeeded()
        {
            if (m_AutoRemoveBlank == true)
                return true;
            else
                return false;
        }
        public bool IsCropNeeded()
        {
            if (m_AutoCrop == true)
                return true;
            else
                return false;
        }
        public bool IsDeskewNeeded ()
        {
            if (m_AutoDeskew == true)
                return true;
            else
                return false;
        }

        public bool IsHighResolutionConvert()
        {
            return m_HighResolutionConvert;
        }

        /// <summary>
        /// Runs a low-resolution colour preview of the prescan area and writes it to the scanner
        /// folder under the prescan file name, where the finish callback displays it.
        /// </summary>
        public void StartPreview()
        {
            // Any worker still running from an earlier scan is aborted so it cannot touch the new
            // run's files or counters.
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }

            m_bPreviewScan = true;
            m_bScanBusy = true;

            ADF_SETPARAMETERS param;
            int nResult;
            int nCount = 0;
            // Up to five open attempts 300 ms apart; each failed attempt also closes the device.
            // After the fifth failure the user is told the scanner is busy, the dialog closes, the
            // busy flag is cleared and nothing is scanned.
            for (int i = 0; i < 5; i++)
            {
                if (0 == ADF_Open())
                {
                    ADF_Close();
                    nCount++;
                    System.Threading.Thread.Sleep(300);
                    if (nCount == 5)
                    {
                        MessageBox.Show(local.GetString("strScannerBusy"));
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                        }
                        m_bScanBusy = false;
                        return;
                    }
                }
                else
                {
                    break;
                }
            }

            //get scan parameters
            param.nScanMode = (int)SCAN_MODE.COLOR;
            // The preview always scans in colour at the prescan DPI over the whole prescan width
            // and height from the origin.
            param.nScanDPI = Prescan.scanUI.m_nMtwmIni_PreScanDpi;
            // Flatbed is the default when the source string matches none of the three names.
            param.nScanSource = (int)SCAN_SOURCE.FB;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "Flatbed") param.nScanSource = (int)SCAN_SOURCE.FB;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Simplex)") param.nScanSource = (int)SCAN_SOURCE.ADFF;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Duplex)") param.nScanSource = (int)SCAN_SOURCE.ADFT;

            param.nScanArea_x1 = 0;
            param.nScanArea_y1 = 0;
            param.nScanArea_x2 = Prescan.scanUI.m_nMtwmIni_PreScanWidth;
            param.nScanArea_y2 = Prescan.scanUI.m_nMtwmIni_PreScanHeight;
            param.nBrightness = Prescan.scanUI.m_nMtwmIni_SettingSection_Brightness;
            param.nContrast = Prescan.scanUI.m_nMtwmIni_SettingSection_Contrast;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_AutoBrightnessContrast == 1) param.bAutoBrightnessContrast = true;
            else param.bAutoBrightnessContrast = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 1) param.bUltrasonicDetect = true;
            else param.bUltrasonicDetect = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_StopScanWhenOverlap == 1) param.bStopScanOverlap = true;
            else param.bStopScanOverlap = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_BlankPageRemoval == 1) param.bBlankPageRemoval = true;
            else param.bBlankPageRemoval = false;

            // Only the static flag changes here; the preview gamma below does not depend on it.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_TextEnhanced == 1)
            {
                m_TextEnhanced = true;
            }
            else
            {
                m_TextEnhanced = false;
            }

            // BMP is used, and ImageProcessing picks up only .jpg and .bmp files.
            param.bPreviewScan = true;
            param.nFileFormat = (int)FILE_FORMAT.BMP;

            //Scan preview image anyway
            param.bAutoBrightnessContrast = false;

            // Fixed gamma coefficient used for the preview table; StartScan varies it per source
            // and text setting.
            double coefficient = 1.8;
            int nContrastOffset = 0;
            //Scan preview image anyway
            param.bAutoBrightnessContrast = true;
            // The offset is 0, so the contrast sent to the gamma table is the UI contrast
            // unchanged.
            param.nContrast += nContrastOffset;
            // 256 entries for each of three channels, 768 unsigned ints in all, which
            // GetGammaTable fills from contrast, brightness and the coefficient.
            uint[] gammaBuffer = new uint[(256 * 3)];
            ImageProcess imageProcess = new ImageProcess();
            imageProcess.GetGammaTable(ref gammaBuffer, param.nContrast, param.nBrightness, coefficient);

            // Four bytes per uint, so 768 entries become 3072 bytes copied bit for bit into the
            // byte array.
            byte[] gamma = new byte[gammaBuffer.Length * 4];
            Buffer.BlockCopy(gammaBuffer, 0, gamma, 0, gamma.Length);
            int nGammaSize = Marshal.SizeOf(gamma[0]) * gamma.Length;
            // The byte size is 1, so the allocation is exactly 3072 bytes; it is freed as soon as
            // ADF_SetGamma returns.
            IntPtr pGamma = Marshal.AllocHGlobal(nGammaSize);
            Marshal.Copy(gamma, 0, pGamma, gamma.Length);
            ADF_SetGamma(pGamma);
            Marshal.FreeHGlobal(pGamma);

            // Result codes from these two calls are stored but not checked.
            nResult = ADF_SetParameters(Prescan.scanUI.m_strLocalAppDataScannerDir, Prescan.scanUI.m_strMtwmIni_PreScanFile, param);
            nResult = ADF_StartScan(m_fScanningCallback);

            // StopScan runs once ADF_StartScan has returned; it clears the busy flag and tells the
            // device to stop.
            StopScan();
        }
        #endregion
        /// <summary>
        /// Prepares and starts a full scan. The UI settings become scanner parameters, processing
        /// flags, a threshold and a target resolution, and a gamma table is uploaded before the
        /// start. Pages arrive through ScanImgCallback and are processed from the temp folder.
        /// </summary>
        public void StartScan()
        {
            //AutoCrop on Flatbed
            m_bIsAutoCropOnFlatbed = false;
            // Cleared first so a worker from a previous run cannot race with the folder clean-up
            // below.
            if (imgProcessThread != null)
            {
                imgProcessThread.Abort();
                imgProcessThread = null;
            }
            // Same folder preparation as the constructor, with a half-second pause after creating
            // the folder.
            if (!Directory.Exists(m_strTempPath))
            {
                Directory.CreateDirectory(m_strTempPath);
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                DirectoryInfo dir = new DirectoryInfo(m_strTempPath);
                foreach (FileInfo file in dir.GetFiles())
                {
                    file.Delete();
                }
            }

            // The scan does not start if the folder could not be created.
            if (!Directory.Exists(m_strTempPath)) return;

            // Scan sizes are rounded down to a multiple of this many pixels.
            const int SIZE_OFFSET = 8;
            int nPaperWidth425 = 425;
            int nPaperHeight592 = 592;
            System.Windows.Rect rectPageSize = new System.Windows.Rect(0, 0, 0, 0);

            m_bScanBusy = true;
            m_nADFScanCount = 0;
            // A placeholder; the source check further down sets the real threshold.
            m_nThreshold = 0;
            ADF_SETPARAMETERS param;

            int nResult;
            int nCount = 0;
            // Same five-attempt open loop as StartPreview.
            for (int i = 0; i < 5; i++)
            {
                if (0 == ADF_Open())
                {
                    ADF_Close();
                    nCount++;

                    System.Threading.Thread.Sleep(300);
                    if (nCount == 5)
                    {
                        MessageBox.Show(local.GetString("strScannerBusy"));
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                        }
                        m_bScanBusy = false;
                        return;
                    }
                }
                else
                {
                    break;
                }
            }
            
            SYSTEMTIME st;
            st.wYear = 0;
            st.wMonth = 0;
            st.wDay = 0;
            st.wHour = 0;
            st.wMinute = 0;
            st.wSecond = 0;
            st.wMilliseconds = 0;
            st.wDayOfWeek = 0;
        
            GetLocalTime(ref st);

            String strYear = String.Format("{0:0000}", st.wYear);
            String strMonth = String.Format("{0:00}", st.wMonth);
            String strDay = String.Format("{0:00}", st.wDay);

            String strHour = String.Format("{0:00}", st.wHour);
            String strMinute = String.Format("{0:00}", st.wMinute);
            String strSecond = String.Format("{0:00}", st.wSecond);

            // The output base name is a four-digit year, two-digit month and day, a dash, then
            // two-digit hour, minute and second.
            string strFileName = strYear + strMonth + strDay + "-" + strHour + strMinute + strSecond;

            param.nScanSource = (int)SCAN_SOURCE.FB;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "Flatbed") param.nScanSource = (int)SCAN_SOURCE.FB;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Simplex)") param.nScanSource = (int)SCAN_SOURCE.ADFF;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Duplex)") param.nScanSource = (int)SCAN_SOURCE.ADFT;

            param.nBrightness = Prescan.scanUI.m_nMtwmIni_SettingSection_Brightness;
            param.nContrast = Prescan.scanUI.m_nMtwmIni_SettingSection_Contrast;
            // Flatbed threshold is 128 minus brightness, clamped to 0..255; ADF always uses 128.
            if (param.nScanSource == (int)SCAN_SOURCE.FB)
            {
                // Example: brightness 20 gives 108; brightness -200 gives 328, clamped to 255;
                // brightness 300 gives -172, clamped to 0.
                if (128 - param.nBrightness < 0) m_nThreshold = 0;
                else if (128 - param.nBrightness > 255) m_nThreshold = 255;
                else m_nThreshold = 128 - param.nBrightness;
            }
            else
            {
                m_nThreshold = 128;
            }

            param.nScanMode = (int)SCAN_MODE.COLOR;
            // An index outside 0..2 leaves both modes at colour.
            switch (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode)
            {
                case 0:
                    {
                        param.nScanMode = (int)SCAN_MODE.COLOR;
                        m_ScanMode = (int)SCAN_MODE.COLOR;
                        break;
                    }
                case 1:
                    {
                        param.nScanMode = (int)SCAN_MODE.GRAY;
                        m_ScanMode = (int)SCAN_MODE.GRAY;
                        break;
                    }
                // B&W scans in gray with brightness 0; ImageProcessing turns pages into 1-bit
                // images with m_nThreshold.
                case 2:
                    {
                        param.nScanMode = (int)SCAN_MODE.GRAY;
                        m_ScanMode = (int)SCAN_MODE.BW;
                        param.nBrightness = 0;
                        break;
                    }
            }

            param.nScanDPI = 300;
            // The resolution string from the UI list is parsed with Convert.ToInt32, which throws
            // on non-numeric text; the 300 set just above is always overwritten.
            param.nScanDPI = Convert.ToInt32(Prescan.scanUI.m_strScanUI_ScanResolution[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanResolution]);
                        
            m_HighResolutionConvert = false;
            m_nResolution = param.nScanDPI;
            // Above 1200 the scanner is capped at 1200 while m_nResolution keeps the request; for
            // example, 2400 scans at 1200 and ImageProcessing upscales to 2400.
            if (param.nScanDPI > 1200)
            {
                m_HighResolutionConvert = true;
                param.nScanDPI = 1200;
            }

            // Built with the capped DPI; on ADF its ToCrop supplies the page rectangle for the
            // chosen size.
            CScanSize scanSize = new CScanSize(param.nScanDPI, Prescan.scanUI.m_nMtwmIni_PreScanWidth, Prescan.scanUI.m_nMtwmIni_PreScanHeight, nPaperWidth425, nPaperHeight592);
            
            // dpi/100 is integer division, so 250 DPI scales by 2. Example: prescan width 850 at
            // 300 DPI gives 850*3 = 2550, rounded down to a multiple of 8 = 2544.
            rectPageSize.Width = Prescan.scanUI.m_nMtwmIni_PreScanWidth * (param.nScanDPI / 100) / SIZE_OFFSET * SIZE_OFFSET;
            rectPageSize.Height = Prescan.scanUI.m_nMtwmIni_PreScanHeight * (param.nScanDPI / 100) / SIZE_OFFSET * SIZE_OFFSET;
            param.nScanArea_x1 = 0;
            param.nScanArea_y1 = 0;
            param.nScanArea_x2 = 0;
            param.nScanArea_y2 = 0;

            // Flatbed: the crop region from the preview is scaled by 2 and by dpi/100 into scanner
            // pixels, with width and height rounded down to a multiple of 8. Without a preview
            // window the area stays all zeros.
            if (param.nScanSource == (int)SCAN_SOURCE.FB)
            {
                if (Prescan.previewUI != null)
                {
                    Rect rect = Prescan.previewUI.GetCropRegion();
                    // Example: a crop 100 wide at 300 DPI gives 100*2*3 = 600 pixels, already a
                    // multiple of 8; 101 wide gives 606, rounded down to 600.
                    int nWidth = (int)rect.Width * 2 * (param.nScanDPI / 100);
                    int nHeight = (int)rect.Height * 2 * (param.nScanDPI / 100);
                    nWidth = (nWidth / 8) * 8;
                    nHeight = (nHeight / 8) * 8;

                    // The same factor scales the origin, so a left edge of 10 at 300 DPI starts at
                    // x = 60.
                    param.nScanArea_x1 = (int)rect.Left * 2 * (param.nScanDPI / 100);
                    param.nScanArea_y1 = (int)rect.Top * 2 * (param.nScanDPI / 100);

                    param.nScanArea_x2 = param.nScanArea_x1 + nWidth;
                    param.nScanArea_y2 = param.nScanArea_y1 + nHeight;
                }
            }
            else
            {
                // The names must stay in the same order as the scan-size index stored in the
                // settings, because that index picks the string.
                String[] strScanSize = { "Auto", "A4", "A5", "B5", "Letter", "Custom", "NameCard", "LongSheet" };
                Rect rect = scanSize.ToCrop(strScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize]);
                param.nScanArea_x1 = 0;
                param.nScanArea_y1 = 0;
                // The origin is always 0 for ADF, so x2 and y2 are the width and height, scaled
                // like the flatbed case and rounded down to a multiple of 8.
                param.nScanArea_x2 = (int)(rect.Width * 2 * (param.nScanDPI / 100)) / 8 * 8;
                param.nScanArea_y2 = (int)(rect.Height * 2 * (param.nScanDPI / 100)) / 8 * 8;
            }

            // Auto size is the only case that turns on content cropping.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize == (int)CSI.SCAN_SIZE.AUTO)
                m_AutoCrop = true;
            else m_AutoCrop = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_AutoBrightnessContrast == 1) param.bAutoBrightnessContrast = true;
            else param.bAutoBrightnessContrast = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 1) param.bUltrasonicDetect = true;
            else param.bUltrasonicDetect = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_StopScanWhenOverlap == 1) param.bStopScanOverlap = true;
            else param.bStopScanOverlap = false;

            // Blank removal is both requested from the scanner and recorded for ImageProcessing;
            // on flatbed the recorded flag is cleared again below.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_BlankPageRemoval == 1)
            {
                param.bBlankPageRemoval = true;
                m_AutoRemoveBlank = true;
            }
            else
            {
                param.bBlankPageRemoval = false;
                m_AutoRemoveBlank = false;
            }

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_AutoDeSkew == 1)
            {
                m_AutoDeskew = true;
            }
            else
            {
                m_AutoDeskew = false;
            }

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_TextEnhanced == 1)
            {
                m_TextEnhanced = true;
            }
            else
            {
                m_TextEnhanced = false;
            }

            param.bPreviewScan = false;
            Debug.WriteLine("Scan Source: {0:G}", param.nScanSource);
            Debug.WriteLine("Scan Mode: {0:G}", param.nScanMode);
            Debug.WriteLine("Scan Size: {0:G}", Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize);
            Debug.WriteLine("Scan DPI: {0:G}", param.nScanDPI);
            Debug.WriteLine("Scan X1: {0:G}", param.nScanArea_x1);
            Debug.WriteLine("Scan, Y1: {0:G}", param.nScanArea_y1);
            Debug.WriteLine("Scan, X2: {0:G}", param.nScanArea_x2);
            Debug.WriteLine("Scan, Y2: {0:G}", param.nScanArea_y2);

            param.nFileFormat = (int)FILE_FORMAT.BMP;
            Debug.WriteLine("Scan File Format: {0:G}", param.nFileFormat);

            // Default gamma: coefficient 1.8 with the UI brightness and contrast on flatbed, or
            // with both zeroed on ADF.
            double coefficient = 1.8;
            int nContrastOffset = 0;
            // Flatbed never deskews or removes blanks. At Auto size it uses the single-file
            // flatbed crop path and scans in colour whatever mode was chosen.
            if (param.nScanSource == (int)SCAN_SOURCE.FB)
            {
                m_AutoDeskew = false;
                m_AutoRemoveBlank = false;
                if (m_AutoCrop)
                {
                    m_bIsAutoCropOnFlatbed = true;
                    param.nScanMode = (int)SCAN_MODE.COLOR;
                }
            }
            else
            {
                // ADF text enhancement: B&W uses coefficient 0.5 with brightness and contrast 0;
                // other modes use 1.5 with brightness 10 and contrast 16.
                param.nContrast = 0;
                param.nBrightness = 0;
                if (m_TextEnhanced)
                {
                    if (m_ScanMode == (int)SCAN_MODE.BW)
                    {
                        coefficient = 0.5;
                        param.nBrightness = 0;
                        param.nContrast = 0;
                    }
                    else
                    {
                        coefficient = 1.5;
                        param.nBrightness = 10;
                        param.nContrast = 16;
                    }
                }
            }
            // Auto brightness/contrast is sent as true whatever the UI setting read above.
            param.bAutoBrightnessContrast = true;
            param.nContrast += nContrastOffset;
            uint[] gammaBuffer = new uint[(256 * 3)];
            ImageProcess imageProcess = new ImageProcess();
            // Same table build and upload as StartPreview, with the source-dependent values chosen
            // above.
            imageProcess.GetGammaTable(ref gammaBuffer, param.nContrast, param.nBrightness, coefficient);

            byte[] gamma = new byte[gammaBuffer.Length * 4];
            Buffer.BlockCopy(gammaBuffer, 0, gamma, 0, gamma.Length);
            int nGammaSize = Marshal.SizeOf(gamma[0]) * gamma.Length;
            IntPtr pGamma = Marshal.AllocHGlobal(nGammaSize);
            Marshal.Copy(gamma, 0, pGamma, gamma.Length);
            ADF_SetGamma(pGamma);
            Marshal.FreeHGlobal(pGamma);
                        
            // For flatbed Auto size, an area that differs from the full page size turns off crop,
            // deskew and blank removal. The flatbed-crop flag set earlier stays on.
            if (param.nScanSource == (int)SCAN_SOURCE.FB)
            {
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize == (int)CSI.SCAN_SIZE.AUTO)
                {
                    if (param.nScanArea_x1 != rectPageSize.Left ||
                        param.nScanArea_y1 != rectPageSize.Top ||
                        param.nScanArea_x2 != rectPageSize.Width ||
                        param.nScanArea_y2 != rectPageSize.Height)
                    {
                        m_AutoCrop = false;
                        m_AutoDeskew = false;
                        m_AutoRemoveBlank = false;
                        Console.WriteLine("Disable Image Processing function");
                    }
                }
            }

            // Manga sizes add their offset to the source code on ADF only; flatbed keeps its plain
            // code.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize == (int)CSI.SCAN_SIZE.MANGA_P)
            {
                if (param.nScanSource != (int)SCAN_SOURCE.FB)
                    param.nScanSource += (int)SCAN_SOURCE.OFFSET_MAGA_P;
            }

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize == (int)CSI.SCAN_SIZE.MANGA_L)
            {
                if (param.nScanSource != (int)SCAN_SOURCE.FB)
                    param.nScanSource += (int)SCAN_SOURCE.OFFSET_MAGA_L;
            }
            
            // The folder passed here comes from the scan UI, while ImageProcessing reads
            // m_strTempPath.
            nResult = ADF_SetParameters(Prescan.scanUI.m_strTempPath, strFileName, param);
            
            nResult = ADF_StartScan(m_fScanningCallback);

            // As in StartPreview, the busy flag is cleared and the device told to stop once
            // ADF_StartScan returns.
            StopScan();
        }
        /// <summary>
        /// Clears the busy flag before telling the device to stop; the native result is not used.
        /// </summary>
        public void StopScan()
        {
            m_bScanBusy = false;
            int nResult = ADF_StopScan();
        }
        public bool bIsScanBusy()
        {
            return m_bScanBusy;
        }

        /// <summary>
        /// Deletes every file in the folder and does nothing if the folder does not exist.
        /// </summary>
        private void CleanFolderFiles(String strTempPath)
        {
            if (!Directory.Exists(strTempPath)) return;
            DirectoryInfo dir = new DirectoryInfo(strTempPath);
            foreach (FileInfo file in dir.GetFiles("*.*"))
            {
                file.Delete();
            }
        }
        
        /// <summary>
        /// The single worker that runs DoImageProcess for ADF scans; ScanImgCallback starts it at
        /// most once per run and StartScan/StartPreview abort it.
        /// </summary>
        Thread imgProcessThread = null;
        /// <summary>
        /// Processes pages from m_strTempPath into the scan UI save path, which therefore must end
        /// with a separator.
        /// </summary>
        private void DoImageProcess()
        {
            Debug.WriteLine("Do Image Process.");
            ImageProcessing(m_strTempPath, Prescan.scanUI.m_strSavePath);
        }
        /// <summary>
        /// Polls the source folder and handles each finished .jpg or .bmp page. A page is cropped
        /// or deskewed, tested for blank, upscaled or thresholded per the flags, then saved as BMP
        /// under the same name in the destination and deleted from the source. At the end
        /// IMAGE_PROCESSING_FINISH is reported with the number of files saved.
        /// </summary>
        private void ImageProcessing(String strSrcFilePath, String strDesFilePath)
        {
            MemoryStream ms = null;
            Bitmap src = null;
            ImageProcess imageProcess = new ImageProcess();
            int nCountFile = 0;
            // Margin handed to the crop calculation; it is set to 100 before every use below.
            int nMargin = 40;
            // Counts files written to the destination; skipped blank pages are not counted, so it
            // can be lower than the number handled.
            int nSavedFiles = 0;
            int nCountWaitFinish = 0;
            bool bColorImage = true;
            try
            {
                // Each pass sleeps 200 ms, lists the folder again and handles files until one is
                // not ready. A not-ready file ends the pass so it can be retried on the next one.
                do
                {
                    Thread.Sleep(200);
                    Console.WriteLine("Do image crop .....foreach file....");

                    DirectoryInfo dir = new DirectoryInfo(strSrcFilePath);
                    var extensions = new[] { ".jpg", ".bmp" };
                    // The extension check ignores case, so .BMP and .Jpg are included.
                    FileInfo[] files = dir.EnumerateFiles().Where(f => extensions.Contains(f.Extension.ToLower())).ToArray();

                    nCountWaitFinish = 0;
                    foreach (FileInfo file in files)
                    {
                        // A file of at most 64 bytes is taken as still being written. It is
                        // deleted and counted only if the scan has finished and this counter is at
                        // 5; otherwise the thread waits 500 ms before the next pass.
                        if (file.Length <= 64)
                        {
                            Debug.WriteLine(file.Name + " image size <= 0.....");
                            nCountWaitFinish++;
                            if (m_bIsFinishScan && nCountWaitFinish == 5)
                            {
                                System.IO.File.Delete(file.FullName);
                                Debug.WriteLine("File Delete ... " + file.Name + ", image size = " + file.Length);
                                nCountFile++;
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }
                            break;
                        }
                        #region File read lock check
                        // A file the scanner still holds open is retried after one second instead
                        // of being read half-written.
                        if (CheckFileBeingUsed(file))
                        {
                            Thread.Sleep(1000);
                            break;
                        }
                        #endregion
                        nCountWaitFinish = 0;

                        // The bytes are read into memory first, so the file handle is closed and
                        // the file can be deleted while the Bitmap still uses its stream.
                        ms = new MemoryStream(File.ReadAllBytes(file.FullName));
                        src = new Bitmap(ms);

                        // Only 24-bit pages count as colour; this flag is not read later in this
                        // method.
                        if (src.PixelFormat == PixelFormat.Format24bppRgb) bColorImage = true;
                        else bColorImage = false;

                        Bitmap originImg = src;

                        #region only AutoCrop No AutoDeskew && the same size and no margin on FB
                        // Flatbed Auto size: only the first ready file is deskewed and cropped,
                        // converted for the output mode, and saved. It is then deleted and
                        // reported, and the method returns without looping again.
                        if (m_bIsAutoCropOnFlatbed)
                        {
                            originImg = imageProcess.AutoDeskewCropOnFlatbedScan(src);
                            if (m_ScanMode == (int)SCAN_MODE.BW)
                            {
                                // Which 1-bit converter runs depends on the pixel format the crop
                                // returned: 24-bit goes through the colour converter, and anything
                                // else goes through the 8-bit converter.
                                if (originImg.PixelFormat == PixelFormat.Format24bppRgb) originImg = ColorConvertTo1Bit(originImg, m_nThreshold);
                                else originImg = GrayConvertTo1Bit(originImg, m_nThreshold);
                                originImg.SetResolution(m_nResolution, m_nResolution);
                                originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                            }
                            else if (m_ScanMode == (int)SCAN_MODE.GRAY)
                            {
                                originImg = imageProcess.MakeGrayscale(originImg);
                                originImg.SetResolution(m_nResolution, m_nResolution);
                                // Grayscale output is cloned back to 24-bit before saving, so the
                                // BMP is written in that format.
                                Bitmap cloneImg = originImg.Clone(new System.Drawing.Rectangle(0, 0, originImg.Width, originImg.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                originImg.Dispose();
                                cloneImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                cloneImg.Dispose();
                            }
                            else
                            {
                                originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                            }
                            src.Dispose();
                            originImg.Dispose();
                            File.Delete(file.FullName);
                            nSavedFiles++;
                            Console.WriteLine("Image Crop is finished.");
                            Prescan.scanUI.ScanImageReady((int)(IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH), m_ScanMode, m_nThreshold, nSavedFiles, m_nResolution);
                            return;
                        }
                        #endregion

                        Debug.WriteLine("Auto Crop = " + m_AutoCrop + ", m_HighResolutionConvert = " + m_HighResolutionConvert);
                        // Content crop works on a reduced, contrast-adjusted, blurred and filtered
                        // copy to find the edges. Those edges are then cut from the full-size
                        // page.
                        if (m_AutoCrop)
                        {
                            Bitmap remedyImg = imageProcess.CreateSmallImageForDeskew6(src);
                            // The contrast adjustment depends on the page's horizontal DPI; other
                            // resolutions skip it.
                            if (src.HorizontalResolution == 200f) remedyImg = imageProcess.Contrast(remedyImg, 0, -25);
                            else if (src.HorizontalResolution == 300f) remedyImg = imageProcess.Contrast(remedyImg, 0, -10);
                            else if (src.HorizontalResolution == 600f) remedyImg = imageProcess.Contrast(remedyImg, 0, -20);
                            // A 3x3 mean blur: nine equal weights of 1/9, so each pixel becomes
                            // the average of its neighbourhood.
                            remedyImg = imageProcess.ConvolutionFilterForMean3x3Blur(remedyImg, 1.0 / 9.0, 0);
                            remedyImg = imageProcess.ConvolutionFilter(remedyImg, false);
                            // Deskew measures the angle on the small copy and then rotates both
                            // the copy and the full page, so the crop edges found next match the
                            // rotated page.
                            if (m_AutoDeskew)
                            {
                                imageProcess.GetSkewAngle7(remedyImg);
                                remedyImg = imageProcess.DoSkew(remedyImg);
                                src = imageProcess.DoSkew(src);
                            }

                            int nTop = 0, nBtm = 0, nLeft = 0, nRight = 0;
                            if (src.PixelFormat == PixelFormat.Format1bppIndexed) nMargin = 5;
                            nMargin = 100;
                            remedyImg = imageProcess.CalculateCropPosColorWithFilter(remedyImg, nMargin, ref nTop, ref nBtm, ref nLeft, ref nRight);
                            // Edges equal to the whole small image mean there is nothing to trim,
                            // so the page is kept as is.
                            if (nTop == 0 && nBtm == remedyImg.Height && nLeft == 0 && nRight == remedyImg.Width)
                            {
                                originImg = src;
                            }
                            else
                            {
                                originImg = imageProcess.CropWhiteSpace(remedyImg, src, nTop, nBtm, nLeft, nRight);
                            }

                            // The scanner ran at no more than 1200 DPI. Here the image is scaled
                            // up to the resolution the user chose, which is read again from the UI
                            // list, and saved; the blank test and plain save below are the
                            // alternatives to it.
                            if (m_HighResolutionConvert)
                            {
                                int nRes = Convert.ToInt32(Prescan.scanUI.m_strScanUI_ScanResolution[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanResolution]);
                                originImg = imageProcess.CreateLargeScaleImage(originImg, nRes);
                                if (m_ScanMode == (int)SCAN_MODE.BW)
                                {
                                    if (originImg.PixelFormat == PixelFormat.Format24bppRgb) originImg = ColorConvertTo1Bit(originImg, m_nThreshold);
                                    else originImg = GrayConvertTo1Bit(originImg, m_nThreshold);
                                    originImg.SetResolution(m_nResolution, m_nResolution);
                                    originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                }
                                else
                                {
                                    originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                }
                                Thread.Sleep(200);
                                nSavedFiles++;
                            }
                            else if (m_AutoRemoveBlank)
                            {
                                // With blank removal on, a page judged blank is not saved, but it
                                // is still deleted from the source and counted as handled.
                                if (!imageProcess.IsBlankPage(originImg))
                                {
                                    if (m_ScanMode == (int)SCAN_MODE.BW)
                                    {
                                        if (originImg.PixelFormat == PixelFormat.Format24bppRgb) originImg = ColorConvertTo1Bit(originImg, m_nThreshold);
                                        else originImg = GrayConvertTo1Bit(originImg, m_nThreshold);
                                        originImg.SetResolution(m_nResolution, m_nResolution);
                                        originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                    }
                                    else
                                    {
                                        originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                    }
                                    Thread.Sleep(200);
                                    nSavedFiles++;
                                }
                                else
                                    Debug.WriteLine("File " + file.Name + " is blank page.");
                            }
                            else
                            {
                                if (m_ScanMode == (int)SCAN_MODE.BW)
                                {
                                    if (originImg.PixelFormat == PixelFormat.Format24bppRgb) originImg = ColorConvertTo1Bit(originImg, m_nThreshold);
                                    else originImg = GrayConvertTo1Bit(originImg, m_nThreshold);
                                    originImg.SetResolution(m_nResolution, m_nResolution);
                                    originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                }
                                else
                                {
                                    originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                }
                                Thread.Sleep(200);
                                nSavedFiles++;
                            }
                            originImg.Dispose();
                        }
                        else if (m_AutoRemoveBlank)
                        {
                            // Without cropping, the blank test runs on a small copy. A non-blank
                            // page is copied file-for-file to the destination in its original
                            // format, overwriting any existing file.
                            originImg = imageProcess.CreateSmallImage(src);
                            if (!imageProcess.IsBlankPage(originImg))
                            {
                                System.IO.File.Copy(file.FullName, strDesFilePath + file.Name, true);
                                Thread.Sleep(200);
                                nSavedFiles++;
                            }
                            else
                                Debug.WriteLine("File " + file.Name + " is blank page.");
                            originImg.Dispose();
                        }
                        else if (m_HighResolutionConvert)
                        {
                            Debug.WriteLine("High Resolution convert.");
                            int nRes = Convert.ToInt32(Prescan.scanUI.m_strScanUI_ScanResolution[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanResolution]);
                            // Upscaling without cropping: the page goes straight to the requested
                            // resolution and is thresholded for B&W before saving.
                            originImg = imageProcess.CreateLargeScaleImage(src, nRes);
                            if (m_ScanMode == (int)SCAN_MODE.BW)
                            {
                                if (originImg.PixelFormat == PixelFormat.Format24bppRgb) originImg = ColorConvertTo1Bit(originImg, m_nThreshold);
                                else originImg = GrayConvertTo1Bit(originImg, m_nThreshold);
                                originImg.SetResolution(m_nResolution, m_nResolution);
                                originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                            }
                            else
                            {
                                originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                            }
                            originImg.Dispose();
                            Thread.Sleep(200);
                            nSavedFiles++;
                        }
                        else
                        {
                            // Plain path: colour and gray pages are saved unchanged as BMP, and
                            // B&W pages are thresholded first.
                            if (m_ScanMode == (int)SCAN_MODE.BW)
                            {
                                if (originImg.PixelFormat == PixelFormat.Format24bppRgb) originImg = ColorConvertTo1Bit(originImg, m_nThreshold);
                                else originImg = GrayConvertTo1Bit(originImg, m_nThreshold);
                                originImg.SetResolution(m_nResolution, m_nResolution);
                                originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                                originImg.Dispose();   // the 1-bit copy; src goes below
                            }
                            else
                            {
                                originImg.Save(strDesFilePath + Path.ChangeExtension(file.Name, ".bmp"), ImageFormat.Bmp);
                            }
                            Thread.Sleep(200);
                            nSavedFiles++;
                        }

                        // The bitmap and its stream are released before the source file is
                        // deleted, and the handled count is raised for every processed page.
                        src.Dispose();
                        ms.Close();
                        ms.Dispose();
                        System.IO.File.Delete(file.FullName);
                        nCountFile++;
                        Debug.WriteLine("Image Processing : m_nADFScanCount = " + m_nADFScanCount + ", nCountFile = " + nCountFile + ", nSavedFiles = " + nSavedFiles);
                    }
                    // After each pass the loop continues while fewer files have been handled than
                    // pages counted, or while the scan is still running. Example: three pages
                    // counted and two handled keeps polling.
                    Debug.WriteLine("Auto Crop m_nADFScanCount = " + m_nADFScanCount + ", nCountFile = " + nCountFile + ", nSavedFiles" + nSavedFiles + ", m_bIsFinishScan = " + m_bIsFinishScan);
                } while ((nCountFile < m_nADFScanCount) || (!m_bIsFinishScan));
                Console.WriteLine("Image Crop is finished.");
                // Reports the number of saved pages, which may be lower than the page count when
                // blanks were dropped.
                Prescan.scanUI.ScanImageReady((int)(IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH), m_ScanMode, m_nThreshold, nSavedFiles, m_nResolution);
            }
            catch (Exception)
            {
                // Any exception ends processing: the open stream is closed, the pages saved so far
                // are reported as finished, and an out-of-memory message is shown.
                if (ms != null)
                {
                    ms.Close();
                    ms.Dispose();
                }
                Prescan.scanUI.ScanImageReady((byte)IMAGE_PROCESSING_STATUS.IMAGE_PROCESSING_FINISH, m_ScanMode, m_nThreshold, nSavedFiles, m_nResolution);
                MessageBox.Show(local.GetString("strInsufficientMemory"));
            }
        }
        #region File read lock
        /// <summary>
        /// Reports whether another process holds the file, by trying an exclusive read open.
        /// </summary>
        public Boolean CheckFileBeingUsed(FileInfo file)
        {
            FileStream stream = null;
            bool bFlag = false;
            try
            {
                // FileShare.None fails with an IOException while any other handle is open, and the
                // test stream is closed again in finally.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                bFlag = false;
            }
            catch (IOException)
            {
                // Only IOException is read as in use; any other exception reaches the caller.
                bFlag = true;
                Console.WriteLine("File is being used = " + bFlag);
                return bFlag;
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            Console.WriteLine("File is being used = " + bFlag);
            return bFlag;
        }
        #endregion
        #region ImageConvert
        /// <summary>
        /// Thresholds an image read as 8 bits per pixel into a new 1-bit image of the same size and
        /// DPI. A sample above nThreshold sets palette index 1 and every other sample leaves index
        /// 0.
        /// </summary>
        public static Bitmap GrayConvertTo1Bit(Bitmap input, int nThreshold)
        {
            byte[] Mask = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
            Bitmap outputData = new Bitmap(input.Width, input.Height, PixelFormat.Format1bppIndexed);

            outputData.SetResolution(input.HorizontalResolution, input.VerticalResolution);

            // Indexed [x, y]; it holds one byte per pixel for the whole image between the read and
            // write passes.
            byte[,] bndata = new byte[input.Width, input.Height];
            // The input is locked as 8-bit indexed, so each byte in a row is taken as the gray
            // level of one pixel.
            BitmapData data = input.LockBits(new System.Drawing.Rectangle(0, 0, input.Width, input.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            try
            {
                IntPtr ptr = data.Scan0;
                byte[] pixel = new byte[data.Stride];
                // A whole stride is copied per row, but only the first Width bytes are kept; the
                // rest is row padding.
                for (int y = 0; y < data.Height; y++, ptr += data.Stride)
                {
                    System.Runtime.InteropServices.Marshal.Copy(ptr, pixel, 0, pixel.Length);

                    for (int x = 0; x < input.Width; x++)
                    {
                        bndata[x, y] = pixel[x];
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                input.UnlockBits(data);
            }

            Debug.WriteLine("GrayConvertTo1Bit outputData width = {0}, height={1}", outputData.Width, outputData.Height);

            // Rows are built in a zeroed buffer and copied in whole, so bits past the image width
            // stay 0.
            BitmapData outputImgData = outputData.LockBits(new System.Drawing.Rectangle(0, 0, outputData.Width, outputData.Height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            try
            {
                IntPtr ptr = outputImgData.Scan0;
                for (int y = 0; y < outputImgData.Height; y++, ptr += outputImgData.Stride)
                {
                    byte[] desPixelData = new byte[outputImgData.Stride];
                    for (int x = 0; x < input.Width; x++)
                    {
                        // Bits are packed most significant first: pixel x goes into byte x/8 under
                        // mask x%8. Example: x = 10 sets 0x20 in byte 1.
                        if (bndata[x, y] > nThreshold)
                            desPixelData[x / 8] |= Mask[x % 8];
                    }
                    System.Runtime.InteropServices.Marshal.Copy(desPixelData, 0, ptr, outputImgData.Stride);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                outputData.UnlockBits(outputImgData);
            }
            return outputData;
        }

        /// <summary>
        /// Same thresholding as GrayConvertTo1Bit, but it reads 24-bit pixels and uses one channel
        /// per pixel.
        /// </summary>
        public static Bitmap ColorConvertTo1Bit(Bitmap input, int nThreshold)
        {
            byte[] Mask = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
            Bitmap outputData = new Bitmap(input.Width, input.Height, PixelFormat.Format1bppIndexed);

            outputData.SetResolution(input.HorizontalResolution, input.VerticalResolution);

            byte[,] bndata = new byte[input.Width, input.Height];
            BitmapData data = input.LockBits(new System.Drawing.Rectangle(0, 0, input.Width, input.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                IntPtr ptr = data.Scan0;
                byte[] pixel = new byte[data.Stride];
                for (int y = 0; y < data.Height; y++, ptr += data.Stride)
                {
                    System.Runtime.InteropServices.Marshal.Copy(ptr, pixel, 0, pixel.Length);

                    for (int x = 0; x < input.Width; x++)
                    {
                        // A 24-bit GDI+ row stores blue, green and red in that order, so offset
                        // x*3+1 takes the green sample of pixel x.
                        bndata[x, y] = pixel[x * 3 + 1];
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                input.UnlockBits(data);
            }

            BitmapData outputImgData = outputData.LockBits(new System.Drawing.Rectangle(0, 0, outputData.Width, outputData.Height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            try
            {
                IntPtr ptr = outputImgData.Scan0;
                for (int y = 0; y < outputImgData.Height; y++, ptr += outputImgData.Stride)
                {
                    byte[] desPixelData = new byte[outputImgData.Stride];
                    for (int x = 0; x < input.Width; x++)
                    {
                        if (bndata[x, y] > nThreshold)
                            desPixelData[x / 8] |= Mask[x % 8];
                    }
                    System.Runtime.InteropServices.Marshal.Copy(desPixelData, 0, ptr, outputImgData.Stride);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
            finally
            {
                outputData.UnlockBits(outputImgData);
            }
            return outputData;
        }

        /// <summary>
        /// Converts a bitmap to 1 or 8 bits per pixel through GDI. It draws the image's
        /// device-dependent bitmap into a DIB section with a fixed palette and wraps the result as
        /// a new Bitmap.
        /// </summary>
        private static Bitmap CopyToBpp(Bitmap b, int bpp)
        {
            // Only the two depths that have palettes defined below are accepted.
            if (bpp != 1 && bpp != 8) throw new System.ArgumentException("1 or 8", "bpp");

            // 影像属性
            int w = b.Width, h = b.Height;
            // This GDI handle is deleted at the end of the method.
            IntPtr hbm = b.GetHbitmap(); // this is the ddb

            //
            // 修改 GDIBITMAPINFO.这里是重点.
            //
            BITMAPINFO bmi = new BITMAPINFO();
            bmi.biSize = 40;
            bmi.biWidth = w;
            bmi.biHeight = h;
            bmi.biPlanes = 1;
            bmi.biBitCount = (short)bpp;
            bmi.biCompression = BI_RGB;
            // Row widths are rounded up to a multiple of 8 pixels before dividing by 8. Example: w
            // = 10 and h = 4 give 16*4/8 = 8 bytes.
            bmi.biSizeImage = (uint)((((w + 7) & 0xFFFFFFF8) * h) / 8);
            // There are 39.37 inches in a metre, so 300 DPI becomes (int)11811 pixels per metre.
            bmi.biXPelsPerMeter = (int)(b.HorizontalResolution * 39.37);
            bmi.biYPelsPerMeter = (int)(b.VerticalResolution * 39.37);

            // 2 colours for 1 bit and 256 for 8 bits; the rest of the 256-entry array stays zero.
            uint ncols = (uint)1 << bpp;
            bmi.biClrUsed = ncols;
            bmi.biClrImportant = ncols;
            bmi.cols = new uint[256];

            // 1 bit: index 0 is black and index 1 is white. 8 bits: a gray ramp where index i
            // holds equal channel values i.
            if (bpp == 1)
            {
                bmi.cols[0] = MAKERGB(0, 0, 0);
                bmi.cols[1] = MAKERGB(255, 255, 255);
            }
            else
            {
                for (int i = 0; i < ncols; i++)
                    bmi.cols[i] = MAKERGB(i, i, i);
            }

            IntPtr bits0;    // 指向影像资料的指标

            // No DC is given, which fits the DIB_RGB_COLORS palette; the pixel pointer comes back
            // in bits0 and is not used further.
            IntPtr hbm0 = CreateDIBSection(IntPtr.Zero, ref bmi, DIB_RGB_COLORS, out bits0, IntPtr.Zero, 0);

            //
            // 复制影像.
            //
            IntPtr sdc = GetDC(IntPtr.Zero); // 萤幕 DC
            // Two memory DCs compatible with the screen hold the source bitmap and the new DIB, so
            // BitBlt can copy between them and GDI maps the colours to the smaller palette.
            IntPtr hdc = CreateCompatibleDC(sdc);
            SelectObject(hdc, hbm);

            IntPtr hdc0 = CreateCompatibleDC(sdc);
            SelectObject(hdc0, hbm0);

            BitBlt(hdc0, 0, 0, w, h, hdc, 0, 0, SRCCOPY);
            //
            // 产生结果
            //
            Bitmap bm = Bitmap.FromHbitmap(hbm0);
            // Both memory DCs, the screen DC and both bitmaps are released only after FromHbitmap
            // has built the result.
            DeleteDC(hdc);
            DeleteDC(hdc0);
            ReleaseDC(IntPtr.Zero, sdc);
            DeleteObject(hbm);
            DeleteObject(hbm0);
            return bm;
        }
        /// <summary>
        /// Packs b into bits 0-7, r into bits 8-15 and g into bits 16-23. Example: MAKERGB(255,
        /// 255, 255) is 0x00FFFFFF, and a gray value i gives i*0x010101 whatever the order.
        /// </summary>
        private static uint MAKERGB(int r, int g, int b)
        {
            return (uint)((b & 0xff) | ((r & 0xFF) << 8) | ((g & 0xFF) << 16));
        }
        #endregion
    }
}
