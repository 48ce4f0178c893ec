/*
 * Describes plate-shaped labware. Well grid size and geometry, offsets, barcode location and pad
 * height are XML attributes, while teaching offsets, barcode coordinates and an image path are
 * kept only in memory. Plate adds a list of wells, and cloning a Plate copies that list and each
 * well in it, so the copy and the original share no well objects.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class PlateProperty : Labware
    {
        #region Serializable Properties

        [XmlAttribute]
        public ushort WellColNo { get; set; }

        [XmlAttribute]
        public ushort WellRowNo { get; set; }

        [XmlAttribute]
        public float WellDiameter { get; set; }

        [XmlAttribute]
        public float WellDepth { get; set; }

        [XmlAttribute]
        public float WellVolume { get; set; }

        /// <summary>
        /// These are XmlIgnore and never saved, so they are 0 on a freshly loaded object.
        /// </summary>
        [XmlIgnore]
        public float TeachingColOffset { get; set; }

        [XmlIgnore]
        public float TeachingRowOffset { get; set; }

        [XmlIgnore]
        public float TeachingZOffset { get; set; }

        [XmlAttribute]
        public float AboveWellClearance { get; set; }

        [XmlAttribute]
        public float ColOffset { get; set; }

        [XmlAttribute]
        public float RowOffset { get; set; }

        [XmlAttribute]
        public Location Barcode { get; set; }

        [XmlIgnore]
        public float BarcodeX { get; set; }

        [XmlIgnore]
        public float BarcodeY { get; set; }

        [XmlIgnore]
        public float BarcodeZ { get; set; }

        [XmlAttribute]
        public float PadHeight { get; set; }

        [XmlIgnore]
        public string Image { get; set; }
        #endregion Serializable Properties

        /// <summary>
        /// A field-by-field copy; subclasses that hold lists override this so the copy does not
        /// share those lists.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class Plate : PlateProperty
    {
        #region Serializable Properties

        /// <summary>
        /// for Teaching
        /// </summary>
        [XmlElement(ElementName = "PlateWell")]
        public List<PlateWell> Wells { get; set; }

        #endregion Serializable Properties

        /// <summary>
        /// For example, three wells give a new list pre-filled with three nulls, and each null is
        /// then replaced by a copy of the matching well. A null Wells becomes an empty list, so a
        /// clone never has null Wells.
        /// </summary>
        public override object Clone()
        {
            Plate plate = (Plate)MemberwiseClone();

            if (Wells != null)
            {
                plate.Wells = new List<PlateWell>(new PlateWell[Wells.Count]);
                for (int i = 0; i < Wells.Count; i++)
                {
                    plate.Wells[i] = Wells[i].Clone();
                }
            }
            else
            {
                plate.Wells = new List<PlateWell>();
            }

            return plate;
        }
    }
}
