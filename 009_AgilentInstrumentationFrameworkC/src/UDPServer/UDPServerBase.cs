using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Agilent.Instrumentation.Framework.Comm.PacketField;
using Agilent.Instrumentation.Framework.Comm.Protocol;
using Agilent.Instrumentation.Framework.Comm.ReceiveEvent;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using System.IO;
using System.Xml;
using Agilent.Instrumentation.Framework.Core;

namespace Agilent.Instrumentation.Framework.Comm.UDPServer
{
	public class UDPServerBase: IProtocolBase 
	{
		/// <summary>
		/// Kept with strPacketXML so that a reset can restart with the same values.
		/// </summary>
		private string strConnectionID;
		private string strPacketXML;

		private string _Name;
		private int _intListeningPort;

		private ReceiveEventCollection ReceiveEventList;
        private string strXMLPath;

		private bool _hasPacket = true;
		private ProtocolBuffer _Buffer = new ProtocolBuffer();
        /// <summary>
        /// Loop condition of the receive thread; clearing it together with closing the socket ends
        /// the loop.
        /// </summary>
        private bool isStart = true;

        Socket newsock = null;
        private IPEndPoint sender = null;
        /// <summary>
        /// Passed by ref to ReceiveFrom, so after each datagram it holds that datagram's sender.
        /// </summary>
        private EndPoint Remote = null;
        /// <summary>
        /// Set to true by a reset and back to false by the thread as it ends; the reset waits on
        /// this change.
        /// </summary>
        bool isExit = true;
        private Thread thrListen = null;


		public UDPServerBase(string Name, int ListentingPort, string XMLPath)
		{
            this.strXMLPath = XMLPath;
			_Name = Name;
			_intListeningPort = ListentingPort;			
			

		}

        /// <summary>
        /// Prefers the app-root copy of the XML and falls back to the default under CommLayer.Path.
        /// A missing UDPListeningServer node yields port 0, and a load failure returns with the
        /// server unchanged.
        /// </summary>
        public void ResetUDPServerEngine()
        {
            string strXMLFile = "";
            string strCommXMLFile = CommLayer.Path+strXMLPath;
            string strXMLFilePath = AppSetting.AppRootFolder + strXMLPath;
            if (!File.Exists(strXMLFilePath))
            {
                strXMLFile = strCommXMLFile;
            }
            else
            {
                strXMLFile = strXMLFilePath;
            }
            XmlDocument xmlDoc;
            try
            {
                xmlDoc = new XmlDocument();	//for udp server created
                xmlDoc.Load(strXMLFile);
            }
            catch(Exception e)
            {
                HandleException.Process("UDPServerBase.cs - ResetEngine() : " + e.Message);				
                return;
            }
            

            XmlElement xmlRoot = xmlDoc.DocumentElement;	
            string strValue;
            int intListeningPort = 0;
            

            XmlNode xmlDocNode = xmlRoot.SelectSingleNode(".//UDPListeningServer");
            if (xmlDocNode != null)	//restore back
            {
                strValue = xmlDocNode.Attributes["name"].Value;
                intListeningPort = Convert.ToInt32(xmlDocNode.SelectSingleNode(".//UDPListentingPortNo").Attributes["value"].Value);
            }

            this._intListeningPort = intListeningPort;
            isExit = true;
            this.isStart = false;
            // Closing the socket makes the blocked ReceiveFrom throw; with isStart cleared the
            // thread breaks out and ends.
            if (newsock != null)
            {
                newsock.Close();
            }
            // No wait happens when the thread was never started.
            while (isExit && thrListen != null && thrListen.IsAlive)
            {
                System.Threading.Thread.Sleep(100);
            }
            if (!DebugMode.Instance.isOffTCPUDP)
            {
                this.StartUDPListening(strConnectionID, strPacketXML, _intListeningPort);
            }
        }
	

		public int ListeningPortNo
		{
			get
			{	
				return this._intListeningPort;
			}

			// Same copy-then-edit pattern as the TCP server, for UDPListentingPortNo. The socket
			// already bound keeps its port until a reset, which rereads the file.
			set
			{
                string strXMLFileName = CommLayer.Path + strXMLPath;
                string strXMLFileName1 = AppSetting.AppRootFolder + strXMLPath;
                string strFolderPath = AppSetting.AppRootFolder + CommSetting.CommFolder;
                if (!File.Exists(strXMLFileName1))
                {
                    if (!Directory.Exists(strFolderPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(strFolderPath);
                        }
                        catch (Exception e)
                        {
                            string strError = e.Message;
                        }
                    }
                    File.Copy(strXMLFileName, strXMLFileName1);
                    FileInfo file = new FileInfo(strXMLFileName1);
                    FileAttributes attribute = file.Attributes;
                    if ((attribute & FileAttributes.ReadOnly) == (FileAttributes.ReadOnly))
                    {
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    }
                }
                XmlDocument xmlDoc;
                try 
                {
                    xmlDoc = new XmlDocument();	//for udp server created
                    xmlDoc.Load(strXMLFileName1);					
                }
                catch(Exception e)
                {
                    HandleException.Process("TCPServerBase.cs - SetListeningPort() : " + e.Message);				
                    return ;
                }
			
                XmlElement xmlRoot = xmlDoc.DocumentElement;
                XmlNode xmlDocNode = xmlRoot.SelectSingleNode(".//UDPListeningServer");
                if (xmlDocNode != null)
                {
                    xmlDocNode.SelectSingleNode(".//UDPListentingPortNo").Attributes["value"].Value = "" + value;
                }
                this._intListeningPort = value;	
                xmlDoc.Save(strXMLFileName1);
				
			}
		}


		#region implementation of IProtocol
		#region properties
		public bool HasPacket
		{
			get
			{
				return this._hasPacket;
			}
			set
			{
				this._hasPacket = value;
			}
		}
		#endregion

        public ProtocolBuffer Buffer
        {
            get { return _Buffer; }
            set { _Buffer = value; }
        }
		

		public bool Send(int dwTimeout)
		{
			bool returnValue = false;
			return returnValue;
		}

        /// <summary>
        /// ConnectionID is not used. The limited-broadcast send relies on the Broadcast option set
        /// when the socket is bound, and any error gives false.
        /// </summary>
        public bool Broadcast(string ConnectionID, byte[] bytData)
        {
            try
            {
                if (newsock != null)
                {
                    newsock.SendTo(bytData, bytData.Length, SocketFlags.None, new IPEndPoint(IPAddress.Parse("255.255.255.255"), _intListeningPort));
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// ConnectionID is not used; the datagram goes to the sender of the last datagram received.
        /// </summary>
        public bool Send(string ConnectionID, byte[] bytData)
        {
            try
            {
                if (newsock != null)
                {
                    newsock.SendTo(bytData, bytData.Length, SocketFlags.None, Remote);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

		public bool Receive(int dwTimeout)
		{
			bool returnValue = false;
			return returnValue;
		}

		public void StartUDPListening(string ConnectionID, string XMLPacketFile, int ListeningPortNo)
		{
            this.strConnectionID = ConnectionID;
            this.strPacketXML = XMLPacketFile;
            isStart = true;
            // Events are keyed by the connection ID, the same key the receive loop uses.
            ReceiveEventList = ReceiveEventLoader.CreateReceiveEventList(ConnectionID, ConnectionID, this);
            System.Threading.Thread newUDP = new Thread(thrStartListening);
            thrListen = newUDP;
            newUDP.Start();
		}

        /// <summary>
        /// Setting newsock to null makes Send and Broadcast return false until the next start.
        /// </summary>
        public void StopUDPReceive()
        {
            isStart = false;
            sender = null;
            Remote = null;
            if (newsock != null)
            {
                newsock.Close();
                newsock = null;
            }
        }
		#endregion
        private void thrStartListening()
        {
            int recv; 
            // Datagrams longer than 1024 bytes make ReceiveFrom throw; such datagrams are skipped.
            byte[] data = new byte[1024];
            // Binds the current _intListeningPort field, which the constructor, the setter or a
            // reset may have set.
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any,_intListeningPort);
            newsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            newsock.Bind(ipep);
            // Needed for Broadcast to send to 255.255.255.255.
            newsock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            sender = new IPEndPoint(IPAddress.Any, 0);
            Remote = sender;

            while (isStart)
            {
                try
                {
                    recv = newsock.ReceiveFrom(data, ref Remote);
                }
                catch (SocketException ex)
                {
                    // While running, oversized datagrams and connection resets (on Windows these
                    // can follow an unreachable earlier send) are skipped. Any other error, or any
                    // error after isStart is cleared, ends the loop.
                    if (isStart && (ex.SocketErrorCode == SocketError.MessageSize || ex.SocketErrorCode == SocketError.ConnectionReset))
                    {
                        continue;
                    }
                    break;
                }
                catch (Exception ex)
                {
                    break;
                }
                // Copies exactly recv bytes, so each event owns its data; an empty datagram yields
                // an empty buffer.
                byte[] newData = new byte[recv];
                Array.Copy(data, newData, recv);
                ProtocolBuffer Buffer = new ProtocolBuffer(newData);
                ReceiveEventList[strConnectionID].FireEvent(Buffer);
            }
            // Tells a waiting reset that this thread has ended.
            isExit = false;
        }
	}
}
