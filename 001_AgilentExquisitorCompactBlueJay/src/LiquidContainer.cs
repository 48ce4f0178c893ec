using System;
using System.Linq;
using System.Collections.Generic;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;
using System.IO;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Provides Direct Timed Execution 
    /// </summary>
    public class DTXParameter
    {
        /// <summary>
        /// Zero is outside both valid ranges, but both flags are set true afterward, so a new
        /// instance counts as valid until either property is assigned.
        /// </summary>
        public DTXParameter()
        {
            Velocity = 0.0f;
            Acceleration = 0.0f;
            IsValidDTXAcceleration = true;
            IsValidDTXVelocity = true;
        }

        /// <summary>
        /// These flags are computed, not stored, so they are recalculated from the attribute values
        /// as the XML is deserialized.
        /// </summary>
        [XmlIgnore]
        public bool IsValidDTXAcceleration { get; private set; }
        [XmlIgnore]
        public bool IsValidDTXVelocity { get; private set; }

        float m_velocity;
        /// <summary>
        /// The velocity to dispense/aspirate at
        /// </summary>
        [XmlAttribute]
        public float Velocity
        {
            get 
            { 
                return m_velocity; 
            }
            set 
            { 
                // The raw value is kept as given, not clamped like the LiquidZParameter setters;
                // only the flags record whether it is in range.
                m_velocity = value;
                // Both flags are recalculated from the pair, so setting Velocity also refreshes
                // IsValidDTXAcceleration against the current Acceleration.
                ValidateDTXValue(value, Acceleration);
            }
        }

        float m_acceleration;
        /// <summary>
        /// The acceleration to dispense/aspirate at
        /// </summary>
        [XmlAttribute]
        public float Acceleration
        {
            get 
            {
                return m_acceleration; 
            }
            set 
            { 
                m_acceleration = value;
                ValidateDTXValue(Velocity, value);
            }
        }

        /// <summary>
        /// Check if the value is valid for Direct timed execution
        /// </summary>
        private void ValidateDTXValue(float velocity, float acceleration)
        {
            float valideVel = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(velocity, 1.269f, 140.0f);
            float validAcc = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(acceleration, .01f, 800.0f);
            // A value counts as valid only if clamping leaves it unchanged. For example, velocity
            // 150 clamps to 140, so IsValidDTXVelocity becomes false, while 1.269 and 140 are both
            // valid.
            this.IsValidDTXAcceleration = validAcc == acceleration;
            this.IsValidDTXVelocity = valideVel == velocity;
        }        

        public LiquidClass LiquidClass { get; set; }
    }

    /// <summary>
    /// Definition of Liquid Class, which have two liquid parameters which are related
    /// </summary>
    public class LiquidClass : NamedObject
    {
        /// <summary>
        /// Aspirate Liquid Class 
        /// </summary>
        public LiquidParameter Aspirate { get; set; }
        /// <summary>
        /// Dispense Liquid Class 
        /// </summary>
        public LiquidParameter Dispense { get; set; }
        /// <summary>
        /// Equation fit of the liquid class
        /// </summary>
        public LiquidEquation Equation { get; set; }
    }

    /// <summary>
    /// Singleton of LiquidClassManager
    /// </summary>
    public class LiquidClassManager : ILiquidProfile
    {
        LiquidProfile m_liquidProfile = new LiquidProfile();

        /// <summary>
        /// Liquid profile utility object
        /// </summary>
        public LiquidProfile LiquidProfile
        {
            get { return m_liquidProfile; }
            set { m_liquidProfile = value; }
        }

        /// <summary>
        /// Set by the most recent constructor call; it is null until one instance is created, and
        /// each new instance replaces it.
        /// </summary>
        static LiquidClassManager s_liquidClassManager;

        /// <summary>
        /// Singleton of LiquidClassManager in static context
        /// </summary>
        public static LiquidClassManager Instance
        {
            get { return s_liquidClassManager; }
            private set { s_liquidClassManager = value; }
        }

        /// <summary>
        /// Add a liquid class to the Liquid profile collection
        /// </summary>
        public void AddLiquidClass(LiquidClass liquid)
        {
            // Compares by reference, so a different object with the same Name is still added, and
            // GetLiquidClass then returns the first match.
            if (!(m_liquidProfile.LiquidClasses.Any(n => n == liquid)))
                m_liquidProfile.LiquidClasses.Add(liquid);
        }

        /// <summary>
        /// Get the liquid class by its name
        /// </summary>
        public LiquidClass GetLiquidClass(string name)
        {
            if (m_liquidProfile.LiquidClasses.Any(n => (n.Name == name)))
            {
                // Returns the first class in list order with this exact, case-sensitive name, or
                // null when none matches.
                return m_liquidProfile.LiquidClasses.First(n => (n.Name == name));

            }
            return null;
        }

        FileManager<LiquidProfile> m_fileManager;

        /// <summary>
        /// Default constructor
        /// </summary>
        public LiquidClassManager()
        {
            m_fileManager = new FileManager<LiquidProfile>();
            Instance = this;
        }

        /// <summary>
        /// Serialize the liquid profile and write it to a file
        /// </summary>
        public void WriteLiquidProfile(string fileName)
        {
            m_fileManager.Write(this.LiquidProfile, fileName);
        }

        /// <summary>
        /// Load a liquid profile of a file and deserialize it to a LiquidProfile object
        /// </summary>
        public void LoadLiquidProfile(string fileName)
        {
            // Replaces the whole profile, so classes added earlier through AddLiquidClass are
            // dropped.
            this.LiquidProfile = m_fileManager.Load(fileName);
        }

        public void LoadLiquidProfile(StreamReader stream)
        {
            // A null file name is passed so the content is read from the stream instead.
            this.LiquidProfile = m_fileManager.Load(null, stream);
        }
    }

    /// <summary>
    /// Provides Equation object parameters
    /// </summary>
    public class LiquidEquation
    {
        [XmlAttribute]
        public ushort PolynomialHighestOrder { get;set;}
        [XmlElement(ElementName = "Coefficient")]
        public List<PolynomialCoefficient> Coefficient { get; set; }
    }

    /// <summary>
    /// Represents a liquid parameter that contains W and Z parameters of DTX
    /// </summary>
    public class LiquidParameter
    {
        /// <summary>
        /// W Parameter
        /// </summary>
        public LiquidWParameter WParameter { get; set; }

        /// <summary>
        /// Z Parameter
        /// </summary>
        public LiquidZParameter ZParameter { get; set; }
    }

    /// <summary>
    /// The root element for the liquid profile xml rot element parent
    /// </summary>
    [XmlRoot(ElementName = "LiquidProfile")]
    public class LiquidProfile
    {
        [XmlAttribute]
        public string Version { get; set; }
        [XmlElement("LiquidClass")]
        public List<LiquidClass> LiquidClasses
        {
            get { return m_liquidClasses; }
            set { m_liquidClasses = value; }
        }
        /// <summary>
        /// Starts as an empty list so a new profile can take additions; the public setter can still
        /// replace it with null.
        /// </summary>
        List<LiquidClass> m_liquidClasses = new List<LiquidClass>();
    }

    /// <summary>
    /// Provides wparameter acceleration, velocity, and post operation delay
    /// </summary>
    public class LiquidWParameter
    {
        float m_velocity;
        ushort m_accelartion;
        ushort m_postOperationDelay;

        /// <summary>
        /// Velocity
        /// </summary>
        [XmlAttribute]
        public float Velocity
        {
            get { return m_velocity; }
            // Out-of-range input is clamped, not rejected. For example, 600 is stored as 500 and 1
            // as 3, so the getter may return a value other than the one assigned.
            set { m_velocity = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(value, 3f, 500.0f); }
        }

        /// <summary>
        /// Acceleration
        /// </summary>
        [XmlAttribute]
        public ushort Acceleration
        {
            get { return m_accelartion; }
            // A value of 0 is stored as 1. The ushort type already rules out negatives, so only
            // the bounds 1 to 1000 apply.
            set { m_accelartion = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(value, 1, 1000); }
        }
       
        /// <summary>
        /// Post operation delay
        /// </summary>
        [XmlAttribute]
        public ushort PostOperationDelay
        {
            get { return m_postOperationDelay; }
            set { m_postOperationDelay = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(value, 0, 20000); }
        }
    }
    /// <summary>
    /// Gets the DTX z parameters
    /// </summary>
    public class LiquidZParameter
    {
        float m_velocityIntoWell;
        float m_velocityOutOfWell;
        float m_accelerationIntoWell;
        float m_accelerationOutOfWell;

        /// <summary>
        /// Get the Velocity within the well in mm/s
        /// </summary>
        [XmlAttribute]
        public float VelocityIntoWell
        {
            get { return m_velocityIntoWell; }
            // Uses the same limits as the DTXParameter velocity check, but clamps the value
            // instead of flagging it.
            set { m_velocityIntoWell = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(value, 1.269f, 140.0f); }
        }
        /// <summary>
        /// Get the Acceleration within the well in mm/s^2
        /// </summary>
        [XmlAttribute]
        public float AccelerationIntoWell
        {
            get { return m_accelerationIntoWell; }
            set { m_accelerationIntoWell = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(value, .01f, 800.0f); }
        }
        /// <summary>
        /// Get the Velocity out of the well in mm/s
        /// </summary>
        [XmlAttribute]
        public float VelocityOutOfWell
        {
            get { return m_velocityOutOfWell; }
            set { m_velocityOutOfWell = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(value, 1.269f, 140.0f); }
        }
        /// <summary>
        /// Get the Acceleration out of the well in mm/s^2
        /// </summary>
        [XmlAttribute]
        public float AccelerationOutOfWell
        {
            get { return m_accelerationOutOfWell; }
            set { m_accelerationOutOfWell = Agilent.Exquisitor.Compact.Infrastructure.Util.GetValidValueInRange(value, .01f, 800.0f); }
        }
    }
    /// <summary>
    /// Creates a polynomial coefficient object that provides equation order and value
    /// </summary>
    public class PolynomialCoefficient
    {
        [XmlAttribute]
        public ushort Order { get; set; }
        [XmlAttribute]
        public double Value { get; set; }
    }
}
