/*
 * Starts the main form as a single instance whose identity is the UITitle from HotKeySetting.ini
 * plus " HotKeyApp". Main passes form startup to SingleInstance.RunFirstInstance, so
 * SingleInstanceMain runs only through that delegate. RunningInstance is a separate mutex check on
 * the same name, and OnApplicationExit releases that mutex when the application ends.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using HotKeyApp;

namespace HotKeyApp
{
    static class Program
    {
        public static SingleInstanceUtilities.SingleInstance Singleton;

        static Mutex appMutex;
        [STAThread]
        static void Main(string[] args)
        {
            string strUITitle;
            // The INI path is built from the executable's folder, not the working directory, so
            // starting from another folder reads the same settings.
            IniFile iniHotKeyApp = new IniFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
            strUITitle = iniHotKeyApp.IniReadValue("ScannerSettings", "UITitle") + " HotKeyApp";
            // Instances with the same UITitle share one identity, while different titles can run
            // side by side.
            Singleton = new SingleInstanceUtilities.SingleInstance(strUITitle);
            Singleton.RunFirstInstance(delegate { SingleInstanceMain(args); });
        }

        public static void SingleInstanceMain(string[] args)
        {
            Debug.WriteLine("SingleInstanceMain");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1 frm1 = new Form1();
            // Any command-line argument starts the form with visibility disallowed; with no
            // arguments it may be shown.
            if (args.Length > 0)
                frm1.SetVisibleAllow(false);
            else
                frm1.SetVisibleAllow(true);

            Application.Run(frm1);
        }


        public static bool RunningInstance()
        {
            Boolean createdNew;
            String strUITitle;
            IniFile iniHotKeyApp = new IniFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HotKeySetting.ini"));
            strUITitle = iniHotKeyApp.IniReadValue("ScannerSettings", "UITitle") + " HotKeyApp";
            Debug.WriteLine("UI Title = " + strUITitle);
            // Requests initial ownership. createdNew is false when a mutex of that name already
            // exists, and in that case this call does not own it.
            appMutex = new Mutex(true, strUITitle, out createdNew);
            Debug.WriteLine("Create New = " + createdNew);
            if (createdNew == false)
            {	// There's already an instance of this program running.
                appMutex.Close();
                appMutex = null;
                return (true);
            }
            else
            {	// First instance, register for application exit
                // Only the instance that created the mutex hooks exit, so the release in
                // OnApplicationExit applies to a mutex it holds.
                Application.ApplicationExit += new EventHandler(OnApplicationExit);
                return (false);
            }
        }

        static void OnApplicationExit(object sender, EventArgs e)
        {
            Debug.WriteLine("OnApplicationExit....");
            if (appMutex != null)
            {
                appMutex.ReleaseMutex();
                appMutex.Close();
                appMutex = null;
            }
        }
    }
}
