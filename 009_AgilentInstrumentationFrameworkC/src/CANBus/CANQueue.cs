/*
 * Carries the message-queue settings (name, maximum message length, maximum message count and
 * flags) that CANBase.StartCANBus hands to MsgQueueLoader when it builds its receive handler.
 */
using System;
using Agilent.Instrumentation.Framework.Comm.MsgQueue;

namespace Agilent.Instrumentation.Framework.Comm.CANBus
{
    public class CANQueue
    {
        public string Name { get; set; }
        public int MaxMessageLength { get; set; }
        public int MaxMessages { get; set; }
        public MsgQueueFlags Flags { get; set; }

        public CANQueue()
        {

        }

        public CANQueue(string name, int maxmsglength, int maxmsg, MsgQueueFlags flag, bool ReadOnly, string PacketXml)
        {
            this.Name = name;
            this.MaxMessageLength = maxmsglength;
            this.MaxMessages = maxmsg;
            this.Flags = flag;
        }
    }
}
