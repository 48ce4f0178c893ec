/*
 * Defines the labware catalogue that XmlSerializer reads and writes: a Version attribute, a
 * LabwareInfo list of Labware entries, and a LabwareCompatible list that pairs deck IDs with
 * labware IDs. Each compatibility entry can carry lower and upper PlateTolerence limits. The
 * constructor creates both lists, so code can add to a fresh instance without null checks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Labware Dictionary class
    /// </summary>
    public class LabwareDictionary
    {
        public LabwareDictionary()
        {
            // Because the lists already exist, deserialization adds items into them, and a file
            // without these elements leaves them empty rather than null.
            LabwareInfo = new List<Labware>();
            LabwareCompatible = new List<LabwareCompatible>();
        }

        /// <summary>
        /// Labware List
        /// </summary>
        [XmlArray("LabwareInfo")]
        [XmlArrayItem("Labware")]
        public List<Labware> LabwareInfo
        {
            set;
            get;
        }

        /// <summary>
        /// Get the xml file version
        /// </summary>
        [XmlAttribute("Version")]
        public string Version
        {
            set;
            get;
        }

        /// <summary>
        /// With no XmlArray attributes, this list is written as a LabwareCompatible wrapper element
        /// holding one LabwareCompatible element per entry.
        /// </summary>
        public List<LabwareCompatible> LabwareCompatible { get; set; }
    }

    /// <summary>
    /// Labware Plate Tolerence Class
    /// </summary>
    public class PlateTolerence
    {
        /// <summary>
        /// Well Diameter
        /// </summary>
        [XmlAttribute]
        public float WellDiameter
        {
            set;
            get;
        }

        /// <summary>
        /// Well Depth
        /// </summary>
        [XmlAttribute]
        public float WellDepth
        {
            set;
            get;
        }

        /// <summary>
        /// Above Well Clearance
        /// </summary>
        [XmlAttribute]
        public float AboveWellClearance
        {
            set;
            get;
        }

        /// <summary>
        /// Column Offset
        /// </summary>
        [XmlAttribute]
        public float ColOffset
        {
            set;
            get;
        }

        /// <summary>
        /// Row Offset
        /// </summary>
        [XmlAttribute]
        public float RowOffset
        {
            set;
            get;
        }

        /// <summary>
        /// Pad Height
        /// </summary>
        [XmlAttribute]
        public float PadHeight
        {
            set;
            get;
        }

        /// <summary>
        /// Well Volume
        /// </summary>
        [XmlAttribute]
        public float WellVolume
        {
            set;
            get;
        }
    }

    public class LabwareCompatible
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor, and declaring the two-argument
        /// one would otherwise remove the implicit one.
        /// </summary>
        public LabwareCompatible()
        { }

        /// <summary>
        /// Sets only the two IDs. DeckName and LabwareDescription stay null, ReadOnly stays false
        /// and both tolerance limits stay null.
        /// </summary>
        public LabwareCompatible(int deckID, int labwareID)
        {
            DeckID = deckID;
            LabwareID = labwareID;
        }

        [XmlAttribute]
        public int DeckID { get; set; }

        [XmlAttribute]
        public int LabwareID { get; set; }

        [XmlAttribute]
        public string DeckName { get; set; }

        [XmlAttribute]
        public string LabwareDescription { get; set; }

        [XmlAttribute]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// The lower and upper limits are child elements and stay null unless the XML has them;
        /// nothing here checks that the lower values are below the upper ones.
        /// </summary>
        public PlateTolerence PlateLowerLimit { get; set; }

        public PlateTolerence PlateUpperLimit { get; set; }

        /// <summary>
        /// Left out of the XML, so every loaded entry starts with IsDefault false until code sets
        /// it.
        /// </summary>
        [XmlIgnore]
        public bool IsDefault { get; set; }
    }
}
