/*
 * Describes a tip box with a tip capacity, a tip length and a state for each position, together
 * with the well type used for those positions. Cloning a box gives the copy its own list of copied
 * wells.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class TipBox : PlateProperty
    {
        #region Serializable Properties

        [XmlAttribute]
        public ushort TipCapacity { get; set; }

        [XmlAttribute]
        public ushort TipLength { get; set; }

        /// <summary>
        /// Well states on Teaching
        /// </summary>
        [XmlElement(ElementName = "TipBoxWell")]
        public List<TipBoxWell> TipBoxWells { get; set; }

        #endregion Serializable Properties

        /// <summary>
        /// A null TipBoxWells becomes an empty list in the copy. Otherwise each well is cloned at
        /// the same index, so changing a position's state in the copy does not change the original.
        /// </summary>
        public override object Clone()
        {
            TipBox plate = (TipBox)MemberwiseClone();

            if (TipBoxWells != null)
            {
                plate.TipBoxWells = new List<TipBoxWell>(new TipBoxWell[TipBoxWells.Count]);
                for (int i = 0; i < TipBoxWells.Count; i++)
                {
                    plate.TipBoxWells[i] = TipBoxWells[i].Clone();
                }
            }
            else
            {
                plate.TipBoxWells = new List<TipBoxWell>();
            }

            return plate;
        }
    }

    public class TipBoxWell : Well
    {
        /// <summary>
        /// A field-by-field copy is the whole clone for this well type.
        /// </summary>
        public TipBoxWell Clone()
        {
            return (TipBoxWell)MemberwiseClone();
        }
    }
}
