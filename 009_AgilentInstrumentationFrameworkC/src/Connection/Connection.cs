/*
 * Pairs a connection ID with the protocol object built for it, and keeps these pairs in a
 * list-backed collection indexed by position or by ID. ConnectionLoader fills one such collection
 * from XML.
 */
using System;
using System.Collections;

using Agilent.Instrumentation.Framework.Comm.Protocol;

namespace Agilent.Instrumentation.Framework.Comm.Connection
{
	#region Class ConnectionBase
	public class ConnectionBase
	{
		#region Field
		private string _ConnectionID;
		private string _ProtocolType;
		private ProtocolBase _Protocol;
		#endregion

		#region Property
		public string ConnectionID
		{
			get
			{
				return this._ConnectionID;
			}
		}
		public string ProtocolType
		{
			get
			{
				return this._ProtocolType;
			}
		}
		public ProtocolBase Protocol
		{
			get
			{
				return this._Protocol;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// The protocol is created here, at construction, through ProtocolLoader, not on first use.
		/// </summary>
		public ConnectionBase(string ConnectionID, string ProtocolType, string ProtocolXml, string PacketXml)
		{
			this._ConnectionID = ConnectionID;
			this._ProtocolType = ProtocolType;
			this._Protocol = ProtocolLoader.CreateProtocol(ConnectionID, ProtocolType, ProtocolXml, PacketXml);
		}
		#endregion
	}
	#endregion

	#region Class ConnectionCollection
	public class ConnectionCollection : CollectionBase
	{
		#region Public Method
		/// <summary>
		/// There is no duplicate check, so two entries with the same ID can coexist, and the string
		/// indexer then returns the earlier one.
		/// </summary>
		public int Add(ConnectionBase Connection)
		{
			return this.InnerList.Add(Connection);
		}
		#endregion

		#region Property
		public ConnectionBase this[int Index]
		{
			get
			{
				// An out-of-range index yields null instead of an exception.
				try
				{                    
					return (ConnectionBase)this.List[Index];
				}
				catch (Exception)
				{                    
					return null;					
				}
			}
		}

		public ConnectionBase this[string ConnectionID]
		{
			get
			{
				// A linear scan using ordinal string equality; it returns null when no ID matches.
				foreach (ConnectionBase Connection in this.List)
				{
					if (Connection.ConnectionID == ConnectionID)
						return Connection;
				}

				return null;
			}
		}
		#endregion
	}
	#endregion
}
