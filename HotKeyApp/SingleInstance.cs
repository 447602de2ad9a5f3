using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SingleInstanceUtilities
{
    /// <summary>
    /// Keeps one running copy per name. The first start runs the program; a later one broadcasts
    /// a window message registered under the name and ends. The running copy hears it in
    /// OnWndProc and comes to the front.
    /// </summary>
    public class SingleInstance
    {
        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static readonly IntPtr HWND_BROADCAST = (IntPtr)0xffff;

        private string m_strName;
        private int m_nShowMessage;

        public SingleInstance(string strName)
        {
            m_strName = strName;
        }

        public void RunFirstInstance(Action firstInstanceMain)
        {
            bool bCreatedNew;
            m_nShowMessage = RegisterWindowMessage("SingleInstance " + m_strName);
            using (Mutex mutex = new Mutex(true, m_strName, out bCreatedNew))
            {
                if (!bCreatedNew)
                {
                    PostMessage(HWND_BROADCAST, m_nShowMessage, IntPtr.Zero, IntPtr.Zero);
                    return;
                }
                firstInstanceMain();
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Called for every message of the running copy's form; on a later start's message it shows
        /// and activates the form when bActivate is set.
        /// </summary>
        public void OnWndProc(Form form, Message m, bool bActivate)
        {
            if (m.Msg != m_nShowMessage || m_nShowMessage == 0 || !bActivate) return;
            form.Show();
            if (form.WindowState == FormWindowState.Minimized) form.WindowState = FormWindowState.Normal;
            form.Activate();
        }
    }
}
