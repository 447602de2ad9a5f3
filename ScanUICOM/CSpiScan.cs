using System;
using System.IO;
using System.Runtime.InteropServices;
using PanelScanApp;

namespace ScanUICOM
{
    /// <summary>
    /// Scans without a window for the host: the TWAIN-style values stored by SetParameter are
    /// mapped to the scanner's ADF_SETPARAMETERS, and the pages are written into
    /// %LOCALAPPDATA%\ADFScanner\, where ScanInterface.CheckScannedFile looks for them.
    /// </summary>
    public class CSpiScan
    {
        public struct ScanParameter
        {
            public UInt16 ScannerType;
            public UInt16 CompressionType;
            public UInt16 IsFeeder;
            public UInt16 IsDocLoaded;
            public UInt16 IsAutoBright;
            public UInt16 IsSlidekit;
            public UInt16 PixelType;
            public UInt16 Pixelflavor;
            public UInt16 SupportedSizes;
            public UInt16 JpegPixelType;
            public UInt16 Resolution;
            public Int16 LeftFramesWhole;
            public UInt16 LeftFramesFrac;
            public Int16 TopFramesWhole;
            public UInt16 TopFramesFrac;
            public Int16 RightFramesWhole;
            public UInt16 RightFramesFrac;
            public Int16 BottomFramesWhole;
            public UInt16 BottomFramesFrac;
            public Int16 Brightness;
            public Int16 Contrast;
            public UInt16 UnitType;
            public UInt16 IsDuplex;
        }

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
            public bool bAutoBrightnessContrast;
            public bool bUltrasonicDetect;
            public bool bStopScanOverlap;
            public bool bBlankPageRemoval;
            public bool bPreviewScan;
            public Int32 nFileFormat;
        }

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Open();

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_Close();

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int ADF_SetParameters(string strSavePath, string strSaveFilename, ADF_SETPARAMETERS param);

        [DllImport("ADFSpi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int ADF_StartScan(PFSCANNINGCALLBACK pfScanningCallback);

        [DllImport("ADFSpi.dll", EntryPoint = "ADF_SetGamma")]
        public static extern int ADF_SetGamma(IntPtr nGamma);

        public delegate bool PFSCANNINGCALLBACK(int nStatus, string strFile);

        public delegate void CallbackAfterFinishDelegate(int nStatus, int nScanMode, int nThreshold);

        private ScanParameter m_Parameter;
        private CallbackAfterFinishDelegate m_fCallbackAfterFinish;
        // Kept in a field so the collector leaves it alone while the scanner calls back.
        private PFSCANNINGCALLBACK m_fScanningCallback;
        private int m_nScanMode = 2;
        private int m_nThreshold = 128;

        public CSpiScan()
        {
            m_fScanningCallback = new PFSCANNINGCALLBACK(ScanImgCallback);
        }

        public void SetParameter(ScanParameter parameter)
        {
            m_Parameter = parameter;
        }

        public void CallbackAfterScan(CallbackAfterFinishDelegate callback)
        {
            m_fCallbackAfterFinish = callback;
        }

        /// <summary>
        /// Scans as the scan window does for the same values. Pixel types follow TWAIN (0 black and
        /// white, 1 gray, 2 RGB), which are also the scanner's modes; black and white is scanned in
        /// gray and thresholded by the host side at 128 minus the brightness. Frames are whole plus
        /// 1/65536 fractions in the TWAIN unit UnitType names (0 inches, 1 centimetres, 2 picas,
        /// 3 points, 4 twips, 5 pixels); brightness and contrast run from -1000 to 1000, the
        /// scanner's from -100 to 100. Old pages are cleared from the folder first.
        /// </summary>
        public void NoUIScan(bool bIsADFOnly)
        {
            ADF_SETPARAMETERS param = new ADF_SETPARAMETERS();
            m_nScanMode = m_Parameter.PixelType;
            param.nScanMode = m_nScanMode == 0 ? 1 : m_nScanMode;
            param.nScanDPI = m_Parameter.Resolution > 0 ? m_Parameter.Resolution : 300;
            if (m_Parameter.IsFeeder == 0 && !bIsADFOnly) param.nScanSource = 0;
            else param.nScanSource = m_Parameter.IsDuplex != 0 ? 5 : 4;
            param.nScanArea_x1 = ToPixels(m_Parameter.LeftFramesWhole, m_Parameter.LeftFramesFrac, param.nScanDPI);
            param.nScanArea_y1 = ToPixels(m_Parameter.TopFramesWhole, m_Parameter.TopFramesFrac, param.nScanDPI);
            param.nScanArea_x2 = ToPixels(m_Parameter.RightFramesWhole, m_Parameter.RightFramesFrac, param.nScanDPI);
            param.nScanArea_y2 = ToPixels(m_Parameter.BottomFramesWhole, m_Parameter.BottomFramesFrac, param.nScanDPI);
            param.nBrightness = m_Parameter.Brightness * 100 / 1000;
            param.nContrast = m_Parameter.Contrast * 100 / 1000;
            m_nThreshold = Math.Max(0, Math.Min(255, 128 - param.nBrightness));
            if (m_nScanMode == 0) param.nBrightness = 0;
            param.bAutoBrightnessContrast = m_Parameter.IsAutoBright != 0;
            param.nFileFormat = 0;

            string strScanDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ADFScanner\\";
            Directory.CreateDirectory(strScanDir);
            foreach (FileInfo file in new DirectoryInfo(strScanDir).GetFiles())
                if (file.Extension.ToLower() == ".jpg" || file.Extension.ToLower() == ".bmp") file.Delete();
            ADF_Open();
            uint[] gammaBuffer = new uint[256 * 3];
            new ImageProcess().GetGammaTable(ref gammaBuffer, param.nContrast, param.nBrightness, 1.8);
            GCHandle hGamma = GCHandle.Alloc(gammaBuffer, GCHandleType.Pinned);
            ADF_SetGamma(hGamma.AddrOfPinnedObject());
            hGamma.Free();
            ADF_SetParameters(strScanDir, DateTime.Now.ToString("yyyyMMdd-HHmmss"), param);
            ADF_StartScan(m_fScanningCallback);
        }

        // TWAIN units 0 to 4 per inch; unit 5 is pixels.
        private static readonly double[] UnitsPerInch = { 1, 2.54, 6, 72, 1440 };

        private int ToPixels(Int16 whole, UInt16 frac, int dpi)
        {
            double dValue = whole + frac / 65536.0;
            int nUnit = m_Parameter.UnitType;
            return (int)(nUnit < UnitsPerInch.Length ? dValue / UnitsPerInch[nUnit] * dpi : dValue) / 8 * 8;
        }

        private bool ScanImgCallback(int nStatus, string strFile)
        {
            if (nStatus != 1) ADF_Close();
            if (m_fCallbackAfterFinish != null) m_fCallbackAfterFinish(nStatus, m_nScanMode, m_nThreshold);
            return true;
        }
    }
}
