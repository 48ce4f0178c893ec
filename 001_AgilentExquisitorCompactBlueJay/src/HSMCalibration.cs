/*
 * Holds HSM calibration. The home X, Z and shaker positions are serialized, while the resolutions,
 * MinX and the teaching offsets are XmlIgnore. The teaching offsets and IsEnabledEEPROM are fixed
 * getter-only values, so changing them means changing this code.
 */
using System.Xml.Serialization;
using Agilent.Common.Compact.IO;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class HSMCalibration 
    {
        public int HomeX
        {
            get;
            set;
        }

        public int HomeZ
        {
            get;
            set;
        }

        public int HomeShaker
        {
            get;
            set;
        }

        [XmlIgnore]
        public float X_Resolution
        {
            get;
            set;
        }

        [XmlIgnore]
        public float Z_Resolution
        {
            get;
            set;
        }

        [XmlIgnore]
        public int MinX
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed values with no setter; they are never read from the calibration file.
        /// </summary>
        [XmlIgnore]
        public uint TeachingColOffset
        {
            get
            {
                return 4320;
            }
        }

        [XmlIgnore]
        public uint TeachingMaxXOffset
        {
            get
            {
                return 200;
            }
        }

        [XmlIgnore]
        public uint TeachingMaxZOffset
        {
            get
            {
                return 1000;
            }
        }

        [XmlIgnore]
        public bool IsEnabledEEPROM 
        {
            get { return true; }
        }
       
    }
}
