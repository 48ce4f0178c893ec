using System;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// Represents the cRSP list
    /// </summary>
    [Serializable()]
    public class LabwareMatrix
    {
        /// <summary>
        /// Every string field starts as an empty string rather than null, so XmlSerializer writes
        /// each attribute even when it was never set.
        /// </summary>
        public LabwareMatrix()
        {
            // Numeric fields start at zero; a zero ID, serial, part or lot number marks a record
            // that has not been filled in from a plate.
            this.ID = 0;
            this.Protocol = string.Empty;
            this.SampleSize = 0;
            this.SerialNumber = 0;
            this.PartNumber = 0;
            this.LotNumber = 0;
            this.Eval1 = string.Empty;
            this.Eval2 = string.Empty;
            this.Eval3 = string.Empty;
            this.Eval4 = string.Empty;
            this.Index = string.Empty;
            this.DesignID = 0;
            this.PCRCycle = 0;
            // PCRCycleOffset has no doc comment; it is an int attribute read and written with the
            // rest of the record.
            this.PCRCycleOffset = 0;
            this.IndexStrip = 0;
            this.ExpirationDate = string.Empty;
            this.Column = 0;
            this.Description = string.Empty;
        }

        /// <summary>
        /// Indicates the ID of the cRSP
        /// </summary>
        [XmlAttribute("ID")]
        public int ID { get; set; }

        /// <summary>
        /// Indicates the run protocol for the cRSP
        /// </summary>
        [XmlAttribute("Protocol")]
        public string Protocol { get; set; }

        /// <summary>
        /// Indicates the sample size for the cRSP
        /// </summary>
        [XmlAttribute("SampleSize")]
        public int SampleSize { get; set; }

        /// <summary>
        /// Indicates the serial number for the cRSP
        /// </summary>
        [XmlAttribute("SerialNumber")]
        public int SerialNumber { get; set; }

        /// <summary>
        /// Indicates the part number for the cRSP
        /// </summary>
        [XmlAttribute("PartNumber")]
        public int PartNumber { get; set; }

        /// <summary>
        /// Indicates the lot number for the lot
        /// </summary>
        [XmlAttribute("LotNumber")]
        public int LotNumber { get; set; }

        /// <summary>
        /// Indicates eval 1 for the cRSP
        /// </summary>
        [XmlAttribute("Eval1")]
        public string Eval1 { get; set; }

        /// <summary>
        /// Indicates eval 2 for the cRSP
        /// </summary>
        [XmlAttribute("Eval2")]
        public string Eval2 { get; set; }

        /// <summary>
        /// Indicates eval 3 for the cRSP
        /// </summary>
        [XmlAttribute("Eval3")]
        public string Eval3 { get; set; }

        /// <summary>
        /// Indicates eval 4 for the cRSP
        /// </summary>
        [XmlAttribute("Eval4")]
        public string Eval4 { get; set; }

        /// <summary>
        /// Indicates the design ID for the cRSP
        /// </summary>
        [XmlAttribute("DesignID")]
        public int DesignID { get; set; }

        /// <summary>
        /// Indicates the index for the cRSP
        /// </summary>
        [XmlAttribute("Index")]
        public string Index { get; set; }

        /// <summary>
        /// Indicates the PCR cycle for the cRSP
        /// </summary>
        [XmlAttribute("PCRCycle")]
        public int PCRCycle { get; set; }

        /// <summary>
        /// Indicates the Index strip for the Index
        /// </summary>
        [XmlAttribute("IndexStrip")]
        public int IndexStrip { get; set; }

        /// <summary>
        /// Indicates the Expiration date for the cRSP
        /// </summary>
        [XmlAttribute("ExpirationDate")]
        public string ExpirationDate { get; set; }

        /// <summary>
        /// Indicates the Column for the cRSP
        /// </summary>
        [XmlAttribute("Column")]
        public int Column { get; set; }

        /// <summary>
        /// The description of the run.
        /// </summary>
        [XmlAttribute("Description")]
        public string Description { get; set; }

        /// <summary>
        /// If true, turning off data save
        /// </summary>
        [XmlAttribute("SkipSaveRecord")]
        public bool SkipSaveRecord { get; set; }

        /// <summary>
        /// If true, the protocol will be checked to see if a capture size should be entered.
        /// </summary>
        [XmlAttribute("ShowCaptureSize")]
        public bool ShowCaptureSize { get; set; }

        /// <summary>
        /// Not set in the constructor, so it keeps the bool default of false, as SkipSaveRecord and
        /// ShowCaptureSize do.
        /// </summary>
        [XmlAttribute("IsCustomProbe")]
        public bool IsCustomProbe { get; set; }

        /// <summary>
        /// Serialized under its own attribute name, like the other cycle and plate fields of this
        /// record.
        /// </summary>
        [XmlAttribute("PCRCycleOffset")]
        public int PCRCycleOffset { get; set; }
    }
}
