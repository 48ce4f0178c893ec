/*
 * Describes one named tube in a strip: its column, whether it is mandatory, and its wells. Clone
 * gives the copy its own list of copied wells and turns a null list into an empty one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Tube : NamedObject
    {
        #region Serializable Properties

        [XmlElement(ElementName = "Well")]
        public List<PlateWell> Wells { get; set; }

        [XmlAttribute]
        public int Column { get; set; }

        [XmlAttribute]
        public bool IsMandatory { get; set; }

        #endregion Serializable Properties

        /// <summary>
        /// StripTube.Clone calls this for each tube, so the new well lists made here keep copied
        /// strip tubes fully apart from the originals.
        /// </summary>
        public Tube Clone()
        {
            Tube tube = (Tube)MemberwiseClone();

            if (Wells != null)
            {
                tube.Wells = new List<PlateWell>(new PlateWell[Wells.Count]);
                for (int i = 0; i < Wells.Count; i++)
                {
                    tube.Wells[i] = Wells[i].Clone();
                }
            }
            else
            {
                tube.Wells = new List<PlateWell>();
            }

            return tube;
        }
    }
}
