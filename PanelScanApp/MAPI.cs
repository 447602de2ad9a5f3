using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace PanelScanApp
{
    /// <summary>
    /// Sends mail through the system's Simple MAPI client (MAPISendMail in MAPI32.DLL), which
    /// opens the user's mail program with a new message holding the attached files.
    /// </summary>
    public class MAPI
    {
        [DllImport("MAPI32.DLL")]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position = -1;
            public string path;
            public string name;
            public IntPtr type;
        }

        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;

        private List<string> m_Attachments = new List<string>();

        public void AddAttachment(string strAttachmentFileName)
        {
            m_Attachments.Add(strAttachmentFileName);
        }

        /// <summary>
        /// Shows the mail program's new message, or asks the user to set one up when none takes it;
        /// returns the MAPI result (0 for success).
        /// </summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            MapiMessage message = new MapiMessage();
            message.subject = strSubject;
            message.noteText = strBody;
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            message.files = Marshal.AllocHGlobal(size * m_Attachments.Count);
            message.fileCount = m_Attachments.Count;
            for (int i = 0; i < m_Attachments.Count; i++)
            {
                MapiFileDesc file = new MapiFileDesc();
                file.path = m_Attachments[i];
                file.name = Path.GetFileName(m_Attachments[i]);
                Marshal.StructureToPtr(file, message.files + i * size, false);
            }
            try
            {
                int nResult = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (nResult > 1) // 1 is the user's cancel; above it no mail client took the message
                    System.Windows.MessageBox.Show(new Localization().GetString("strConfigureEmailClient"));
                return nResult;
            }
            finally
            {
                for (int i = 0; i < m_Attachments.Count; i++)
                    Marshal.DestroyStructure(message.files + i * size, typeof(MapiFileDesc));
                Marshal.FreeHGlobal(message.files);
            }
        }
    }
}
