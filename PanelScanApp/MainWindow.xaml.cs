/*
 * Shows the scanned images of one folder as thumbnails and runs save, delete, edit, print, mail,
 * OCR, PDF and scan actions on the files behind the selected thumbnails. At startup AppInit reads
 * a two-level setting chain from the Mtwm.ini beside the executable and from a per-user copy, and
 * fixes the source folder and its "thumb" subfolder. Refresh, usually run on a pool thread,
 * creates a thumbnail for each new image, deletes thumbnails whose source is gone, and queues the
 * list items onto the UI dispatcher. Each action brackets its work with ButtonDisableAll and
 * ButtonEnable and maps the selected thumbnail paths back to source files through
 * GetSelectedItemsList. bSyncBusy stops the window from closing while Refresh runs.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Reflection;

using System.Drawing;
using System.Drawing.Printing;


// added
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace PanelScanApp
{
    public partial class MainWindow : Window
    {
        // add to solve the printer memory fault problem when using normal image object
        private System.Drawing.Image imageToPrint;

        /// <summary>
        /// Created in UpdateLocalizeUI during AppInit, so any code that calls local.GetString has
        /// to run after AppInit.
        /// </summary>
        private Localization local;

        // added for acquirion busy
        internal bool bSyncBusy = false;
        /// <summary>
        /// Set in the constructor, so the window and its internal fields, such as bSyncBusy and the
        /// folder names, can be reached through a static reference.
        /// </summary>
        public static MainWindow MainWnd;

        // added for testing, 2014/08/27
        internal string srcFolderName = null;
        /// <summary>
        /// Application base directory. It keeps its trailing separator because file names such as
        /// Mtwm.ini are appended to it directly.
        /// </summary>
        internal string m_strAppPath = null;
        internal string m_strLocalAppData = null;
        /// <summary>
        /// LocalApplicationData joined with the UITitle from the ini; this folder holds the
        /// per-user copies of Mtwm.ini and MSTC0000.jpg.
        /// </summary>
        internal string m_strLocalAppDataScannerDir = null;
        private string m_strScanUITitle = null;
        /// <summary>
        /// Section name read from CaseInfo/DSSectionName. It is used again for ScanDefaultPath,
        /// which is read from and written to the per-user ini rather than the one beside the
        /// executable.
        /// </summary>
        private string m_strMtwmIni_DSSectionName = null;
        /// <summary>
        /// Path of the per-user ini. InitFileCheck sets it, and AppInit reads and writes
        /// ScanDefaultPath through it.
        /// </summary>
        private string m_strMtwmIni = null;
        /// <summary>
        /// Always srcFolderName + "thumb", one level below the images. GetSelectedItemsList depends
        /// on this nesting to find a source file from its thumbnail.
        /// </summary>
        internal string thumbFolderName = null;
        /// <summary>
        /// Holds the source path of the last file seen in GetSelectedFilesSizes. With a single
        /// selection this is that file, which the status bar and the single-file save dialog use.
        /// </summary>
        private string selectedFileName = null;  // for status bar display
        /// <summary>
        /// Stays true unless BrowseLatestOnly in the ini is exactly "FALSE". While it is true,
        /// loadPicsFromFolders lists only files whose name stamp is no earlier than the application
        /// start.
        /// </summary>
        private bool bBrowseLatestOnly = true;   // detault : read ini file change this value

        // add image folder sync, 20141113
        internal bool bIsPDFSelected = false;

        // 20150103 add
        private string appStartDate = null;
        /// <summary>
        /// appStartDate is "yyyyMMdd" and appStartTime is "HHmmss", both zero-padded to a fixed
        /// width so that comparing them as strings with file-name parts follows chronological
        /// order.
        /// </summary>
        private string appStartTime = null;

        private static System.Drawing.Image.GetThumbnailImageAbort bd;

        // add support for printer
        int currentPages = 0;

        /// <summary>
        /// Captures the start moment with GetLocalTime and formats it into appStartDate and
        /// appStartTime. For 9:05:07 the time becomes "090507" because each field is padded to two
        /// digits and the year to four.
        /// </summary>
        private void CurrentTimeToString()
        {
            // set Day of Week & time
            SYSTEMTIME st = new SYSTEMTIME();
            st.wYear = 0;
            st.wMonth = 0;
            st.wDay = 0;
            st.wHour = 0;
            st.wMinute = 0;
            st.wSecond = 0;
            st.wMilliseconds = 0;
            st.wDayOfWeek = 0;

            // refer 'KERNEL32.DLL' library to get local time and use _syteme variable type
            GetLocalTime(ref st);
            // added to convert time to string
            string _year = String.Format("{0:0000}", st.wYear);
            // Each field is padded to a fixed width. Without the padding, 9 would compare as
            // greater than 10 in the later string comparisons.
            string _month = String.Format("{0:00}", st.wMonth);
            string _day = String.Format("{0:00}", st.wDay);
            string _hour = String.Format("{0:00}", st.wHour);
            string _min = String.Format("{0:00}", st.wMinute);
            string _sec = String.Format("{0:00}", st.wSecond);

            // These two strings are the only output; loadPicsFromFolders compares file names
            // against them.
            appStartDate = _year + _month + _day;
            appStartTime = _hour + _min + _sec;

            System.Console.WriteLine("App Start Date: {0}, Time:{1}", appStartDate, appStartTime);
        }
        /// <summary>
        /// Returns the text before the first hyphen. A name with no hyphen comes back whole.
        /// loadPicsFromFolders calls it only after checking for a hyphen at index 8, so the result
        /// there has eight characters.
        /// </summary>
        public string GetDatePartFromName(string FileName)
        {
            string[] splitName = FileName.Split('-');
            string dayPart = splitName[0];
            return dayPart;
        }

        /// <summary>
        /// Returns the text between the first and second hyphen, cut to six characters.
        /// "YYYYMMDD-153012.jpg" gives "153012", and "YYYYMMDD-153012-2.jpg" also gives "153012". A
        /// name without a hyphen makes splitName[1] throw, which is why the caller checks for the
        /// hyphen first.
        /// </summary>
        public string GetTimePartFromName(string FileName)
        {
            string[] splitName = FileName.Split('-');
            string timePart = splitName[1];
            if (timePart.Length > 6)
                timePart = timePart.Substring(0, 6);
            return timePart;
        }

        /// <summary>
        /// Builds the Localization object and applies localized text to the version label and the
        /// button tooltips. AppInit must call it before any code that reads local.
        /// </summary>
        private void UpdateLocalizeUI()
        {
            // for localization, test 2014/09/01
            local = new Localization();

            // The assembly version is appended after the localized "strVersion" prefix, with no
            // separator added.
            lblAppVersion.Content = local.GetString("strVersion") + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            BtnScan.ToolTip = local.GetString("strScan");
            BtnSave.ToolTip = local.GetString("strSave");
            BtnEdit.ToolTip = local.GetString("strEdit");
            BtnPrint.ToolTip = local.GetString("strPrint");
            BtnEmail.ToolTip = local.GetString("strEmail");
            BtnOCR.ToolTip = local.GetString("strOCR");
            BtnPDF.ToolTip = local.GetString("strPDF");
            BtnDelete.ToolTip = local.GetString("strDelete");
            BtnInfo.ToolTip = local.GetString("strInformation");
        }
        /// <summary>
        /// Reads one value from an ini file into the StringBuilder, up to size characters. When the
        /// key or section is missing, the buffer receives the default, here always "".
        /// </summary>
        [DllImport("kernel32")]
        private static extern Int32 GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, Int32 size, string filePath);

        /// <summary>
        /// Writes one key into an ini file. AppInit uses it to save the fallback scan path so the
        /// next start finds it.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        
        
        /// <summary>
        /// The sequential layout and this exact field order, with wDayOfWeek third, match the
        /// native SYSTEMTIME. Reordering the fields would make GetLocalTime fill the wrong members.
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
        /// Fills the struct with the current local date and time. CurrentTimeToString relies on it.
        /// </summary>
        [DllImport("kernel32")]
        private static extern void GetLocalTime(ref SYSTEMTIME lpSystemTime); 

        /// <summary>
        /// Needs m_strScanUITitle already set, because it names the per-user folder; AppInit sets
        /// it first. When the folder is missing, the folder is created and both files are copied
        /// from the application folder. When the folder exists, each file is copied only if it is
        /// missing, so an edited per-user ini is never overwritten.
        /// </summary>
        private void InitFileCheck(string strAppPath) {     // show : sequence 1
            
            // Ends up as something like %LOCALAPPDATA%\<UITitle>. If UITitle is empty, the path is
            // LocalApplicationData itself with a trailing backslash.
            m_strLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            m_strAppPath = strAppPath;
            m_strLocalAppDataScannerDir = m_strLocalAppData + @"\" + m_strScanUITitle;   // only prepare m_strLocalAppDataScannerDir

            m_strMtwmIni = m_strLocalAppDataScannerDir + @"\Mtwm.ini";

            // Scanner folder check
            bool bExists = System.IO.Directory.Exists(m_strLocalAppDataScannerDir);       
            if (!bExists)
            {
                System.IO.Directory.CreateDirectory(m_strLocalAppDataScannerDir);

                // strAppPath already ends with a separator, so the file name is appended without
                // one. File.Copy throws if the application copy is absent, and the exception is
                // not caught here.
                System.IO.File.Copy(m_strAppPath + @"Mtwm.ini", m_strLocalAppDataScannerDir + @"\mtwm.ini");
                System.IO.File.Copy(m_strAppPath + @"MSTC0000.jpg", m_strLocalAppDataScannerDir + @"\MSTC0000.jpg");
            }
            else
            {
                // When the folder survives but a file inside was deleted, only that file is
                // restored. This lets the user reset settings by deleting the per-user ini.
                bExists = System.IO.File.Exists(m_strLocalAppDataScannerDir + @"\mtwm.ini");
                if (!bExists)
                {
                    System.IO.File.Copy(m_strAppPath + @"Mtwm.ini", m_strLocalAppDataScannerDir + @"\mtwm.ini");
                }

                bExists = System.IO.File.Exists(m_strLocalAppDataScannerDir + @"\MSTC0000.jpg");
                if (!bExists)
                {
                    System.IO.File.Copy(m_strAppPath + @"MSTC0000.jpg", m_strLocalAppDataScannerDir + @"\MSTC0000.jpg");
                }            
            }
          
            // The lower-case name refers to the same file as the copy made above, because Windows
            // file names are case-insensitive.
            m_strMtwmIni = m_strLocalAppDataScannerDir + @"\mtwm.ini";
        }

        // read the settings from the ini file and prepare the scan folders
        private void AppInit()
        {
            // One StringBuilder is reused for every lookup below. Each call overwrites its
            // contents, so each value is turned into a string straight away.
            Int32 intRet;
            StringBuilder strProfileValue = new StringBuilder(255);

            string appPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string strMtwmIni = appPath + @"Mtwm.ini";
            string strScanDefaultPath = string.Empty;

            // Two-level lookup: CaseInfo/DSSectionName in the ini beside the executable names the
            // section that holds UITitle and BrowseLatestOnly. If it is missing, that name is ""
            // and every later lookup in that section returns "".
            intRet = GetPrivateProfileString("CaseInfo", "DSSectionName", "", strProfileValue, 255, strMtwmIni);
            string strDSSectionName = strProfileValue.ToString();
            m_strMtwmIni_DSSectionName = strDSSectionName;

            intRet = GetPrivateProfileString(strDSSectionName, "UITitle", "", strProfileValue, 255, strMtwmIni);
            string strUITitle = strProfileValue.ToString();
            m_strScanUITitle = strUITitle;

            // Must follow the UITitle read, because InitFileCheck builds the per-user folder name
            // from m_strScanUITitle.
            InitFileCheck(appPath);

            intRet = GetPrivateProfileString(strDSSectionName, "BrowseLatestOnly", "", strProfileValue, 255, strMtwmIni);
            string strBrowseLatestOnly = strProfileValue.ToString();
            // The comparison is case-sensitive, so only the exact text "FALSE" turns latest-only
            // browsing off. "false", "0" or a missing key all leave it on.
            if (0 == string.Compare(strBrowseLatestOnly, "FALSE"))
                bBrowseLatestOnly = false;

            // Must run before the status label below, which reads local.
            UpdateLocalizeUI();

            // Unlike the lookups above, this one reads the per-user ini, so the scan folder can
            // differ for each user.
            intRet = GetPrivateProfileString(m_strMtwmIni_DSSectionName, "ScanDefaultPath", "", strProfileValue, 255, m_strMtwmIni);
            strScanDefaultPath = strProfileValue.ToString();

            // If the path is empty or the folder no longer exists, it falls back to
            // Pictures\<UITitle>\ and writes that back. The folder is not created here; the later
            // CreateDirectory on the thumb subfolder creates its missing parents too.
            if (string.IsNullOrEmpty(strScanDefaultPath) || !System.IO.Directory.Exists(strScanDefaultPath))
            {
                string strPicturesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"\" + strUITitle + @"\";
                strScanDefaultPath = Environment.ExpandEnvironmentVariables(strPicturesPath);
                WritePrivateProfileString(m_strMtwmIni_DSSectionName, "ScanDefaultPath", strScanDefaultPath.ToString(), m_strMtwmIni);
            }

            string filesDirToDisplay = local.GetString("strDefaultFilesLocation") + strScanDefaultPath;
            // The fallback path already ends in a backslash, and joining can double separators, so
            // doubled backslashes are collapsed for display only.
            filesDirToDisplay = filesDirToDisplay.Replace("\\\\", "\\");
            // A WPF Label treats a single underscore as an access-key marker. Doubling it makes
            // the label show the underscore literally.
            this.lblSelectedFiles.Content = filesDirToDisplay.Replace("_", "__");
            this.lblBrowseStatus.Content = "0/0 ";

            // A trailing separator is always added. With the fallback path, which already ends in
            // one, this gives a doubled backslash that the display code above collapses.
            srcFolderName = strScanDefaultPath + @"\";
            thumbFolderName = srcFolderName + "thumb";

            System.Diagnostics.Debug.WriteLine("my current folder is " + srcFolderName + "-------" + m_strMtwmIni + "---------" + thumbFolderName);

            // The start stamp is taken after the settings are read. Any file saved from now on
            // compares as latest and is listed.
            CurrentTimeToString();

            this.Title = strUITitle;
        }

        public MainWindow()
        {
            // InitializeComponent must run first, because AppInit writes to labels and tooltips
            // defined in the XAML.
            InitializeComponent();
            AppInit();

            // The progress image is shown on the UI thread before the work is queued, and the
            // worker hides it again through the dispatcher when done.
            imgProcessBar.Visibility = Visibility.Visible;
            // use thread queue to keep the UI being alive.
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Runs on a pool thread, so thumbnail creation does not block the window. Refresh,
                // ImageListDefaultSelect and ButtonEnable each queue their UI work with
                // BeginInvoke. Those actions run in the order they are queued, so the default
                // selection and the button states are applied after every list item has been
                // added.
                Refresh();
                ImageListDefaultSelect();
                ButtonEnable();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    imgProcessBar.Visibility = Visibility.Hidden;
                }));
            });

            // added for busy status checking, 2014/08/27
            MainWnd = this;
            // Double-clicking a thumbnail opens it through the same path as the Edit button.
            this.ImageList.MouseDoubleClick += new MouseButtonEventHandler(ImageList_MouseDoubleClick);
            // added for app closing status checking, 2014/08/27
            this.Closing += OnClosing;  
        }

        // added from Panel Sample App, 2014/08/27
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.Console.WriteLine("OnClosing = true");
  
            // bSyncBusy is true only while Refresh runs. Closing is refused during that time and
            // the user has to try again.
            if (bSyncBusy)
            {
                System.Console.WriteLine("Scanner is busy now!!!");
                
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Reacts only when the click came from an Image element, that is a thumbnail.
        /// Double-clicks on empty list space do nothing. MouseButtonEventArgs is a RoutedEventArgs,
        /// so it can be passed to BtnEdit_Click.
        /// </summary>
        private void ImageList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.Image)
                this.BtnEdit_Click(sender, e);
        }

        /// <summary>
        /// Returns the user's Documents folder (SpecialFolder.Personal) as the default place for
        /// PDF output.
        /// </summary>
        public static string GetDefaultPDFSaveFolder()
        {
            string strDefaultPDFPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);   // show : sequence 2
            return strDefaultPDFPath;
        }

        /// <summary>
        /// Callable from a pool thread or from the UI thread. Clearing the list and updating the
        /// label are queued to the dispatcher first, then the thumbnail sync runs on the calling
        /// thread and loadPicsFromFolders queues one add per thumbnail. Because the clear is queued
        /// before the adds, a Refresh started on the UI thread still shows an up-to-date list once
        /// the handler returns.
        /// </summary>
        private void Refresh()
        {
            bSyncBusy = true;

            // used to unselect the image selected
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ImageList.Items.Clear();   // ex:drag files into folders
                
                string filesDirPath = local.GetString("strDefaultFilesLocation") + this.srcFolderName;
                string filesDirToDisplay = filesDirPath.ToString().Replace("\\\\", "\\");
                filesDirToDisplay = filesDirPath.Replace("_", "__");
                // Trailing '*', space, quote and backslash characters are stripped from the
                // displayed path, so the folder shows without its trailing separator.
                char[] trimChars = { '*', ' ', '\'', '\\' };
                filesDirToDisplay = filesDirToDisplay.TrimEnd(trimChars);   // for padding zero"*"
                this.lblSelectedFiles.Content = filesDirToDisplay;
            })
            );   // show : sequence 3

            SyncThumbFolder(this.thumbFolderName, this.srcFolderName);
            loadPicsFromFolders(this.thumbFolderName);

            // The flag drops once the work is queued, not once the list is drawn. So closing is
            // blocked only during file work.
            bSyncBusy = false;
        }

        // added for the PDF thumbail logo, 20140918//
        private System.Drawing.Bitmap getThumbLogoForPDF()
        {
            System.Windows.Media.Imaging.BitmapImage bi3 = new System.Windows.Media.Imaging.BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri(@"pack://application:,,,/Icon/PDFThumbnail.png", UriKind.Absolute);
            Debug.Assert(bi3 != null);
            // EndInit performs the load of the pack resource. The UriSource has to be set between
            // BeginInit and EndInit.
            bi3.EndInit();

            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create((BitmapSource)bi3));
                enc.Save(outStream);
                // The inner bitmap still depends on outStream. new Bitmap(bitmap) makes a copy
                // that owns its pixels, so it outlives both using blocks.
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream))
                {
                    // return:the new bitmap
                    return (new System.Drawing.Bitmap(bitmap));
                }
            }
        }

        /// <summary>
        /// Works in two passes. First it creates "&lt;name&gt;.thumb" for each supported source
        /// file that lacks one, then it deletes each .thumb whose source is gone. Existing
        /// thumbnails are never rebuilt, so a changed source keeps its old thumbnail until its
        /// .thumb is deleted, as BtnEdit_Click does before editing.
        /// </summary>
        private void SyncThumbFolder(string _thumbfolder, string srcFileFolder)
        {
            // 產生filter filename string array
            string[] extensions = { ".jpg", ".bmp", ".tif", ".png", ".pdf" };

            // CreateDirectory also creates any missing parent folders, which makes sure the scan
            // folder itself exists on first run.
            if (!Directory.Exists(_thumbfolder))
            {
                Directory.CreateDirectory(_thumbfolder);
            }

            var directoryInfo = new DirectoryInfo(srcFileFolder);
            // The extension is lower-cased before the check, so ".JPG" also matches.
            // EnumerateFiles does not recurse, so the thumb subfolder is never scanned as a
            // source.
            var files = directoryInfo.EnumerateFiles().Where(f => extensions.Contains(f.Extension.ToLower())).ToArray();

            // 20141114 如果是pdf的檔案，呼叫函式產生一縮圖圖檔
            foreach (var f in files)
            {
                string ext = System.IO.Path.GetExtension(f.FullName);

                // added for comparing src file and thumb file count to avoid the problem of out of immediate heap
                string _thumbFileName = _thumbfolder + @"\" + Path.GetFileName(f.FullName) + ".thumb";
                if (!File.Exists(_thumbFileName))
                {
                    // PDFs are not decoded. They all share the fixed logo bitmap as their
                    // thumbnail.
                    if (ext.ToLower().Contains("pdf"))
                    {
                        System.Diagnostics.Debug.WriteLine("output the PDF logo thumbnail");
                        System.Drawing.Bitmap bitmap = getThumbLogoForPDF();

                        bitmap.Save(_thumbFileName);
                        bitmap.Dispose();
                    }
                    else
                        CreateThumbnailImage(f.FullName, _thumbfolder + @"\" + Path.GetFileName(f.FullName) + ".thumb");
                }
            }
            
            // Second pass: the thumbnail folder is listed again, after the new thumbnails from the
            // first pass have been written.
            DirectoryInfo dirInfo = new DirectoryInfo(_thumbfolder);
            FileInfo[] extensionsInfo = dirInfo.GetFiles("*.thumb");
            
            foreach (var f in extensionsInfo)
            {
                // Strips ".thumb" to rebuild the source path. Example: "a.jpg.thumb" gives
                // srcFileFolder + "\a.jpg".
                string _srcFilename = srcFileFolder + @"\" + Path.GetFileNameWithoutExtension(f.FullName);

                // The source was removed, for example deleted in Explorer, so its thumbnail is
                // removed too and the list no longer shows it.
                if (!File.Exists(_srcFilename)) {
                    File.Delete(f.FullName);

                    System.Diagnostics.Debug.WriteLine("File Delete in Main Window:{0}", f.FullName);
                }
            }

           
        }

        /// <summary>
        /// GDI+ path for one thumbnail. An OutOfMemoryException hands the same file to the WPF
        /// fallback. Any other exception is only logged, which leaves no .thumb, so the file stays
        /// unlisted and is tried again on the next Refresh.
        /// </summary>
        private void CreateThumbnailImage(string srcFileName, string thumbFileName)
        {
            try
            {
                System.Diagnostics.Debug.WriteLine("[Main Window] CreateThumbnailImage: " + srcFileName);

                // The file is read into memory first, so no handle stays open on the source while
                // the image is decoded. The image reads from the stream until both are disposed.
                byte[] fileContents = System.IO.File.ReadAllBytes(srcFileName);
                System.IO.MemoryStream byteStream = new System.IO.MemoryStream(fileContents);
                System.Drawing.Image myImg = System.Drawing.Image.FromStream(byteStream);

                // The first pair of branches and the second pair together leave the shorter side
                // at 120 and scale the longer side. For 1600x1200, imageHeight becomes
                // 1600*120/1200 = 160 and then imageWidth becomes 1200*160/1600 = 120.
                // GetThumbnailImage takes width first, so the result is 160x120. A 1200x1600 image
                // gives 120x160, and a square image stays 120x120.
                int imageHeight = 120;
                int imageWidth = 120;
                if (myImg.Width > myImg.Height)
                    imageHeight = (myImg.Width * imageWidth / myImg.Height);
                else if (myImg.Width < myImg.Height)
                    imageWidth = (myImg.Height * imageHeight / myImg.Width);

                if (myImg.Width > myImg.Height)
                    imageWidth = (myImg.Height * imageHeight / myImg.Width);
                else if (myImg.Width < myImg.Height)
                    imageHeight = (myImg.Width * imageWidth / myImg.Height);

                 System.Drawing.Image tmpThumbImage = myImg.GetThumbnailImage(imageHeight, imageWidth, () => false, IntPtr.Zero);
                 tmpThumbImage.Save(thumbFileName);
                 tmpThumbImage.Dispose();
                 myImg.Dispose();
                 byteStream.Dispose();
            }
            catch (OutOfMemoryException)
            {
                CreateThumbnailImageWithWPF(srcFileName, thumbFileName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message + " in CreateThumbnailImage: " + srcFileName);
            }
            finally
            {
                // Runs after every file, whether it worked or failed, to free the decoded image
                // memory before the next file is processed.
                GC.Collect();
            }
        }
        /// <summary>
        /// Scales a frame by the ratios of the target size to the frame's size. bfPhoto.Width is a
        /// double, so the factor keeps its fraction: a target width of 120 for a frame width of
        /// 1600 gives 0.075.
        /// </summary>
        private static BitmapFrame FastResize(BitmapFrame bfPhoto, int nWidth, int nHeight)
        {
            TransformedBitmap tbBuffer = new TransformedBitmap(
                                              bfPhoto,
                                              new ScaleTransform(
                                                     nWidth / bfPhoto.Width,     //time-consuming part
                                                     nHeight / bfPhoto.Height));
            // Wraps the transformed bitmap in a frame so ToByteArray can hand it to an encoder.
            return BitmapFrame.Create(tbBuffer);
        }
     
        /// <summary>
        /// Encodes one frame as PNG in memory. The thumbnails from the WPF path are therefore PNG
        /// data whatever the source format.
        /// </summary>
        private static byte[] ToByteArray(BitmapFrame bfResize)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                PngBitmapEncoder pbeEncoder = new PngBitmapEncoder();
                pbeEncoder.Frames.Add(bfResize);
                pbeEncoder.Save(ms);
                return ms.ToArray();
            }
        }
     
        /// <summary>
        /// Decodes only the first frame, so a multi-page TIFF gets the thumbnail of page 1.
        /// BitmapCacheOption.None reads pixels from the stream on demand, so the caller must keep
        /// the stream open until the frame has been encoded.
        /// </summary>
        private static BitmapFrame ReadBitmapFrame(Stream streamPhoto)
        {
            BitmapDecoder bdPhotoDecoder = BitmapDecoder.Create(
                                                  streamPhoto,
                                                  BitmapCreateOptions.PreservePixelFormat,
                                                  BitmapCacheOption.None);
     
            return bdPhotoDecoder.Frames[0];
        }
     
        /// <summary>
        /// WPF fallback used when GDI+ runs out of memory. It fits the longer side to 120, unlike
        /// the GDI+ path, which keeps the shorter side at 120.
        /// </summary>
        private void CreateThumbnailImageWithWPF(string srcFileName, string thumbFileName)
        {
            try
            {
                System.Diagnostics.Debug.WriteLine("[Main Window] CreateThumbnailImageWithWPF: " + srcFileName);

                byte[] fileContents = System.IO.File.ReadAllBytes(srcFileName);
                System.IO.Stream streamPhoto = new MemoryStream(fileContents);
                // streamPhoto stays in scope until the end of the try block, which keeps it
                // readable while FastResize and ToByteArray pull pixels from it.
                BitmapFrame bfPhoto = ReadBitmapFrame(streamPhoto);

                int imageWidth = 120, imageHeight = 120;
                int TargetImageWidth, TargetImageHeight;

                // Example: 1600x1200 takes this branch and gives 120 x (1200*120/1600) = 120x90.
                // 1200x1600 gives 90x120, and a square image falls to the else branch and stays
                // 120x120.
                if (bfPhoto.Width > bfPhoto.Height)
                {
                    TargetImageWidth = imageWidth;
                    TargetImageHeight = (int)(bfPhoto.Height * imageWidth / bfPhoto.Width);
                }
                else
                {
                    TargetImageHeight = imageHeight;
                    TargetImageWidth = (int)(bfPhoto.Width * imageHeight / bfPhoto.Height);
                }

                BitmapFrame bfResize = FastResize(bfPhoto, TargetImageWidth, TargetImageHeight);
                byte[] fileContent = ToByteArray(bfResize);
                System.IO.File.WriteAllBytes(thumbFileName, fileContent);

                System.Diagnostics.Debug.WriteLine("CreateThumbnailImage done!!!");
            }
            catch (OutOfMemoryException)
            {
                // Only the unfinished thumb goes; the user's image stays.
                System.IO.File.Delete(thumbFileName);
                System.Diagnostics.Debug.WriteLine("[Main Window] (out of memory) File Delete in CreateThumbnailImageWithWPF: " + thumbFileName);
            }
            catch (Exception ex)
            {
                // Same cleanup for any other failure. With no .thumb left, SyncThumbFolder tries
                // the file again on the next Refresh.
                System.IO.File.Delete(thumbFileName);
                System.Diagnostics.Debug.WriteLine("[Main Window] File Delete in CreateThumbnailImageWithWPF: " + ex.Message + "---" + thumbFileName);
            }
            finally
            {
                // Forced collection, as in the GDI+ path, to free decoded buffers before the next
                // file.
                GC.Collect();
            }
        }

        /// <summary>
        /// The parameter is a folder, the thumb folder. One dispatcher action is queued for each
        /// .thumb file, so the list fills on the UI thread even when this runs on a pool thread.
        /// The list items are full thumbnail paths, not source paths.
        /// </summary>
        public void loadPicsFromFolders(string filename)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(filename);
            FileInfo[] extensions = dirInfo.GetFiles("*.thumb"); 
            foreach (var f in extensions)
            {
                Action action = null;
                this.Dispatcher.BeginInvoke(action = () =>  // show : sequence 5
                {
                    if (bBrowseLatestOnly)
                    {
                        // Only show the pictures of Today
                        string fileDate;
                        string fileTime;

                        // Only ".thumb" is removed, so the source extension remains, e.g.
                        // "YYYYMMDD-HHMMSS.jpg".
                        string fileName = Path.GetFileNameWithoutExtension(f.Name);

                        // YYYYMMDD-HHMMSS.xx

                        if (fileName.Length >= 19 && fileName.Contains("-") && fileName[8] == '-')
                        {
                            fileDate = GetDatePartFromName(fileName);
                            fileTime = GetTimePartFromName(fileName);

                            // The pattern is not anchored, so it matches any six digits in a row.
                            // fileTime has at most six characters, so a match means all six are
                            // digits.
                            Regex regexNumeric = new Regex("[0-9][0-9][0-9][0-9][0-9][0-9]");

                            // A later date is listed whatever its time. The start date is listed
                            // only when the time is not earlier, and an earlier date never.
                            // Example: with appStartTime "091500", a same-day file at "091459" is
                            // hidden and one at "091500" is shown.
                            if (fileDate.CompareTo(appStartDate) >= 0)
                            {
                                if (fileDate.CompareTo(appStartDate) > 0)
                                {
                                    ImageList.Items.Add(f.FullName);
                                }
                                else if (regexNumeric.IsMatch(fileTime))
                                {
                                    if (fileTime.CompareTo(appStartTime) >= 0)
                                    {
                                        ImageList.Items.Add(f.FullName);
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // With latest-only browsing off, every thumbnail is listed and names are
                        // not checked.
                        ImageList.Items.Add(f.FullName);
                    }
                });
            }
        }

        /// <summary>
        /// More than one selection: the files are copied into a folder the user picks. Exactly one:
        /// it is copied to a path chosen in a save dialog. With nothing selected, only the default
        /// selection and button states are applied again.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.ImageList.SelectedItems.Count > 1)
                {
                    // Buttons are disabled only in the multi-file branch. In the single-file
                    // branch the modal save dialog blocks the window instead.
                    ButtonDisableAll();

                    FolderBrowserDialog dlg = new FolderBrowserDialog();
                    DialogResult fdiaReturn = dlg.ShowDialog();
                    // Cancel returns early, so the selection and buttons are restored here rather
                    // than at the end of the method.
                    if (fdiaReturn == System.Windows.Forms.DialogResult.Cancel)
                    {       // 2014 0909, add user cancel operation
                        Console.WriteLine("User cancel the save process.");
                        ImageListDefaultSelect();
                        ButtonEnable();
                        return;
                    }

                    string folderPath = dlg.SelectedPath;

                    ArrayList thumbFileList = new ArrayList();
                    ArrayList srcFileList = new ArrayList();
                    GetSelectedItemsList(ref thumbFileList, ref srcFileList);

                    // The copy overwrites, so files of the same name in the chosen folder are
                    // replaced without asking.
                    foreach (Object thisItem in srcFileList)
                    {
                        // The first filename is the source, second is the destination 
                        System.IO.File.Copy(thisItem.ToString(), System.IO.Path.Combine(folderPath, System.IO.Path.GetFileName(thisItem.ToString())), true);
                    }
                }
                else if (this.ImageList.SelectedItems.Count == 1)
                {
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    // selectedFileName comes from GetSelectedFilesSizes during SelectionChanged,
                    // so with one selected item it is that item's source path.
                    dlg.FileName = System.IO.Path.GetFileName(selectedFileName);
                    dlg.DefaultExt = System.IO.Path.GetExtension(selectedFileName);
                    string strFilter = string.Format("Image files (*.{0:G})|*.{1:G}", dlg.DefaultExt, dlg.DefaultExt);
                    dlg.Filter = strFilter;
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    Nullable<bool> result = dlg.ShowDialog();

                    if (result == true)
                    {
                        string tmptargetFolderName = dlg.FileName;
                        // Same thumb-to-source mapping as GetSelectedItemsList, done inline: move
                        // up from the thumb folder and drop ".thumb".
                        string tmpsrcFileName = new Uri(this.ImageList.SelectedItem.ToString()).LocalPath;
                        string tmpsourceFolderName = System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(tmpsrcFileName)).ToString();
                        string saveFileName = Path.GetFileNameWithoutExtension(tmpsrcFileName);
                        string srcFileName = Path.Combine(tmpsourceFolderName, saveFileName);

                        // FilterIndex is 1-based and only one filter is defined, so this is true
                        // whenever the dialog returns OK.
                        if (dlg.FilterIndex == 1)
                        {
                            // source file name
                            if (System.IO.File.Exists(srcFileName))
                            {
                                // copy original picture
                                System.IO.File.Copy(srcFileName, tmptargetFolderName, true);
                            }
                        }
                    }
                    else
                        return;
                }

                ImageListDefaultSelect();

                ButtonEnable();
            }
            catch (Exception ex)
            {
                // Any I/O error, such as a locked or missing file, is shown to the user, and the
                // selection and buttons are then restored.
                System.Windows.MessageBox.Show(ex.Message);
                ImageListDefaultSelect();
                ButtonEnable();
            }
        }

        /// <summary>
        /// Deletes both the thumbnail and the source of each selected item, then rebuilds the list.
        /// No confirmation is asked before deleting.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ButtonDisableAll();

                ArrayList thumbFileList = new ArrayList();
                ArrayList srcFileList = new ArrayList();
                GetSelectedItemsList(ref thumbFileList, ref srcFileList);

                if (this.ImageList.SelectedItems.Count > 0)
                {
                    // thumbFileList[i] and srcFileList[i] were built together in selection order,
                    // so each index pairs a thumbnail with its own source.
                    for (int i = 0; i < this.ImageList.SelectedItems.Count; i++)
                    {
                        System.IO.File.Delete(thumbFileList[i].ToString());
                        System.IO.File.Delete(srcFileList[i].ToString());
                    }

                    // Runs synchronously on the UI thread here. The queued clear and adds replace
                    // the list once this handler returns.
                    Refresh();
                }

                ImageListDefaultSelect();

                ButtonEnable();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                ImageListDefaultSelect();
                ButtonEnable();
            }
        }

        /// <summary>
        /// Maps each selected thumbnail path to its source file and appends both to the lists
        /// passed in. Example: "D:\Scans\thumb\a.jpg.thumb" gives the source "D:\Scans\a.jpg". The
        /// lists are not cleared, so callers pass new empty ones. With no selection they are left
        /// as they are.
        /// </summary>
        public void GetSelectedItemsList(ref ArrayList thumbFilePath, ref ArrayList srcFilePath)
        {
            // inital
            string tmpthumbFileName = null;
            string tmpsourceFolderName = null;
            string tmpsourceFileName = null;
            string sourcefilepath = null;

            if (this.ImageList.SelectedItems.Count > 0)
            {
                foreach (Object thisItem in this.ImageList.SelectedItems)   // show : sequence 6
                {
                    // Uri.LocalPath turns the item's absolute path string into a plain local file
                    // path.
                    tmpthumbFileName = new Uri(thisItem.ToString()).LocalPath;
                    // The parent of the thumbnail's folder is the source folder, because
                    // thumbFolderName is always one level below srcFolderName.
                    tmpsourceFolderName = System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(tmpthumbFileName)).ToString();

                    tmpsourceFileName = Path.GetFileNameWithoutExtension(tmpthumbFileName);
                    sourcefilepath = Path.Combine(tmpsourceFolderName, tmpsourceFileName);

                    thumbFilePath.Add(tmpthumbFileName);
                    srcFilePath.Add(sourcefilepath);
                }
            }
        }

        private string EditFilePath = null;

        /// <summary>
        /// Stores path unless it is the empty string, then returns the stored value. A call with ""
        /// therefore only reads it. null is not equal to String.Empty, so passing null clears it.
        /// </summary>
        public string Edit_FilePath(string path)
        {
            if (path != String.Empty)
            {
                EditFilePath = path;
            }
            return EditFilePath;
        }

        /// <summary>
        /// PDFs open in their associated program through the shell. Other images open in EditWindow
        /// only within the resolution and size limits. The thumbnail is deleted first so that the
        /// Refresh afterwards rebuilds it from the edited file.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)     // show : sequence 9
        {
            MemoryStream ms = null;
            Bitmap testPic = null;

            try
            {
                if (this.ImageList.SelectedItems.Count != 0)
                {
                    ArrayList thumbFileList = new ArrayList();
                    ArrayList srcFileList = new ArrayList();
                    GetSelectedItemsList(ref thumbFileList, ref srcFileList);

                    // Only the first selected item is used. ButtonEnable enables Edit only for a
                    // single selection.
                    FileInfo f = new FileInfo(srcFileList[0].ToString());
                    string ext = System.IO.Path.GetExtension(f.FullName);
                    if (ext.ToLower().Contains("pdf"))  // 20141114 add
                    {
                        if (System.IO.File.Exists(srcFileList[0].ToString()))
                            Process.Start(srcFileList[0].ToString());
                        // Returns before ButtonDisableAll, so no buttons need to be re-enabled on
                        // this path.
                        return;
                    }

                    // BY default pause other button operation.
                    ButtonDisableAll();

                    // Size in kilobytes, compared below with 100*1024, so the limit is 100 MB. A
                    // 150 MB file is 153600 KB and is rejected.
                    long size = f.Length / 1024;    // KB

                    // read the image information.
                    ms = new MemoryStream(System.IO.File.ReadAllBytes(srcFileList[0].ToString()));
                    testPic = new Bitmap(ms);
                    // These are the image's DPI resolutions, not pixel sizes. The check below
                    // therefore allows up to 600 dpi on each axis: a 300 dpi scan passes and a
                    // 1200 dpi scan is refused.
                    int imageWidth = (int)testPic.HorizontalResolution;
                    int imageHeight = (int)testPic.VerticalResolution;
                    ms.Dispose();
                    testPic.Dispose();

                    if (imageWidth <= 600 && imageHeight <= 600 && size < 100 * 1024)
                    {
                        // Existing thumbnails are never regenerated, so removing this one makes
                        // SyncThumbFolder create a fresh one from the edited file during the
                        // Refresh below.
                        System.IO.File.Delete(thumbFileList[0].ToString());
                        // Stores the source path in EditFilePath before the editor is opened.
                        Edit_FilePath(srcFileList[0].ToString());

                        EditWindow editwnd = new EditWindow();
                        editwnd.ShowDialog();

                        // Runs on the UI thread after the modal editor closes. It restores the
                        // thumbnail and reloads the list.
                        Refresh();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(local.GetString("strFileNotSupported"), Title, MessageBoxButton.OK);
                    }
           
                }

                ImageListDefaultSelect();

                ButtonEnable();
            }
            catch (System.Exception exception)
            {
                if (ms != null)
                    ms.Dispose();
                if (testPic != null)
                    testPic.Dispose();

                System.Windows.MessageBox.Show(exception.Message, Title, MessageBoxButton.OK);
            }
        }

        

        /// <summary>
        /// Called by PrintDocument once per page. currentPages selects which selected source file
        /// is drawn, and the selection list is rebuilt on each call. An image larger than the
        /// margin box is shrunk to fit with its aspect ratio kept; a smaller one is drawn at its
        /// own size. Either way it sits at the top-left margin corner.
        /// </summary>
        private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            MemoryStream ms = null;
            if (this.ImageList.SelectedItems.Count > 0)
            {
                ArrayList thumbFileList = new ArrayList();
                ArrayList srcFileList = new ArrayList();

                GetSelectedItemsList(ref thumbFileList, ref srcFileList);

                if (currentPages < this.ImageList.SelectedItems.Count)
                {
                    ms = new MemoryStream(System.IO.File.ReadAllBytes(srcFileList[currentPages].ToString()));
                    imageToPrint = new Bitmap(ms);

                    int x = e.MarginBounds.X;
                    int y = e.MarginBounds.Y;
                    int width = imageToPrint.Width;
                    int height = imageToPrint.Height;
                    if (width > e.MarginBounds.Width || height > e.MarginBounds.Height)
                    {

                        // The axis that overflows more sets the scale. Example: margins 800x1080
                        // and image 1600x1200 give 2.0 against about 1.11, so the width becomes
                        // 800 and the height 1200*800/1600 = 600.
                        if (((float)width / (float)e.MarginBounds.Width) > ((float)height / (float)e.MarginBounds.Height))
                        {
                            width = e.MarginBounds.Width;
                            height = (imageToPrint.Height * e.MarginBounds.Width) / imageToPrint.Width;
                        }
                        else
                        {
                            height = e.MarginBounds.Height;
                            width = (imageToPrint.Width * e.MarginBounds.Height) / imageToPrint.Height;
                        }
                    }
                    System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(x, y, width, height);
                    e.Graphics.DrawImage(imageToPrint, destRect, 0, 0, imageToPrint.Width, imageToPrint.Height, GraphicsUnit.Pixel);

                    currentPages++;

                     // Another page is requested until every selected image has been drawn, one
                     // image per page.
                     e.HasMorePages = (this.ImageList.SelectedItems.Count == currentPages) ? false : true;
                     // The bitmap reads from ms, so both are disposed only after DrawImage has
                     // finished, the bitmap first.
                     imageToPrint.Dispose();
                     ms.Dispose();
                }
            }
        }

        /// <summary>
        /// The WPF dialog is used only to pick a printer. Printing itself goes through
        /// System.Drawing's PrintDocument to the queue of the same name. currentPages must be reset
        /// before Print so the first page draws the first selected image.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.ImageList.SelectedItems.Count == 0)
                {
                    return;
                }

                ButtonDisableAll();

                currentPages = 0;
                PrintDocument pd = new PrintDocument();
                // Margins are in hundredths of an inch, so 10 means 0.1 inch on each side.
                pd.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(10, 10, 10, 10);
                // max pages is set to 100
                pd.PrinterSettings.MaximumPage = 100;
                pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);

                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    pd.PrinterSettings.PrinterName = printDialog.PrintQueue.Name;
                    // Print runs synchronously and raises PrintPage until HasMorePages is false.
                    pd.Print();
                }

                ImageListDefaultSelect();

                ButtonEnable();
                pd.Dispose();
            }
            catch (Exception excep)
            {
                ImageListDefaultSelect();

                ButtonEnable();

                System.Windows.MessageBox.Show(excep.Message);
            }
        }

        /// <summary>
        /// Attaches each selected source file to the MAPI object and calls SendMailPopup with two
        /// empty strings. Nothing happens when the selection is empty.
        /// </summary>
        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (this.ImageList.SelectedItems.Count > 0)
            {
                ButtonDisableAll();

                MAPI mailObj = new MAPI();
                ArrayList thumbFile = new ArrayList();
                ArrayList srcFile = new ArrayList();
                GetSelectedItemsList(ref thumbFile, ref srcFile);

                foreach (Object thisItem in srcFile)
                {
                    mailObj.AddAttachment(thisItem.ToString());
                }

                mailObj.SendMailPopup("", "");

                ImageListDefaultSelect();

                ButtonEnable();
            }
        }

        /// <summary>
        /// Passes the selected source paths to OCRWnd as one '|'-terminated string, e.g.
        /// "a.jpg|b.jpg|". If nothing is selected, a message is shown instead.
        /// </summary>
        private void BtnOCR_Click(object sender, RoutedEventArgs e)     // show : sequence 9
        {
            try
            {
                ButtonDisableAll();

                StringBuilder totalImgfile = new StringBuilder("");
                if (this.ImageList.SelectedItems.Count > 0)
                {
                    ArrayList thumbFileList = new ArrayList();
                    ArrayList srcFileList = new ArrayList();
                    GetSelectedItemsList(ref thumbFileList, ref srcFileList);

                    // The loop bound is the live selection count, which equals the list length
                    // because the list was just built from the same selection.
                    for (int count = 0; count < this.ImageList.SelectedItems.Count; count++)
                    {
                        totalImgfile.Append(srcFileList[count].ToString());
                        totalImgfile.Append("|");
                    }

                    OCRWnd ocrwnd = new OCRWnd();
                    ocrwnd.InitSetting(totalImgfile);

                    ocrwnd.ShowDialog();

                    ImageListDefaultSelect();

                    ButtonEnable();
                }
                else
                {
                    System.Windows.MessageBox.Show(local.GetString("strSelectOneImageFirst"));

                    ImageListDefaultSelect();

                    ButtonEnable();

                    return;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

                ImageListDefaultSelect();

                ButtonEnable();
            }
        }

        /// <summary>
        /// Opens the settings window modally, then restores the default selection and button
        /// states.
        /// </summary>
        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            ButtonDisableAll();

            SettingWindow swnd = new SettingWindow();
            swnd.ShowDialog();

            ImageListDefaultSelect();

            ButtonEnable();
        }

        /// <summary>
        /// Opens the information file named by InfoFileName in the ini beside the executable,
        /// resolved against the application folder, through the shell. If the shell start throws,
        /// for example with no program for that file type, the catch shows a message.
        /// </summary>
        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            ButtonDisableAll();

            try
            {
                // message display
                Int32 intRet;
                StringBuilder strProfileValue = new StringBuilder(255);

                string appPath = System.AppDomain.CurrentDomain.BaseDirectory;
                string strMtwmIni = appPath + @"Mtwm.ini";
                string strMtwmIni_DSSectionName = string.Empty;

                intRet = GetPrivateProfileString("CaseInfo", "DSSectionName", "", strProfileValue, 255, strMtwmIni);
                strMtwmIni_DSSectionName = strProfileValue.ToString();

                // InfoFileName is relative, so it is appended to appPath. An empty value gives the
                // application folder itself, which File.Exists rejects.
                intRet = GetPrivateProfileString(strMtwmIni_DSSectionName, "InfoFileName", "", strProfileValue, 255, strMtwmIni);
                string strInfoFileName = appPath + strProfileValue.ToString();


                if (System.IO.File.Exists(strInfoFileName))
                    Process.Start(strInfoFileName);      // file too large => call help reader to open
                else
                    System.Windows.MessageBox.Show("Information file is missing!", this.Title);
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("Help Reader Software Not Found!.");
            }

            ImageListDefaultSelect();

            ButtonEnable();

        }

        /// <summary>
        /// Opens the scan folder in Explorer by starting the folder path through the shell.
        /// </summary>
        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)  // used when right click on file list area
        {
            ButtonDisableAll();
            string ScannedImageFolder = this.srcFolderName;
            System.Diagnostics.Process.Start(ScannedImageFolder);

            ImageListDefaultSelect();

            ButtonEnable();
        }

        /// <summary>
        /// Adds up the byte sizes of the selected sources. Side effects: selectedFileName ends as
        /// the last file seen, and bIsPDFSelected becomes true if any file is a PDF. ButtonEnable
        /// reads that flag to disable OCR and PDF.
        /// </summary>
        private double GetSelectedFilesSizes(string srcFileFolder)
        {
            double allFileSizes = 0;

            bIsPDFSelected = false;
            ArrayList thumbFileList = new ArrayList();
            ArrayList srcFileList = new ArrayList();

            GetSelectedItemsList(ref thumbFileList, ref srcFileList);

            foreach (Object thisItem in srcFileList)
            {
                // Each source path becomes a FileInfo. f.Length throws for a file that no longer
                // exists.
                FileInfo f = new FileInfo(System.IO.Path.GetFullPath(thisItem.ToString()));

                allFileSizes += f.Length;
                selectedFileName = f.FullName;  // for single file selection : Read Files StatusBar

                string ext = System.IO.Path.GetExtension(f.FullName);
                if (ext.ToLower().Contains("pdf"))
                    bIsPDFSelected = true;
            }

            return allFileSizes;
        }

        // added on 2014081
        // update some informations on StatusBar whey the selection index is changed.
        private void ImageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            // Only the display copy has doubled backslashes collapsed; srcFolderName itself is
            // unchanged.
            string srcFileName = this.srcFolderName;
            srcFileName = srcFileName.Replace("\\\\", "\\");
          
            double tmpTotalSize;
            string strStatus2;
            string strMessage;

            if (this.ImageList.SelectedItems.Count > 1)
            {
                tmpTotalSize = GetSelectedFilesSizes(this.srcFolderName);
                // Bytes are divided by 1024 in integer arithmetic, so 250000 bytes shows as 244kb.
                strStatus2 = string.Format("{0}: {1:G}kb", local.GetString("strSize"), (int)(tmpTotalSize) / 1024);
                
                strMessage = local.GetString("strSelected") + " " + srcFileName + "---" + this.ImageList.SelectedItems.Count + " " + local.GetString("strImages") + " , " + strStatus2;
                this.lblSelectedFiles.Content = strMessage.Replace("_", "__");
                this.lblBrowseStatus.Content = this.ImageList.SelectedItems.Count.ToString() + "/" + this.ImageList.Items.Count.ToString() + " ";
                // Called after GetSelectedFilesSizes, so bIsPDFSelected is current when the queued
                // enable action runs.
                ButtonEnable();
            }
            else if (this.ImageList.SelectedItems.Count == 1)
            {
                tmpTotalSize = GetSelectedFilesSizes(this.srcFolderName);
                strStatus2 = string.Format("{0}: {1:G}kb", local.GetString("strSize"), (int)(tmpTotalSize) / 1024);

                strMessage = local.GetString("strSelected") + " " + selectedFileName + " , " + strStatus2;
                this.lblSelectedFiles.Content = strMessage.Replace("_", "__");
                this.lblBrowseStatus.Content = "1/" + this.ImageList.Items.Count.ToString() + " ";
                ButtonEnable();
            }
            else
            {
                // With no selection, the status line shows the folder again and the button states
                // are left as they are.
                strMessage = local.GetString("strDefaultFilesLocation") + srcFileName;
                this.lblSelectedFiles.Content = strMessage.Replace("_", "__");
                this.lblBrowseStatus.Content = "0/" + this.ImageList.Items.Count.ToString() + " ";
            }
        }
        
        /// <summary>
        /// Opens the ScanUI dialog modally with the application folder and the scan folder. After
        /// it closes, the list is refreshed on a pool thread so that creating thumbnails for new
        /// scans keeps the window responsive. Buttons stay disabled until the worker's queued
        /// ButtonEnable runs.
        /// </summary>
        private void BtnScan_Click(object sender, RoutedEventArgs e)   // show : sequence 7
        {
            string srcPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string scanFilePath = this.srcFolderName;
            
            ButtonDisableAll();
            WpfPanel3.ScanUI twainUI = new WpfPanel3.ScanUI(srcPath, scanFilePath);  // for multi-page scan.
            twainUI.ShowDialog();

            // use thread queue for refreash()
            ThreadPool.QueueUserWorkItem(o =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    imgProcessBar.Visibility = Visibility.Visible;
                }));
                Refresh();
                ImageListDefaultSelect();
                ButtonEnable();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    imgProcessBar.Visibility = Visibility.Hidden;
                }));
            });
        }

        
        /// <summary>
        /// Queued to the dispatcher, so pool threads can call it. Setting SelectedIndex to 0
        /// replaces any multi-selection with the first item, which raises SelectionChanged and
        /// refreshes the status bar.
        /// </summary>
        private void ImageListDefaultSelect()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ImageList.SelectedIndex = 0;
                this.ImageList.Focus();
            })
          );
        }

        /// <summary>
        /// Sets the buttons directly, so it must run on the UI thread. Every caller is a click
        /// handler.
        /// </summary>
        private void ButtonDisableAll()
        {
            this.BtnScan.IsEnabled = false;
            this.BtnDelete.IsEnabled = false;
            this.BtnEdit.IsEnabled = false;
            this.BtnEmail.IsEnabled = false;
            this.BtnOCR.IsEnabled = false;
            this.BtnPrint.IsEnabled = false;
            this.BtnSave.IsEnabled = false;
            this.BtnInfo.IsEnabled = false;
            this.BtnPDF.IsEnabled = false;
        }

        /// <summary>
        /// Queued, so it can be called from pool threads. It reads the selection when the action
        /// runs, not when it is queued. Edit needs exactly one item, OCR and PDF are off while the
        /// last computed bIsPDFSelected is true, and Scan and Info are always enabled.
        /// </summary>
        private void ButtonEnable()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.ImageList.SelectedItems.Count > 0)   // show : sequence 4
                {
                    BtnScan.IsEnabled = true;
                    BtnDelete.IsEnabled = true;
                    if (this.ImageList.SelectedItems.Count == 1)
                        BtnEdit.IsEnabled = true;
                    else
                        BtnEdit.IsEnabled = false;

                    BtnEmail.IsEnabled = true;
                    if (bIsPDFSelected == true)
                    {
                        BtnOCR.IsEnabled = false;
                        BtnPDF.IsEnabled = false;
                    }
                    else
                    {
                        BtnPDF.IsEnabled = true;
                        BtnOCR.IsEnabled = true;
                    }

                    BtnPrint.IsEnabled = true;
                    BtnSave.IsEnabled = true;
                    BtnInfo.IsEnabled = true;
                }
                else
                {
                    BtnScan.IsEnabled = true;
                    BtnDelete.IsEnabled = false;
                    BtnEdit.IsEnabled = false;
                    BtnEmail.IsEnabled = false;
                    BtnOCR.IsEnabled = false;
                    BtnPrint.IsEnabled = false;
                    BtnSave.IsEnabled = false;
                    BtnInfo.IsEnabled = true;
                    BtnPDF.IsEnabled = false;
                }
            })
        );
        }

        /// <summary>
        /// Passes the selected source paths to PDFWnd as one '|'-terminated string, in the same
        /// format as the OCR path. Buttons are not disabled here; only the default selection is
        /// restored afterwards.
        /// </summary>
        private void BtnPDF_Click(object sender, RoutedEventArgs e)         // show : sequence 8
        {
            StringBuilder totalImgfile = new StringBuilder("");
            if (this.ImageList.SelectedItems.Count > 0)
            {
                ArrayList thumbFileList = new ArrayList();
                ArrayList srcFileList = new ArrayList();
                GetSelectedItemsList(ref thumbFileList, ref srcFileList);

                for (int count = 0; count < this.ImageList.SelectedItems.Count; count++)
                {
                    totalImgfile.Append(srcFileList[count].ToString());
                    totalImgfile.Append("|");
                }
                PDFWnd pdfwnd = new PDFWnd();
                pdfwnd.InitialSetting(totalImgfile);
                pdfwnd.ShowDialog();

                ImageListDefaultSelect();
            }
            else
            {
                System.Windows.MessageBox.Show(local.GetString("strSelectOneImageFirst"));
            }
        }
    }
}
