/*
 * Watches one device class through the coredll message-queue and device-notification calls. Start
 * creates an unnamed read-only queue sized for one DEVDETAIL, registers it for the class GUID and
 * starts a background thread. ReadQueue blocks on the queue with a timeout, decodes each message
 * into a fresh DEVDETAIL, stores it as Detail and then raises PropertyChanged. Stop clears the
 * m_Running flag that the thread polls, then ends the notifications and closes the queue. Start
 * and Stop each return at once when the object is already in the state they would set, so repeated
 * calls do nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// Receives the OS device notifications of one device class through a point-to-point message
    /// queue. Each notification read becomes Detail and raises PropertyChanged on the reading
    /// (background) thread.
    /// </summary>
    public class NotificationMsgQueue : INotifyPropertyChanged
    {
        #region Native

        /// <summary>
        /// Sequential layout matches the native MSGQUEUEOPTIONS that CreateMsgQueue reads by
        /// reference, and dwSize must carry its marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MSGQUEUEOPTIONS
        {
            public UInt32 dwSize;
            public UInt32 dwFlags;
            public UInt32 dwMaxMessages;
            public UInt32 cbMaxMessage;
            public bool bReadAccess;
        }

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateMsgQueue(string lpszName, ref MSGQUEUEOPTIONS lpOptions);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, UInt32 cbBufferSize, out UInt32 lpNumberOfBytesRead, UInt32 dwTimeout, out UInt32 pdwFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CloseMsgQueue(IntPtr hMsgQ);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr RequestDeviceNotifications(byte[] devclass, IntPtr hMsgQ, bool fAll);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool StopDeviceNotifications(IntPtr h);

        /// <summary>
        /// Fixed part of a DEVDETAIL: class GUID, reserved, attached flag and name length.
        /// </summary>
        private const int DEVDETAIL_HEADER = 28;
        private const int MAX_DEVCLASS_NAMELEN = 64;
        /// <summary>
        /// 28 + 64 * 2 = 156 bytes: the header plus a name of 64 UTF-16 characters. It is both the
        /// largest message the queue accepts and the size of the read buffer.
        /// </summary>
        private const int QUEUE_SIZE = DEVDETAIL_HEADER + MAX_DEVCLASS_NAMELEN * 2;
        /// <summary>
        /// The wait passed to each ReadMsgQueue call, which bounds how long the thread takes to
        /// notice that m_Running was cleared.
        /// </summary>
        private const UInt32 READ_TIMEOUT = 1000;

        #endregion

        #region Fields

        private Guid m_DeviceClass;
        private IntPtr m_Queue = IntPtr.Zero;
        private IntPtr m_Notification = IntPtr.Zero;
        private Thread m_Thread = null;
        /// <summary>
        /// Volatile because Stop writes it on the caller's thread while ReadQueue polls it on its
        /// own thread.
        /// </summary>
        private volatile bool m_Running = false;
        /// <summary>
        /// Replaced by a new object on each read and not changed after that, so code reading Detail
        /// never sees a half-filled record.
        /// </summary>
        private DEVDETAIL m_Detail = null;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public NotificationMsgQueue(Guid deviceClass)
        {
            m_DeviceClass = deviceClass;
        }

        /// <summary>
        /// The last notification read.
        /// </summary>
        public DEVDETAIL Detail
        {
            get { return m_Detail; }
        }

        /// <summary>
        /// Open the queue, ask for the class's notifications (devices already present are reported
        /// too) and start reading.
        /// </summary>
        public void Start()
        {
            if (m_Running)
            {
                return;
            }

            MSGQUEUEOPTIONS options = new MSGQUEUEOPTIONS();
            options.dwSize = (UInt32)Marshal.SizeOf(typeof(MSGQUEUEOPTIONS));
            options.dwFlags = 0;
            options.dwMaxMessages = 0;
            options.cbMaxMessage = QUEUE_SIZE;
            options.bReadAccess = true;

            // The same handle is used to register for notifications and to read them.
            m_Queue = CreateMsgQueue(null, ref options);
            m_Notification = RequestDeviceNotifications(m_DeviceClass.ToByteArray(), m_Queue, true);

            // Set before the thread starts, so that its loop runs.
            m_Running = true;
            m_Thread = new Thread(ReadQueue);
            // A background thread does not keep the process alive when the application exits.
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        /// <summary>
        /// Stop the notifications and close the queue; the reading thread ends at its next timeout.
        /// </summary>
        public void Stop()
        {
            if (!m_Running)
            {
                return;
            }

            // Cleared first, so the loop exits after its current wait instead of reading again.
            m_Running = false;
            StopDeviceNotifications(m_Notification);
            CloseMsgQueue(m_Queue);
            m_Notification = IntPtr.Zero;
            m_Queue = IntPtr.Zero;
        }

        private void ReadQueue()
        {
            byte[] buffer = new byte[QUEUE_SIZE];
            UInt32 bytesRead;
            UInt32 flags;

            while (m_Running)
            {
                // A failed read, a timeout included, only loops back to check m_Running again.
                if (!ReadMsgQueue(m_Queue, buffer, QUEUE_SIZE, out bytesRead, READ_TIMEOUT, out flags))
                {
                    continue;
                }

                DEVDETAIL detail = new DEVDETAIL();
                byte[] guid = new byte[16];
                // Message layout: GUID in bytes 0-15, reserved at 16, attached flag at 20, name
                // length at 24, name text from 28.
                Array.Copy(buffer, 0, guid, 0, 16);
                detail.guidDevClass = new Guid(guid);
                detail.dwReserved = BitConverter.ToUInt32(buffer, 16);
                detail.fAttached = BitConverter.ToInt32(buffer, 20) != 0;
                detail.cbName = BitConverter.ToInt32(buffer, 24);
                // cbName counts bytes, including the terminating null.
                int nameBytes = Math.Min(detail.cbName, (int)bytesRead - DEVDETAIL_HEADER);
                // Example: with bytesRead 40 and cbName 12, nameBytes is min(12, 12) = 12, six
                // UTF-16 characters, and the trailing null is trimmed to leave five. Math.Max
                // keeps a message shorter than the header from giving a negative count.
                detail.szName = Encoding.Unicode.GetString(buffer, DEVDETAIL_HEADER, Math.Max(nameBytes, 0)).TrimEnd('\0');

                // Stored before the event is raised, so handlers that read Detail see this
                // notification; they run on the reading thread.
                m_Detail = detail;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Detail"));
                }
            }
        }
    }
}
