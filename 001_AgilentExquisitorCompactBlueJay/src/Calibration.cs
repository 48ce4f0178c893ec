/*
 * Holds the instrument's calibration and maps it to XML: version stamps, teach areas, zones,
 * gantry and HSM calibration are serialized, while pipettor, thermal cycler, travel path, power,
 * ethanol reservoir, layout version and the user preference are XmlIgnore. One UserPreference
 * object is the shared store for user-adjustable settings. The pipettor, thermal cycler, travel
 * path and gantry getters copy its values into the held object before returning it, and their
 * setters copy the incoming object's values back into it. The safety, door and CAN-log flags read
 * and write it directly, with no field of their own.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class Calibration
    {
        public Calibration()
        {
            // UserPreference must be assigned before GantryCalibration below, because the
            // GantryCalibration setter writes into it and would throw on null.
            UserPreference = new UserPreference();
            // Assigning through the setter replaces the field initializer's object. MinX and MinY
            // become these defaults, MaxX and MaxY stay 0, and the new object's two flags are
            // copied into the preference.
            GantryCalibration = new GantryCalibration()
            {
                MinX = -680,
                MinY = -600,
                XResolution = 625,
                YResolution = 625,
                ZResolution = 500
            };
            LayoutVersion = 9999999; //large number to keep as latest
            Zone = new List<Zone>();
        }

        #region Attributes
        [XmlAttribute]
        public string Version
        {
            get; set;
        }

        [XmlAttribute]
        public string LastModified
        {
            get; set;
        }

        public List<Deck> TeachArea
        {
            get; set;
        }

        [XmlIgnore]
        public PipettorCalibration Pipettor
        {            
            get
            {               
                // TipsDetectionRetry is refreshed from UserPreference on every get, so changing it
                // on the returned object lasts only until the next get; to keep a new count,
                // assign a whole PipettorCalibration or change UserPreference.
                m_pipettorCalibration.TipsDetectionRetry = this.UserPreference.TipsDetectionRetry;
                return m_pipettorCalibration;
            }

            set
            {
                // A null value throws here, before the stored object is replaced.
                this.UserPreference.TipsDetectionRetry = value.TipsDetectionRetry;
                            
                m_pipettorCalibration = value;
            }
        }

        public List<Zone> Zone
        {
            get; set;
        }

        /// <summary>
        /// Every preference-backed property in this class dereferences UserPreference, so setting
        /// it to null makes all of them throw.
        /// </summary>
        [XmlIgnore]
        public bool IgnoreSafetyLogic
        {
            get
            {
                return this.UserPreference.IgnoreSafetyLogic;
            }
            set
            {
                this.UserPreference.IgnoreSafetyLogic = value;
            }
        }

        [XmlIgnore]
        public bool IgnoreMainDoor
        {
            get
            {
                return this.UserPreference.IgnoreMainDoor;
            }
            set {
                this.UserPreference.IgnoreMainDoor = value; 
            }
        }

        [XmlIgnore]
        public bool SystemCANLogsRetrieve
        {
            get
            {
                return this.UserPreference.SystemCANLogsRetrieve;
            }
            set
            {
                this.UserPreference.SystemCANLogsRetrieve = value;
            }
        }

        [XmlIgnore]
        public TravelPath TravelPath
        {
            get
            {
                m_travelPath.Enabled = this.UserPreference.TravelPathEnable;
                return m_travelPath;
            }

            set
            {
                // The object is stored before its Enabled flag is copied to
                // UserPreference.TravelPathEnable; later gets overwrite Enabled from the
                // preference again.
                m_travelPath = value;
                this.UserPreference.TravelPathEnable = value.Enabled;
            }
        }

        [XmlIgnore]
        public ThermalCyclerCalibration ThermalCyclerConfig
        {
            get
            {
                // Replaces the 105.0 defaults that the ThermalCyclerCalibration constructor sets
                // with the preference values on every read.
                m_thermalCyclerCalibration.ZoneAHotTopTemperature = this.UserPreference.ZoneAHotTopTemperature;
                m_thermalCyclerCalibration.ZoneBHotTopTemperature = this.UserPreference.ZoneBHotTopTemperature;
                
                return m_thermalCyclerCalibration;
            }

            set
            {
                this.UserPreference.ZoneAHotTopTemperature = value.ZoneAHotTopTemperature;
                this.UserPreference.ZoneBHotTopTemperature = value.ZoneBHotTopTemperature;
                
                m_thermalCyclerCalibration = value;
            }
        }

        /// <summary>
        /// Unlike most members here, this one is serialized. GantryCalibration marks
        /// ForceSensingEnabled and ScatterTipsWasteEnabled XmlIgnore, so those two flags persist
        /// only through UserPreference.
        /// </summary>
        public GantryCalibration GantryCalibration
        {
            get
            {
                m_gantryCalibration.ForceSensingEnabled = this.UserPreference.ForceSensingEnabled;
                m_gantryCalibration.ScatterTipsWasteEnabled = this.UserPreference.ScatterTipsWasteEnabled;

                return m_gantryCalibration;
            }

            set
            {
                this.UserPreference.ForceSensingEnabled = value.ForceSensingEnabled;
                this.UserPreference.ScatterTipsWasteEnabled = value.ScatterTipsWasteEnabled;

                m_gantryCalibration = value;
            }
        }

        /// <summary>
        /// Getter-only and created on first access with a single entry, ChillerBoard1; anything
        /// callers add to the returned list is kept.
        /// </summary>
        [XmlIgnore]
        public List<ChillerBoardType> ChillerBoardTypes
        {
            get
            {
                if (m_chillerBoardTypes == null)
                {
                    m_chillerBoardTypes = new List<ChillerBoardType>();

                    m_chillerBoardTypes.Add(ChillerBoardType.ChillerBoard1);
                }

                return m_chillerBoardTypes;
            }
        }

        public HSMCalibration HSMCalibration
        {
            get
            {
                return m_hsmCalibration;
            }

            set
            {
                m_hsmCalibration = value;
            }
        }

        [XmlIgnore]
        public PowerMiscCalibration PowerMiscCalibration
        {
            get; set;
        }

        [XmlIgnore]
        public EthanolReservoirCalibration EthanolReservoirCalibration
        {
            get;
            set;
        }

        [XmlIgnore]
        public int LayoutVersion
        {
            get; set;
        }

        [XmlIgnore]
        public UserPreference UserPreference
        {
            get; set;
        }
        #endregion

        #region Private Variables
        List<ChillerBoardType> m_chillerBoardTypes;
        PipettorCalibration m_pipettorCalibration = new PipettorCalibration();

        ThermalCyclerCalibration m_thermalCyclerCalibration = new ThermalCyclerCalibration();

        GantryCalibration m_gantryCalibration = new GantryCalibration();

        HSMCalibration m_hsmCalibration = new HSMCalibration();

        TravelPath m_travelPath = new TravelPath();
        #endregion
    }
}
