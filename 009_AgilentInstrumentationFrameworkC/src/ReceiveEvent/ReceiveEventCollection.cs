using System.Collections.Generic;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Interfaces;

namespace Agilent.Instrumentation.Framework.Comm.ReceiveEvent
{
	/// <summary>
	/// Register receive event for understanding receiving information
	/// Event driven(Publish and subscription)
	/// Publish : set Receive event for IMM to understand that IMM 
	///          should present the message to UI about what have been received
	/// Subscribing : check if any packet formate has been received
	/// Handlers are added within IMM.
	/// This class publish the event.
	/// </summary>
	internal class ReceiveEventCollection
	{
		private Dictionary<string, ReceiveEventBase> Collection = new Dictionary<string, ReceiveEventBase>();
		private string _ConnectionID;
		private object _Publisher;

		public string ConnectionID
		{
			get
			{
				return _ConnectionID;
			}
			set
			{
				_ConnectionID = value;
			}
		}
		
		public object Publisher
		{
			get
			{
				return _Publisher;
			}
			set
			{
				_Publisher = value;
			}
		}

		public ReceiveEventCollection(string ConnectionID, object Publisher)
		{
			this.ConnectionID = ConnectionID;
			this.Publisher = Publisher;
		}

		/// <summary>
		/// Returns null for an unknown ID instead of throwing; Remove then fails on that null.
		/// </summary>
		public ReceiveEventBase this[string EnumID]
		{
			get
			{
				ReceiveEventBase EventObj;
				if (Collection.TryGetValue(EnumID,out EventObj))
				{
					return EventObj;
				}
				else return null;
			}
		}

		public void AddConnectionState()
		{
			ReceiveEventBase EventObj = new ReceiveEventBase(ConnectionID, "ConnectionStateChanged", Publisher);
			EventObj.RegisterConnectionState();
			// Throws ArgumentException if this is added twice, or if an enum ID equals
			// "ConnectionStateChanged".
			Collection.Add("ConnectionStateChanged", EventObj);
		}

		public void Add(string EnumID)
		{
			ReceiveEventBase EventObj = new ReceiveEventBase(ConnectionID, EnumID, Publisher);
			EventObj.Register();
			// Registration with the broker happens before the dictionary insert, so a duplicate ID
			// is registered and then throws here.
			Collection.Add(EnumID, EventObj);
		}

		public void Remove(string EnumID)
		{
			ReceiveEventBase EventObj = this[EnumID];
			if (EnumID == "ConnectionStateChanged")
				EventObj.UnregisterConnectionState();
			else
				EventObj.Unregister();
			Collection.Remove(EnumID);
		}

		public void RemoveAll()
		{
			foreach (string EnumID in new List<string>(Collection.Keys))
			{
				Remove(EnumID);
			}
		}
	}
}
