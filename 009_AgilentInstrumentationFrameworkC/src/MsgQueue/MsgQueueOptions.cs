/*
 * Carries the creation options that MsgQueueBase passes to CreateMsgQueue; the constructor maps
 * its bool to 1 or 0 for read access and stores the other values as given.
 */
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Comm.MsgQueue
{
    //(MSGQUEUEOPTIONS)
    [StructLayout(LayoutKind.Sequential)]
    public class MsgQueueOptions
    {
        /// <summary>
        /// 20 is the byte size of the five 32-bit fields (5 × 4). With no setter, the size native
        /// code reads always matches this layout.
        /// </summary>
        private int _dwSize = 20;//set itself
        private int _dwFlags;
        private int _dwMaxMessages;
        private int _cbMaxMessage;
        private int _bReadAccess;

        public MsgQueueOptions(bool forReading, int maxMessageLength, int maxMessages, int flags)
        {
            bReadAccess = forReading ? 1 : 0;
            dwMaxMessages = maxMessages;
            cbMaxMessage = maxMessageLength;
            dwFlags = flags;
        }

        public int dwSize
        {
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

        public int bReadAccess
        {
            set { _bReadAccess = value; }
            get { return _bReadAccess; }
        }
    }
}
