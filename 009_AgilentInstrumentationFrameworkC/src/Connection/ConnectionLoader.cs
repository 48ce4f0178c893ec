/*
 * Reads Connection.xml into one static ConnectionCollection, then starts or stops the receiver of
 * every loaded connection. LoadConnection must run before StartAllConnection for there to be
 * anything to start. Calling it again appends entries rather than replacing them.
 */
using System;
using System.Xml;
using Agilent.Instrumentation.Framework.Core.Exceptions;
namespace Agilent.Instrumentation.Framework.Comm.Connection
{
	public class ConnectionLoader
	{
		#region Static Field
		private static ConnectionCollection _Connection = new ConnectionCollection();
		#endregion
		#region Static Property
		public static ConnectionCollection Connection
		{
			get
			{
				return _Connection;
			}
		}
		#endregion
		#region Static Method
		public static void LoadConnection(string ConnectionXml)
		{
			XmlDocument doc;
			try
			{
				doc = new XmlDocument();
				doc.Load(ConnectionXml);
			}
			catch (Exception e)
			{
				 // A file that cannot be loaded or parsed is reported and leaves the collection
				 // unchanged.
				 HandleException.Process("ConnectionLoader.cs - LoadConnection() : " + e.Message);
				 return;
			}

			XmlElement root;
			XmlNodeList nodes;

			root = doc.DocumentElement;
			// The // prefix matches Conn elements under a Connection element at any depth.
			nodes = root.SelectNodes("//Connection/Conn");

			foreach (XmlNode node in nodes)
			{
				string ConnectionID;
				string ProtocolType;
				string ProtocolXml;
				string PacketXml;
				ConnectionBase Connection;

				// All four attributes are required; a missing one throws here, outside the try
				// that guards only the file load.
				ConnectionID = node.Attributes["ID"].Value;
				ProtocolType = node.Attributes["Protocol"].Value;
				ProtocolXml = node.Attributes["ProtocolXml"].Value;
				PacketXml = node.Attributes["PacketXml"].Value;

				Connection = new ConnectionBase(ConnectionID, ProtocolType, ProtocolXml, PacketXml);
				ConnectionLoader.Connection.Add(Connection);
			}
		}

		public static void StartAllConnection()
		{
			foreach (ConnectionBase Connection in ConnectionLoader.Connection)
			{
				// Every receiver is started with the same fixed argument, 258.
				Connection.Protocol.Receiver.StartReceive(258);
			}
		}

		public static void StopAllConnection()
		{
			foreach (ConnectionBase Connection in ConnectionLoader.Connection)
			{
				Connection.Protocol.Receiver.StopReceive();
			}
		}
		#endregion
	}
}
