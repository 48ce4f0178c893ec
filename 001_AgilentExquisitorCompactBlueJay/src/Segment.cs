/*
 * A list of plateaus with a requested cycle count; the list is null until assigned.
 */
using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Segment
    {
        public List<Plateau> ProtocolPlateau { get; set; }

        public int RequestedCycleCount { get; set; }
        
    }
}
