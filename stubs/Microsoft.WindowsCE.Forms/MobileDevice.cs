// Stand-in for Microsoft.WindowsCE.Forms.MobileDevice (.NET Compact Framework): the hibernate
// notification the OS sends when memory runs low.
using System;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Device-wide notifications. Off the device the OS sends no low-memory signal, so Hibernate
    /// is never raised here.
    /// </summary>
    public static class MobileDevice
    {
        /// <summary>
        /// Raised when the system asks applications to free memory.
        /// </summary>
        public static event EventHandler Hibernate;
    }
}
