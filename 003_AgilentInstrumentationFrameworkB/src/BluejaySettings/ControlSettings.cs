/*
 * Holds instrument control settings as an XML-serializable object, with each value tagged by its
 * element name, and writes them to the control-settings file through SaveControlSettings.
 * ProtocolRunMode is exposed as a RunMode enum but held as a string that is parsed on each read,
 * falling back to Complete. Validate fills zero or empty values with fixed defaults and then
 * always saves, so every call rewrites the file.
 */
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Exceptions;

using System;
using System.IO;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    [Serializable]
    public class ControlSettings
    {
        [XmlElement("ChillerTemperature")]
        public float ChillerTemperature { get; set; }

        [XmlElement("SimulatingChillerTemperature")]
        public bool SimulatingChillerTemperature { get; set; }

        [XmlElement("BarcodeScanRetry")]
        public uint BarcodeScanRetry { get; set; }

        /// <summary>
        /// Backing string for ProtocolRunMode; holds the enum member's name as written by the
        /// setter.
        /// </summary>
        [XmlElement("ProtocolRunMode")]
        private string m_protocolRunMode { get; set; }
        
        public RunMode ProtocolRunMode
        {
            get
            {
                return GetProtocolRunMode();
            }
            set
            {
                // Compares string forms, so assigning the current value leaves the field
                // untouched.
                if (this.m_protocolRunMode != value.ToString())
                    this.m_protocolRunMode = value.ToString();    
            }
        }

        [XmlElement("DecontaminationQuickCycle")]
        public int DecontaminationQuickCycle { get; set; }

        [XmlElement("DecontaminationExtendedCycle")]
        public int DecontaminationExtendedCycle { get; set; }

        [XmlElement("UVTubeLifeSpan")]
        public int UVTubeLifeSpan { get; set; }

        [XmlElement("ChillerOnTimeout")]
        public int ChillerOnTimeout { get; set; }

        [XmlElement("HoldTimeBeforeCollectSample")]
        public double HoldTimeBeforeCollectSample { get; set; }

        [XmlElement("IsEnablePCRRuntime")]
        public bool IsEnablePCRRuntime { get; set; }

        [XmlElement("IsEnableBRWhiteLED")]
        public bool IsEnableBRWhiteLED { get; set; }

        [XmlElement("EMCLANTestPingIntervalInMilliSec")]
        public uint EMCLANTestPingIntervalInMilliSec { get; set; }

        [XmlElement("EMCLANTestIPAddress")]
        public string EMCLANTestIPAddress { get; set; }

        /// <summary>
        /// Initialized so a new instance never starts with a null EmailSettings.
        /// </summary>
        [XmlElement("EmailSettings")]
        public EmailSettings EmailSettings { get; set; } = new EmailSettings();

        [XmlElement("EnableProtocolAlert")]
        public bool EnableProtocolAlert { get; set; }

        /// <summary>
        /// Only IsEnableBRWhiteLED gets a non-default start value; when the XML serializer builds
        /// the object it runs this constructor, so true stays unless the file sets that element.
        /// </summary>
        public ControlSettings()
        {
            this.IsEnableBRWhiteLED = true;
        }

        private RunMode GetProtocolRunMode()
        {
            try
            {
                // Null or empty gives Complete; otherwise the name is parsed ignoring case, so
                // 'complete' gives RunMode.Complete. A string that is not a RunMode name throws,
                // is logged, and also yields Complete.
                if (string.IsNullOrEmpty(m_protocolRunMode))
                    return RunMode.Complete;
                else
                    return (RunMode)Enum.Parse(typeof(RunMode), this.m_protocolRunMode, true);
            }
            catch (Exception ex)
            {
                HandleException.Process("ControlSettings.GetProtocolRunMode", ex);

                // Set RunMode Complete as default
                return RunMode.Complete;
            }
        }

        public void SaveControlSettings()
        {
            if (!System.IO.File.Exists(PathCollection.ControlSettingsFileFullPath))
            {
                // A missing file is created empty and its stream closed at once, so the handle is
                // released before serialization opens the same path.
                System.IO.File.Create(PathCollection.ControlSettingsFileFullPath).Close();
            }
            else
            {
                // An existing file has its Hidden attribute removed before it is serialized over.
                Core.FileIO.File.RemoveFileAttributes(PathCollection.ControlSettingsFileFullPath, FileAttributes.Hidden);
            }

            Core.XMLSerialization.Serialize(this, PathCollection.ControlSettingsFileFullPath);
        }

        public int GetUVLifeSpan()
        {
            // Multiplies by 3600; with the Validate default of 630 it returns 2,268,000.
            return this.UVTubeLifeSpan * 60 * 60;
        }

        public void Validate()
        {
            // Only exact zeros are replaced and negative values pass through, e.g.
            // ChillerOnTimeout 0 becomes 7200 while 5 stays 5. The IP address gets its fixed
            // default only when null or empty.
            if (this.DecontaminationQuickCycle == 0)
                this.DecontaminationQuickCycle = 1800;

            if (this.DecontaminationExtendedCycle == 0)
                this.DecontaminationExtendedCycle = 7200;

            if (this.UVTubeLifeSpan == 0)
                this.UVTubeLifeSpan = 630;

            if (this.ChillerOnTimeout == 0)
                this.ChillerOnTimeout = 7200;

            if (this.HoldTimeBeforeCollectSample == 0)
                this.HoldTimeBeforeCollectSample = 72;

            if (this.EMCLANTestPingIntervalInMilliSec == 0)
                this.EMCLANTestPingIntervalInMilliSec = 2000;

            if (string.IsNullOrEmpty(this.EMCLANTestIPAddress))
                this.EMCLANTestIPAddress = "192.168.1.2";

            // Saved even when no value was changed above.
            this.SaveControlSettings();
        }
    }
}
