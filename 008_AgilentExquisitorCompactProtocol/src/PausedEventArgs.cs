/*
 * Event data for a pause: the protocol area and a message text. Both are set by the constructor
 * and cannot be set from outside.
 */
using System;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
    public class PausedEventArgs:EventArgs
    {
        public PausedEventArgs(ProtocolArea area, String message)
        {
            Area = area;
            Message = message;
        }

        public ProtocolArea Area { get; private set; }
        public String Message { get; private set; }

    }
}
