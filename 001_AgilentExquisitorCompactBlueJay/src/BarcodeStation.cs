using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Entry Station is used for Manifold Barcode.
    /// NE Station is used for Labware Barcode, and it can support a maximum of 4 barcode labware list.
    /// BarcodeStation holds barcode location and the respective labware ID.
    /// Example: Barcode Station NE will hold LabwareID 1,2,3,4 for a maximum of 4 barcode location
    /// </summary>
    public class BarcodeStation
    {
        /// <summary>
        /// Barcode Station 
        /// </summary>
        [XmlAttribute]
        public BarcodeStationEnum Location { get; set; }
        /// <summary>
        /// Labware ID
        /// </summary>
        [XmlAttribute]
        public int LabwareID { get; set; }
        /// <summary>
        /// Labware Row on which barcode will be scanned.
        /// </summary>
        [XmlAttribute]
        public string Row { get; set; }
        /// <summary>
        /// Labware Column on which barcode will be scanned
        /// </summary>
        [XmlAttribute]
        public int Column { get; set; }
        /// <summary>
        /// Labware BarcodeX will be used for Wedge Motor accuracy
        /// </summary>
        [XmlAttribute]
        public double BarcodeX { get; set; }
        /// <summary>
        /// Labware Barcode Y will be used for Wedge Motor accuracy.
        /// </summary>
        [XmlAttribute]
        public double BarcodeY { get; set; }
        /// <summary>
        /// Labware Barcode Z will be used for Wedge Motor accuracy.
        /// </summary>
        [XmlAttribute]
        public double BarcodeZ { get; set; }
        /// <summary>
        /// Labware retry BarcodeX will be used for Wedge Motor accuracy
        /// </summary>
        [XmlAttribute]
        public double RetryBarcodeX { get; set; }
        /// <summary>
        /// Labware retry Barcode Y will be used for Wedge Motor accuracy.
        /// </summary>
        [XmlAttribute]
        public double RetryBarcodeY { get; set; }
        /// <summary>
        /// Labware retry Barcode Z will be used for Wedge Motor accuracy.
        /// </summary>
        [XmlAttribute]
        public double RetryBarcodeZ { get; set; }
        /// <summary>
        /// Indicate whether labware barcode is mandatory or not
        /// </summary>
        [XmlAttribute]
        public bool IsMandatory { get; set; }
        /// <summary>
        /// Indicate whether labware barcode allow retry motion or not
        /// </summary>
        [XmlAttribute]
        public bool AllowRetry { get; set; }

        /// <summary>
        /// Indicate whether labware barcode retry motion is at NE or NW
        /// </summary>
        [XmlAttribute]
        public BarcodeStationEnum RetryLocation { get; set; }

        /// <summary>
        /// Indicate whether labware barcode retry motion is at Y axis or Z axis
        /// </summary>
        [XmlAttribute]
        public bool IsRetryAtYAxis { get; set; }

        /// <summary>
        /// Indicate whether labware barcode retry motion start offset start value
        /// </summary>
        [XmlAttribute]
        public double RetryStartOffset { get; set; }

        /// <summary>
        /// Indicate whether labware barcode retry motion end offset value
        /// </summary>
        [XmlAttribute]
        public double RetryEndOffset { get; set; }

        /// <summary>
        /// Indicate whether labware barcode retry motion speed for scanning
        /// </summary>
        [XmlAttribute]
        public uint RetryScanMotorSpeed { get; set; }
    }
}
