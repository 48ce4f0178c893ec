/*
 * Describes a strip of tubes built on plate properties. Cloning copies the tube list and, through
 * Tube.Clone, each tube's wells as well.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class StripTube : PlateProperty
    {
        #region Serializable Properties

        [XmlElement(ElementName = "Tube")]
        public List<Tube> Tube { get; set; }

        #endregion Serializable Properties

        /// <summary>
        /// The copy goes two levels deep: a new tube list, new tubes, and new well lists inside
        /// each tube. A null list becomes an empty one.
        /// </summary>
        public override object Clone()
        {
            StripTube stripTube = (StripTube)MemberwiseClone();

            if (Tube != null)
            {
                stripTube.Tube = new List<Tube>(new Tube[Tube.Count]);
                for (int i = 0; i < Tube.Count; i++)
                {
                    stripTube.Tube[i] = Tube[i].Clone();
                }
            }
            else
            {
                stripTube.Tube = new List<Tube>();
            }

            return stripTube;
        }
    }
}
