using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Comm.Ping
{
    /// <summary>
    /// Provides transmission of echo messages. This class allows applications to determine whether a remote computer is reachable across an 
    /// IP network, and to measure the amount of time that is required for an IP echo packet to be sent and acknowledged.
    /// </summary>
    /// <remarks>
    /// The PING utility is one of the most basic applications in Internet Protocol (IP) networking, and it can aid greatly in 
    /// diagnosing network problems. In simple terms, the PING utility sends IP packets containing an ICMP echo request to a specified host 
    /// and waits a given period for ICMP echo replies from that host. Finally it writes statistics about the sent and received packets. 
    /// The Send method is used to send the ICMP echo request and receive the echo reply messages, while the 
    /// PingReply class contains all the statistics information.
    /// </remarks>
    public class Ping : Component
    {
        // Unmanaged structures
        private const int GMEM_FIXED = 0;
        /// <summary>
        /// LPTR is passed to LocalAlloc, so every block it returns is fixed and zero-filled; a
        /// reply area that receives no echo therefore reads back as zeros.
        /// </summary>
        private const int LMEM_ZEROINIT = 64;
        private const int LPTR = 64;

        /// <summary>
        /// Default wait of 5000 ms, used by the single-argument Send.
        /// </summary>
        private const int DEFAULT_TIMEOUT  = 5000;
        /// <summary>
        /// Default payload of 32 bytes, filled 0..31 by DefaultSendBuffer.
        /// </summary>
        private const int DEFAULT_SEND_BUFFER_SIZE = 32;

        [DllImport("iphlpapi.dll")]
        private static extern IntPtr IcmpCreateFile();

        [DllImport("iphlpapi.dll", SetLastError=true)]
        private static extern uint IcmpSendEcho2(IntPtr icmpHandle, IntPtr Event, IntPtr apcRoutine, IntPtr apcContext, uint ipAddress,
            IntPtr data, ushort dataSize, ref IPOptions options, IntPtr replyBuffer, uint replySize, uint timeout);

        [DllImport("iphlpapi.dll")]
        private static extern bool IcmpCloseHandle(IntPtr handle);

        [DllImport("coredll.dll", SetLastError=true)]
        private static extern IntPtr LocalAlloc(uint uFlags, uint Bytes);

        [DllImport("coredll.dll", SetLastError=true)]
        private static extern IntPtr LocalFree(IntPtr hMem);
        
		private byte[] m_defaultSendBuffer = null;
        private IntPtr  m_requestBuffer = IntPtr.Zero;
        private IntPtr  m_replyBuffer = IntPtr.Zero;
        private IntPtr m_handlePingV4 = IntPtr.Zero;

        private bool m_disposed = false;

        /// <summary>
        /// Built on first use and then cached, so every default send carries the same 32 bytes 0,
        /// 1, 2 ... 31.
        /// </summary>
        private byte[] DefaultSendBuffer 
        {
            get 
            {
                if (m_defaultSendBuffer == null) 
                {
                    m_defaultSendBuffer = new byte [DEFAULT_SEND_BUFFER_SIZE];
                    for (int i = 0; i < DEFAULT_SEND_BUFFER_SIZE; ++i)
                        m_defaultSendBuffer [i] = (byte) i;
                }
                return m_defaultSendBuffer;
            }
        }

        /// <summary>
        ///	<para>Sends an echo message to a host computer. The host computer is specified as an IP
        ///	    address or a System.Net.IPHostEntry.
        ///	    This call blocks.</para>
        /// </summary>
        /// <param name="hostNameOrAddress">The System.String that identifies the host computer that is used as the destination for 
        /// the echo message. Pass the IP address or the computer name as a System.String.</param>
        /// <returns>
        /// <para>A System.Net.NetworkInformation.PingReply object that provides information about the echo operation.</para>
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para>hostNameOrAddress is null.</para>
        /// </exception>
        /// <exception cref="T:System.Net.NetworkInformation.PingException">
        /// <para>-or-</para>
        /// <para>hostNameOrAddress is invalid.</para>
        /// <para>- or -</para>
        /// <para>An exception was raised when attempting to send or receive the echo message.</para>
        /// <para>-or-</para>
        /// <para>An exception was raised when attempting to enumerate network interfaces to on build.</para>
        /// </exception>
        /// <exception cref="T:System.InvalidOperationException">
        ///	This object has been disposed.
        /// </exception>
        public PingReply Send(string hostNameOrAddress) 
        {
				// Passing null options makes the IPOptions built in InternalSend take its values
				// from a null PingOptions.
				return Send(hostNameOrAddress, DEFAULT_TIMEOUT, DefaultSendBuffer, null);
        }

        /// <summary>
        ///	<para>Sends an echo message to a host computer with buffer and timeout values, specified
        ///	    as an IP address or a System.Net.IPHostEntry, 
        ///	    specifies options to use when sending the packet. This call blocks.</para>
        /// </summary>
        ///	 <param name="hostNameOrAddress">The System.String that identifies the host computer that is used as the destination for 
        /// the echo message. Pass the IP address or the computer name as a System.String.</param>
        /// <param name="timeout">The maximum number of milliseconds (after repeated sends) to wait for the ICMP echo operation to complete.</param>
        /// <param name="options">Options to use when sending the packet.</param>
        /// <returns>
        ///	<para>The System.Net.NetworkInformation.PingReply object that provides information about 
        ///  the echo operation.</para>
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///	<para>The buffer is null.</para>
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        ///	<para>The size of the buffer is too large.</para>
        /// </exception>
        /// <exception cref="T:System.Net.NetworkInformation.PingException">
        ///	<para>hostNameOrAddress is null.</para>
        ///	<para>- or -</para>
        ///	<para>hostNameOrAddress is invalid.</para>
        /// <para>- or -</para>
        ///	<para>An exception was raised when attempting to send or receive the echo message.</para>
        ///	<para>- or -</para>
        ///	<para>An exception was raised when attempting to enumerate network interfaces to on build.</para>
        /// </exception>
        /// <exception cref="T:System.InvalidOperationException">
        ///	This object has been disposed.
        /// </exception>
        public PingReply Send(string hostNameOrAddress, int timeout, byte[] buffer, PingOptions options) 
        {
            // An empty string is rejected with ArgumentNullException, the same as null.
            if (hostNameOrAddress == null || hostNameOrAddress.Length == 0) 
            {
                throw new ArgumentNullException("hostNameOrAddress");
            }

            IPAddress address;
            try 
            {
                // A literal address is tried first, so DNS is queried only when the text does not
                // parse as an IP address.
                address = IPAddress.Parse(hostNameOrAddress);
            }
            catch 
            {
                try 
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(hostNameOrAddress);
                    // Only the first resolved address is pinged; any further addresses for the
                    // host are ignored.
                    address = hostEntry.AddressList[0];
                }
                catch (Exception e) 
                {
                    // Parse and lookup failures both surface as PingException, with the lookup
                    // error as the inner exception.
                    throw new PingException("Impossible to resolve host or address.", e);
                }
            }

            return Send(address, timeout, buffer, options);
        }

        /// <summary>
        /// 	<para>Sends an echo message to a host computer with the specified buffer and
        ///	    timeout values, specified as an IP address or a System.Net.IPHostEntry.
        ///	    specifies options to use when sending the packet. This call blocks.</para>
        /// </summary>
        ///	<param name="address">The System.Net.IPAddress that identifies the host computer that is
        ///	    used as the destination for the echo message.</param>
        ///	<param name="timeout">An System.Int32 value specifying the maximum number of milliseconds
        ///	    (after repeated sends) to wait for the ICMP
        /// echo message and echo reply message.
        /// </param>
        /// <param name="buffer">A System.Byte array containing 
        ///	    data to be sent with the ICMP echo message.</param>
        ///	<param name="options">A System.Net.NetworkInformation.PingOptions object used to 
        ///	    control fragmentation and Time-to-Live values for the ICMP echo message
        ///	    packet. This value can be null.</param>
        ///	<returns>
        ///	    <para>A System.Net.NetworkInformation.PingReply object that provides information about the ICMP echo message operation.</para>
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///	    <para>address is null.</para>
        ///	    <para>-or-</para>
        ///	    <para>buffer is a null reference (Nothing in Visual Basic).</para>
        ///	</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        ///	    <para>timeout is negative.</para>
        ///	</exception>
        /// <exception cref="T:System.ArgumentException">
        ///	    <para>buffer is larger than 65500 bytes.</para>
        ///	</exception>
        /// <exception cref="T:System.Net.NetworkInformation.PingException">
        ///	    <para>An exception was raised when attempting to send or receive the ICMP echo message
        ///	         or associated replies.</para>
        ///	    <para>-or-</para>
        ///	    <para>An exception was raised while attempting to enumerate network interface
        ///	        cards on the local system.</para>
        ///	</exception>
        /// <exception cref="T:System.InvalidOperationException">
        ///	    <para>This object has been disposed.</para>
        ///	</exception>
        public PingReply Send(IPAddress address, int timeout, byte[] buffer, PingOptions options) 
        {
            if (buffer == null) 
            {
				throw new ArgumentNullException("buffer");
            }

            if (timeout < 0) 
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            if (address == null) 
            {
                throw new ArgumentNullException("address");
            }

			// The arguments are checked before the disposed state, so a bad argument to a disposed
			// instance reports the argument error.
			if (m_disposed) 
           {
				throw new ObjectDisposedException(GetType().FullName);
			}

            try 
            {
                return InternalSend(address, buffer, timeout, options);
            }
			catch (Exception e) 
            {
				// Every failure inside the native send path is wrapped, so callers see
				// PingException rather than the raw error.
				throw new PingException("Impossible to send a packet.", e);
            }
        }

        /// <summary>
        /// The ICMP handle and the 65535-byte reply area are created on first send and reused until
        /// Dispose. The request area is allocated and freed on each call.
        /// </summary>
        private PingReply InternalSend(IPAddress address, byte[] buffer, int timeout, PingOptions options)
        {
            if (m_handlePingV4 == IntPtr.Zero)
            {
                m_handlePingV4 = IcmpCreateFile();
            }

            if (m_replyBuffer == IntPtr.Zero)
            {
                m_replyBuffer = LocalAlloc(LPTR, 65535);
            }

            IPOptions ipOptions = new IPOptions(options);
			SetUnmanagedStructures(buffer);
            // The address bytes are read in their network order into a uint, which is the form
            // IcmpSendEcho2 takes. A zero return count means no reply was written, so the native
            // error is reported: an IP status (e.g. a timeout) as the reply's status, else thrown.
            uint replyCount = IcmpSendEcho2(m_handlePingV4, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, BitConverter.ToUInt32(address.GetAddressBytes(), 0),
                m_requestBuffer, (ushort)buffer.Length, ref ipOptions, m_replyBuffer, 65535, (uint)timeout);
			int lastError = Marshal.GetLastWin32Error();
			// The request copy is freed right after the call, before the reply is read; the reply
			// lives in m_replyBuffer and is not affected.
			FreeUnmanagedStructures();

			if (replyCount == 0)
			{
				if (lastError >= (int)IPStatus.DestinationNetworkUnreachable && lastError <= (int)IPStatus.DestinationScopeMismatch)
				{
					return new PingReply((IPStatus)lastError);
				}
				throw new Win32Exception(lastError);
			}

            // The reply's data pointer points into m_replyBuffer, so PingReply must copy the
            // payload before the next send overwrites that area.
            IcmpEchoReply reply = (IcmpEchoReply) Marshal.PtrToStructure(m_replyBuffer, typeof(IcmpEchoReply));

            return new PingReply(reply);
        }

		/// <summary>
		/// Allocates an unmanaged copy of the payload for the native call. Each call must be paired
		/// with FreeUnmanagedStructures.
		/// </summary>
		private void SetUnmanagedStructures(byte[] buffer) 
        {
			// Fill unmanaged structures.
            m_requestBuffer = LocalAlloc(LPTR, (uint)buffer.Length);
			Marshal.Copy(buffer, 0, m_requestBuffer, buffer.Length);        
		}

        /// <summary>
        /// Safe to call twice: the pointer is zeroed after freeing.
        /// </summary>
        private void FreeUnmanagedStructures() 
        {
            if (m_requestBuffer != IntPtr.Zero)
            {
                LocalFree(m_requestBuffer);
                m_requestBuffer = IntPtr.Zero;
            }
		}

        /// <summary>
        ///	<para>Frees all resources used by the current instance.</para>
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            // The flag makes repeated Dispose calls and a later finalizer run no-ops.
            if (m_disposed)
                return;

            m_disposed = true;

            // Only unmanaged memory and the handle are released, so this work is the same for both
            // the disposing and the finalizer path.
            if (m_replyBuffer != IntPtr.Zero)
            {
                LocalFree(m_replyBuffer);
                m_replyBuffer = IntPtr.Zero;
            }

            if (m_handlePingV4 != IntPtr.Zero)
            {
                IcmpCloseHandle(m_handlePingV4);
                m_handlePingV4 = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Overriden Finalize.
        /// </summary>
        ~Ping() 
        {
            Dispose(false);
        }
    }
}
