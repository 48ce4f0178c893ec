/*
 * Whole thermal profile as a segment list, null until assigned.
 */
using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class ThermalCyclerProfileSetup
    {
        public List<Segment> ProtocolSegment { get; set; }
        
    }
}
