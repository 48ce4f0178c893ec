using System;
using System.Net.Sockets;

namespace Agilent.Instrumentation.Framework.Core.Remote.RemoteController
{
    /// <summary>
    /// One remoting connection from this instrument to another one's remote interface, named by
    /// the other side's IP address.
    /// </summary>
    public class RemoteControllerBase
    {
        private string strConnectionName = string.Empty;
        private TcpClient tcpClient = null;

        /// <summary>
        /// Connection name (the remote IP address)
        /// </summary>
        public string ConnectionName
        {
            get { return strConnectionName; }
            set { strConnectionName = value; }
        }

        /// <summary>
        /// Connect to the remote interface at IP:Port.
        /// </summary>
        /// <returns>True when the connection is open.</returns>
        public bool InitiateRemoting(string IP, int Port)
        {
            try
            {
                tcpClient = new TcpClient();
                tcpClient.Connect(IP, Port);
                return tcpClient.Connected;
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("RemoteControllerBase.cs - InitiateRemoting() : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Close the connection; ends remoting if this connection was the remoting one.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                if (RemoteControllerLoader.IsRemotingName == strConnectionName)
                {
                    SetAsRemotingForm = false;
                }

                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
                tcpClient = null;
                return true;
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("RemoteControllerBase.cs - Disconnect() : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True makes this connection the one the screens are remoted to; false ends remoting.
        /// </summary>
        public bool SetAsRemotingForm
        {
            set
            {
                RemoteControllerLoader.IsRemotingForm = value;
                RemoteControllerLoader.IsRemotingName = value ? strConnectionName : string.Empty;
            }
        }
    }
}
