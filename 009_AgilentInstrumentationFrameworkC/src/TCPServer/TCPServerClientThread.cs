/*
 * Serves one accepted TCP connection for TCPServerBase. Starting it builds the receive events,
 * fires ConnectionStateChanged with 0x01, sets socket options and launches a thread that reads the
 * stream and fires one event per read. When a read returns nothing or fails, the thread asks the
 * owning server to Disconnect it. That call clears RunFlag, so the loop and SendData stop, and
 * then DisposeThread releases the socket. Sends are asynchronous BeginWrite calls completed in
 * OnEndWriteCallBack. ConnectionName must be set before the start, because both the event key and
 * the event data use it.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Agilent.Instrumentation.Framework.Comm.PacketField;
using Agilent.Instrumentation.Framework.Comm.Protocol;
using Agilent.Instrumentation.Framework.Comm.ReceiveEvent;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using System.Threading;

namespace Agilent.Instrumentation.Framework.Comm.TCPServer
{
	/// <summary>
	/// This is the class for the TCP Client.
	/// The function of this class is to listen from a TCP client.
	/// </summary>
	public class TCPServerClientThread
	{
		//variables
		private TcpClient tcpClient = null;
		private string m_string = "";
		private string strConnectionName;
		private int intConnectionNumber;
		/// <summary>
		/// Shared with the owner: Disconnect clears it to stop reading and sending.
		/// </summary>
		private bool blnRun = true;
		private NetworkStream clientStream;
        private bool endWriteFlag = true;
		private string strConnectionID;
	    /// <summary>
	    /// Owner that supplies HasPacket and receives the Disconnect calls.
	    /// </summary>
	    private TCPServerBase _tcpServerBase;
        /// <summary>
        /// Loaded only when the owner has HasPacket set; it maps received bytes to an event key.
        /// </summary>
        private PacketFieldLoader _Packet;

        private ReceiveEventCollection ReceiveEventList;

		public TCPServerClientThread()
		{
		}

		#region properties
		public bool RunFlag
		{
			get
			{
				return blnRun;
			}
			set
			{
				blnRun = value;
			}
		}
		public int ConnectionNo
		{
			get
			{
				return this.intConnectionNumber;
			}
			set
			{
				this.intConnectionNumber = value;
			}
		}
		public string ConnectionName
		{
			get
			{
				return this.strConnectionName;
			}
			set
			{
				this.strConnectionName = value;
			}
		}
		#endregion

        /// <summary>
        /// Fires a one-byte buffer holding the status, with ConnectionName in Extra and, when
        /// given, the error text in Extra2.
        /// </summary>
        public void SendConnectionChangedEvent(byte status, string strException) // add for Disconnect Function
        {
            //if connection is changed/break
            ProtocolBuffer Buffer = new ProtocolBuffer(new byte[] { status });
            Buffer.Extra = ConnectionName + "";
            if (strException != null )
                Buffer.Extra2 = strException + "";
            ReceiveEventList["ConnectionStateChanged"].FireEvent(Buffer);
        }
		/// <summary>
		/// Start Connection for Client
		/// </summary>
		public void StartTCPServerReceivingThread(TCPServerBase baseServer, TcpClient myClient, string ConnectionID, string strXMLPacketFile)
		{
            strConnectionID = ConnectionID;
			this._tcpServerBase = baseServer;
            // With packets, events are keyed by the packet's MessageID field, which the read loop
            // reads from each packet. Without them, events are keyed by ConnectionName.
            if(_tcpServerBase.HasPacket)
            {
                // Always loads the packet file from the default folder under CommLayer.Path, not
                // from the app-root copy.
                this._Packet = new PacketFieldLoader(CommLayer.Path + CommSetting.CommFolder + strXMLPacketFile);
                this.ReceiveEventList = ReceiveEventLoader.CreateReceiveEventList(_Packet.PacketField[FieldType.MessageID], ConnectionID, this);
            }
            else
            {
                this.ReceiveEventList = ReceiveEventLoader.CreateReceiveEventList(this.ConnectionName, ConnectionID, this);
            }

            // Fires before tcpClient and clientStream are set, so a handler that calls SendData
            // here gets false.
            SendConnectionChangedEvent(0x01, null); //if connection is changed/break

			tcpClient = myClient;

			//set Link option
			LingerOption lingerOption = new LingerOption(false, 10);

			int iReceiveTimeout = tcpClient.ReceiveTimeout;
			int iReceiveBufferSize = tcpClient.ReceiveBufferSize;
			int iSendTimeout = tcpClient.SendTimeout;
			
			// Disables Nagle's algorithm, so small writes are sent without waiting to be combined.
			tcpClient.NoDelay = true;
			// Linger is disabled, so closing returns at once and the 10-second value has no
			// effect.
			tcpClient.LingerState = lingerOption;
			clientStream = tcpClient.GetStream();
			
			// A foreground thread, which ends only when its read loop returns.
			Thread newConnection = new Thread(new ThreadStart(ThreadListening));
			newConnection.Start();
		}
		/// <summary>
		/// Close connection
		/// </summary>
		public void Close()
		{
            // Closes but keeps the references and RunFlag. The blocked read then fails, and the
            // read loop reports the error through Disconnect.
            try
            {
                clientStream.Close();
            }
            catch (Exception ex)
            {
                HandleException.Process("TCPServerCLientThread.cs - Close(): " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }
            try
            {
                tcpClient.Close();
            }
            catch (Exception ex)
            {
                HandleException.Process("TCPServerCLientThread.cs - Close(): " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }
		}
		/// <summary>
        /// Object clean up 
        /// </summary>
		public void DisposeThread()
		{
            // After both references are set to null, SendData returns false and OnEndWriteCallBack
            // skips EndWrite.
            try
            {
                clientStream.Close();
            }
            catch (Exception ex)
            {
                HandleException.Process("TCPServerCLientThread.cs - DisposeThread(): " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }
            clientStream = null;
            try
            {
                tcpClient.Close();
            }
            catch (Exception ex)
            {
                HandleException.Process("TCPServerCLientThread.cs - DisposeThread(): " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }

            tcpClient = null;     
		}
        /// <summary>
        /// Locking on the stream stops two callers from starting writes at the same moment. The
        /// method returns false when the connection is disposed, not writable or stopped, or when
        /// BeginWrite throws.
        /// </summary>
        public bool SendData(byte[] bytData)
        {
            try
            {
                if (clientStream != null && tcpClient != null)
                {
                    lock (clientStream)
                    {
                        if (clientStream.CanWrite)
                        {
                            if (blnRun == true)
                            {
                                clientStream.BeginWrite(bytData, 0, bytData.Length, new AsyncCallback(OnEndWriteCallBack), clientStream);
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                HandleException.Process("TCPServerClientThread.cs - SendData() : " + this.ConnectionName + ", StackTrace: " + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// EndWrite is called only while the connection is still open and RunFlag is set. Only IO,
        /// null-argument and disposed errors are caught and logged.
        /// </summary>
        public void OnEndWriteCallBack(IAsyncResult ar)
        {
            try
            {
                if (clientStream != null && tcpClient != null && ar != null && blnRun == true)
                {
                    NetworkStream clientStream = (NetworkStream)ar.AsyncState;
                    if (clientStream != null && blnRun == true)
                    {
                        clientStream.EndWrite(ar);
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                HandleException.Process("TCPServerCLientThread.cs - OnEndWriteCallBack() - IOException: " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }
            catch (ArgumentNullException ex)
            {
                HandleException.Process("TCPServerCLientThread.cs - OnEndWriteCallBack() - ArgumentNullException: " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }
            catch(System.ObjectDisposedException ex)
            {
                HandleException.Process("TCPServerCLientThread.cs - OnEndWriteCallBack() - ObjectDisposedException: " + ConnectionName + "; Ex Message: " + ex.Message + "; Stack_Trace: " + ex.StackTrace);
            }
        }

		/// <summary>
		/// Receives data from the client until the connection ends
		/// </summary>
		private void ThreadListening()
		{									
			//variables			
			byte[] message = new byte[4096];
			// TCP keeps no message boundaries, so each read (up to 4096 bytes) can hold part of a
			// message or several messages, yet it still becomes exactly one event.
			int bytesRead;

            int intEventCount = 0;	
			#region thread
			while (blnRun)
			{
                ASCIIEncoding encoder = new ASCIIEncoding();
                bytesRead = 0;
				try
				{
					//blocks until a client sends a message
					bytesRead = clientStream.Read(message, 0, message.Length);	

					// Zero bytes means the peer closed the connection, which is reported with
					// status 0x00.
					if (bytesRead == 0)
					{	
						_tcpServerBase.Disconnect(ConnectionName,0x00);                      //if connection is changed/break							
						return;
					}
						try
						{
							// The bytes are copied out so that each event owns its data, since the
							// 4096-byte buffer is reused by the next read.
							byte[] data = new byte[bytesRead];
							Array.Copy(message,data,bytesRead);
							ProtocolBuffer Buffer = new ProtocolBuffer(data);					
							Buffer.Extra = ConnectionName + "";

							// The key is chosen per read: the packet MessageID from GetEnumID when
							// HasPacket is set, otherwise ConnectionName. An error here is
							// swallowed, so a bad chunk does not end the connection.
							ReceiveEventList[_tcpServerBase.HasPacket ? _Packet.GetEnumID(data) : ConnectionName].FireEvent(Buffer);
						}
						catch(Exception ex)
						{
							string strErr = ex.Message;
						}

				}
				catch(System.IO.IOException Ex1)
				{
					// Status 0x04 with the error text; a stream closed by Close or
					// CloseAllConnection usually ends up here or in the 0x03 branch below.
					_tcpServerBase.Disconnect(ConnectionName,0x04,Ex1.Message);
					return;
				}
				catch(Exception Ex)
				{
                    _tcpServerBase.Disconnect(ConnectionName, 0x03, Ex.Message);     //if connection is changed/break
					return;						
				}						
			}
			
			#endregion thread
		} 
	}
}
