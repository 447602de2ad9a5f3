/*
 * Bridges a COM host and a separate ScanUI process for document scanning. Initialize reads
 * settings from an ini file next to the assembly, copies that file and an image into a per-user
 * folder, and creates the no-UI scanner and localization objects. ShowUI starts ScanUI and then a
 * thread that reads fixed-width status lines from the "ScanningPipeTo" pipe. For each ready page
 * it opens a writer on "ImageProPipeTo", finds a finished image in the ADFScanner folder and
 * passes its path to the host through the callback from GetCallback. The host then calls
 * UpdateScannedFileInfo to turn each JPEG into a BMP. GetCallback and Initialize must run before
 * any scan, because FunctionToCall invokes g_cbFunc unchecked and NoUIScan needs scanNoUI.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Windows;

namespace ScanUICOM
{
    /// <summary>
    /// The COM contract the host calls; ScanInterface implements every member, and the GUID fixes
    /// its identity for COM registration.
    /// </summary>
    [ComVisible(true), Guid("5C3E2A61-8B4D-4F0E-9A7B-2D6C1E8F4A10")]
    public interface IScanner
    {
        void Initialize();
        IntPtr ShowUI(IntPtr parent);
        void CloseUI();
        bool ConnectScanner(ref Boolean bIsADFOnly, ref Boolean bIsSimplexOnly);
        void GetCallback(IntPtr callback);
        void NoUIScan();
        bool CheckScannedFile(ref String strFileName);
        bool UpdateScannedFileInfo(String strJPGFileName, ref String strBMPFileName);
        /// <summary>
        /// Stores the scan settings for the no-UI path only; nothing is sent to the device until
        /// NoUIScan runs.
        /// </summary>
        void SetParameter(UInt16 ScannerType, UInt16 CompressionType, UInt16 IsFeeder, UInt16 IsDocLoaded, UInt16 IsAutoBright, UInt16 IsSlidekit, UInt16 PixelType, UInt16 Pixelflavor, UInt16 SupportedSizes, UInt16 JpegPixelType, UInt16 Resolution, Int16 LeftFramesWhole, UInt16 LeftFramesFrac, Int16 TopFramesWhole, UInt16 ToptFramesFrac, Int16 RightFramesWhole, UInt16 RightFramesFrac, Int16 BottomFramesWhole, UInt16 BottomFramesFrac, Int16 Brightness, Int16 Contrast, UInt16 UnitType, UInt16 IsDuplex);
    }

    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IScanner, not
    /// through a generated class interface.
    /// </summary>
    [ComVisible(true), Guid("9E1B7C42-3F6A-4D58-B0C9-7A2E5D8F1B34"), ClassInterface(ClassInterfaceType.None)]
    public class ScanInterface : IScanner
    {
        /// <summary>
        /// Win32 ini reader: it copies the value of key in section into retVal, up to size
        /// characters, and falls back to def when the key or file is missing.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Shape of the host's function pointer. A ready page arrives as (true, false, path); a
        /// close notice arrives as (false, true, null).
        /// </summary>
        private delegate void CallbackFunction(Boolean IsBScan, Boolean IsCloseSM, System.Text.StringBuilder imgFilePath);

        /// <summary>
        /// Null until GetCallback runs. FunctionToCall calls it without a null check, so a scan
        /// before GetCallback throws.
        /// </summary>
        private CallbackFunction g_cbFunc;
        CSpiScan scanNoUI = null;

        /// <summary>
        /// Nonzero only while a ShowUI window is believed open. The close paths test it before
        /// closing g_uiProcess and reset it to zero afterwards.
        /// </summary>
        private IntPtr g_uiHandle = IntPtr.Zero;
        private String m_strAppPath;
        private PanelScanApp.Localization local = null;
        private Process g_uiProcess = null;

        /// <summary>
        /// Runs PipeServerStart; it is started only after ShowUI has found the ScanUI window.
        /// </summary>
        private Thread g_uiThread = null;

        Mutex m_ScanUIMutex;
        String g_mutexName = String.Empty;

        String m_strScanUITitle;

        /// <summary>
        /// Both flags start true and are replaced in Initialize by the ADFOnly and ADFDuplex ini
        /// values; ConnectScanner reports them to the host.
        /// </summary>
        Boolean m_bIsADFOnly = true;
        Boolean m_bIsSimplexOnly = true;

        /// <summary>
        /// Page count from the latest status line. CheckScannedFile keeps polling while fewer files
        /// than this have been handled in one call.
        /// </summary>
        Int32 g_ADFImageCount = 0;
        /// <summary>
        /// The pipe and its writer to the image side are set together by PipeClientStart and
        /// cleared together after "ImageTransferFinished" is written; both are null while no
        /// transfer is open.
        /// </summary>
        NamedPipeClientStream g_pipeStream = null;
        StreamWriter g_sw = null;

        /// <summary>
        /// Defaults until a ready call to FunctionToCall overwrites them. UpdateScannedFileInfo
        /// converts in colour for modes 1 and 2 and to black-and-white at this threshold for any
        /// other mode.
        /// </summary>
        int m_ScanMode = 2;
        int m_Threshold = 128;
        /// <summary>
        /// Filled field by field in SetParameter and handed to scanNoUI by NoUIScan.
        /// </summary>
        CSpiScan.ScanParameter scanPara;

        /// <summary>
        /// Reset to zero on every FunctionToCall, so it counts only the files handled during one
        /// CheckScannedFile call.
        /// </summary>
        int g_nCountFile = 0;
        /// <summary>
        /// True when the current scan is known to be over. While it is false, CheckScannedFile
        /// polls with no retry limit until a usable file appears.
        /// </summary>
        Boolean m_bIsFinishScan = false;

        public void GetCallback(IntPtr callback)
        {
            // Wraps the host's unmanaged function pointer in a managed delegate of the
            // CallbackFunction shape.
            g_cbFunc = (CallbackFunction)Marshal.GetDelegateForFunctionPointer(callback, typeof(CallbackFunction));
        }
        /// <summary>
        /// Any exception is only written to debug output, which can leave m_strAppPath, scanNoUI or
        /// local null for later calls.
        /// </summary>
        public void Initialize()
        {
            try
            {
                int ret;
                // One 255-character buffer is reused for every ini read; each read overwrites the
                // previous value.
                System.Text.StringBuilder stbuffer = new System.Text.StringBuilder(255);

                String strDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                
                String CodeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(CodeBase);
                String Path = Uri.UnescapeDataString(uri.Path);
                m_strAppPath = System.IO.Path.GetDirectoryName(Path);

                Debug.WriteLine("Twain Current Path = " + m_strAppPath);

                String IniPath = m_strAppPath + "\\Mtwm.ini";
                
                ret = GetPrivateProfileString("CaseInfo", "SettingSectionName", "", stbuffer, 255, IniPath);
                String SettingSectionName = stbuffer.ToString();

                // DSSectionName names the section that holds the UITitle, ADFOnly and ADFDuplex
                // keys read below.
                ret = GetPrivateProfileString("CaseInfo", "DSSectionName", "", stbuffer, 255, IniPath);
                String DSSectionName = stbuffer.ToString();

                ret = GetPrivateProfileString(DSSectionName, "Language", "", stbuffer, 255, IniPath);
                String Language = stbuffer.ToString();

                // UITitle also names the per-user data folder and, in IsScanUIOpened, the ScanUI
                // mutex, so both depend on this one value.
                ret = GetPrivateProfileString(DSSectionName, "UITitle", "", stbuffer, 255, IniPath);
                m_strScanUITitle = stbuffer.ToString();

                // The per-user folder is LocalApplicationData plus the title; a title of "Scan"
                // gives "...\AppData\Local\Scan".
                String strUITitlePath = strDataPath + "\\" + m_strScanUITitle;

                Boolean bCheckFile = Directory.Exists(strUITitlePath);
                // A new folder gets both files copied in; an existing folder gets only the files
                // it lacks.
                if (!bCheckFile)
                {
                    Directory.CreateDirectory(strUITitlePath);
                    File.Copy(m_strAppPath + "\\Mtwm.ini", strUITitlePath + "\\Mtwm.ini");
                    File.Copy(m_strAppPath + "\\MSTC0000.jpg", strUITitlePath + "\\MSTC0000.jpg");
                }
                else
                {
                    //If there is no ini file, copy it.
                    bCheckFile = File.Exists(strUITitlePath + "\\mtwm.ini");
                    if (!bCheckFile) File.Copy(m_strAppPath + "\\Mtwm.ini", strUITitlePath + "\\mtwm.ini");
                    bCheckFile = File.Exists(strUITitlePath + "\\MSTC0000.jpg");
                    if (!bCheckFile) File.Copy(m_strAppPath + "\\MSTC0000.jpg", strUITitlePath + "\\MSTC0000.jpg");
                }
                // From here on, settings come from the per-user copy, so edits there override the
                // ini next to the assembly.
                IniPath = strUITitlePath + "\\mtwm.ini";
                // The image is overwritten with the assembly's copy on every Initialize, even when
                // a copy already exists.
                File.Copy(m_strAppPath + "\\MSTC0000.jpg", strUITitlePath + "\\MSTC0000.jpg", true);

                ret = GetPrivateProfileString(DSSectionName, "ADFOnly", "", stbuffer, 255, IniPath);
                // The comparison is case-sensitive: only exactly "FALSE" clears the flag; "false",
                // an empty value or a missing key leave it true.
                if (String.Compare(stbuffer.ToString(), "FALSE") == 0) m_bIsADFOnly = false;
                else m_bIsADFOnly = true;

                ret = GetPrivateProfileString(DSSectionName, "ADFDuplex", "", stbuffer, 255, IniPath);
                // The logic is inverted: ADFDuplex "FALSE" means simplex only, and any other
                // value, including a missing key, allows duplex.
                if (String.Compare(stbuffer.ToString(), "FALSE") == 0) m_bIsSimplexOnly = true;
                else m_bIsSimplexOnly = false;

                scanNoUI = new CSpiScan();

                local = new PanelScanApp.Localization();
            }
            catch (System.Exception ex)
            {
				Debug.WriteLine(ex.ToString());
				
            }
        }

        /// <summary>
        /// Runs on g_uiThread. It serves one ScanUI connection and reads status lines until "Exit",
        /// a disconnect or an exception ends it.
        /// </summary>
        private void PipeServerStart()
        {
            try
            {
                Debug.WriteLine("IF PipeServerStart current process id : " + Process.GetCurrentProcess().Id.ToString());
                using (NamedPipeServerStream pipeStream = new NamedPipeServerStream("ScanningPipeTo"))
                {
                    Debug.WriteLine("[IF Server] Pipe Created");
                    // Blocks this thread until ScanUI connects as a client.
                    pipeStream.WaitForConnection();
                    Debug.WriteLine("[IF Server] Pipe connection established");

                    using (StreamReader sr = new StreamReader(pipeStream))
                    {
                        Debug.WriteLine("[IF Server] sr is not null..");
                        String temp = null;
                        while (true)
                        {
                            // ReadLine returns null once the writer side has closed, which is the
                            // disconnect case below.
                            temp = sr.ReadLine();
                            if (temp != null)
                            {
                                Debug.WriteLine("IF Server {0}: {1}", DateTime.Now, temp);
                                // "Exit", like a disconnect, ends the loop and disposes the server
                                // pipe; the host gets a close notice only while a window handle is
                                // still held.
                                if (temp == "Exit")
                                {
                                    // The mode, threshold and resolution passed here are not read
                                    // on FunctionToCall's close path; the host receives only
                                    // (false, true, null).
                                    if(g_uiHandle != IntPtr.Zero) FunctionToCall(false, true, 2, 128, 300);
                                    break;
                                }

                                // Fixed-width fields after 12 ignored characters: mode 12-13,
                                // threshold 14-16, page count 17-19, finish flag 20-21, resolution
                                // 22-25. Tail "02128005010300" gives mode 2, threshold 128, count
                                // 5, flag 1, resolution 300. A shorter line or non-digits throw
                                // and end the loop through the outer catch.
                                int nScanMode = Convert.ToInt32(temp.Substring(12, 2));
                                int nThreshold = Convert.ToInt32(temp.Substring(14, 3));
                                int nADFCount = Convert.ToInt32(temp.Substring(17, 3));
                                int bIsFinishScan = Convert.ToInt32(temp.Substring(20, 2));
                                int nResolution = Convert.ToInt32(temp.Substring(22, 4));
                                // Every status line updates the expected page count, even one that
                                // starts no transfer.
                                g_ADFImageCount = nADFCount;
                                //Finish Scanning
                                if (bIsFinishScan == 0)
                                {
                                    // A flag of 0 marks the scan as finished. Only counts of 0 or
                                    // 1 start delivery here; for a larger count only the state
                                    // changes.
                                    m_bIsFinishScan = true;
                                    if (nADFCount == 0 || nADFCount == 1)
                                    {
                                        // Returns once the image pipe has connected (g_sw set)
                                        // or given up, before the callback path can reach code
                                        // that writes to g_sw.
                                        StartImageTransfer();
                                        Thread.Sleep(100);
                                        // FunctionToCall runs on this thread, so the next status
                                        // line is not read until CheckScannedFile and the host's
                                        // callback have returned.
                                        FunctionToCall(true, false, nScanMode, nThreshold, nResolution);
                                    }
                                }
                                // A flag of 1 with a count of 1 marks a scan still running with a
                                // page ready; clearing m_bIsFinishScan makes CheckScannedFile wait
                                // for a file without its five-pass limit.
                                if (bIsFinishScan == 1 && nADFCount == 1)
                                {
                                    m_bIsFinishScan = false;
                                    StartImageTransfer();
                                    Thread.Sleep(100);
                                    FunctionToCall(true, false, nScanMode, nThreshold, nResolution);
                                }
                                temp = null;
                            }
                            else
                                break;   // the scanning window has disconnected
                            // Pauses 200 ms between status reads.
                            Thread.Sleep(200);
                            Debug.WriteLine("[IF Server] Pipe {0}: {1}", DateTime.Now, temp);
                        }
                    }
                    
                }
                Debug.WriteLine("Out of image processing pipe...");
                Debug.WriteLine("Interface ScanPipe Connection lost");
            }
            catch (Exception ex)
            {
                // Any failure on this thread is shown to the user in a message box, and the server
                // then stops.
                MessageBox.Show(ex.ToString());
            }
        }

        private void StartImageTransfer()
        {
            // A transfer already open is kept. Otherwise a new thread connects, and this waits for
            // it, so g_pipeStream and g_sw are set (or the connection has failed) on return.
            if (g_sw != null) return;
            Thread ReadyImagePipe = new Thread(PipeClientStart);
            ReadyImagePipe.Start();
            // Join blocks the caller for as long as Connect waits, up to 20 s.
            ReadyImagePipe.Join();
        }

        /// <summary>
        /// Runs on the thread StartImageTransfer creates. It connects as a client to the image side
        /// and leaves g_pipeStream and g_sw either both set or both null.
        /// </summary>
        private void PipeClientStart()
        {
            try
            {
                Debug.WriteLine("");
                Debug.WriteLine("StartImageTransfer.....");
                Debug.WriteLine("[IF ImageTransfer Client] Pipe Client Start");
                // Connect waits up to 20000 ms (20 s); the status-line loop waits for it in
                // StartImageTransfer.
                g_pipeStream = new NamedPipeClientStream("ImageProPipeTo");
                g_pipeStream.Connect(20000);

                Debug.WriteLine("[IF ImageTransfer Client] Pipe Connection established");
                g_sw = new StreamWriter(g_pipeStream);
                // AutoFlush sends every WriteLine at once, so "ImageTransferFinished" reaches the
                // reader without an explicit Flush.
                g_sw.AutoFlush = true;

                if (g_sw != null)
                {
                    Debug.WriteLine("[IF ImageTransfer Client] StreamWriter is not null. Sending for image process.");
                }
            }
            catch(TimeoutException ex)
            {
                // On timeout only the pipe needs clearing; g_sw is still null, because
                // StartImageTransfer runs this only when it is.
                if (g_pipeStream != null) 
                { 
                    g_pipeStream.Close();
                    g_pipeStream.Dispose(); 
                }
                g_pipeStream = null;
                Debug.WriteLine(ex.ToString());
            }
            catch (Exception ex)
            {
                // Any other failure may come after g_sw was assigned, so both the writer and the
                // pipe are released and nulled.
                if (g_pipeStream != null) 
                { 
                    g_pipeStream.Close();
                    g_pipeStream.Dispose(); 
                }
                g_pipeStream = null;
                if (g_sw != null) g_sw.Dispose();
                g_sw = null;
                Debug.WriteLine(ex.ToString());
                
            }
        }

        /// <summary>
        /// Starts ScanUI.exe from the assembly's folder and returns its main window handle, or
        /// IntPtr.Zero when no window appears or an exception occurs.
        /// </summary>
        public IntPtr ShowUI(IntPtr parent)
        {
            try
            {
                Debug.WriteLine("ScanComDll ShowUI...begin");

                String ScanUIPath = m_strAppPath + "\\ScanUI.exe";
                Debug.WriteLine("ShowUI path : " + ScanUIPath);

                Debug.WriteLine("ShowUI current process id : " + Process.GetCurrentProcess().Id.ToString());
                g_uiProcess = Process.Start(ScanUIPath);
                
                Debug.WriteLine("UI process = " + g_uiProcess.ToString());
                                               
                // Waits 2 s, then up to 20 polls 500 ms apart, so the window has about 12 s in all
                // to appear.
                Thread.Sleep(2000);
                for (int i = 0; i < 20; i++)
                {
                    g_uiHandle = g_uiProcess.MainWindowHandle;
                    Debug.WriteLine("Show UI uiHandle = " + g_uiHandle.ToString());
                    if (g_uiHandle != IntPtr.Zero)
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                // After a further 1 s pause, the process is asked to close its window, or killed
                // if it has none and is still running. Zero is then returned without starting the
                // pipe thread.
                if (g_uiHandle == IntPtr.Zero)
                {
                    Thread.Sleep(1000);
                    // With no window to close, the process is ended.
                    if (!g_uiProcess.CloseMainWindow() && !g_uiProcess.HasExited)
                        g_uiProcess.Kill();
                    g_uiProcess.Close();
                    g_uiHandle = IntPtr.Zero;
                    return IntPtr.Zero;
                }

                //Pipe Server Thread Start
                g_uiThread = new Thread(PipeServerStart);
                g_uiThread.Start();
                Debug.WriteLine("UI Thread Start ...");
                return g_uiHandle;
            }
            catch(Exception ex)
            {
                // A missing ScanUI.exe or a failed start ends up here and yields IntPtr.Zero.
                Debug.WriteLine("ShowUI = " + ex.ToString());
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Needs Initialize for scanNoUI and takes the settings last stored by SetParameter. Status
        /// reports come back through NoUICallbackFunc.
        /// </summary>
        public void NoUIScan()
        {
            scanNoUI.SetParameter(scanPara);
            scanNoUI.CallbackAfterScan(new CSpiScan.CallbackAfterFinishDelegate(NoUICallbackFunc));
            scanNoUI.NoUIScan(m_bIsADFOnly);

        }

        /// <summary>
        /// Closes the transfer and the ScanUI window when a window is held, then releases the mutex
        /// handle kept by IsScanUIOpened.
        /// </summary>
        public void CloseUI()
        {
            if (g_uiHandle != IntPtr.Zero)
            {
                // The finish marker goes out, while a transfer is open, before the window is asked
                // to close; the 1 s pause gives the other side time to read it.
                if (g_sw != null)
                {
                    g_sw.WriteLine("ImageTransferFinished");
                    g_sw.Dispose();
                    g_pipeStream.Dispose();
                    g_pipeStream = null;
                    g_sw = null;
                }
                Thread.Sleep(1000);

                // CloseMainWindow only asks the window to close; Process.Close releases this
                // object's handle to the process and does not end it.
                g_uiProcess.CloseMainWindow();
                g_uiProcess.Close();
                g_uiHandle = IntPtr.Zero;
            }
                        
            // m_ScanUIMutex is the handle kept by IsScanUIOpened when it found the ScanUI mutex (null when it
            // did not). ScanUI owns that mutex, so this side only closes its handle.
            if (m_ScanUIMutex != null) m_ScanUIMutex.Close();
            Debug.WriteLine("Mutex is released");
        }

        /// <summary>
        /// The ref parameters always receive the ini-derived flags. The return value is true only
        /// when no ScanUI mutex exists, so false means a ScanUI is already running.
        /// </summary>
        public bool ConnectScanner(ref Boolean bIsADFOnly, ref Boolean bIsSimplexOnly)
        {
            if (m_bIsADFOnly) bIsADFOnly = true;
            else bIsADFOnly = false;

            if (m_bIsSimplexOnly) bIsSimplexOnly = true;
            else bIsSimplexOnly = false;

            if (IsScanUIOpened()) return false;
            else return true;
        }

        /// <summary>
        /// Only two argument pairs act: (true, false) looks for a scanned file and reports its
        /// path, and (false, true) sends a close notice; any other pair does nothing. Only
        /// InsufficientExecutionStackException is caught, so other exceptions from
        /// CheckScannedFile's callers or the host go back to the caller.
        /// </summary>
        public void FunctionToCall(Boolean IsReadyScan, Boolean IsCloseSM, int nScanMode, int nThreshold, int nResolution)
        {
            Debug.WriteLine("< Enter FunctionToCall..");
            try
            {
                // Reset before CheckScannedFile so its loop compares the files handled in this
                // call against g_ADFImageCount.
                g_nCountFile = 0;
                if (IsReadyScan && (!IsCloseSM))
                {
                    m_ScanMode = nScanMode;
                    m_Threshold = nThreshold;

                    String strImageFilePath = String.Empty;
                    bool bCheck = CheckScannedFile(ref strImageFilePath);
                    // When no usable file is found, the host gets no callback for this ready
                    // report.
                    if (!bCheck) return;

                    StringBuilder imgFilePath = new StringBuilder(strImageFilePath);
                    // The path goes out as a StringBuilder, which the interop marshaller passes to
                    // the host as a character buffer; the call is synchronous on the calling
                    // thread.
                    g_cbFunc(IsReadyScan, IsCloseSM, imgFilePath);
                }
                if (!IsReadyScan && IsCloseSM)
                {
                    g_cbFunc(IsReadyScan, IsCloseSM, null);
                }
            }
            catch (InsufficientExecutionStackException)
            {
                return;
            }
        }

        /// <summary>
        /// Polls the ADFScanner folder for a .jpg or .bmp file that is non-empty and can be opened
        /// exclusively, and returns its full path. Each pass inspects only the first matching file,
        /// because every branch in the loop body either breaks or returns.
        /// </summary>
        public bool CheckScannedFile(ref String strFileName)
        {
            Debug.WriteLine("< Enter CheckScannedFile..");
            try
            {
                Int16 count = 0;
                Int16 nCountFailed = 0;
                String strCheckFilePath = String.Empty;

                strFileName = String.Empty;
                String strLocal = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                String strAppLocalFolderPath = strLocal + "\\ADFScanner\\";

                // If the folder does not exist, EnumerateFiles throws, and the catch below returns
                // false.
                DirectoryInfo dir = new DirectoryInfo(strAppLocalFolderPath);

                var extensions = new[] {
				".jpg", ".bmp"
			};
                Debug.WriteLine("g_nCountFile < g_ADFImageCount " + g_nCountFile + "," + g_ADFImageCount + ",m_bIsFinishScan = " + m_bIsFinishScan);
                do
                {
					// The extension is lowercased before matching, so "A.JPG" is found as well as
					// "a.jpg".
					var files = dir.EnumerateFiles().Where(f => extensions.Contains(f.Extension.ToLower())).ToArray();
                    foreach (FileInfo fi in files)
                    {
                        Debug.WriteLine("File Name = " + fi.Name);
                        // An empty file is treated as still being written. After the scan has
                        // finished, the fifth empty hit in this call deletes it. In every other
                        // case this waits 1 s and starts a new pass.
                        if (fi.Length <= 0)
                        {
                            Debug.WriteLine(fi.Name + " image size <= 0, Finish Scan = " + m_bIsFinishScan);
                            nCountFailed++;

                            if (m_bIsFinishScan && nCountFailed == 5)
                            {
                                File.Delete(fi.FullName);
                                g_nCountFile++;
                                Console.WriteLine("CheckScannedFile File Delete " + fi.Name + " deleted...");
                            }
                            else
                            {
                                Thread.Sleep(1000);
                            }
                            break;
                        }

                        //Check File in use

                        if (CheckFileBeingUsed(fi))
                        {
                            Console.WriteLine(fi.Name + " is being used....");
                            Thread.Sleep(1000);
                            break;
                        }

                        strFileName = fi.FullName;
                        Debug.WriteLine("strFileName = " + strFileName);
                        g_nCountFile++;
                        return true;
                    }
                    // Passes count only after the scan has finished. With one empty file, passes
                    // 1-4 each wait 1 s, pass 5 deletes it, and count reaches 5, so the method
                    // returns false.
                    if (m_bIsFinishScan) count++;
                    if (count == 5)
                    {
                        Debug.WriteLine("Try to get remain image files 5 times when finishing scan.");
                        return false;
                    }
                } while (g_nCountFile < g_ADFImageCount || (!m_bIsFinishScan));
                // Reached only when the scan is finished and at least g_ADFImageCount files were
                // handled in this call, e.g. a count of 0 and an empty first pass. The image side,
                // while a transfer is open, is then told it is over and the pipe is closed.
                Debug.WriteLine("CheckScannedFile : Out of While return false");
                if (g_sw != null)
                {
                    g_sw.WriteLine("ImageTransferFinished");
                    g_sw.Dispose();
                    g_pipeStream.Dispose();
                    g_pipeStream = null;
                    g_sw = null;
                }
                return false;
            }
            catch(Exception)
            {
                // Any other error returns false and leaves an open transfer as it is.
                return false;
            }
        }

        /// <summary>
        /// Handles status codes from CSpiScan. Codes 0 and 1 report a ready page (finished or still
        /// running); codes 2-8 and all others send a close notice. For codes 2-8 a localized
        /// message then follows, keyed by the string names below.
        /// </summary>
        public void NoUICallbackFunc(int nStatus, int nScanMode, int nThreshold)
        {
            Debug.WriteLine("NoUICallbackFunc Status = " + nStatus);
            switch (nStatus)
            {
                case 0:
                    m_bIsFinishScan = true;
                    // The no-UI path always passes a resolution of 300, and FunctionToCall does
                    // not read it.
                    FunctionToCall(true, false, nScanMode, nThreshold, 300);
                    break;
                case 1:
                    m_bIsFinishScan = false;
                    FunctionToCall(true, false, nScanMode, nThreshold, 300);
                    break;
                case 2:
                    m_bIsFinishScan = true;
                    FunctionToCall(false, true, nScanMode, nThreshold, 300);
                    // The close notice reaches the host before this modal box appears, and the box
                    // blocks the calling thread until the user dismisses it.
                    MessageBox.Show(local.GetString("strDoubleFeedOccurred"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case 3:
                    m_bIsFinishScan = true;
                    FunctionToCall(false, true, nScanMode, nThreshold, 300);
                    MessageBox.Show(local.GetString("strNoPaper"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case 4:
                    m_bIsFinishScan = true;
                    // This case passes mode 2, but the close path does not read the mode.
                    FunctionToCall(false, true, 2, nThreshold, 300);
                    MessageBox.Show(local.GetString("strPaperSkew"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case 5:
                    m_bIsFinishScan = true;
                    FunctionToCall(false, true, nScanMode, nThreshold, 300);
                    MessageBox.Show(local.GetString("strPaperJam"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case 6:
                    m_bIsFinishScan = true;
                    FunctionToCall(false, true, nScanMode, nThreshold, 300);
                    MessageBox.Show(local.GetString("strCoverOpen"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case 7:
                    m_bIsFinishScan = true;
                    FunctionToCall(false, true, nScanMode, nThreshold, 300);
                    MessageBox.Show(local.GetString("strCalibrationRequired"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case 8:
                    m_bIsFinishScan = true;
                    FunctionToCall(false, true, nScanMode, nThreshold, 300);
                    MessageBox.Show(local.GetString("strScannerNotFound"), m_strScanUITitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                default:
                    m_bIsFinishScan = true;
                    FunctionToCall(false, true, nScanMode, nThreshold, 300);
                    break;
            }
        }

        /// <summary>
        /// Reports true when the file cannot be opened for exclusive reading. Any IOException
        /// counts, including a file that has vanished. Other exceptions, such as access denied, are
        /// not caught and reach CheckScannedFile's catch.
        /// </summary>
        public bool CheckFileBeingUsed(FileInfo file)
        {
            FileStream fs = null;
            bool bFlag = false;
            try
            {
                fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                bFlag = false;
            }
            catch (IOException)
            {
                //the file is unavailable because it is:  
                //still being written to  
                //or being processed by another thread  
                //or does not exist (has already been processed)  
                bFlag = true;
                Console.WriteLine("File is being used = " + bFlag);
                return bFlag;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            Console.WriteLine("File is being used = " + bFlag);
            return bFlag;
        }

        /// <summary>
        /// Takes the path the host chose, converts it to a BMP path in strBMPFileName and returns
        /// true only when that BMP exists. Every false result first writes the finish marker to any
        /// open transfer, pauses 500 ms and closes the ScanUI window.
        /// </summary>
        public bool UpdateScannedFileInfo(String strJPGFileName, ref String strBMPFileName)
        {
            try
            {
                // An empty name means the host has no further file: the image side gets the finish
                // marker while a transfer is open, the pipe is closed and the window shut. The 500 ms pause lets the marker
                // be read before the window closes.
                if (strJPGFileName == String.Empty)
                {
                    if (g_sw != null)
                    {
                        g_sw.WriteLine("ImageTransferFinished");
                        g_sw.Dispose();
                        g_pipeStream.Dispose();
                        g_pipeStream = null;
                        g_sw = null;
                    }
                    Thread.Sleep(500);
                    
                    if (g_uiHandle != IntPtr.Zero)
                    {
                        g_uiProcess.CloseMainWindow();
                        g_uiProcess.Close();
                        g_uiHandle = IntPtr.Zero;
                    }
                    return false;
                }

                // A missing input file is handled like the empty name: the transfer ends and the
                // window is closed.
                if (!File.Exists(strJPGFileName))
                {
                    if (g_sw != null)
                    {
                        g_sw.WriteLine("ImageTransferFinished");
                        g_sw.Dispose();
                        g_pipeStream.Dispose();
                        g_pipeStream = null;
                        g_sw = null;
                    }
                    Thread.Sleep(500);

                    if (g_uiHandle != IntPtr.Zero)
                    {
                        g_uiProcess.CloseMainWindow();
                        g_uiProcess.Close();
                        g_uiHandle = IntPtr.Zero;
                    }
                    return false;
                }
                Debug.WriteLine("JPEG File = " + strJPGFileName);

                // Only ".BMP" or ".bmp" pass through unchanged; a mixed-case extension such as
                // ".Bmp" goes to the conversion branch.
                if (Path.GetExtension(strJPGFileName) == ".BMP" || Path.GetExtension(strJPGFileName) == ".bmp")
                {
                    strBMPFileName = strJPGFileName;
                }
                else
                {
                    // Modes 1 and 2 keep the picture in colour. Any other mode thresholds a
                    // grayscale JPEG at m_Threshold, for example 128 from the status line.
                    if (m_ScanMode == 2 || m_ScanMode == 1)
                    {
                        ConvertImage cvImage = new ConvertImage();
                        cvImage.JPGConvertToBMP(strJPGFileName, ref strBMPFileName);
                        // The JPEG is deleted once the conversion call returns; the check below
                        // then catches a conversion that produced no BMP.
                        File.Delete(strJPGFileName);
                    }
                    else
                    {
                        ConvertImage cvImage = new ConvertImage();
                        cvImage.JPGGrayConvertToBnWBMP(strJPGFileName, ref strBMPFileName, m_Threshold);
                        File.Delete(strJPGFileName);
                    }
                }
                Debug.WriteLine("BMPFileName File = " + strBMPFileName);

                // Confirms that the conversion actually left a file at strBMPFileName before
                // success is reported.
                if (!File.Exists(strBMPFileName))
                {
                    if (g_sw != null)
                    {
                        g_sw.WriteLine("ImageTransferFinished");
                        g_sw.Dispose();
                        g_pipeStream.Dispose();
                        g_pipeStream = null;
                        g_sw = null;
                    }
                    Thread.Sleep(500);

                    if (g_uiHandle != IntPtr.Zero)
                    {
                        g_uiProcess.CloseMainWindow();
                        g_uiProcess.Close();
                        g_uiHandle = IntPtr.Zero;
                    }
                    return false;
                }
                return true;
            }
            catch (OutOfMemoryException ex)
            {
                if (g_sw != null)
                {
                    g_sw.WriteLine("ImageTransferFinished");
                    g_sw.Dispose();
                    g_pipeStream.Dispose();
                    g_pipeStream = null;
                    g_sw = null;
                }
                Debug.WriteLine(ex.ToString());
                Thread.Sleep(500);

                if (g_uiHandle != IntPtr.Zero)
                {
                    g_uiProcess.CloseMainWindow();
                    g_uiProcess.Close();
                    g_uiHandle = IntPtr.Zero;
                }
                MessageBox.Show(local.GetString("strInsufficientMemory"));
                return false;
            }
            catch (Exception ex)
            {
                if (g_sw != null)
                {
                    g_sw.WriteLine("ImageTransferFinished");
                    g_sw.Dispose();
                    g_pipeStream.Dispose();
                    g_pipeStream = null;
                    g_sw = null;
                }
                Debug.WriteLine(ex.ToString());
                Thread.Sleep(500);

                if (g_uiHandle != IntPtr.Zero)
                {
                    g_uiProcess.CloseMainWindow();
                    g_uiProcess.Close();
                    g_uiHandle = IntPtr.Zero;
                }
                MessageBox.Show(local.GetString("strInsufficientMemory"));
                return false;
            }
        }

        /// <summary>
        /// Reads the ini next to the assembly, not the per-user copy. It builds the mutex name
        /// "New_ScanUI_" plus UITitle, so a title of "Scan" gives "New_ScanUI_Scan", and returns
        /// true when that mutex exists. Only the not-found exception is caught; other failures
        /// reach ConnectScanner's caller.
        /// </summary>
        public bool IsScanUIOpened()
        {
            int ret;
            System.Text.StringBuilder stbuffer = new System.Text.StringBuilder(255);
            String IniPath = m_strAppPath + "\\Mtwm.ini";

            ret = GetPrivateProfileString("CaseInfo", "DSSectionName", "", stbuffer, 255, IniPath);
            String DSSectionName = stbuffer.ToString();

            ret = GetPrivateProfileString(DSSectionName, "UITitle", "", stbuffer, 255, IniPath);
            String strUiTitle = stbuffer.ToString();
            String strMutexName = "New_ScanUI_" + strUiTitle;
            g_mutexName = strMutexName;
            Boolean bNotFound = false;

            Debug.WriteLine("IF Mutex Name = " + strMutexName);
            try
            {
                // Succeeds only if another process created the mutex; a missing one throws and
                // means no ScanUI is running. The opened handle stays in m_ScanUIMutex for CloseUI.
                m_ScanUIMutex = System.Threading.Mutex.OpenExisting(strMutexName);
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                Debug.WriteLine("ScanUI does not exist.");
                bNotFound = true;
            }

            if (bNotFound)
            {
                Debug.WriteLine("ScanUI is not opened.");
                return false;
            }
            Debug.WriteLine("ScanUI is opened.");
            return true;
        }

        /// <summary>
        /// Each argument is stored unchanged in the matching scanPara field (ToptFramesFrac goes to
        /// TopFramesFrac), with no range checks; the values take effect only at the next NoUIScan.
        /// </summary>
        public void SetParameter(UInt16 ScannerType, UInt16 CompressionType, UInt16 IsFeeder, UInt16 IsDocLoaded, UInt16 IsAutoBright, UInt16 IsSlidekit, UInt16 PixelType, UInt16 Pixelflavor, UInt16 SupportedSizes, UInt16 JpegPixelType, UInt16 Resolution, Int16 LeftFramesWhole, UInt16 LeftFramesFrac, Int16 TopFramesWhole, UInt16 ToptFramesFrac, Int16 RightFramesWhole, UInt16 RightFramesFrac, Int16 BottomFramesWhole, UInt16 BottomFramesFrac, Int16 Brightness, Int16 Contrast, UInt16 UnitType, UInt16 IsDuplex)
        {
            scanPara.ScannerType = ScannerType;
            scanPara.CompressionType = CompressionType;
            scanPara.IsFeeder = IsFeeder;
            scanPara.IsDocLoaded = IsDocLoaded;
            scanPara.IsAutoBright = IsAutoBright;
            scanPara.IsSlidekit = IsSlidekit;
            scanPara.PixelType = PixelType;
            scanPara.Pixelflavor = Pixelflavor;
            scanPara.SupportedSizes = SupportedSizes;
            scanPara.JpegPixelType = JpegPixelType;
            scanPara.Resolution = Resolution;
            scanPara.LeftFramesWhole = LeftFramesWhole;
            scanPara.LeftFramesFrac = LeftFramesFrac;
            scanPara.TopFramesWhole = TopFramesWhole;
            scanPara.TopFramesFrac = ToptFramesFrac;
            scanPara.RightFramesWhole = RightFramesWhole;
            scanPara.RightFramesFrac = RightFramesFrac;
            scanPara.BottomFramesWhole = BottomFramesWhole;
            scanPara.BottomFramesFrac = BottomFramesFrac;
            scanPara.Brightness = Brightness;
            scanPara.Contrast = Contrast;
            scanPara.UnitType = UnitType;
            scanPara.IsDuplex = IsDuplex;
        }
    }
}
