using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Get layout information, stores and lists XML element
    /// </summary>
    public class Layout : List<LayoutInfo>
    {
        /// <summary>
        /// A serialized attribute on the collection itself, separate from the LayoutVersion of each
        /// item.
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }
    }
    /// <summary>
    /// Layout information per XML configuration establishes an object that holds information for all apparatus on deck
    /// </summary>
    public class LayoutInfo
    {
        [XmlAttribute]
        public int LayoutVersion { get; set; }
        /// <summary>
        /// Position of the Deck
        /// </summary>
        public List<DeckDetails> DeckDetails { get; set; }
        public List<BarcodeStation> BarcodeInfo { get; set; }
        public List<Zone> Zone { get; set; }
        public int TravelPath_Y1OffsetInMM { get; set; }
        public int TravelPath_Y2OffsetInMM { get; set; }
        /// <summary>
        /// Only DeckDetails is created here; BarcodeInfo, Zone and AutoTeachingInfo stay null
        /// unless the XML supplies them.
        /// </summary>
        public LayoutInfo()
        {
            DeckDetails = new List<DeckDetails>();
        }

        public AutoTeachingInfo AutoTeachingInfo { get; set; }
    }
    /// <summary>
    /// Reads the layout file (Resources.LAYOUT_FILENAME beside this assembly) and gives the layout
    /// defined for a layout version.
    /// </summary>
    public static class LayoutManager
    {
        public static LayoutInfo GetLayoutInfo(int layoutVersion)
        {
            string fileName = Path.Combine(Path.GetDirectoryName(typeof(LayoutManager).Assembly.Location), Resources.LAYOUT_FILENAME);
            Layout layout;
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                layout = (Layout)new XmlSerializer(typeof(Layout)).Deserialize(reader);
            }

            LayoutInfo layoutInfo = layout.Find(n => n.LayoutVersion == layoutVersion);
            if (layoutInfo == null)
                throw ErrorResources.GetSystemException(ErrorResources.FAIL_GET_LAYOUT_DEFINITION, layoutVersion);

            return layoutInfo;
        }
    }
}
