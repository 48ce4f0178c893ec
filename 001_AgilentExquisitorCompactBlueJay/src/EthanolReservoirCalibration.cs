/*
 * Holds the ethanol reservoir's open and close lid positions; Calibration marks its instance
 * XmlIgnore.
 */
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class EthanolReservoirCalibration
    {
        public EthanolReservoirCalibration()
        {

        }


        public int OpenLidPosition { get; set; }

        public int CloseLidPosition { get; set; }
    }
}
