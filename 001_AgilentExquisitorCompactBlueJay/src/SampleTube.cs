/*
 * Describes a tube holder built on plate properties. Its wells are written as TubeWell elements
 * and are copied one by one when it is cloned.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class SampleTube : PlateProperty
    {
        #region Serializable Properties

        /// <summary>
        /// for Teaching
        /// </summary>
        [XmlElement(ElementName = "TubeWell")]
        public List<PlateWell> TubeWell { get; set; }

        #endregion Serializable Properties

        /// <summary>
        /// A null TubeWell list becomes an empty one in the copy. Otherwise each PlateWell is
        /// cloned into a new list of the same length, so edits to the copy's wells leave the
        /// original's wells alone.
        /// </summary>
        public override object Clone()
        {
            SampleTube plate = (SampleTube)MemberwiseClone();

            if (TubeWell != null)
            {
                plate.TubeWell = new List<PlateWell>(new PlateWell[TubeWell.Count]);
                for (int i = 0; i < TubeWell.Count; i++)
                {
                    plate.TubeWell[i] = TubeWell[i].Clone();
                }
            }
            else
            {
                plate.TubeWell = new List<PlateWell>();
            }

            return plate;
        }
    }
}
