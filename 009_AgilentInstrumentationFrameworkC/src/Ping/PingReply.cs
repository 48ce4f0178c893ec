using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Comm.Ping
{
    /// <summary>
    /// Contains information about the message returned from an attempted Ping System.Net.IPAddress validation.
    /// </summary>
    /// <remarks>PingReply objects are returned by Ping class send methods to convey the status of an operation and to provide
    /// data in accessible fields.
    /// For information regarding echo reply messages and status codes, consult the technical RFCs published by the Internet Engineering Task Force.
    /// </remarks>
    public class PingReply 
    {
        /// <summary>
        /// Status and Address are always set. The round-trip time and options are set only on
        /// success, so they stay 0 and null otherwise.
        /// </summary>
        private IPAddress m_address;
        private PingOptions m_options;
        private IPStatus m_ipStatus;
        private long m_rtt;
        private byte[] m_buffer;

        /// <summary>
        ///	<para>The status of the PingReply</para>
        /// </summary>
        /// <returns>An IPStatus. </returns>
        public IPStatus Status
        {
            get 
            {
                return m_ipStatus;
            }
        }

        /// <summary>
        ///	<para>The IP System.Net.IPAddress of an endpoint that sent an ICMP response.</para>
        /// </summary>
        /// <returns>An System.Net.IPAddress.</returns>
        public IPAddress Address 
        {
            get 
            {
                return m_address;
            }
        }

        /// <summary>
        ///	<para>The round trip time in milliseconds, of the ICMP echo message.</para>
        /// </summary>
        /// <returns>
        ///	<para>An System.Int64 value on how long the ICMP echo message endpoint (thru propagation)
        ///	    took to respond.</para>
        /// </returns>
        public long RoundTripTime 
        {
            get 
            {
                return m_rtt;
            }	
        }

        /// <summary>
        ///	<para>The IP options of the reply.</para>
        /// </summary>
        ///	<returns>A PingOptions instance.</returns>
        public PingOptions Options 
        {
            get 
            {
                return m_options;
            }
        }

         /// <summary>
        ///	<para>Contains data that is returned to the sender.</para>
        /// </summary>
        ///	<returns>
        ///	    <para>An unsigned byte array.</para>
        ///	</returns>
        public byte[] Buffer 
        {
            get 
            {
                return m_buffer;
            }
        }

        /// <summary>
        /// Builds a reply from a status alone; Buffer is an empty array, never null.
        /// </summary>
        internal PingReply(IPStatus ipStatus) 
        {
            m_ipStatus = ipStatus;
            m_buffer = new byte[0];
        }

        /// <summary>
        /// Requires reply.data to still point at valid memory; the payload is copied here.
        /// </summary>
        internal PingReply(IcmpEchoReply reply) 
        {
            // PingReply constructor is internally, so we don't have to verifies arguments.
            m_address = new IPAddress(reply.address);
            // The native status value is cast straight to IPStatus, so the two numbering schemes
            // must match.
            m_ipStatus = (IPStatus)reply.status;
            if (m_ipStatus == IPStatus.Success) 
            {
                // The other parameters have meaning only if the ping suceed.
                m_rtt = reply.roundTripTime;
                // A zero dataSize yields an empty array.
                m_buffer = new byte[reply.dataSize];
                Marshal.Copy(reply.data, m_buffer, 0, reply.dataSize);
                m_options = new PingOptions(reply.options);
            } 
            else
                m_buffer = new byte[0];
        } 
    }
}
