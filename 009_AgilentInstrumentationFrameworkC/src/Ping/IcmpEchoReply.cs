/*
 * Managed layouts for ICMP echo data. IcmpEchoReply and IPOptions keep native sequential order for
 * marshaling, and PingOptions is the public form of the TTL and don't-fragment settings. IPOptions
 * and PingOptions convert into each other, with flag value 2 meaning don't-fragment in both
 * directions.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Comm.Ping
{
    [StructLayout(LayoutKind.Sequential)]
    struct IcmpEchoReply
    {
        internal UInt32 address;
        internal UInt32 status;
        internal UInt32 roundTripTime;
        internal UInt16 dataSize;
        internal UInt16 reserved;
        internal IntPtr data;

        /// <summary>
        /// Embedded by value, so its four bytes and its pointer follow data directly in the
        /// marshaled layout.
        /// </summary>
        internal IPOptions options;

        internal IcmpEchoReply(UInt32 replyAddress, UInt32 replyStatus, UInt32 replyRTT, UInt16 replySize, UInt16 replyReserved, IntPtr replyData, IPOptions replyOptions)
        {
            address = replyAddress;
            status = replyStatus;
            roundTripTime = replyRTT;
            dataSize = replySize;
            reserved = replyReserved;
            data = replyData;
            options = replyOptions;
        }

    }

    [StructLayout(LayoutKind.Sequential)]
    struct IPOptions
    {
        internal byte ttl;
        internal byte tos;
        internal byte flags;
        internal byte optionsSize;
        internal IntPtr optionsData;

        /// <summary>
        /// Starts from TTL 128 and no flags, then copies the TTL from options when they are given.
        /// The cast keeps only the low 8 bits, so a Ttl of 300 becomes 44.
        /// </summary>
        internal IPOptions(PingOptions options)
        {
            ttl = 128;
            tos = 0;
            flags = 0;
            optionsSize = 0;
            optionsData = IntPtr.Zero;

            if (options != null)
            {
                ttl = (byte)options.Ttl;

                if (options.DontFragment)
                    flags = 2;
            }
        }
    }	

    public class PingOptions
    {
        private int m_ttl = 128;
        private bool m_dontFragment;
        
        internal PingOptions(IPOptions options)
        {
            m_ttl = options.ttl;
            // Any set bit shared with 0x02 counts as don't-fragment; other flag bits are dropped.
            m_dontFragment = (options.flags & DONT_FRAGMENT_FLAG) > 0;
        }
        public int Ttl
        {
            get { return m_ttl; }
            set
            {
                // Zero and negative values are rejected, but values above 255 are accepted here
                // and truncated when converted to IPOptions.
                if (value <= 0) throw new ArgumentOutOfRangeException("value");
                m_ttl = value;
            }
        }

        public bool DontFragment
        {
            get { return m_dontFragment; }
            set { m_dontFragment = value; }
        }

        const int DONT_FRAGMENT_FLAG = 0x02;
    }
}
