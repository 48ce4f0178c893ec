/*
 * Defines the calibration data types that Calibration holds, the geometry types Point and Zone,
 * and CANUtility, which packs motor commands into CAN payload bytes. Most types are
 * XML-serializable property bags. Values marked XmlIgnore or exposed only through a getter, such
 * as gantry resolutions and door timings, stay out of the serialized form. Point converts between
 * integer step counts and millimetres using per-axis resolutions fixed at construction, and Zone
 * pairs two Points with a ZoneType.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Linq;
using Agilent.Exquisitor.Compact.Infrastructure;
using System.Linq;
using System.Collections;
using Agilent.Common.Compact.IO;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class ThermalCyclerCalibration
    {
        public ThermalCyclerCalibration()
        {
            // Calibration.ThermalCyclerConfig replaces these defaults with UserPreference values
            // whenever it is read.
            ZoneAHotTopTemperature = 105.0f;
            ZoneBHotTopTemperature = 105.0f;
        }

        public int CloseThermalLidPositionXAxis
        {
            get;
            set;
        }

        public int CloseThermalLidPositionZAxis
        {
            get;
            set;
        }

		public float ZoneAHotTopTemperature { get; set; }

		public float ZoneBHotTopTemperature { get; set; }
        
    }

    /// <summary>
    /// Three speed levels written as XML attributes; they have no defaults, so each is 0 unless
    /// set.
    /// </summary>
    public class GantrySpeed
    {
        public GantrySpeed()
        {

        }

        [XmlAttribute]
        public int Slow
        {
            get;
            set;
        }

        [XmlAttribute]
        public int Normal
        {
            get;
            set;
        }

        [XmlAttribute]
        public int Fast
        {
            get;
            set;
        }
    }

    public class GantryCalibration
    {
        /// <summary>
        /// The resolutions are XmlIgnore, so a deserialized object takes them from this
        /// constructor, not from the file. The two flags start from a fresh UserPreference's
        /// defaults.
        /// </summary>
        public GantryCalibration()
        {
            this.XResolution = 625;
            this.YResolution = 625;
            this.ZResolution = 500;
            
            UserPreference userPreference = new UserPreference();
            ForceSensingEnabled = userPreference.ForceSensingEnabled;
            ScatterTipsWasteEnabled = userPreference.ScatterTipsWasteEnabled;

            
        }

        [XmlIgnore]
        public double XResolution
        {
            get;
            set;
        }

        [XmlIgnore]
        public double YResolution
        {
            get;
            set;
        }

        [XmlIgnore]
        public double ZResolution
        {
            get;
            set;
        }

        [XmlIgnore]
        public double ZCoefficient
        {
            get;
            set;
        }

        [XmlIgnore]
        public double ZCoefficientAcceleration
        {
            get;
            set;
        }

        public int MinX
        {
            get;
            set;
        }

        public int MinY
        {
            get;
            set;
        }

        public int MaxX
        {
            get;
            set;
        }

        public int MaxY
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool ForceSensingEnabled
        {
            get; set;
        }

        [XmlIgnore]
        public int TipsOnCurrentLimit
        {
            get;
            set;
        }
        
        [XmlIgnore]
        public bool ScatterTipsWasteEnabled
        {
            get; set;
        }
    }

    public class PowerMiscCalibration
    {
        // white leds
        public List<WhiteLedRGB> ColorRGB
        {
            get;
            set;
        }

        public int DoorLockTimeout
        {
            // These values have no setter, and XmlSerializer skips read-only properties, so they
            // are not stored in the file.
            get { return 5000; }
        }

        public int DoorUnlockDelay
        {
            get { return 5000; }
        }
        
    }

    /// <summary>
    /// One named colour for the white LEDs, given as R, G and B floats that are each written as an
    /// XML element.
    /// </summary>
    public class WhiteLedRGB
    {
        public WhiteLedRGB()
        {
            
        }

        [XmlElement]
        public string ColorName
        {
            get;
            set;
        }

        [XmlElement]
        public float R
        {
            get;
            set;
        }

        [XmlElement]
        public float G
        {
            get;
            set;
        }

        [XmlElement]
        public float B
        {
            get;
            set;
        }
    }

    public class CANUtility
    {
        /// <summary>
        /// Builds a five-byte payload: a direction byte (1 for CounterClockwise, otherwise 0), then
        /// the steps in reversed BitConverter order, which is big-endian on little-endian
        /// platforms. For example, 1000 steps counter-clockwise gives 01 00 00 03 E8.
        /// </summary>
        public static byte[] GetPayloadBytes(int steps, ClockDirection clockDirection)
        {
            byte[] stepBytes = BitConverter.GetBytes(steps);
            Array.Reverse(stepBytes);
            List<byte> spaceByte = new List<byte>(stepBytes);
            spaceByte.Insert(0, Convert.ToByte(clockDirection == ClockDirection.CounterClockwise));

            return spaceByte.ToArray();
        }

        /// <summary>
        /// Starts with the same five bytes as the other overload, then appends three bytes of time,
        /// for eight bytes in all.
        /// </summary>
        public static byte[] GetPayloadBytes(int speed, ClockDirection clockDirection, uint time)
        {
            byte[] stepBytes = BitConverter.GetBytes(speed);
            Array.Reverse(stepBytes);
            List<byte> spaceByte = new List<byte>(stepBytes);
            spaceByte.Insert(0, Convert.ToByte(clockDirection == ClockDirection.CounterClockwise));

            //time in milliseconds, limited to the 3 least significant bytes
            const uint thirdByte = 0x00FFFFFF; //3 last byte of the uint
            // Clamping to 0xFFFFFF keeps the time within three bytes; after the reverse, indices 1
            // to 3 hold them most significant first. For example, 70000 ms (0x011170) appends 01
            // 11 70.
            uint milliSeconds = time > thirdByte ? thirdByte : time;

            byte[] timeBytes = BitConverter.GetBytes(milliSeconds);
            Array.Reverse(timeBytes);
            for (int i = 1; i <= 3; i++)
                spaceByte.Add(timeBytes[i]);

            return spaceByte.ToArray();

        }

        /// <summary>
        /// Combines the two values as high * 256 + low in int arithmetic, so high 2 and low 5 give
        /// 517; a negative low value is subtracted rather than masked.
        /// </summary>
        static public int MakeDword(short pValueHigh, short pValueLow)
        {

            return ((pValueHigh) * 256) + pValueLow;

        }

        /// <summary>
        /// Copies first so the caller's array is not reversed. BitArray numbers bits from the least
        /// significant bit of its first byte, so after the reverse, bit i is bit i of the input
        /// read as a big-endian number; for example, { 0x01, 0x80 } sets bits 7 and 8.
        /// </summary>
        public static BitArray ConvertToBitArray(byte[] rawByte)
        {

            byte[] tempByte = new byte[rawByte.Length];
            Array.Copy(rawByte, tempByte, rawByte.Length);
            Array.Reverse(tempByte);

            BitArray bitArray = new BitArray(tempByte);

            return bitArray;
        }

    }

    public class PipettorCalibration
    {
        public PipettorCalibration() 
        {
            // Calibration.Pipettor overwrites this default with UserPreference.TipsDetectionRetry
            // on every read.
            TipsDetectionRetry = 2;
           
        }

        public LiquidEquation Equation { get; set; }

        [XmlElement]
        public int TipsDetectionRetry
        {
            get; set;
        }

        #region Pipettor Calibration
        [XmlElement]
        public float W_Resolution
        {
            get; set;
        }

        [XmlElement]
        public int W_MaxLimitInSteps
        {
            get; set;
        }

        /// <summary>
        /// Derived, not stored: the step limit divided by W_Resolution, so 1024 steps at resolution
        /// 2 gives 512. The division is in float, so a zero resolution yields infinity or NaN
        /// rather than an exception.
        /// </summary>
        [XmlIgnore]
        public float W_MaxTolerance 
        {
            get 
            {
                return (W_MaxLimitInSteps / W_Resolution);
            }
        }

        /// <summary>
        /// Uses a fixed lower limit of -512 steps; at resolution 2 this gives -256.
        /// </summary>
        [XmlIgnore]
        public float W_MinTolerance
        {
            get 
            {
                return -512 / W_Resolution;
            }
        }
        #endregion
       
    }

    /// <summary>
    /// Coordinates are stored as integer steps, and the _Millimeter properties divide or multiply
    /// them by the constructor's resolutions. Those resolution fields are private and not
    /// serialized, so a Point that XmlSerializer builds through the parameterless constructor has
    /// resolution 1, and its millimetre values equal its step counts.
    /// </summary>
    public class Point
    {
        [XmlAttribute]
        public int X
        {
            get;
            set;
        }

        [XmlAttribute]
        public int Y
        {
            get;
            set;
        }

        [XmlAttribute]
        public int Z
        {
            get;
            set;
        }

        [XmlAttribute]
        public double X_Millimeter
        {
            get
            {
                return (X / m_xResolution);
            }

            set
            {
                // Convert.ToInt32 rounds halves to even: at resolution 625, 1.5 mm is 937.5 steps
                // and becomes 938, which reads back as 1.5008 mm.
                X = Convert.ToInt32(value * m_xResolution);
            }
        }

        [XmlAttribute]
        public double Y_Millimeter
        {
            get
            {
                return (Y / m_yResolution);
            }

			set
			{
				Y = Convert.ToInt32(value * m_yResolution);
			}
		}

		[XmlAttribute]
        public double Z_Millimeter
        {
            get
            {
                return (Z / m_zResolution);
            }
			set
			{
				Z = Convert.ToInt32(value * m_zResolution);
			}
		}

		public Point(int x, int y, int z)
		{
			X = x;
			Y = y;
			Z = z;

			m_xResolution = 1;
			m_yResolution = 1;
			m_zResolution = 1;
		}

        public Point()
        {
            X = 0;
            Y = 0;
            Z = 0;

            m_xResolution = 1;
            m_yResolution = 1;
            m_zResolution = 1;
        }

        /// <summary>
        /// Sets only the resolutions; X, Y and Z stay 0 until they are assigned in steps or
        /// millimetres.
        /// </summary>
        public Point(double xResolution, double yResolution, double zResolution)
        {
            m_xResolution = xResolution;
            m_yResolution = yResolution;
            m_zResolution = zResolution;
        }

        public override string ToString()
        {
            return string.Format("{0},{1},{2}", X, Y, Z);
        }

        private double m_xResolution;
        private double m_yResolution;
        private double m_zResolution;
    }

    /// <summary>
    /// A zone bounded by Start and End points, which are written as child elements and tagged with
    /// a ZoneType attribute.
    /// </summary>
    public class Zone
    { 
        [XmlElement]
        public Point Start
        {
            get;
            set;
        }

        [XmlElement]
        public Point End
        {
            get;
            set;
        }

        [XmlAttribute]
        public ZoneType ZoneType
        {
            get;
            set;
        }
    }
}
