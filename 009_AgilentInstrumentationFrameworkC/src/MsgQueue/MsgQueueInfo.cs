/*
 * Receives queue statistics from GetMsgQueueInfo: MsgQueueBase sets dwSize to the marshaled size
 * of this class before each call, and the native side fills the other fields. The two count
 * properties expose 16-bit fields as int, and their setters keep only the low 16 bits, so 70000 is
 * stored as 4464.
 */
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Comm.MsgQueue
{
    /// <summary>
    /// Managed mirror of the native queue-info fields (MSGQUEUEINFO): six 32-bit fields, then
    /// the reader and writer counts as 16-bit fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MsgQueueInfo
    {
        /// <summary>
        /// The order of these fields, not of the properties, sets the marshaled layout, so they
        /// must stay in this order.
        /// </summary>
        private int _dwSize;
        private int _dwFlags;
        private int _dwMaxMessages;
        private int _cbMaxMessage;
        private int _dwCurrentMessages;
        private int _dwMaxQueueMessages;
        private ushort _wNumReaders;
        private ushort _wNumWriters;

        public int dwSize
        {
            set { _dwSize = value; }
            get { return _dwSize; }
        }
        public int dwFlags
        {
            set { _dwFlags = value; }
            get { return _dwFlags; }
        }
        public int dwMaxMessages
        {
            set { _dwMaxMessages = value; }
            get { return _dwMaxMessages; }
        }
        public int cbMaxMessage
        {
            set { _cbMaxMessage = value; }
            get { return _cbMaxMessage; }
        }
        public int dwCurrentMessages
        {
            set { _dwCurrentMessages = value; }
            get { return _dwCurrentMessages; }
        }
        public int dwMaxQueueMessages
        {
            set { _dwMaxQueueMessages = value; }
            get { return _dwMaxQueueMessages; }
        }
        public int wNumReaders
        {
            set { _wNumReaders = (ushort)value; }
            get { return _wNumReaders; }
        }
        public int wNumWriters
        {
            set { _wNumWriters = (ushort)value; }
            get { return _wNumWriters; }
        }

    }
}
