using System;

namespace Agilent.Instrumentation.Framework.Core.Internals.DeviceNotification
{
    /// <summary>
    /// One device notification read from a notification queue: the device class, whether the
    /// device arrived or left, and its name (for example "DSK3:" or a mount folder). Each read
    /// gives a new object, so two notifications are never the same key.
    /// </summary>
    public class DEVDETAIL
    {
        public Guid guidDevClass;
        public uint dwReserved;
        public bool fAttached;
        public int cbName;
        public string szName;
    }
}
