/*
 * Drives a document scanner through a native library: each scan opens the device, uploads a gamma
 * table, sends a parameter block built from the settings held by Prescan.scanUI, and starts
 * scanning with a managed callback. The library reports progress through ScanImgCallback. That
 * callback closes the device, builds thumbnails, counts feeder pages and updates or closes the
 * scanning dialog and its worker thread. StartScan also sets static post-processing flags (crop,
 * deskew, blank removal, format conversions), which the Is…Needed and IsConvert… accessors expose
 * for later image handling. When any of several of those flags are set, the scan is written to a
 * private temp folder instead of the user's save path.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.IO;

namespace WpfPanel3
{
    /// <summary>
    /// Holds per-instance scan state (preview flag, page count, busy flag, file name) alongside
    /// static post-processing flags that every instance shares.
    /// </summary>
    public class CSpiScan
    {
        /// <summary>
        /// Passed by value to ADF_SetParameters with sequential layout, so the field order and
        /// types must stay in step with the native parameter structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ADF_SETPARAMETERS
        {
            public Int32 nScanMode;
            public Int32 nScanDPI;
            public Int32 nScanSource;
            public Int32 nScanArea_x1;
            public Int32 nScanArea_y1;
            public Int32 nScanArea_x2;
            public Int32 nScanArea_y2;
            public Int32 nBrightness;
            public Int32 nContrast;
            /// <summary>
            /// In a marshalled struct a C# bool defaults to a 4-byte Win32 BOOL, so each of these
            /// flags takes four bytes on the native side.
            /// </summary>
            public bool bAutoBrightnessContrast;
            public bool bUltrasonicDetect;
            public bool bStopScanOverlap;
            public bool bBlankPageRemoval;
            public bool bPreviewScan;
            public Int32 nFileFormat;
        }

        /// <summary>
        /// Mirrors the Win32 SYSTEMTIME layout of eight 16-bit fields in this exact order, which
        /// GetLocalTime fills in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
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
        /// These flags are static, so they are shared by all CSpiScan instances. StartScan sets
        /// them, and the accessor methods read them back after a scan.
        /// </summary>
        private static bool m_AutoCrop = false;
        private static bool m_AutoDeskew = false;
        private static bool m_AutoRemoveBlank = false;
        private static bool m_TextEnhanced = false;
        private static bool m_BMP2JPGConvert = false;
        private static bool m_JPG2TiffConvert = false;
        private static bool m_JPG2MultiTiffConvert = false;
        private static bool m_HighResolutionConvert = false;
        private static bool m_Gray2OneBit = false;
        private static bool m_JPG2MultiPDF = false;
        private static bool m_JPG2PNGConvert = false;

        /// <summary>
        /// Sets up a fresh, non-busy state, prepares a temp folder under the user's local
        /// application data, and creates the callback delegate that the native scan calls report
        /// through.
        /// </summary>
        public CSpiScan()
        {
            m_bPreviewScan = false;
            m_nADFScanCount = 0;
            m_bScanBusy = false;

            local = new PanelScanApp.Localization();
            // The path ends with a separator so that the native library can treat it as a
            // directory prefix when it saves files.
            m_strTempPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\ADFtemp\\";
            Console.WriteLine("User local temp: {0}",m_strTempPath );
            if (!Directory.Exists(m_strTempPath))
            {
                Directory.CreateDirectory(m_strTempPath);
            }
            else
            {
                // An existing temp folder is emptied, so files left over from an earlier run
                // cannot be mixed into the next post-processing pass.
                CleanFolderFiles(m_strTempPath);
            }

            // Storing the delegate in a field keeps it reachable while native code holds its
            // function pointer. A delegate created inline for the call could be garbage-collected
            // during a scan.
            m_fScanningCallback = new PFSCANNINGCALLBACK(ScanImgCallback);
        }
       
        /// <summary>
        /// Fills a SYSTEMTIME with the local clock. StartScan uses it to build a timestamped base
        /// file name.
        /// </summary>
        [DllImport("kernel32")]
        private static extern void GetLocalTime(ref SYSTEMTIME lpSystemTime);

        /// <summary>
        /// The calls run in this order: ADF_Open, then ADF_SetGamma and ADF_SetParameters, then
        /// ADF_StartScan. ADF_Close is issued from the callback when the scan reports a final
        /// status.
        /// </summary>
        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Open();

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Close();

        /// <summary>
        /// CharSet.Unicode marshals both path strings as UTF-16 wide strings.
        /// </summary>
        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        public static extern int ADF_SetParameters(string strSavePath, string strSaveFilename, ADF_SETPARAMETERS param);

        /// <summary>
        /// The native library reports each status and file path through the given delegate, so the
        /// delegate must outlive the scan.
        /// </summary>
        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_StartScan(PFSCANNINGCALLBACK pfScanningCallback);

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_StopScan();

        /// <summary>
        /// Receives a pointer to a 3072-byte table: 768 UInt32 entries built by
        /// ImageProcess.GetGammaTable.
        /// </summary>
        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_SetGamma(IntPtr nGamma);

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int EjectPaper();
        
        /// <summary>
        /// Native callback signature that carries a status code and the path of the file just
        /// written. ScanImgCallback is its only implementation here.
        /// </summary>
        public delegate bool PFSCANNINGCALLBACK(int nStatus, string strFile);

        /// <summary>
        /// Dispatches on the status code reported by the native scan. Statuses 0 and 2 to 8 close
        /// the device, while 1 only handles a finished page. Any other code does nothing and still
        /// returns true.
        /// </summary>
        private bool ScanImgCallback(int nStatus, string strFile)
        {
            Console.WriteLine("Check Scanner status:{0:G}", nStatus);
            String strText = "";
            // The dialog caption is read from the scan UI for every message box shown below.
            String strMessageCaption = Prescan.scanUI.getUiTitle();
            switch (nStatus)
            {
                // Status 0 closes the device and then takes one of three branches, depending on
                // the preview flag and the scan-source index.
                case 0:
                    ADF_Close();
               
                    // Every non-preview final file gets a thumbnail. The preview image is shown
                    // through previewUI instead.
                    if (!m_bPreviewScan) Prescan.scanUI.DoCreateThumbnailInBackground(strFile);
                    
                    // A flatbed preview (source index 0) clears the preview flag, shows the
                    // preview image, and then closes the dialog and ends the UI thread.
                    if (m_bPreviewScan && Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 0)
                    {
                        m_bPreviewScan = false;

                        // Maps the UI scan-mode index to the preview mode in reverse order, just
                        // as StartScan maps it to param.nScanMode: UI 0 gives 2, 1 gives 1, and 2
                        // gives 0. Any other index stays at 2.
                        int pvMode = 2;

                        if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 0) pvMode = 2;
                        if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 1) pvMode = 1;
                        if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2) pvMode = 0;
                        

                        Prescan.previewUI.DisplayPreviewImage(pvMode);
                        // The code waits half a second after asking for the preview display,
                        // before it closes the dialog and terminates the thread.
                        Thread.Sleep(500);
                        
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.ScanningDlgClose();
                            Prescan.scanUI.TerminateThread();
                        }
                    }
                    else if (!m_bPreviewScan && Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 0)
                    {
                        // A completed flatbed scan shows the localized image-processing message
                        // and ends the thread, but leaves the dialog open.
                        if (Prescan.scanningDlg != null)
                        {
                            strText = local.GetString("strImageProcessing");
                            Prescan.scanningDlg.DisplayMessage(strText);
                            Prescan.scanUI.TerminateThread();
                        }
                    }
                    else if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 1 || Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 2)
                    {
                        // For feeder sources (index 1 or 2) the final status also counts as a
                        // page. This branch is reached for a feeder preview too, because it does
                        // not test m_bPreviewScan.
                        m_nADFScanCount++;
                        strText = local.GetString("strScannedPages") + " " + m_nADFScanCount.ToString();
                        if (Prescan.scanningDlg != null)
                        {
                            Prescan.scanningDlg.DisplayMessage(strText);
                            Prescan.scanUI.TerminateThread();
                        }
                    }
                    break;
                // Status 1 handles one finished page without closing the device. It creates a
                // thumbnail and, for feeder sources, raises the count; for example, three pages
                // show "… 3".
                case 1:
                    {
                        Prescan.scanUI.DoCreateThumbnailInBackground(strFile);

                        if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 1 || Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 2)
                        {
                            m_nADFScanCount++;
                            strText = local.GetString("strScannedPages") + " " + m_nADFScanCount.ToString();
                            if (Prescan.scanningDlg != null)
                            {
                                Prescan.scanningDlg.DisplayMessage(strText);
                            }
                        }
                    }
                    break;
                // Statuses 2, 4 and 5 only close the device and show a message here. The check
                // after the switch closes the dialog and thread for them.
                case 2:
                    ADF_Close();
                    MessageBox.Show(local.GetString("strDoubleFeedOccurred"), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                // Status 3 closes both the dialog and the thread right away.
                case 3:
                    ADF_Close();
                    MessageBox.Show(local.GetString("strNoPaper"), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (Prescan.scanningDlg != null)
                    {
                        Prescan.scanningDlg.ScanningDlgClose();
                        Prescan.scanUI.TerminateThread();
                    }
                    break;
                case 4:
                    ADF_Close();
                    MessageBox.Show(local.GetString("strPaperSkew"), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case 5:
                    ADF_Close();
                    MessageBox.Show(local.GetString("strPaperJam"), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                // Status 6 ends the UI thread but does not call ScanningDlgClose.
                case 6:
                    ADF_Close();
                    MessageBox.Show(local.GetString("strCoverOpen"), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (Prescan.scanningDlg != null)
                    {
                        Prescan.scanUI.TerminateThread();
                    }
                    break;
                case 7:
                    // Status 7 shows its message before it closes the device, and it starts the
                    // calibration program only when the box returns OK.
                    MessageBoxResult message_box_result = MessageBox.Show(local.GetString("strCalibrationRequired"), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    ADF_Close();
                    if (Prescan.scanningDlg != null)
                    {
                        Prescan.scanUI.TerminateThread();
                    }
                    if (message_box_result == MessageBoxResult.OK)
                    {

                        // The calibration program is looked up in the directory of the running
                        // executable, not in the working directory.
                        string currentDir = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                        string strCalibrationProgram = currentDir + "\\Calibration Utility";
                        System.Diagnostics.Process.Start(strCalibrationProgram);
                    }
                    break;
                // Status 8 closes the device, shows a message, and then closes the dialog and
                // thread.
                case 8:
                    ADF_Close();
                    MessageBox.Show(local.GetString("strScannerNotFound"), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (Prescan.scanningDlg != null)
                    {
                        Prescan.scanningDlg.ScanningDlgClose();
                        Prescan.scanUI.TerminateThread();
                    }
                    break;                    
            }

            // This shared cleanup step closes the dialog and thread for the three statuses whose
            // cases leave them open.
            if (nStatus == 2 || nStatus ==4 || nStatus ==5) 
            {
                if (Prescan.scanningDlg != null)
                {
                    Prescan.scanningDlg.ScanningDlgClose();
                    Prescan.scanUI.TerminateThread();
                }
                
            }
            
            // Every status returns true to the native caller, including codes no case handles.
            return true;
        }

        /// <summary>
        /// True when at least one flag calls for a processing pass: crop, deskew, blank removal,
        /// high-resolution conversion or multi-page PDF. Most of these flags are set by StartScan.
        /// </summary>
        public bool IsImageProcessNeeded()
        {
            if (m_AutoCrop || m_AutoDeskew || m_AutoRemoveBlank || m_HighResolutionConvert || m_JPG2MultiPDF)
                return true;
            else
                return false;
        }
        public bool IsRemoveBlankNeeded()
        {
            return m_AutoRemoveBlank;
        }
        public bool IsCropNeeded()
        {
            return m_AutoCrop;
        }
        public bool IsDeskewNeeded()
        {
            return m_AutoDeskew;
        }
        public bool IsConvertBMP2JPG()
        {
            return m_BMP2JPGConvert;
        }
        public bool isConvertJPG2PNG()
        {
            return m_JPG2PNGConvert;
        }
        public bool IsConvertJPG2Tiff()
        {
            return m_JPG2TiffConvert;
        }
        public bool IsConvertJPG2MultiTiff()
        {
            return m_JPG2MultiTiffConvert;
        }
        public bool IsConvertJPG2MultiPDF()
        {
            return m_JPG2MultiPDF;
        }
        public bool IsHighResolutionConvert()
        {
            return m_HighResolutionConvert;
        }
        public bool IsConvertGray2OneBit()
        {
            return m_Gray2OneBit;
        }
        /// <summary>
        /// Counts pages reported by feeder scans. StartScan and the constructor reset it, but
        /// StartPreview does not.
        /// </summary>
        public int GetTotalScanPages()
        {
            return m_nADFScanCount;
        }
        /// <summary>
        /// Returns the timestamp base name that the last StartScan sent to the native library.
        /// </summary>
        public string GetFileName()
        {
            return m_strFileName;
        }
        /// <summary>
        /// Runs a preview scan: mode 2 at the prescan DPI over the full prescan area, saved under
        /// the scanner data folder with the prescan file name. A gamma of 1.8 is used with the
        /// configured brightness and contrast.
        /// </summary>
        public void StartPreview()
        {
            ADF_SETPARAMETERS param = new ADF_SETPARAMETERS();

            m_bPreviewScan = true;
            m_bScanBusy = true;

            // The device must be open before gamma and parameters are sent.
            int result = ADF_Open();

            // The preview always uses scan mode 2, whatever the user's mode setting is.
            param.nScanMode = 2;
            param.nScanDPI = Prescan.scanUI.m_nMtwmIni_PreScanDpi;

            param.nScanSource = 0;
            // Converts the UI source index to the native source code: 0 gives 0, 1 gives 4, and 2
            // gives 5. An index outside 0 to 2 leaves it at 0.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 0) param.nScanSource = 0;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 1) param.nScanSource = 4;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 2) param.nScanSource = 5;                               

            param.nScanArea_x1 = 0;
            param.nScanArea_y1 = 0;
            // The area runs from the origin to the prescan width and height in whatever units
            // those settings hold.
            param.nScanArea_x2 = Prescan.scanUI.m_nMtwmIni_PreScanWidth;
            param.nScanArea_y2 = Prescan.scanUI.m_nMtwmIni_PreScanHeight;

            param.nBrightness =Prescan.scanUI.m_nMtwmIni_SettingSection_Brightness;
            param.nContrast = Prescan.scanUI.m_nMtwmIni_SettingSection_Contrast;
            // Each integer setting of 1 becomes true, and any other value becomes false.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_AutoBrightnessContrast == 1) param.bAutoBrightnessContrast = true; else param.bAutoBrightnessContrast = false;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 1) param.bUltrasonicDetect = true; else param.bUltrasonicDetect = false;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_StopScanWhenOverlap == 1) param.bStopScanOverlap = true; else param.bStopScanOverlap = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_BlankPageRemoval == 1) param.bBlankPageRemoval = true; else param.bBlankPageRemoval = false;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_AutoDeSkew == 1)
            {
            }
            else
            {
            }
            // Updates the shared text-enhance flag. The preview's gamma values below do not depend
            // on it.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_TextEnhanced == 1)
            {
                m_TextEnhanced = true;
            }
            else
            {
                m_TextEnhanced = false;
            }
            param.bPreviewScan = true;

            param.nFileFormat = 0;

            // Turns off the automatic brightness and contrast copied from the settings above, so
            // the preview is always driven by the uploaded gamma table.
            param.bAutoBrightnessContrast = false;

            double nGamma = 1.8;
            int nBias = 0;

            param.bAutoBrightnessContrast = false;
            // With nBias at 0, the contrast is passed through unchanged.
            param.nContrast = param.nContrast + nBias;

            // Holds 768 entries, 256 for each of three channels.
            UInt32[] nRgb = new UInt32[256 * 3]; // Three gamma tables

            PanelScanApp.ImageProcess myImageProc = new PanelScanApp.ImageProcess();
            myImageProc.GetGammaTable(ref nRgb, param.nContrast, param.nBrightness, nGamma);

            // 768 UInt32 values make 3072 bytes. BlockCopy copies them in the machine's native
            // byte order.
            Byte[] bytemap = new byte[nRgb.Length * 4];
            Buffer.BlockCopy(nRgb, 0, bytemap, 0, bytemap.Length);

            // A byte marshals as one byte, so byteLength equals bytemap.Length, which is 3072.
            int byteLength = Marshal.SizeOf(bytemap[0]) * bytemap.Length;

            // The native call gets unmanaged memory, because a managed array could move during
            // garbage collection.
            IntPtr iptr = Marshal.AllocHGlobal(byteLength);
            Marshal.Copy(bytemap, 0, iptr, bytemap.Length);
            ADF_SetGamma(iptr);
            // The buffer is freed as soon as ADF_SetGamma returns, so the pointer is valid only
            // for the length of that call.
            Marshal.FreeHGlobal(iptr);        
            
            
            // Parameters must be set before ADF_StartScan, which then reports through the stored
            // callback.
            result = ADF_SetParameters(Prescan.scanUI.m_strLocalAppDataScannerDir, Prescan.scanUI.m_strMtwmIni_PreScanFile, param);
            result = ADF_StartScan(m_fScanningCallback);
        }

        /// <summary>
        /// Runs the real scan. It builds a timestamp file name, turns the UI settings into native
        /// parameters and post-processing flags, picks the output folder, and starts the device.
        /// </summary>
        public void StartScan()
        {
            ADF_SETPARAMETERS param = new ADF_SETPARAMETERS();

            // These limits are given only to CScanSize, which turns the chosen size name into a
            // crop rectangle.
            int MaxPaperWidth = 425;
            int MaxPaperHeight = 592;
            Rect MaxSize = new Rect(0, 0, 0, 0);

            // A preview that ended on the feeder or with an error leaves the flag set.
            m_bPreviewScan = false;
            m_bScanBusy = true;

            // The feeder page count starts at zero for each scan, and the callback raises it.
            m_nADFScanCount = 0;
            int result = ADF_Open();

            SYSTEMTIME systemTime = new SYSTEMTIME();
            systemTime.wYear = 0;
            systemTime.wMonth = 0;
            systemTime.wDay = 0;
            systemTime.wHour = 0;
            systemTime.wMinute = 0;
            systemTime.wSecond = 0;
            systemTime.wMilliseconds = 0;
            systemTime.wDayOfWeek = 0;
            // The zeroed fields are overwritten in place by the local time.
            GetLocalTime(ref systemTime);


            String strYear = String.Format("{0:0000}", systemTime.wYear);
            String strMonth = String.Format("{0:00}", systemTime.wMonth);
            String strDay = String.Format("{0:00}", systemTime.wDay);
            String strHour = String.Format("{0:00}", systemTime.wHour);
            String strMinute = String.Format("{0:00}", systemTime.wMinute);
            String strSecond = String.Format("{0:00}", systemTime.wSecond);
            
            // Builds a name of the form yyyyMMdd-HHmmss from the zero-padded fields: four digits
            // for the year, two for each other part.
            String _strFileName = strYear + strMonth+strDay + "-" + strHour + strMinute + strSecond;
            m_strFileName = _strFileName;

            param.nScanSource = 0;
            // Unlike StartPreview, the source is chosen by comparing the display string at the
            // selected index. A string that matches none of them leaves the code at 0.
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "Flatbed") param.nScanSource = 0;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Simplex)") param.nScanSource = 4;
            if (Prescan.scanUI.m_strScanUI_ScanSource[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource] == "ADF(Duplex)") param.nScanSource = 5;
            

            param.nScanMode = 2;
            // The UI mode index maps to the native mode in reverse: 0 gives 2, 1 gives 1, and 2
            // gives 0. Any other index keeps 2.
            switch (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode)
            {
                case 0:
                    param.nScanMode = 2;
                    break;
                case 1:
                    param.nScanMode = 1;
                    break;
                case 2:
                    param.nScanMode = 0;
                    break;
            }
            
            param.nScanDPI = 300;
            // The DPI is parsed from the selected resolution string. Convert.ToInt32 throws if
            // that string is not an integer.
            param.nScanDPI = Convert.ToInt32(Prescan.scanUI.m_strScanUI_ScanResolution[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanResolution ]);

            param.nFileFormat = 0;

            // The conversion flags are static, so each scan clears them before the file-type rules
            // set them again.
            m_BMP2JPGConvert = false;
            m_Gray2OneBit = false;
            m_JPG2TiffConvert = false;
            m_JPG2MultiTiffConvert = false;
            m_JPG2MultiPDF = false;
            m_JPG2PNGConvert = false;

            // File type 1 asks the native side for format 1. Types 2 to 5 keep native format 0 and
            // set a conversion flag instead.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 1) param.nFileFormat = 1;
            else if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 2) //TIFF
            {
                m_JPG2TiffConvert = true;
                // TIFF with native mode 0 scans in mode 1 and sets the gray-to-one-bit flag,
                // leaving the conversion to post-processing.
                if (param.nScanMode == 0){ param.nScanMode = 1; m_Gray2OneBit = true; }
            }
            else if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 3) //MULTI-TIFF
            {
                m_JPG2MultiTiffConvert = true;
            }            
            else if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 4) //PDF
            {
                param.nFileFormat = 0;
                m_JPG2MultiPDF = true;
                // For PDF, UI mode 2 (native mode 0) also sets the BMP and gray-to-one-bit flags,
                // but it keeps the native mode unchanged.
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2) {m_BMP2JPGConvert = true; m_Gray2OneBit = true;}
               
            }
            else if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 5) //PNG
            {
                param.nFileFormat = 0;
                m_JPG2PNGConvert = true;
            }
            

            // A format-1 request on a feeder source is switched to format 0 with the BMP
            // conversion flag. Native mode 0 is also raised to 1 with the one-bit flag, just as
            // for TIFF.
            if (param.nFileFormat == 1 && param.nScanSource != 0) //BMP
            {
                m_BMP2JPGConvert = true;
                param.nFileFormat = 0;
                if (param.nScanMode == 0) { param.nScanMode = 1; m_Gray2OneBit = true; }
                
            }

            // On the flatbed, format 1 in mode 0 gets the same changes: mode 1, the one-bit and
            // BMP flags, and format 0.
            if (param.nScanSource == 0)
            {
                if (param.nScanMode == 0 && param.nFileFormat == 1)
                {
                    param.nScanMode = 1;
                    m_Gray2OneBit = true;
                    m_BMP2JPGConvert = true;
                    param.nFileFormat = 0;
                }
            }
            
            m_HighResolutionConvert = false; 
            // The device is never asked for more than 1200 DPI. For example, a 2400 setting is
            // sent as 1200 with the high-resolution flag set for later processing.
            if (param.nScanDPI > 1200)
            {
                m_HighResolutionConvert = true;
                param.nScanDPI = 1200;
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 2) m_JPG2TiffConvert = true;
            }
            
            // Uses the DPI after the 1200 clamp.
            CScanSize scanSize = new CScanSize(param.nScanDPI, Prescan.scanUI.m_nMtwmIni_PreScanWidth, Prescan.scanUI.m_nMtwmIni_PreScanHeight, MaxPaperWidth, MaxPaperHeight);


            // Truncates the DPI to whole hundreds and rounds down to a multiple of 8. For a
            // prescan width of 425 at 300 DPI: 425*3=1275, which gives 1272. MaxSize is used only
            // in the debug output below.
            MaxSize.Width = Prescan.scanUI.m_nMtwmIni_PreScanWidth * (param.nScanDPI / 100) / 8 * 8;
            MaxSize.Height = Prescan.scanUI.m_nMtwmIni_PreScanHeight * (param.nScanDPI / 100) / 8 * 8;

            param.nScanArea_x1 = 0;
            param.nScanArea_y1 = 0;
            param.nScanArea_x2 = 0;
            param.nScanArea_y2 = 0;

            // The index order must match the ScanSize checks further down: 0 is Auto, 6 is
            // NameCard and 7 is LongSheet. An index outside 0 to 7 throws.
            String[] strScanSize = new String[8] { "Auto", "A4", "A5", "B5", "Letter", "Custom", "NameCard", "LongSheet" };
            Rect CropSize = scanSize.ToCrop(strScanSize[Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize]);

            // The flatbed takes its area from the preview crop region. If previewUI is null, the
            // area stays all zeros.
            if (param.nScanSource == 0)
            {
                if (Prescan.previewUI != null)
                {
                    Rect rect = Prescan.previewUI.GetCropRegion();
                    // The factor is 2*(DPI/100) using integer division, so 250 DPI scales like
                    // 200. For example, width 213 at 600 DPI: 213*12=2556, rounded down to a
                    // multiple of 8 gives 2552.
                    int newWidth = (Int32)rect.Width * 2 * (param.nScanDPI / 100) / 8 * 8;
                    int newHeight = (Int32)rect.Height * 2 * (param.nScanDPI / 100) / 8 * 8;
                    // If the crop region gives zero width or height, the size is taken from the
                    // named paper size instead. The origin still comes from the preview rectangle.
                    if (newWidth == 0 || newHeight == 0 )
                    {
                        newWidth = (Int32)CropSize.Width * 2 * (param.nScanDPI / 100) / 8 * 8;
                        newHeight = (Int32)CropSize.Height * 2 * (param.nScanDPI / 100) / 8 * 8;
                    }

                    // The origin uses the same scale without rounding to 8. For example, Left 10
                    // at 600 DPI gives x1=120.
                    param.nScanArea_x1 = (Int32)rect.Left * 2 * (param.nScanDPI / 100);
                    param.nScanArea_y1 = (Int32)rect.Top * 2 * (param.nScanDPI / 100);
                    param.nScanArea_x2 = param.nScanArea_x1 + newWidth;
                    param.nScanArea_y2 = param.nScanArea_y1 + newHeight;
                    
                }
            }
            else
            {
                // Feeder scans start at the origin and use the named paper size.
                param.nScanArea_x1 = 0;
                param.nScanArea_y1 = 0;
                // Here the cast is applied after multiplying, so fractions count. For example, a
                // width of 210.5 at 300 DPI gives 1263, which rounds down to 1256.
                param.nScanArea_x2 = (Int32)(CropSize.Width * 2 * (param.nScanDPI / 100)) / 8 * 8;
                param.nScanArea_y2 = (Int32)(CropSize.Height * 2 * (param.nScanDPI / 100)) / 8 * 8;
            }


            // Only the Auto size (index 0) turns on automatic cropping.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize == 0) m_AutoCrop = true; else m_AutoCrop = false;
            

            param.nBrightness = Prescan.scanUI.m_nMtwmIni_SettingSection_Brightness;
            param.nContrast = Prescan.scanUI.m_nMtwmIni_SettingSection_Contrast;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_AutoBrightnessContrast == 1) param.bAutoBrightnessContrast = true; else param.bAutoBrightnessContrast = false;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_UltrasonicMultiFeedDetection == 1) param.bUltrasonicDetect = true; else param.bUltrasonicDetect = false;
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_StopScanWhenOverlap == 1) param.bStopScanOverlap = true; else param.bStopScanOverlap = false;

            // Blank removal is both sent to the device and recorded for post-processing.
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

            // Marks this as a full scan for the native side. The callback's branches depend on
            // m_bPreviewScan, which was cleared above.
            param.bPreviewScan = false;

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 0)
            {
            }

            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 1)
            {
            }
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSource == 2)
            {
            }

            // These log the final source, mode, size, DPI, area and format before the gamma and
            // Auto-size changes below.
            Debug.WriteLine("Scan Source: {0:G}", param.nScanSource);
            Debug.WriteLine("Scan Mode: {0:G}", param.nScanMode);
            Debug.WriteLine("Scan Size: {0:G}", Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize);            
            Debug.WriteLine("Scan DPI: {0:G}", param.nScanDPI);
            Debug.WriteLine("Scan region <{0:G},{1:G}>-<{2:G},{3:G}>", param.nScanArea_x1, param.nScanArea_y1, param.nScanArea_x2, param.nScanArea_y2);
            Debug.WriteLine("Maxi region <{0:G},{1:G}>-<{2:G},{3:G}>", MaxSize.Left, MaxSize.Top, MaxSize.Width, MaxSize.Height);
            Debug.WriteLine("Scan File Format: {0:G}", param.nFileFormat);

            if (m_JPG2TiffConvert)Console.WriteLine("JPEG convert to TIFF ==> ON");
            if (m_JPG2MultiTiffConvert)Console.WriteLine("JPEG convert to MULTI-TIFF ==> ON");
            if (m_JPG2MultiPDF)Console.WriteLine("JPEG convert to MULTI-PDF ==> ON");
            if (m_BMP2JPGConvert)Console.WriteLine("JPEG convert to Bitmap ==> ON");
            if (m_JPG2PNGConvert) Console.WriteLine("JPEG convert to PNG ==> ON");
            if (m_HighResolutionConvert)Console.WriteLine("High Resolution convert ==> ON");
            if (m_Gray2OneBit)Console.WriteLine("Gray convert to Lineart ==> ON");
            if (m_TextEnhanced)Console.WriteLine("Text Enhanced ==> ON");
            Console.WriteLine("Brightness: {0:G}", param.nBrightness);
            Console.WriteLine("Contrast: {0:G}", param.nContrast);
        

            // 1.8 is the default gamma, which text enhancement may replace.
            double nGamma = 1.8;

            
            // The user's brightness and contrast are dropped at this point; they were only logged.
            // Above 600 DPI, native mode 0 turns automatic brightness/contrast off and every other
            // mode turns it on. At 600 DPI or less it is always on.
            param.nBrightness = 0;
            param.nContrast = 0;
            if (param.nScanDPI > 600)
            {
                if (param.nScanMode != 0)
                    param.bAutoBrightnessContrast = true;
                else
                {
                    param.bAutoBrightnessContrast = false;
                    param.nBrightness = -param.nBrightness;
                    Console.WriteLine("Brightness: {0:G}", param.nBrightness);
                }
            }
            else
                param.bAutoBrightnessContrast = true;

            // Text enhancement replaces the gamma and offsets: UI mode 2 gets gamma 0.5 with 0/0,
            // and other modes get gamma 1.5 with brightness 10 and contrast 16.
            if (m_TextEnhanced)
            {
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2)
                {
                    nGamma = 0.5;
                    param.nBrightness = 0;
                    param.nContrast = 0;
                }
                else
                {
                    nGamma = 1.5;
                    param.nBrightness = 10;
                    param.nContrast = 16;
                }
            }

            
            // Built and uploaded the same way as in StartPreview: 768 entries copied into 3072
            // bytes of temporary unmanaged memory.
            UInt32[] nRgb = new UInt32[256 * 3]; // Three gamma tables

            PanelScanApp.ImageProcess myImageProc = new PanelScanApp.ImageProcess();
            myImageProc.GetGammaTable(ref nRgb, param.nContrast, param.nBrightness, nGamma);

            Byte[] bytemap = new byte[nRgb.Length * 4];
            Buffer.BlockCopy(nRgb, 0, bytemap, 0, bytemap.Length);

            int byteLength = Marshal.SizeOf(bytemap[0]) * bytemap.Length;

            IntPtr iptr = Marshal.AllocHGlobal(byteLength);
            Marshal.Copy(bytemap, 0, iptr, bytemap.Length);
            ADF_SetGamma(iptr);
            Marshal.FreeHGlobal(iptr);        
 

            // A flatbed Auto-size scan forces crop, deskew and blank removal. It also forces
            // native mode 2 with format 0, and records the needed conversions for the requested
            // mode and file type.
            if (param.nScanSource == 0)
            {
                if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize == 0)
                {
                    m_AutoCrop = true;
                    m_AutoDeskew = true;
                    m_AutoRemoveBlank = true;                    

                    if (param.nScanMode != 2)
                    {
                        param.nScanMode = 2;
                        param.nFileFormat = 0;
                        if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanMode == 2) m_Gray2OneBit = true;
                        if (Prescan.scanUI.m_nMtwmIni_SettingSection_FileType == 1) m_BMP2JPGConvert = true;                        
                    }
                }
            }

            // For NameCard size, feeder source codes get 16 added; for example, 5 becomes 21. The
            // flatbed code 0 is not changed.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize == 6) //NameCard
            {
                if (param.nScanSource != 0) param.nScanSource = param.nScanSource + 16;
            }

            // For LongSheet size, feeder source codes get 32 added; for example, 4 becomes 36.
            if (Prescan.scanUI.m_nMtwmIni_SettingSection_ScanSize  == 7) //LongSheet
            {
                if (param.nScanSource != 0) param.nScanSource = param.nScanSource + 32;
            }

            // If any of the listed flags are set, the native side writes into the temp folder for
            // post-processing. Otherwise it writes straight to the user's save path. The BMP,
            // one-bit and PNG flags do not affect this choice.
            if (m_AutoCrop || m_AutoDeskew || m_AutoRemoveBlank || m_JPG2TiffConvert || m_JPG2MultiTiffConvert || m_JPG2MultiPDF || m_HighResolutionConvert)
                result = ADF_SetParameters(m_strTempPath, _strFileName, param);
            else
                result = ADF_SetParameters(Prescan.scanUI.m_strSavePath, _strFileName, param);            
            // Scanning proceeds asynchronously through ScanImgCallback.
            result = ADF_StartScan(m_fScanningCallback);
        }
        /// <summary>
        /// Clears the busy flag and asks the native library to stop. It does not call ADF_Close.
        /// </summary>
        public void StopScan()
        {            
            m_bScanBusy = false;
            int result = ADF_StopScan();                 
        }
        /// <summary>
        /// True from StartPreview or StartScan until StopScan. The callback never changes it.
        /// </summary>
        public bool bIsScanBusy()
        {
            return m_bScanBusy;
        }

        /// <summary>
        /// Deletes the files directly inside the folder, leaving subdirectories alone. It then
        /// polls every 50 ms until a listing returns no files.
        /// </summary>
        private void CleanFolderFiles(String strTempPath)
        {
            if (!Directory.Exists(strTempPath)) return;

            DirectoryInfo tempDir = new DirectoryInfo(strTempPath);
            FileInfo[] tempFiles = tempDir.GetFiles("*.*");
            if (tempFiles.Length > 0)
            {
                foreach (FileInfo file in tempFiles)
                {
                    file.Delete();
                }

                // The loop only ends when the directory listing is empty, so it waits for pending
                // deletions to take effect.
                do
                {
                    tempFiles = tempDir.GetFiles("*.*");
                    System.Threading.Thread.Sleep(50);
                } while (tempFiles.Length > 0);
            }
        }

        /// <summary>
        /// Kept as a field for the lifetime of the object, so the native library's function pointer
        /// stays valid.
        /// </summary>
        PFSCANNINGCALLBACK m_fScanningCallback;
        /// <summary>
        /// Set by StartPreview and cleared by StartScan or by the flatbed preview branch of the
        /// callback.
        /// </summary>
        Boolean m_bPreviewScan;
        /// <summary>
        /// Reset by the constructor and StartScan. The callback raises it for each feeder page.
        /// </summary>
        Int32 m_nADFScanCount = 0;
        /// <summary>
        /// Set once by the constructor to the ADFtemp folder under local application data.
        /// </summary>
        String m_strTempPath = String.Empty;
        Boolean m_bScanBusy;
        /// <summary>
        /// The latest timestamp base name built by StartScan.
        /// </summary>
        String m_strFileName = String.Empty;
        /// <summary>
        /// Supplies the localized message texts looked up by key in the callback.
        /// </summary>
        PanelScanApp.Localization local;
    }
}
