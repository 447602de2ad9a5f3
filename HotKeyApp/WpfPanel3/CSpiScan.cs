using System;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using HotKeyApp;
using PanelScanApp;


namespace WpfPanel3
{
    /// <summary>
    /// This class wraps the native ADFSpi.dll functions. All device state lives in the DLL and in
    /// static fields, so every instance shares it.
    /// </summary>
    public class CSpiScan
    {
        /// <summary>
        /// The field order must match the Win32 SYSTEMTIME layout: eight 16-bit fields in this
        /// order.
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

        [DllImport("kernel32")]
        static extern void GetLocalTime(ref SYSTEMTIME lpSystemTime);


        /// <summary>
        /// This struct is passed by value to ADF_SetParameters, so the field order must match the
        /// native layout. Each bool is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        public struct ADF_SETPARAMETERS
        {
            public int nScanMode;			//Scanning mode：0：Color；1：Gray；2：B/W；
            public int nScanDPI;			//Scanning Resolution, a number between 100 and 600；
            public int nScanSource;			//Select device to scan：0：Flatbed、4：ADF front、5：ADF duplex；

            public int nScanArea_x1;		//Coordinates of start position of scan area；
            public int nScanArea_y1;
            public int nScanArea_x2;		//Coordinates points of end position in scan area； 
            public int nScanArea_y2;

            public int nBrightness;			// brightness value, range between -128 and 127
            public int nContrast;			//contrast value, range between -128 and 127

            [MarshalAs(UnmanagedType.Bool)]
            public bool bAutoBrightnessContrast;//set whether automatically adjust brightness & contrast or not
            [MarshalAs(UnmanagedType.Bool)]
            public bool bUltrasonicDetect;	//Whether to enable ultrasonic overlay detection, in this case. Scanned images should be removed, otherwise the user may get a wrong memory.
            [MarshalAs(UnmanagedType.Bool)]
            public bool bStopScanOverlap;	//Whether to stop scan when an overlapped paper detected. This parameter will only be considered if the bUltrasonicDetect value is TRUE.
            [MarshalAs(UnmanagedType.Bool)]
            public bool bBlankPageRemoval;	//Whether to remove blank pages or not
            [MarshalAs(UnmanagedType.Bool)]
            public bool bPreviewScan;		//Used to declare this a preview scanning, scanning 8 low density images will affect the performance of preview speed, the bPreviewScan is true to scanning is 2 more low density images to faster preview speed.

            public int nFileFormat;			//Image file format to be saved：0：PDF、1：TIFF
        }

        /// <summary>
        /// Open ADF device.
        /// </summary>
        /// <returns>0：Failed to open，；1：Initialize successful；2：Scanner is busy now；</returns>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_Open();

        /// <summary>
        /// Close ADF device.
        /// </summary>
        /// <returns>0：Failed to close；1：Close  device successfully；</returns>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_Close();

        /// <summary>
        /// Set Parameters for ADF before scan.
        /// </summary>
        /// <param name="strSavePath">Save path (Unicode).</param>  
        /// /// <param name="strSaveFilename">Save filename(Unicode). </param>
        /// <param name="param">Parameter</param>   
        /// <returns>1：Parameter Setting Successful；0：Failed to set parameters；</returns>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_SetParameters(String strSavePath,String strSaveFilename, ADF_SETPARAMETERS param);

        /// <summary>
        /// Start executing an scanning.
        /// </summary>
        /// <param name="pfScanningCallback"> the Callback function used to return  status information and scanned file path.</param>
        /// <returns>1：Scan Process End；2：Scanner not detected；3：Open Driver Failed；4：Scanning….
        /// 5：Hardware Abnormal。Please try again or disconnect the USB Cable and reconnect it; 6：Failed to Open File；7：Blank Page Skipped；</returns>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_StartScan(PFSCANNINGCALLBACK pfScanningCallback);

        /// <summary>
        /// Stop a scanning.
        /// </summary>
        /// <returns>1：Operation Successful；0：Failed to Stop；</returns>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_StopScan();

        /// <summary>
        /// Get whether scanner Open button is pressed.
        /// </summary>
        /// <param name="bKey">bKey=0 : Button not pressed being, bKey=1 : Button be pressed.</param>
        /// <returns>If the interface is NULL then return 0，If scanner status is normal then return 1 . Exceptional condition returns 2；</returns>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetKeyStatus(ref byte bKey);

        /// <summary>
        /// The pointer must reference the gamma table bytes, and the caller allocates and frees
        /// that memory.
        /// </summary>
        [DllImport("ADFSpi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ADF_SetGamma(IntPtr nGamma);

        //Callback function for real-time return image status when scanning
        public delegate bool PFSCANNINGCALLBACK(int nStatus, String strFile);

        /// <summary>
        /// The delegates are kept in fields so the garbage collector does not reclaim them while
        /// ADFSpi.dll can still call back into them during a scan.
        /// </summary>
        private PFSCANNINGCALLBACK m_fScanningCallback;
        private PFSCANNINGCALLBACK m_fNoUIScanCallback;
        public static bool m_bScanning = false;
        private bool m_bPreviewScan;
        public static bool m_AutoCrop = false;
        public static bool m_BlankPageRemoval = false;
        public static bool m_Deskew = false;

        private IniFile ini;

        private int m_nADFScanCount = 0;

        public CSpiScan()
        {
            m_bPreviewScan = false;
            m_nADFScanCount = 0;
            m_fScanningCallback = new PFSCANNINGCALLBACK(ScanImgCallback);
            m_fNoUIScanCallback = new PFSCANNINGCALLBACK(NoUIScanCallBack);
        }

        public bool GetScannerStatus()
        {
            Console.WriteLine("Scanner Status is scanning :" + m_bScanning);
            return m_bScanning;
        }

        public delegate void CallbackAfterFinishDelegate(int nStatus, string strFileName);
        /// <summary>
        /// This is static and NoUIScanCallBack calls it without a null check, so CallbackAfterScan
        /// must be called before NoUIStartScan, or every scan status throws inside the native
        /// callback.
        /// </summary>
        static CallbackAfterFinishDelegate m_CallbackAfterFinish;
        public void CallbackAfterScan(CallbackAfterFinishDelegate pCallback)
        {
            m_CallbackAfterFinish = pCallback;
        }

        /// <summary>
        /// Card/Tape scan callback
        /// </summary>
        /// <param name="nStatus"></param>
        /// <param name="strFile"></param>
        /// <returns></returns>
        private bool NoUIScanCallBack(int nStatus, String strFile)
        {
            String strNow;
            switch (nStatus)
            {
                case 0:	//Current Scan End
                    ADF_Close();
  
                    m_bScanning = false;
                    m_nADFScanCount++;
                    strNow = "Total: " + m_nADFScanCount.ToString() + ", " + strFile;

                    break;
                case 1: //A Page Scan End
                    m_nADFScanCount++;
                    strNow = "Total: " + m_nADFScanCount.ToString() + ", " + strFile;
                    break;


                case 2: //No Scanner detected
                    ADF_Close();
                    
                    m_bScanning = false;
                    break;
                case 3: //Open driver failed
                    ADF_Close();
                    
                    m_bScanning = false;
                    break;
                case 4:
                case 5:
                    ADF_Close();

                    m_bScanning = false;
                    break;
                case 8: //Blank page is scanned
                    ADF_Close();

                    m_bScanning = false;
                    break;
                //----- Error Messages -----//
                case 36: //Scanning error. Scanner is busy, or refused access, or no paper in hopper. Please try again.

                    ADF_Close();
                    
                    m_bScanning = false;
                    break;
                case 45: //Failed to create output file.
                    ADF_Close();

                    m_bScanning = false;
                    break;
                case 6: //定稿失败 
                    ADF_Close();
                    
                    m_bScanning = false;
                    break;
                case 7:
                    ADF_Close();

                    m_bScanning = false;
                    break;
                default:
                    ADF_Close();

                    m_bScanning = false;
                    break;
            }

            m_CallbackAfterFinish(nStatus, strFile);
            return true;
        }

        /// <summary>
        /// Only statuses 0 and 1 act here. Error statuses neither close the device nor change
        /// m_bScanning.
        /// </summary>
        private bool ScanImgCallback(int nStatus, String strFile)
        {
            Console.WriteLine("Check Scanner status:{0:G}",nStatus);

            String strNow;
            switch (nStatus)
            {
                case 0:	//Current Scan End
                    ADF_Close();

                    m_bScanning = false;
                    m_nADFScanCount++;
                    strNow = "Total: " + m_nADFScanCount.ToString() + ", " + strFile;
                    if (Prescan.scanningDlg != null)
                    { 
                    Prescan.scanningDlg.DisplayMessage(strNow);
                    // The 500 ms pause keeps the final total on screen before the dialog closes.
                    // It blocks the thread that delivered the callback.
                    Thread.Sleep(500);
                    Prescan.scanningDlg.ScanningDlgClose();
                    }
                    
                    break;
                case 1: //A Page Scan End
                    m_nADFScanCount++;
                    strNow = "Total: " + m_nADFScanCount.ToString() + ", " + strFile;
                    if(Prescan.scanningDlg!=null)
                        {
                        Prescan.scanningDlg.DisplayMessage(strNow);
                    }
                    
                    break;

                case 2: //No Scanner detected

                    break;
                case 3: //Open driver failed

                    break;
                case 36: //Scanning error. Scanner is busy, or refused access, or no paper in hopper. Please try again.

                    break;
                case 45: //Failed to create output file.

                    break;
            }

            return true;
        }

        
        /// <summary>
        ///  Scan
        /// </summary>
        public void StartScan()
        {
            ADF_SETPARAMETERS stSP = new ADF_SETPARAMETERS();
            int nRe;
            int nWindowWidth = 425;
            int nWindowHeight = 585;
            m_nADFScanCount = 0;


            int OpenCount = 0;
            // As in NoUIStartScan, the fifth failure shows the message, closes the scanning dialog
            // and returns before any parameters are set.
            for (int i = 0; i < 5; i++)
            {
                if (0 == ADF_Open())
                {
                    OpenCount ++ ;
                    Thread.Sleep(200);
                    if (OpenCount == 5)
                    {
                    
                        MessageBox.Show("Scanner busy.");
                        if (Prescan.scanningDlg != null)
                            Prescan.scanningDlg.ScanningDlgClose();
                        return;
                    }
                }
                else
                {
                    break;
                }
            }
            

            // StartScan always uses this fixed base name, duplex ADF, B/W, 200 dpi and PDF output.
            string strFilename = "ADFTest";

            stSP.nScanSource = 5;	//ADF duplex
            stSP.nScanMode = 2;
            stSP.nScanDPI = 200;
            stSP.nScanArea_x1 = 0;
            stSP.nScanArea_y1 = 0;
            stSP.nScanArea_x2 = 0;
            stSP.nScanArea_y2 = 0;

            if (stSP.nScanSource == 0)
            {
                Rect rectangle = Prescan.previewUI.GetCropRegion();
                // The (int) cast applies to rectangle.Width before the multiplication, so the
                // fraction is dropped first. Only the width and height are rounded to multiples of
                // 8, so x2 - x1 is a multiple of 8 while x1 itself may not be. At 200 dpi, a width
                // of 413.7 gives 413 * 2 * 2 = 1652, which becomes 1648.
                int width = (int)rectangle.Width * 2 * (stSP.nScanDPI / 100) / 8 * 8;
                int height = (int)rectangle.Height * 2 * (stSP.nScanDPI / 100) / 8 * 8; //Preview image is 200dpi, 

                stSP.nScanArea_x1 = (int)rectangle.Left * 2 * (stSP.nScanDPI / 100);
                stSP.nScanArea_y1 = (int)rectangle.Top * 2 * (stSP.nScanDPI / 100);
                stSP.nScanArea_x2 = stSP.nScanArea_x1 + width;
                stSP.nScanArea_y2 = stSP.nScanArea_y1 + height;
            }
            else
            {
                int width = 826;
                int height = 1169;

                stSP.nScanArea_x1 = 0;
                stSP.nScanArea_y1 = 0;
                // At 200 dpi, 826 * 2 = 1652 becomes 1648 and 1169 * 2 = 2338 becomes 2336.
                stSP.nScanArea_x2 = width * (stSP.nScanDPI / 100) / 8 * 8;
                stSP.nScanArea_y2 = height * (stSP.nScanDPI / 100) / 8 * 8;
            }

            stSP.nBrightness = 0;		//Brightness: 0
            stSP.nContrast = 0;		//Contrast: 0

            stSP.bAutoBrightnessContrast = false;	//AutoBrightness&&AutoContrast is disabled
            stSP.bUltrasonicDetect = false;	//Ultrasonic Overlap Detection is disabled
            stSP.bStopScanOverlap = false;	//This parameter will only be considered if the bUltrasonicDetect value is TRUE,When overlapping detected, scanning process discontinue
            stSP.bBlankPageRemoval = false;
            stSP.bPreviewScan = false;	//Not a Preview Scan;
            stSP.nFileFormat = 0;	//PDF

            Console.WriteLine("Scan Source: {0:G}", stSP.nScanSource);
            Console.WriteLine("Scan Mode: {0:G}", stSP.nScanMode);
            Console.WriteLine("Scan DPI: {0:G}", stSP.nScanDPI);
            Console.Write("Scan X1: {0:G}", stSP.nScanArea_x1);
            Console.Write(", Y1: {0:G}", stSP.nScanArea_y1);
            Console.Write(", X2: {0:G}", stSP.nScanArea_x2);
            Console.WriteLine(", Y2: {0:G}", stSP.nScanArea_y2);
            Console.WriteLine("Scan File Format: {0:G}", stSP.nFileFormat);

           


            nRe = ADF_SetParameters(Prescan.scanUI.m_strSavePath, strFilename, stSP);    //Set  parameters
            nRe = ADF_StartScan(m_fScanningCallback);		//Scan one page
        }

        public void NoUIStartScan(int nSource)
        {
            string strScanSource;
            string strScanMode;
            string strScanSize;
            string strScanResolution;
            string strFileFormat;
            string strSavingFilePath;
            int nScanSource;
            int nScanMode;
            int nScanSize;
            int nScanResolution;
            int nUltrasonicDetect;
            int nRemoveBlankPage;
            int nDeskew;

            int nFileFormat;

            int nTextEnhance; //Start Text enhance for Word/Pdf

            ADF_SETPARAMETERS stSP = new ADF_SETPARAMETERS();

            try
            {
                string strPath;
                strPath = AppDomain.CurrentDomain.BaseDirectory;
                // The settings file is read from the application's base directory, not the working
                // directory.
                ini = new IniFile(Path.Combine(strPath, "HotKeySetting.ini"));


                strScanSource = "Flatbed";
                strScanMode = "Color";
                strScanSize = "A4";
                strScanResolution = "200 dpi";
                strFileFormat = "JPG";

                //Saving file directory
                strSavingFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "ADFScanner\\");

                //默认值
                nUltrasonicDetect = 0;
                nRemoveBlankPage = 0;
                nDeskew = 0;

                nScanSource = 0;
                nScanMode = 0;
                nScanSize = 1;
                nScanResolution = 1;
                nFileFormat = 0;

                nTextEnhance = 0; //关闭文本增强

                // nSource 1 reads the PDF section and 2 reads the Word section. Any other value
                // reads the general ScanSettings section.
                if (nSource == 1)    //scan to pdf
                {
                    nScanSource = ini.IniReadValueNum("PDFSettings", "ScanSource");
                    nScanMode = ini.IniReadValueNum("PDFSettings", "ScanMode");
                    nScanSize = ini.IniReadValueNum("PDFSettings", "ScanSize"); //从配置文件读取 纸张大小
                    nScanResolution = ini.IniReadValueNum("PDFSettings", "ScanResolution");

                    nUltrasonicDetect = ini.IniReadValueNum("PDFSettings", "UltrasonicDetect");
                    nRemoveBlankPage = ini.IniReadValueNum("PDFSettings", "RemoveBlankPage");
                    nDeskew = ini.IniReadValueNum("PDFSettings", "Deskew");
                    nTextEnhance = ini.IniReadValueNum("PDFSettings", "TextEnhance");
                }
                else if (nSource == 2)
                {
                    nScanSource = ini.IniReadValueNum("WordSettings", "ScanSource");
                    nScanMode = ini.IniReadValueNum("WordSettings", "ScanMode");
                    nScanSize = ini.IniReadValueNum("WordSettings", "ScanSize");
                    nScanResolution = ini.IniReadValueNum("WordSettings", "ScanResolution");

                    nUltrasonicDetect = ini.IniReadValueNum("WordSettings", "UltrasonicDetect");
                    nRemoveBlankPage = ini.IniReadValueNum("WordSettings", "RemoveBlankPage");
                    nDeskew = ini.IniReadValueNum("WordSettings", "Deskew");

                    nTextEnhance = ini.IniReadValueNum("WordSettings", "TextEnhance");
                    
                    // Word scans always use text enhancement, whatever value the INI file holds.
                    nTextEnhance = 1;
                    
                    

                }
                else
                {
                    nScanSource = ini.IniReadValueNum("ScanSettings", "ScanSource");
                    nScanMode = ini.IniReadValueNum("ScanSettings", "ScanMode");
                    nScanSize = ini.IniReadValueNum("ScanSettings", "ScanSize");
                    nScanResolution = ini.IniReadValueNum("ScanSettings", "ScanResolution");
                    nFileFormat = ini.IniReadValueNum("ScanSettings", "FileFormat");

                    nUltrasonicDetect = ini.IniReadValueNum("ScanSettings", "UltrasonicDetect");
                    nRemoveBlankPage = ini.IniReadValueNum("ScanSettings", "RemoveBlankPage");
                    nDeskew = ini.IniReadValueNum("ScanSettings", "Deskew");

                    nTextEnhance = ini.IniReadValueNum("ScanSettings", "TextEnhance");
                }


                //Open scan device
                m_nADFScanCount = 0;

                int OpenCount = 0;
                // Each failed open is closed before the next try, with 200 ms between tries, so
                // about one second in all. After five failures the method closes the scanning
                // dialog and returns before any parameters are set.
                for (int j = 0; j < 5; j++)
                {
                    if (0 == ADF_Open())
                    {
                        ADF_Close();
                        OpenCount++;
                        Thread.Sleep(200);
                        if (OpenCount == 5)
                        {
                           
                            MessageBox.Show("Scanner not found.");
                            if (Prescan.scanningDlg != null)
                                Prescan.scanningDlg.ScanningDlgClose();
                            return;
                        }
                    }
                    else
                    {
                        break;
                    }
                }



                String strFilename;
                // The name has one-second resolution, so two scans started within the same second
                // get the same name.
                string dtm = DateTime.Now.ToString("MMddyy-HHmmss");
                strFilename = dtm;

                stSP.nScanSource = 0;
                // INI source 0, 1 and 2 map to driver source 0 (flatbed), 4 (ADF front) and 5 (ADF
                // duplex). Any other value falls back to flatbed.
                if (nScanSource == 0) stSP.nScanSource = 0;    //Flatbed
                if (nScanSource == 1) stSP.nScanSource = 4;    //ADF front
                if (nScanSource == 2) stSP.nScanSource = 5;    //ADF duplex



                stSP.nScanMode = 2;
                // INI mode 0 maps to driver B/W (2), and INI modes 1 and 2 both map to gray (1).
                // No INI value selects colour here. The text enhancement below tests the raw INI
                // value, so it still tells INI modes 1 and 2 apart.
                if (nScanMode == 0) stSP.nScanMode = 2;
                else if (nScanMode == 1) stSP.nScanMode = 1;
                else if (nScanMode == 2) stSP.nScanMode = 1;

                stSP.nScanDPI = 200;    //Default 200*200
                // Resolution index 0 to 3 maps to 100, 200, 300 and 600 dpi. Any other index keeps
                // 200.
                if (nScanResolution == 0) stSP.nScanDPI = 100;
                else if (nScanResolution == 1) stSP.nScanDPI = 200;
                else if (nScanResolution == 2) stSP.nScanDPI = 300;
                else if (nScanResolution == 3) stSP.nScanDPI = 600;

                stSP.nFileFormat = 0;    //PDF


                int dGoWidth = 850;
                int dGoHeight = 1184;

                // The sizes are in hundredths of an inch (A4 is 8.26 x 11.69 in), so multiplying
                // by DPI/100 gives pixels. An unlisted nScanSize keeps the 850 x 1184 set above.
                switch (nScanSize)
                {
                    case 0:
                        {
                            dGoWidth = 850;
                            dGoHeight = 1184;
                            // With the flatbed source this size always forces B/W mode, whatever
                            // the INI scan mode.
                            if (nScanSource == 0) stSP.nScanMode = 2; //平板只支持黑白

                        }
                        break;
                    case 1: //A4
                        {
                            dGoWidth = 826;
                            dGoHeight = 1169;
                        }
                        break;
                    case 2: //A5
                        {
                            dGoWidth = 583;
                            dGoHeight = 827;

                        }
                        break;
                    case 3: //A5 R
                        {
                            dGoWidth = 693;
                            dGoHeight = 984;
                        }
                        break;
                    case 4: //Letter
                        {
                            dGoWidth = 850;
                            dGoHeight = 1100;
                            break;
                        }
                    case 5:
                        {
                            dGoWidth = 216;
                            dGoHeight = 354;
                            // This size replaces the ADF front and duplex source codes (4, 5) with
                            // other driver codes, and flatbed stays 0. This switch must run after
                            // the source mapping above, because it tests the mapped values 4 and
                            // 5.
                            if (stSP.nScanSource == 4) stSP.nScanSource = 20;
                            if (stSP.nScanSource == 5) stSP.nScanSource = 21;
                            break;
                        }
                    case 6:
                        {
                            if (stSP.nScanSource == 4) stSP.nScanSource = 36;
                            if (stSP.nScanSource == 5) stSP.nScanSource = 37;
                            dGoWidth = 850;
                            dGoHeight = 2500;
                            break;
                        }


                }
                stSP.nScanArea_x1 = 0;
                stSP.nScanArea_y1 = 0;

                // nScanDPI / 100 is integer division, and it is exact only because the DPI here is
                // always 100, 200, 300 or 600. The height is rounded down to a multiple of 8. For
                // A4 at 300 dpi, 1169 * 3 = 3507 becomes 3504.
                if (stSP.nFileFormat == 0)
                    stSP.nScanArea_y2 = (int)(dGoHeight * (stSP.nScanDPI / 100) / 8 * 8);
                else
                    stSP.nScanArea_y2 = (int)(dGoHeight * (stSP.nScanDPI / 100));

                // Colour mode (0) rounds the width down to a multiple of 32, and other modes round
                // it to a multiple of 8. For A4 at 300 dpi, 826 * 3 = 2478 becomes 2464 or 2472.
                if (stSP.nScanMode == 0) stSP.nScanArea_x2 = dGoWidth * (stSP.nScanDPI / 100) / 32 * 32;
                else stSP.nScanArea_x2 = (int)(dGoWidth * (stSP.nScanDPI / 100) / 8 * 8);





                if (nUltrasonicDetect == 1)
                {
                    stSP.bUltrasonicDetect = true;
                    // When ultrasonic detection is on, a double feed always stops the scan.
                    // bStopScanOverlap only matters when bUltrasonicDetect is true.
                    stSP.bStopScanOverlap = true; //双张结束扫描
                }
                else
                {
                    stSP.bUltrasonicDetect = false;
                    stSP.bStopScanOverlap = false;
                }

                stSP.bBlankPageRemoval = false;  //remove blank page, open in Imageprocess filter 

                stSP.bPreviewScan = false;			//Not a Preview Scan;



                Console.WriteLine("Scan Source: {0:G}", stSP.nScanSource);
                Console.WriteLine("Scan Mode: {0:G}", stSP.nScanMode);
                Console.WriteLine("Scan DPI: {0:G}", stSP.nScanDPI);
                Console.Write("Scan X1: {0:G}", stSP.nScanArea_x1);
                Console.Write(", Y1: {0:G}", stSP.nScanArea_y1);
                Console.Write(", X2: {0:G}", stSP.nScanArea_x2);
                Console.WriteLine(", Y2: {0:G}", stSP.nScanArea_y2);
                Console.WriteLine("Scan File Format: {0:G}", stSP.nFileFormat);

                // This flag is static and shared by all instances. NoUIScanCallBack clears it on
                // every status except 1 (page end).
                m_bScanning = true;

                stSP.bAutoBrightnessContrast = true;



                double dGamma = 1.8;     //For normal gray
                stSP.nBrightness = 0;
                stSP.nContrast = 0;
                // This branch uses the raw INI mode. INI mode 2 gets gamma 0.5, and every other
                // mode gets gamma 1.5 with brightness 10 and contrast 16. Without enhancement,
                // gamma is 1.8 with zero brightness and contrast.
                if (nTextEnhance == 1)
                {
                    if (nScanMode == 2)
                    {
                        dGamma = 0.5;
                        stSP.nBrightness = 0;
                        stSP.nContrast = 0;
                    }
                    else
                    {

                        dGamma = 1.5;
                        stSP.nBrightness = 10;
                        stSP.nContrast = 16;
                    }
                 }
                // The 768 uint entries become 3072 bytes after the BlockCopy below, in the
                // machine's byte order. Marshal.SizeOf of a byte is 1, so length is also 3072.
                uint[] dTable = new uint[768];
                ImageProcess imgProc = new ImageProcess();
                imgProc.GetGammaTable(ref dTable, stSP.nContrast, stSP.nBrightness, dGamma);
                byte[] chTable = new Byte[dTable.Length * 4];
                Buffer.BlockCopy(dTable, 0, chTable, 0, chTable.Length);
                int length = Marshal.SizeOf(chTable[0]) * chTable.Length;
                
                // The unmanaged copy is freed as soon as ADF_SetGamma returns, so the table must
                // be used within that call. The gamma table must also be set before
                // ADF_SetParameters and ADF_StartScan.
                IntPtr chTablePtr = Marshal.AllocHGlobal(length);
                Marshal.Copy(chTable, 0, chTablePtr, chTable.Length);
                ADF_SetGamma(chTablePtr);

                Marshal.FreeHGlobal(chTablePtr);


                int nRe;
                


                nRe = ADF_SetParameters(Prescan.scanUI.m_strSavePath, strFilename, stSP);    //Set  scan parameters
                
                nRe = ADF_StartScan(m_fNoUIScanCallback);		//Start Scan

                // The device is closed once ADF_StartScan returns, whatever it returned. The
                // callback may already have closed it.
                ADF_Close();

            }
            catch (Exception e)
            {
                ADF_Close();

                System.Diagnostics.Debug.WriteLine(e.ToString());

                System.Windows.MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Stop the current scanning.
        /// </summary>
        public void StopScan()
        {
            int nRe = ADF_StopScan();
        }

        /// <summary>
        /// interface to be polled to get if scanner open button is pressed.
        /// </summary>
        public byte GetKeyStatus()
        {

            try
            {
                byte bKey = 0;
                int nRe = 0;
                nRe = GetKeyStatus(ref bKey);
                // 240 is returned when the driver reports status 0 or when any exception occurs,
                // including a missing export. It is kept apart from the key values 0 and 1. Status
                // 2 returns bKey as the driver left it.
                if (nRe == 0) //Open Driver Failed
                {
                    ADF_Close();
                    return 240;
                }

                return bKey;
            }
            catch (System.EntryPointNotFoundException)
           {
                ADF_Close();
                return 240;
            }
            catch (Exception)
            {
                ADF_Close();
                return 240;
            }

        }

    }
}
