/*
 * Builds a ProtocolBase for one connection from a protocol XML file chosen by protocol type.
 * CreateProtocol first stores the packet XML in a static field, then dispatches to a per-type
 * builder. Each builder creates a ProtocolBase whose receiver handle carries the connection ID and
 * that packet XML. It then loads the XML with external resolution off and turns named nodes into
 * handler objects from the queue, TCP, UDP and CAN layers. A failed load is reported through
 * HandleException.Process and yields null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net.Sockets;
using Agilent.Instrumentation.Framework.Comm.TCPServer;
using Agilent.Instrumentation.Framework.Comm.MsgQueue;
using Agilent.Instrumentation.Framework.Comm.UDPServer;
using Agilent.Instrumentation.Framework.Comm.CANBus;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Comm.Protocol
{
	/// <summary>
	/// Loads the protocols for any given comm connection and 
	/// returns a configured ProtocolBase object instances. 
	/// </summary>
	internal class ProtocolLoader
	{
		/// <summary>
		/// Shared by all calls: overwritten at the start of each CreateProtocol call and read by
		/// every builder when it constructs its ProtocolBase.
		/// </summary>
		private static string _PacketXml;
		public static ProtocolBase CreateProtocol(string ConnectionID, string ProtocolType, string ProtocolXml, string PacketXml)
		{
			_PacketXml = PacketXml;
			ProtocolBase Protocol = null;
			// Type names must match exactly and case-sensitively. For "TCPClient" or any other
			// string, Protocol stays null and null is returned.
			switch (ProtocolType)
			{
					case "MsgQueue":
					// The queue builder receives the full path with CommLayer.Path already
					// prefixed. The other builders receive only the folder-relative path and add a
					// root themselves.
					Protocol = CreateMsgQueueProtocol(ConnectionID,CommLayer.Path + CommSetting.CommFolder + ProtocolXml);
					break;

					case "TCPServer":
					Protocol = CreateTCPServerProcotol(ConnectionID,CommSetting.CommFolder + ProtocolXml);
					break;

					case "TCPClient":
					break;

					case "UDPServer":
					Protocol = CreateUDPServerProcotol(ConnectionID,CommSetting.CommFolder + ProtocolXml);
					break;

					case "CANBus":
					Protocol = CreateCANBusProtocol(ConnectionID,CommSetting.CommFolder + ProtocolXml);
					break;

			}
			// Needs a receiver handler; a loader that found no server node leaves it null and this
			// step is then skipped.
			if (PacketXml == "" && Protocol != null && Protocol.Receiver.Handler != null)
			{
				//No packet, which means no uniqu message header
				((IProtocolBase)Protocol.Receiver.Handler).HasPacket = false;
			}
			// Null when the type is unmatched or the builder's XML failed to load. A returned
			// ProtocolBase can still hold null handlers when the expected nodes are absent.
			return Protocol;
		}

		/// <summary>
		/// Reads optional SendingQueue and ReceivingQueue elements, and each one present creates a
		/// queue handler on its side. The bool passed to the queue loader is true only for the
		/// receiving one. A missing element leaves that side's Handler null.
		/// </summary>
		private static ProtocolBase CreateMsgQueueProtocol(string ConnectionID, string MsgQueueProtocolXml)
		{
			ProtocolBase Protocol = new ProtocolBase(ConnectionID, _PacketXml);
			XmlDocument XmlDoc;
			try
			{
				XmlDoc = new XmlDocument();
				// With XmlResolver null, the load does not fetch external DTDs or entities the
				// file references.
				XmlDoc.XmlResolver = null;
				XmlDoc.Load(MsgQueueProtocolXml);
			}
			catch (Exception ex)
			{
				HandleException.Process("ProtocolLoader.cs - CreateMsgQueueProtocol() : " + ex.Message);
				return null;
			}
			XmlElement Root = XmlDoc.DocumentElement;
			string MsgQName;
			int MaxMessageLength,MaxMessages,Flags;
			// The ".//" query matches the first SendingQueue at any depth below the root, in
			// document order.
			XmlNode MsgQNode = Root.SelectSingleNode(".//SendingQueue");
			if (MsgQNode != null)
			{
				MsgQName = MsgQNode.Attributes["name"].Value;
				// The child elements and attributes must exist and hold decimal integers. A
				// missing node throws NullReferenceException and bad text throws FormatException;
				// neither is caught here, unlike the load failure above.
				MaxMessageLength = Convert.ToInt32(MsgQNode.SelectSingleNode(".//MaxMessageLength").Attributes["value"].Value);
				MaxMessages = Convert.ToInt32(MsgQNode.SelectSingleNode(".//MaxMessages").Attributes["value"].Value);
				Flags = Convert.ToInt32(MsgQNode.SelectSingleNode(".//Flags").Attributes["value"].Value);
				// The integer is cast to MsgQueueFlags without checking that it names a defined
				// member.
				Protocol.Sender.Handler = MsgQueueLoader.CreateMsgQHandler(MsgQName, false, MaxMessageLength, MaxMessages, (MsgQueueFlags)Flags);
			}
			MsgQNode = Root.SelectSingleNode(".//ReceivingQueue");
			if (MsgQNode != null)
			{
				MsgQName = MsgQNode.Attributes["name"].Value;
				MaxMessageLength = Convert.ToInt32(MsgQNode.SelectSingleNode(".//MaxMessageLength").Attributes["value"].Value);
				MaxMessages = Convert.ToInt32(MsgQNode.SelectSingleNode(".//MaxMessages").Attributes["value"].Value);
				Flags = Convert.ToInt32(MsgQNode.SelectSingleNode(".//Flags").Attributes["value"].Value);
				Protocol.Receiver.Handler = MsgQueueLoader.CreateMsgQHandler(MsgQName, true, MaxMessageLength, MaxMessages, (MsgQueueFlags)Flags);
			}
			return Protocol;
		}

		/// <summary>
		/// Prefers an application-level copy of the file. For relative path P, the builder loads
		/// AppSetting.AppRootFolder + P if it exists, otherwise CommLayer.Path + P.
		/// </summary>
		private static ProtocolBase CreateTCPServerProcotol(string ConnectionID, string TCPServerProcotolXML)
		{
			string CommLayerProtocol = CommLayer.Path + TCPServerProcotolXML;
			string AppLayerProtocol = AppSetting.AppRootFolder + TCPServerProcotolXML;
			ProtocolBase Protocol = new ProtocolBase(ConnectionID, _PacketXml);
			XmlDocument XmlDoc;
			if (System.IO.File.Exists(AppLayerProtocol) == false)
			{
				try
				{
					XmlDoc = new XmlDocument();
					XmlDoc.XmlResolver = null;
					XmlDoc.Load(CommLayerProtocol);
				}
				catch (Exception ex)
				{
					HandleException.Process("ProtocolLoader.cs - CreateTCPServerProtocol() : " + ex.Message);
					return null;
				}
			}
			else
			{
				try
				{
					XmlDoc = new XmlDocument();
					XmlDoc.XmlResolver = null;
					XmlDoc.Load(AppLayerProtocol);
				}
				catch(Exception ex)
				{
					HandleException.Process("ProtocolLoader.cs - CreateTCPServerProtocol() : " + ex.Message);
					return null;
				}
			}
			XmlElement Root = XmlDoc.DocumentElement;
			string TCPServerName;
			int TCPListenPortNo, TCPMaxClients, TCPMaxMessageLength; 
			XmlNode TCPNode = Root.SelectSingleNode(".//TCPListeningServer");
			if (TCPNode != null)
			{
				TCPServerName = TCPNode.Attributes["name"].Value;
				TCPListenPortNo = Convert.ToInt32(TCPNode.SelectSingleNode(".//TCPListentingPortNo").Attributes["value"].Value);
				TCPMaxClients = Convert.ToInt32(TCPNode.SelectSingleNode(".//TCPServerMaxClient").Attributes["value"].Value);
				TCPMaxMessageLength = Convert.ToInt32(TCPNode.SelectSingleNode(".//TCPMaxMessageLength").Attributes["value"].Value);
				// The relative path, not the resolved one, is passed to the TCP loader.
				Protocol.Receiver.Handler = TCPServerLoader.CreateTCPServerHandler(TCPServerName, TCPListenPortNo, TCPMaxClients, TCPMaxMessageLength, TCPServerProcotolXML);
				// One server object serves both sides. The sender handle was built for writing, so
				// its Buffer setter writes into this same server's buffer.
				Protocol.Sender.Handler = Protocol.Receiver.Handler;
			}
			return Protocol;
		}

		/// <summary>
		/// Uses the same app-folder-first lookup as the TCP builder. Only the server name and port
		/// are read, and one UDP server becomes both the sender and the receiver handler.
		/// </summary>
		private static ProtocolBase CreateUDPServerProcotol(string ConnectionID, string UDPServerProcotolXML)
		{
			string CommLayerProtocol = CommLayer.Path + UDPServerProcotolXML;
			string AppLayerProtocol = AppSetting.AppRootFolder + UDPServerProcotolXML;
			ProtocolBase Protocol = new ProtocolBase(ConnectionID, _PacketXml);
			XmlDocument XmlDoc;
			if (System.IO.File.Exists(AppLayerProtocol) == false)
			{
				try
				{
					XmlDoc = new XmlDocument();
					XmlDoc.XmlResolver = null;
					XmlDoc.Load(CommLayerProtocol);
				}
				catch (Exception ex)
				{
					HandleException.Process("ProtocolLoader.cs - CreateTCPServerProtocol() : " + ex.Message);
					return null;
				}
			}
			else
			{
				try
				{
					XmlDoc = new XmlDocument();
					XmlDoc.XmlResolver = null;
					XmlDoc.Load(AppLayerProtocol);
				}
				catch(Exception ex)
				{
					HandleException.Process("ProtocolLoader.cs - CreateTCPServerProtocol() : " + ex.Message);
					return null;
				}
			}
			XmlElement Root = XmlDoc.DocumentElement;
			string UDPServerName;
			int UDPListenPortNo; 
			XmlNode UDPNode = Root.SelectSingleNode(".//UDPListeningServer");
			if (UDPNode != null)
			{
				UDPServerName = UDPNode.Attributes["name"].Value;
				UDPListenPortNo = Convert.ToInt32(UDPNode.SelectSingleNode(".//UDPListentingPortNo").Attributes["value"].Value);
				Protocol.Receiver.Handler = UDPServerLoader.CreateUDPServer(UDPServerName,UDPListenPortNo,UDPServerProcotolXML);
				Protocol.Sender.Handler = Protocol.Receiver.Handler;
			}
			return Protocol;
		}

		/// <summary>
		/// Loads only the comm-layer copy, with no app-folder lookup. Each setting starts at a
		/// default (false, null or empty) and is replaced only when its element exists. CANBase
		/// becomes the receiver handler only, so Sender keeps a null handler.
		/// </summary>
		private static ProtocolBase CreateCANBusProtocol(string ConnectionID, string CANBusProtocolXML)
		{
			string CommLayerProtocol = CommLayer.Path + CANBusProtocolXML;
			ProtocolBase Protocol = new ProtocolBase(ConnectionID, _PacketXml);
			XmlDocument XmlDoc = new XmlDocument();
			XmlDoc.XmlResolver = null;
			try
			{
				XmlDoc.Load(CommLayerProtocol);
			}
			catch(Exception ex)
			{
				HandleException.Process("ProtocolLoader.cs - CreateCANBusProcotol() : " + ex.Message);
				return null;
			}
			XmlElement Root = XmlDoc.DocumentElement;
			bool HostControl = false;
			bool FilterOn = false;
			bool AutoLogOn = false;
			bool SrcFilterOn = false;
			List<byte> FilterID = null;
			List<byte> SrcFilterID = null;
			CANQueue CANMsgQ = null;
			CANNode CANSrcNode = null;
			string BaudRate = string.Empty;

			XmlNode CANBusNode = Root.SelectSingleNode(".//CANNode");
			if (CANBusNode != null)
			{
				//Check for host control
				XmlNode HostControlNode = CANBusNode.SelectSingleNode(".//Setting");
				if (HostControlNode != null)
				{
					// Convert.ToBoolean on a string accepts only true or false, in any letter
					// case. Text such as "1" throws FormatException.
					HostControl = Convert.ToBoolean(HostControlNode.Attributes["Host"].Value);
				}

				//Check for filter ID setting
				XmlNode FilterIDNode = CANBusNode.SelectSingleNode(".//FilterAddressMode");
				if (FilterIDNode != null)
				{
					FilterOn = Convert.ToBoolean(FilterIDNode.Attributes["On"].Value);
					XmlNodeList FilterIDList = FilterIDNode.SelectNodes(".//FilterAddressList/FilterAddress");
					if (FilterIDList != null)
					{
						FilterID = new List<byte>();
						string strHex = string.Empty;
						foreach(XmlNode n in FilterIDList)
						{
							strHex = n.Attributes["value"].Value;
							// Parsed as hex: "1F" gives 31, and a value above FF throws
							// OverflowException.
							byte hex = Convert.ToByte(strHex,16);
							FilterID.Add(hex);
						}
					}
				}

				//Load Queue
				XmlNode MsgQNode = CANBusNode.SelectSingleNode(".//MsgQ");
				if (MsgQNode != null)
				{
					// The search starts from CANBusNode, not from the MsgQ node. So ReceivingQueue
					// is read only when a MsgQ element exists, but it may sit anywhere under
					// CANNode.
					XmlNode RecQueueNode = CANBusNode.SelectSingleNode(".//ReceivingQueue");
					if(RecQueueNode != null)
					{
						CANMsgQ = new CANQueue();
						CANMsgQ.Name = RecQueueNode.Attributes["name"].Value;
						CANMsgQ.MaxMessageLength = Convert.ToInt32(RecQueueNode.SelectSingleNode(".//MaxMessageLength").Attributes["value"].Value);
						CANMsgQ.MaxMessages = Convert.ToInt32(RecQueueNode.SelectSingleNode(".//MaxMessages").Attributes["value"].Value);
						// Unlike the queue builder's integer cast, Enum.Parse accepts a member
						// name or a numeric string. The false argument makes name matching
						// case-sensitive, and an unknown name throws ArgumentException.
						CANMsgQ.Flags = (MsgQueueFlags) Enum.Parse(typeof(MsgQueueFlags), RecQueueNode.SelectSingleNode(".//Flags").Attributes["value"].Value, false);
					}
				}

				//Load Source Node
				XmlNode SrcNode = CANBusNode.SelectSingleNode(".//SrcNode");
				if (SrcNode != null)
				{
					CANSrcNode = new CANNode();
					CANSrcNode.Name = SrcNode.Attributes["name"].Value;
					// Parsed as decimal, unlike the hex filter addresses: "31" gives 31, and
					// values over 255 throw OverflowException.
					CANSrcNode.ID = Convert.ToByte(SrcNode.Attributes["ID"].Value);
				}

				//Load Baud Rate setting
				XmlNode BaudRateNode = CANBusNode.SelectSingleNode(".//BaudRate");
				if (BaudRateNode != null)
				{
					// Kept as the name attribute's text, with no conversion.
					BaudRate = BaudRateNode.Attributes["name"].Value;
				}
					
				//Check for Raw Data log setting
				XmlNode RawDataLogNode = CANBusNode.SelectSingleNode(".//CANRawLog");
				if (RawDataLogNode != null)
				{
					AutoLogOn = Convert.ToBoolean(RawDataLogNode.Attributes["On"].Value);
				}

				//Check for Filter Source On Raw Data Log
				XmlNode SrcFilterNode = CANBusNode.SelectSingleNode(".//FilterSourceOnRawDataLog");
				if (SrcFilterNode != null)
				{
					SrcFilterOn = Convert.ToBoolean(SrcFilterNode.Attributes["On"].Value);
					XmlNodeList SrcFilterList = SrcFilterNode.SelectNodes(".//FilterSourceAddressList/FilterAddress");
					if (SrcFilterList != null)
					{
						SrcFilterID = new List<byte>();
						string strHex = string.Empty;
						foreach (XmlNode n in SrcFilterList)
						{
							strHex = n.Attributes["value"].Value;
							byte hex = Convert.ToByte(strHex,16);
							SrcFilterID.Add(hex);
						}
					}
				}

				// Settings whose elements were absent reach CANBase as their defaults: false
				// flags, null lists, a null queue and source node, and an empty baud rate.
				Protocol.Receiver.Handler = new CANBase(HostControl, CANMsgQ, CANSrcNode, BaudRate, FilterOn, FilterID, AutoLogOn, SrcFilterOn, SrcFilterID);
					
			}
			// Without a CANNode element, the returned protocol has no handler on either side.
			return Protocol;
		}
	}
}
