/*
 * A TCP server runs a background listen thread that accepts clients up to a configured limit. Each
 * accepted socket is wrapped in a TCPServerClientThread and stored in a collection keyed by its
 * remote endpoint text. Send, Disconnect and the client threads all find a connection through that
 * key. The client count is changed under lock(this) by both the listen thread and Disconnect, and
 * the volatile isLoop and isExit flags let ResetTCPServerEngine stop the thread and wait for it.
 * Port and client limit are saved to a writable copy of an XML file, which a reset reads back
 * before it restarts listening. StartTCPListening must run before ResetTCPServerEngine, because
 * the reset uses the listener and thread that it creates.
 */
using System;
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

namespace Agilent.Instrumentation.Framework.Comm.TCPServer
{
	public class TCPServerBase : IProtocolBase
	{
        //variable
        private string strName;
        /// <summary>
        /// Set by the constructor, the ListeningPortNo setter and a reset; StartTCPListening binds
        /// to the port passed to it.
        /// </summary>
        private int intListeningPort;
        /// <summary>
        /// Checked by ListenForClients before every accept, so a new value from MaxClientNo applies
        /// on the next pass.
        /// </summary>
        private int intMaxClient;
        private int intMaxMessageLength;
        /// <summary>
        /// Holds one entry per live client, looked up by ConnectionName.
        /// </summary>
        private TCPServerCollection _TCPServerConnection = new TCPServerCollection();
        private TcpListener tcpListener;
        private Thread listenThread;
        private NetworkStream clientStream;
        /// <summary>
        /// Kept together with strPacketXML from StartTCPListening so that ResetTCPServerEngine can
        /// restart with the same values and each client thread gets them.
        /// </summary>
        private string strConnectionID;
        /// <summary>
        /// True until StartTCPListening clears it. A reset sets it to true to ask the listen thread
        /// to leave its outer loop, and the thread sets it back to false when it ends, which
        /// releases the reset's wait loop.
        /// </summary>
        private volatile bool isExit = true;
        /// <summary>
        /// Keeps the inner accept loop running; clearing it stops new accepts.
        /// </summary>
        private volatile bool isLoop = false;
        private string strPacketXML;
        /// <summary>
        /// Read by each client thread to decide whether received data is dispatched by packet
        /// MessageID or by ConnectionName.
        /// </summary>
        private bool _hasPacket = true;
        /// <summary>
        /// Live client count, raised in ListenForClients and lowered in Disconnect, both under
        /// lock(this).
        /// </summary>
        private int intCurrentlyConnectedClient = 0;
        /// <summary>
        /// Only ever increases; each new client gets the next value as its ConnectionNo.
        /// </summary>
        private int intConnectionClient = 0;
        private ProtocolBuffer _Buffer = new ProtocolBuffer();
        /// <summary>
        /// Relative path that is appended both to CommLayer.Path (the default file) and to
        /// AppSetting.AppRootFolder (the writable copy).
        /// </summary>
        private string strXMLPath;


        public TCPServerBase()
        {
        }

        /// <summary>
        /// Only stores settings; nothing listens until StartTCPListening is called.
        /// </summary>
        public TCPServerBase(string TCPName, int ListentingPort, int MaxClient, int maxMessages, string XMLFile)
        {
            this.strXMLPath = XMLFile;
            this.strName = TCPName;
            this.intListeningPort = ListentingPort;
            this.intMaxClient = MaxClient;
            this.intMaxMessageLength = maxMessages;
        }

        public bool HasPacket
        {
            get
            {
                return _hasPacket;
            }
            set
            {
                _hasPacket = value;
            }
        }

        public void Disconnect(String ConnectionName, byte status)
        {
            // Passing null means the ConnectionStateChanged buffer gets no Extra2 text.
            Disconnect(ConnectionName, status, null);
        }
        /// <summary>
        /// The order matters. First RunFlag is cleared so that the client's read loop and SendData
        /// stop. Then the status event fires. Only after a 100 ms pause are the streams closed, the
        /// entry removed and the count lowered, all under one lock. Status values used by the code
        /// are 0x01 on connect, 0x00 when a read returns zero bytes, 0x04 on IOException and 0x03
        /// on other errors. An unknown name does nothing.
        /// </summary>
        public void Disconnect(string ConnectionName, byte status, string strException)
        {
            try
            {
                // Each lookup by name is a linear scan of the collection.
                if (colTCPServerConnection[ConnectionName] != null)
                {
                    colTCPServerConnection[ConnectionName].RunFlag = false;
                    colTCPServerConnection[ConnectionName].SendConnectionChangedEvent(status, strException);
                    Thread.Sleep(100);
                    lock (this)
                    {
                        colTCPServerConnection[ConnectionName].DisposeThread();
                        colTCPServerConnection.RemoveTCPServer(ConnectionName);
                        // Once the count drops below intMaxClient, the listen loop restarts the
                        // listener and accepts again on its next 500 ms pass.
                        intCurrentlyConnectedClient -= 1; // decrease the client connected
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("TCPServerBase.cs - Disconnect(): " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Closes each client's stream and socket but neither removes entries nor lowers the count.
        /// The blocked Read in each client thread then fails, and that thread calls Disconnect,
        /// which waits for this lock and then removes the entry.
        /// </summary>
        public void CloseAllConnection()
        {
            lock(this)
            {
                try
                {
                    foreach (TCPServerClientThread itm in colTCPServerConnection)
                    {
                        itm.Close();					
                    }
                }

                catch (Exception ex)
                {
                    HandleException.Process("TCPServerBase.cs - CloseAllConnection(): Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Uses the app-root copy of the XML when it exists, otherwise the default under
        /// CommLayer.Path. If loading fails, the method returns before changing anything, so the
        /// server keeps running with its old settings.
        /// </summary>
        public void ResetTCPServerEngine()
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
                xmlDoc = new XmlDocument();	//for tcp server created
                xmlDoc.Load(strXMLFile);
            }
            catch(Exception e)
            {
                HandleException.Process("TCPServerBase.cs - SetListeningPort() : " + e.Message);				
                return;
            }

            
            XmlElement xmlRoot = xmlDoc.DocumentElement;	
            string strValue;
            int intListeningPort = 0;
            // Defaults apply only when the TCPListeningServer node is absent; port 0 lets the
            // operating system choose a free port.
            int intMaxClient = 5;
            int intMaxMessageLength = 1024;

            XmlNode xmlDocNode = xmlRoot.SelectSingleNode(".//TCPListeningServer");
            if (xmlDocNode != null)	//restore back
            {
                strValue = xmlDocNode.Attributes["name"].Value;
                // If the node is present, each child node and its value attribute must exist and
                // hold an integer, otherwise the exception reaches the caller.
                intListeningPort = Convert.ToInt32(xmlDocNode.SelectSingleNode(".//TCPListentingPortNo").Attributes["value"].Value);
                intMaxClient = Convert.ToInt32(xmlDocNode.SelectSingleNode(".//TCPServerMaxClient").Attributes["value"].Value);
                intMaxMessageLength = Convert.ToInt32(xmlDocNode.SelectSingleNode(".//TCPMaxMessageLength").Attributes["value"].Value);
            }       

            this.intListeningPort = intListeningPort;
            this.intMaxClient = intMaxClient;
            this.intMaxMessageLength = intMaxMessageLength;

            // Clearing isLoop, setting isExit and stopping the listener make the blocked
            // AcceptTcpClient throw, so ListenForClients breaks out and ends.
            isLoop = false;
            if (!isExit)
                isExit = true;
            tcpListener.Stop();
            // Blocks until ListenForClients sets isExit back to false or the listen thread has
            // ended. The listener is stopped again each pass in case it was restarted.
            while (isExit && listenThread.IsAlive)
            {
                tcpListener.Stop();
                Thread.Sleep(100);
            }
            // Runs after the wait, so that connections accepted before the stop are closed as
            // well.
            CloseAllConnection();
            // When DebugMode.Instance.isOffTCPUDP is set, the server stays stopped after the
            // reset; otherwise it restarts on the port just read, with the remembered connection
            // ID and packet file.
            if (!DebugMode.Instance.isOffTCPUDP)
            {
                this.StartTCPListening(strConnectionID, strPacketXML, intListeningPort);
            }
        }

        public TCPServerCollection colTCPServerConnection
        {
            get
            {
                return _TCPServerConnection;
            }
        }

        public int ListeningPortNo
        {
            get
            {	
                return this.intListeningPort;
            }

            // Writes to the app-root copy of the XML, creating the folder and copying the default
            // first if no copy exists. The listener keeps its bound port until a reset rereads the
            // file.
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
                            // A failure here is swallowed, so the File.Copy below raises the error
                            // to the caller instead.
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
                    // The copy keeps a read-only attribute from its source, which would make the
                    // Save at the end fail.
                    if ((attribute & FileAttributes.ReadOnly) == (FileAttributes.ReadOnly))
                    {
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    }
                }
                XmlDocument xmlDoc;
                try 
                {
                    xmlDoc = new XmlDocument();	//for tcp server created
                    xmlDoc.Load(strXMLFileName1);					
                }
                catch(Exception e)
                {
                    HandleException.Process("TCPServerBase.cs - SetListeningPort() : " + e.Message);				
                    return ;
                }
			
                XmlElement xmlRoot = xmlDoc.DocumentElement;
                XmlNode xmlDocNode = xmlRoot.SelectSingleNode(".//TCPListeningServer");
                if (xmlDocNode != null)
                {
                    // If the TCPListeningServer node is missing, the file is saved unchanged but
                    // the field is still updated.
                    xmlDocNode.SelectSingleNode(".//TCPListentingPortNo").Attributes["value"].Value = "" + value;
                }
                this.intListeningPort = value;	
                xmlDoc.Save(strXMLFileName1);
				
            }
        }
        public int MaxClientNo
        {
            get
            {	
                return this.intMaxClient;
            }

            // Same pattern as ListeningPortNo, but for TCPServerMaxClient; the field change takes
            // effect on the listen loop's next pass, without a reset.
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
                    xmlDoc = new XmlDocument();	//for tcp server created
                    xmlDoc.Load(strXMLFileName1);					
                }
                catch(Exception e)
                {
                    HandleException.Process("TCPServerBase.cs - SetListeningPort() : " + e.Message);				
                    return ;
                }
			
                XmlElement xmlRoot = xmlDoc.DocumentElement;
                XmlNode xmlDocNode = xmlRoot.SelectSingleNode(".//TCPListeningServer");
                if (xmlDocNode != null)
                {
                    xmlDocNode.SelectSingleNode(".//TCPServerMaxClient").Attributes["value"].Value = "" + value;
                }
                this.intMaxClient = value;	
                xmlDoc.Save(strXMLFileName1);
				
            }
        }

        public ProtocolBuffer Buffer
        {
            get { return _Buffer; }
            set { _Buffer = value; }
        }

        /// <summary>
        /// Send(int) and Receive(int) return false for any timeout.
        /// </summary>
        public bool Send(int dwTimeout)
        {
            bool returnValue = false;
            return returnValue;
        }

        public bool Receive(int dwTimeout)
        {
            bool returnValue = false;
            return returnValue;
        }
        /// <summary>
        /// Send data to client
        /// </summary>
        /// <param name="ConnectionID"></param>
        /// <param name="bytData"></param>
        /// <returns></returns>
        public bool Send(string ConnectionID, byte[] bytData)
        {
            // ConnectionID here must be a client's ConnectionName (remote endpoint text); an
            // unknown name gives false. A true result means the asynchronous write was started,
            // not that it finished.
            try
            {
                if (colTCPServerConnection[ConnectionID] != null)				
					return colTCPServerConnection[ConnectionID].SendData(bytData);
                else
                    return false;
            }
            catch(Exception ex)
            {				
                HandleException.Process("TCPServerBase.cs - Send(): " + ConnectionID + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);				
                return false;
            }
        }

        /// <summary>
        /// Start server
        /// </summary>
        /// <param name="ConnectionID"></param>
        /// <param name="XMLPacketFile"></param>
        /// <param name="ListeningPortNo"></param>
        public void StartTCPListening(string ConnectionID, string XMLPacketFile, int ListeningPortNo)
        {
            // Stored so that ResetTCPServerEngine can restart with them.
            strConnectionID = ConnectionID;
            strPacketXML = XMLPacketFile;
			
            // Binds to every local IPv4 address; the listener itself is started inside
            // ListenForClients.
            tcpListener = new TcpListener(System.Net.IPAddress.Any,ListeningPortNo);
            listenThread = new Thread(new ThreadStart(this.ListenForClients));
            // Must be cleared before the thread starts, or its outer loop would not run.
            isExit = false;
            isLoop = true;
            listenThread.Start(); 
        }

        /// <summary>
        /// While below the limit, each pass restarts the listener and blocks in AcceptTcpClient.
        /// For example, with a limit of 5 and 4 clients connected, one accept stops the listener (4
        /// + 1 &gt;= 5) and the count becomes 5. Later passes then only sleep until Disconnect
        /// drops the count to 4.
        /// </summary>
        private void ListenForClients()
        {
            while (!isExit)
            {
                while (isLoop)
                {		
                    if (intCurrentlyConnectedClient < intMaxClient)			
                    {
                        tcpListener.Start();					
                        TcpClient client = new TcpClient();	
                        try
                        {
                            client = tcpListener.AcceptTcpClient();
                            // The listener is stopped only when this accept reaches the limit and
                            // is started again on a later pass once a slot is free.
                            if (intCurrentlyConnectedClient + 1 >= intMaxClient)
                                tcpListener.Stop();
                        }
                        catch (Exception ex)
                        {
                            // Leaves the inner loop. After a reset, isExit is true and the thread
                            // ends; otherwise the outer loop re-enters the inner loop while isLoop
                            // stays set.
                            break;
                        }
                        // Shares the lock with Disconnect, so the count and the collection change
                        // together.
                        lock (this)
                        {
                            try
                            {
                                intCurrentlyConnectedClient += 1; // increase the client connected 
                                intConnectionClient += 1;
                                string strRemoteIP =
                                    System.Net.IPAddress.Parse(
                                    ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Address.ToString()) + "";
                                string strRemoteEndPoint = ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).ToString();
                                string strLocalEndPoint = ((System.Net.IPEndPoint)client.Client.LocalEndPoint).ToString();

                                TCPServerClientThread onethread = new TCPServerClientThread();
                                onethread.ConnectionNo = intConnectionClient;
                                // The remote "address:port" text, unique per live connection,
                                // becomes the key for Send, Disconnect and the collection lookups.
                                onethread.ConnectionName = strRemoteEndPoint + "";

                                // Added before its thread starts, so a Disconnect raised at once
                                // by that thread can find it.
                                colTCPServerConnection.Add(onethread);
                                onethread.StartTCPServerReceivingThread(this, client,
                                    strConnectionID, strPacketXML);

                            }
                            catch (Exception ex)
                            {
                                HandleException.Process("TCPServerBase.cs - ListenForClients(): " + strConnectionID + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
                                break;
                            }
                        }
                    }
                    // Applies after every pass, including after a successful accept, so at most
                    // one client is accepted every 500 ms.
                    System.Threading.Thread.Sleep(500);
                }
            }
            // Tells the reset's wait loop that this thread has finished.
            isExit = false;
        }
    }
}
