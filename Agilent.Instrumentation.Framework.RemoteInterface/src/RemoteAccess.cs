using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Remote;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.RemoteInterface
{
    /// <summary>
    /// The instrument's remote interface. When CoreSetting/RemoteInterface is enabled, StartEngine
    /// listens on its Port for one client at a time. Each line the client sends (ended by CR or LF)
    /// is split at ':' and published as "ApplicationEvent.RemoteControl"; the application answers
    /// through SendRemoteDataOut, which writes back to that client.
    /// </summary>
    public class RemoteAccess : RemoteAccessBase
    {
        private const string REMOTE_CONTROL_EVENT = "ApplicationEvent.RemoteControl";

        private TcpListener m_listener = null;
        private Thread m_listenThread = null;
        private NetworkStream m_clientStream = null;
        private readonly object m_sendLock = new object();

        /// <summary>
        /// Publication raised for every command line received.
        /// </summary>
        public EventHandler OnRemoteControl;

        public RemoteAccess()
        {
        }

        public override void BeginRemote()
        {
            base.BeginRemote();
            CEventBroker.getInstance().AddPublication(REMOTE_CONTROL_EVENT, this, ref OnRemoteControl);
        }

        public override void EndRemote()
        {
            CEventBroker.getInstance().RemovePublication(REMOTE_CONTROL_EVENT, this, ref OnRemoteControl);
            base.EndRemote();
        }

        /// <summary>
        /// Start listening, once, if the setting enables the remote interface.
        /// </summary>
        public override void StartEngine()
        {
            if (m_listenThread != null || CoreSetting.RemoteInterface == null || !CoreSetting.RemoteInterface.Enable)
                return;

            m_listener = new TcpListener(IPAddress.Any, CoreSetting.RemoteInterface.Port);
            m_listener.Start();

            m_listenThread = new Thread(Listen);
            m_listenThread.IsBackground = true;
            m_listenThread.Start();
        }

        /// <summary>
        /// Write a reply to the connected client; without a client the reply is dropped.
        /// </summary>
        public override void SendRemoteDataOut(string replyStr)
        {
            lock (m_sendLock)
            {
                if (m_clientStream == null || replyStr == null)
                    return;

                try
                {
                    byte[] data = Encoding.UTF8.GetBytes(replyStr);
                    m_clientStream.Write(data, 0, data.Length);
                    m_clientStream.Flush();
                }
                catch (Exception ex)
                {
                    HandleException.Process("RemoteAccess.cs - SendRemoteDataOut() : " + ex.Message);
                }
            }
        }

        private void Listen()
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    {
                        lock (m_sendLock)
                        {
                            m_clientStream = client.GetStream();
                        }
                        isConnected = true;

                        ReadCommands(new StreamReader(m_clientStream, Encoding.UTF8));
                    }
                }
                catch (Exception ex)
                {
                    HandleException.Process("RemoteAccess.cs - Listen() : " + ex.Message);
                }
                finally
                {
                    lock (m_sendLock)
                    {
                        m_clientStream = null;
                    }
                    isConnected = false;
                }
            }
        }

        private void ReadCommands(StreamReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;

                if (OnRemoteControl != null)
                    OnRemoteControl(this, new ApplicationAccessArgs(line.Split(':')));
            }
        }
    }
}
