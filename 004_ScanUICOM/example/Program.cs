using System;
using System.Text;
using System.Runtime.InteropServices;
using ScanUICOM;

namespace ScanHost
{
    /// <summary>
    /// Example host: the calls a scanner-driver host makes to ScanUICOM for a scan without UI.
    /// </summary>
    class Program
    {
        delegate void HostCallback(bool IsBScan, bool IsCloseSM, StringBuilder imgFilePath);

        static ScanInterface scanner = new ScanInterface();
        static HostCallback callback = OnScanned;

        static void OnScanned(bool IsBScan, bool IsCloseSM, StringBuilder imgFilePath)
        {
            if (IsCloseSM)
            {
                Console.WriteLine("scan closed");
                return;
            }
            string strBMPFileName = String.Empty;
            if (scanner.UpdateScannedFileInfo(imgFilePath.ToString(), ref strBMPFileName))
                Console.WriteLine("page: " + strBMPFileName);
        }

        static void Main()
        {
            scanner.Initialize();
            bool bIsADFOnly = false, bIsSimplexOnly = false;
            bool bConnected = scanner.ConnectScanner(ref bIsADFOnly, ref bIsSimplexOnly);
            Console.WriteLine("connected: {0}, ADF only: {1}, simplex only: {2}", bConnected, bIsADFOnly, bIsSimplexOnly);
            // Feeder, RGB, 200 dpi, an A4 frame (8.25 x 11.5 inches), simplex.
            scanner.SetParameter(0, 0, 1, 1, 0, 0, 2, 0, 0, 0, 200, 0, 0, 0, 0, 8, 16384, 11, 32768, 0, 0, 0, 0);
            scanner.GetCallback(Marshal.GetFunctionPointerForDelegate(callback));
            scanner.NoUIScan();
        }
    }
}
