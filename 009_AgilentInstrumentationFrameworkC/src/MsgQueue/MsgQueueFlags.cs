/*
 * Message-queue option bits and wait constants kept in one [Flags] enum; INFINITE is -1 and
 * WAIT_OBJECT_0 is 0.
 */
using System;

namespace Agilent.Instrumentation.Framework.Comm.MsgQueue
{
    [Flags]
    public enum MsgQueueFlags
    {
        MSGQUEUE_NOPRECOMMIT = 0x00000001,
        MSGQUEUE_ALLOW_BROKEN = 0x00000002,
        MSGQUEUE_MSGALERT = 0x00000001,
        INFINITE = -1,
        WAIT_TIMEOUT = 258,
        WAIT_OBJECT_0 = 0,
    }
}
