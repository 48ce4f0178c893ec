/*
 * Builds a ReceiveEventCollection for one connection and publisher. Each overload adds a receive
 * event per ID and then the connection-state event, and each add registers with the event broker
 * at once. The overloads differ only in where the IDs come from: a single string, a MessageID
 * field's enum values, or a list.
 */
using System.Collections.Generic;
using Agilent.Instrumentation.Framework.Comm.PacketField;


namespace Agilent.Instrumentation.Framework.Comm.ReceiveEvent
{
	/// <summary>
	/// Loads and returns the ExtendedEvent style events for 
    /// registering receive and connection events.
	/// </summary>
	internal class ReceiveEventLoader
	{
		public static ReceiveEventCollection CreateReceiveEventList(string ID, string ConnectionID, object Publisher)
		{
			ReceiveEventCollection EventList = new ReceiveEventCollection(ConnectionID, Publisher);
			EventList.Add(ID);
			EventList.AddConnectionState();
			return EventList;
		}
		public static ReceiveEventCollection CreateReceiveEventList(PacketFieldBase MessageIDField, string ConnectionID, object Publisher ) 
		{
		   ReceiveEventCollection EventList = new ReceiveEventCollection(ConnectionID, Publisher);
		   string ID;
			// The field must be a MessageID, or the cast throws InvalidCastException. Duplicate
			// values make Add throw, because the collection's dictionary rejects repeated keys.
			foreach (string MultiID in ((PacketField.PacketFieldType.MessageID)MessageIDField).EnumList.Values)
			{
				ID = MultiID;
			   EventList.Add(ID);
			}
			EventList.AddConnectionState();
			return EventList;
		}

		public static ReceiveEventCollection CreateReceiveEventList(List<string> IDList, string ConnectionID, object Publisher)
		{
			ReceiveEventCollection EventList = new ReceiveEventCollection(ConnectionID, Publisher);
			string ID;
			foreach (string v in IDList)
			{
				ID = v.ToString();
				EventList.Add(ID);
			}
			EventList.AddConnectionState();
			return EventList;
		}
	}
}
