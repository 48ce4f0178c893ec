using System;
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
	internal class ReceiveEventBase
	{
		/// <summary>
		/// Given to the broker by ref, so the broker supplies its subscribers.
		/// </summary>
		public event EventHandler Event;
		private string ConnectionID;
		private string EnumID;
		private object Publisher;

		public ReceiveEventBase(string ConnectionID, string EnumID, object Publisher)
		{
			this.ConnectionID = ConnectionID;
			this.EnumID = EnumID;
			this.Publisher = Publisher;
		}

		public void Register()
		{
			// Names have the form "<ConnectionID>.<EnumID>.Receive", for example
			// "Conn1.Status.Receive".
			string EventName = ConnectionID + "." + EnumID + ".Receive";
			CEventBroker.getInstance().AddPublication(EventName, Publisher, ref Event);
		}

		public void Unregister()
		{
			string EventName = ConnectionID + "." + EnumID + ".Receive";
			CEventBroker.getInstance().RemovePublication(EventName, Publisher, ref Event);
		}

		public void RegisterConnectionState()
		{
			string EventName = ConnectionID + ".ConnectionStateChanged";
			CEventBroker.getInstance().AddPublication(EventName, Publisher, ref Event);
		}

		public void UnregisterConnectionState()
		{
			string EventName = ConnectionID + ".ConnectionStateChanged";
			CEventBroker.getInstance().RemovePublication(EventName, Publisher, ref Event);
		}

		public void FireEvent(EventArgs Arguments)
		{
			// Does nothing if nothing has subscribed.
			EventHandler handler = this.Event;
			if (handler != null)
				handler(this.Publisher, Arguments);
		}
	}
}
