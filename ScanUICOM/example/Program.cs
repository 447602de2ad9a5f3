using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using ScanUICOM;

namespace ScanHost
{
    /// <summary>
    /// Example host: the calls a scanner-driver host makes to ScanUICOM for a scan without UI.
    /// A native host hands GetCallback a function pointer; a managed one comes back as its own
    /// delegate, so this host's callback is made of ScanInterface's own callback type.
    /// </summary>
    class Program
    {
        static ScanInterface scanner = new ScanInterface();
        static Delegate callback = Delegate.CreateDelegate(
            typeof(ScanInterface).GetNestedType("CallbackFunction", BindingFlags.NonPublic),
            typeof(Program).GetMethod("OnScanned", BindingFlags.NonPublic | BindingFlags.Static));

        static void OnScanned(bool IsBScan, bool IsCloseSM, StringBuilder imgFilePath)
        {
            if (IsCloseSM)
            {
                Console.WriteLine("scan closed");
                return;
            }
            string strBMPFileName = String.Empty;
            if (scanner.UpdateScannedFileInfo(imgFilePath.ToString(), ref strBMPFileName))
            {
                // A host deletes each page it has taken, so the next one is handed out.
                Console.WriteLine("page: " + strBMPFileName);
                File.Delete(strBMPFileName);
            }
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
