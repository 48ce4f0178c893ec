/*
 * Factory that builds a MsgQueueBase, whose constructor creates the native queue, and returns it
 * unchanged.
 */
namespace Agilent.Instrumentation.Framework.Comm.MsgQueue
{
    class MsgQueueLoader
    {
        public static MsgQueueBase CreateMsgQHandler(string queueName, bool forReading, int maxMessageLength, int maxMessages, MsgQueueFlags flags)
        {
            MsgQueueBase ptrMsgQ;
            ptrMsgQ = new MsgQueueBase(queueName, forReading, maxMessageLength, maxMessages, flags);
            return ptrMsgQ;
        }
    }
}
