/*
 * Describes teachable deck positions. A Deck has an ID and an IsMandatory flag that defaults to
 * true. TeachArea extends it with a module name, a home X and Y, and a Z distance from home, all
 * written as XML attributes.
 */
using Agilent.Common.Compact.IO;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Deck
    {
        public Deck()
        {
            IsMandatory = true;
        }

        [XmlAttribute]
        public int ID
        {
            get;
            set;
        }

        [XmlAttribute]
        public bool IsMandatory
        {
            get;
            set;
        }
    }

    public class TeachArea : Deck
    {
        [XmlAttribute]
        public string Module
        {
            get;
            set;
        }

        [XmlAttribute]
        public int HomeX
        {
            get;
            set;
        }

        [XmlAttribute]
        public int HomeY
        {
            get;
            set;
        }

        [XmlAttribute]
        public int DistanceFromHomeZ
        {
            get;
            set;
        }
        
    }
}
