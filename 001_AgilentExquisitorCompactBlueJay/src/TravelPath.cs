/*
 * Holds travel-path settings. XmlSerializer runs the constructor before reading, so missing
 * elements keep Enabled true, Y1OffsetInMM 25 and Y2OffsetInMM 6, while Y1 and Y2 default to 0.
 * TeachingMode is never stored in XML.
 */
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Travel path settings
    /// </summary>
    public class TravelPath
    {
        public TravelPath()
        {
            Y1OffsetInMM = 25;
            Y2OffsetInMM = 6;
            Enabled = true;
        }

        /// <summary>
        /// Enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Teaching mode
        /// </summary>
        [XmlIgnore]
        public bool TeachingMode { get; set; }

        public int Y1 { get; set; }

        public int Y2 { get; set; }

        public int Y1OffsetInMM { get; set; }

        public int Y2OffsetInMM { get; set; }
    }
}
