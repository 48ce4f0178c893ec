/*
 * RunDataModel holds one run's settings and results and writes them to an XML file with a RunInfo
 * root; properties marked XmlIgnore stay in memory only. The constructor creates the sample and
 * audit lists, reads the run mode and calls Reset. UpdatePCRCycle and UpdateDefaultEFDuration
 * record baseline values from the probe labware and the protocol. The validators and the Write*Log
 * methods then compare user edits against those baselines and add timestamped audit entries.
 * SavePostRunInfo serializes the whole object and then clears the audit trail. AdjustmentSpec,
 * Item and Module are small XML-mapped classes with no logic of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using File = System.IO.File;
namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// Run inofmation serializer
    /// </summary>
    /// 

    [Serializable]
    [XmlRoot("RunInfo")]
    public class RunDataModel
    {
        /// <summary>
        /// Zero is the "unset" value for cycle numbers, input amount and EF durations; it lies
        /// outside the 1–99 PCR range, so ValidatePCRCycle rejects it.
        /// </summary>
        private const int DEFAULT_PCR_VALUE = 0;
        /// <summary>
        /// ValidatePCRCycle accepts values from PCR_MIN_VALUE to PCR_MAX_VALUE, both inclusive.
        /// </summary>
        private const int PCR_MIN_VALUE = 1;
        private const int PCR_MAX_VALUE = 99;
        /// <summary>
        /// EF limits are in minutes. UpdateDefaultEFDuration clamps protocol values into this
        /// range, and ValidatEFDurationRange rejects user input outside it.
        /// </summary>
        private const int EF_MIN_VALUE = 1;
        private const int EF_MAX_VALUE = 120;
        /// <summary>
        /// GetDisplayedProtocolName cuts names longer than this many characters.
        /// </summary>
        private const int PROTOCOL_NAME_MAX_DISP_CHAR = 35;

        public RunDataModel()
        {
            Samples = new List<String>();
            AuditTrails = new List<String>();
            // RunMode must be set before Reset runs, because Reset chooses the AliquoteSample
            // default from it; Reset itself never changes RunMode.
            RunMode = CoreIntergration.Instance.ControlSettings.ProtocolRunMode;
            Reset();
        }

        private String m_experimentName;

        /// <summary>
        /// Written as the RunName element. SavePostRunInfo also uses it as the XML file name, so it
        /// must be a valid file name.
        /// </summary>
        [XmlElement("RunName")]
        public String ExperimentName
        {
            get { return m_experimentName; }
            set { m_experimentName = value; }
        }

        private String m_application;

        [XmlIgnore]
        public String Application
        {
            get { return m_application; }
            set { m_application = value; }
        }

        private String m_protocolName;

        public String ProtocolName
        {
            get { return m_protocolName; }
            set { m_protocolName = value; }
        }

        private String m_protocolVersion;

        public String ProtocolVersion
        {
            get { return m_protocolVersion; }
            set { m_protocolVersion = value; }
        }

        private String m_protocolFilePath;

        [XmlIgnore]
        public String ProtocolFilePath
        {
            get { return m_protocolFilePath; }
            set { m_protocolFilePath = value; }
        }

        private String m_startRunTime;

        public String StartRunTime
        {
            get { return m_startRunTime; }
            set { m_startRunTime = value; }
        }

        private String m_totalRunTime;

        public String TotalRunTime
        {
            get { return m_totalRunTime; }
            set { m_totalRunTime = value; }
        }

        private String m_elapsedTime;

        public String ElapsedTime
        {
            get { return m_elapsedTime; }
            set { m_elapsedTime = value; }
        }

        private String m_runStatus;

        public String RunStatus
        {
            get { return m_runStatus; }
            set { m_runStatus = value; }
        }

        private RunMode m_runMode;

        public RunMode RunMode
        {
            get { return m_runMode; }
            set { m_runMode = value; }
        }

        private String m_user;

        /// <summary>
        /// Written as UserName. SavePostRunInfo also uses it as a folder name in the save path.
        /// </summary>
        [XmlElement("UserName")]
        public String User
        {
            get { return m_user; }
            set { m_user = value; }
        }

        /// <summary>
        /// SavePostRunInfo overwrites the instrument name, serial number and firmware version just
        /// before serializing, so values set earlier are not saved.
        /// </summary>
        private String m_instrumentName;

        public String InstrumentName
        {
            get { return m_instrumentName; }
            set { m_instrumentName = value; }
        }

        private String m_instrumentSerialNumber;

        public String InstrumentSerialNumber
        {
            get { return m_instrumentSerialNumber; }
            set { m_instrumentSerialNumber = value; }
        }

        private String m_firmwareVersion;

        public String FirmwareVersion
        {
            get { return m_firmwareVersion; }
            set { m_firmwareVersion = value; }
        }

        /// <summary>
        /// Post-capture cycle count. UpdatePCRCycle sets it, and WritePostPCRLog compares it with
        /// m_oriPCRCycleNumber.
        /// </summary>
        private int m_PCRCycleNumber;

        public int PCRCycleNumber
        {
            get { return m_PCRCycleNumber; }
            set { m_PCRCycleNumber = value; }
        }


        /// <summary>
        /// Pre-capture cycle count. WritePrePCRLog compares it with the cycle count found in the
        /// protocol's thermal configuration.
        /// </summary>
        private int m_prePCRCycleNumber;

        public int PrePCRCycleNumber
        {
            get { return m_prePCRCycleNumber; }
            set { m_prePCRCycleNumber = value; }
        }

        private int m_sampleSize;

        public int SampleSize
        {
            get { return m_sampleSize; }
            set { m_sampleSize = value; }
        }

        private String m_sampleType;

        public String SampleType
        {
            get { return m_sampleType; }
            set { m_sampleType = value; }
        }

        private int m_inputAmount;

        public int InputAmount
        {
            get { return m_inputAmount; }
            set { m_inputAmount = value; }
        }

        private Boolean m_isSupportAliquoteSample;

        [XmlIgnore]
        public Boolean IsSupportAliquoteSample
        {
            get { return m_isSupportAliquoteSample; }
            set { m_isSupportAliquoteSample = value; }
        }

        /// <summary>
        /// Reset makes this false in Pre_PCROnly mode and true in every other mode.
        /// </summary>
        private Boolean m_aliquoteSample;

        [XmlIgnore]
        public Boolean AliquoteSample
        {
            get { return m_aliquoteSample; }
            set { m_aliquoteSample = value; }
        }

        private List<String> m_samples;

        /// <summary>
        /// Serialized as a Samples element that holds one ID element per entry.
        /// </summary>
        [XmlArray("Samples"), XmlArrayItem("ID")]
        public List<String> Samples
        {
            get { return m_samples; }
            set { m_samples = value; }
        }

        /// <summary>
        /// The constructor does not create this list. It must be assigned before UpdatePCRCycle
        /// runs, because GetProbeLabware calls Find on it directly.
        /// </summary>
        private List<LabwareInfo> m_labwareInfos;
        public List<LabwareInfo> LabwareInfos
        {
            get { return m_labwareInfos; }
            set { m_labwareInfos = value; }
        }

        private List<String> m_logs;

        /// <summary>
        /// Serialized as an AuditTrails element that holds one Log element per entry. Each entry
        /// has the form "date time|message".
        /// </summary>
        [XmlArray("AuditTrails"), XmlArrayItem("Log")]
        public List<String> AuditTrails
        {
            get { return m_logs; }
            set { m_logs = value; }
        }

        private bool m_isByPassExpirationDate;

        [XmlIgnore]
        public bool IsByPassExpirationDate
        {
            get { return m_isByPassExpirationDate; }
            set { m_isByPassExpirationDate = value; }
        }

        private bool m_isEFVisible = false;

        [XmlIgnore]
        public bool IsEFVisible
        {
            get { return m_isEFVisible; }
            set { m_isEFVisible = value; }
        }

        /// <summary>
        /// Only SavePostRunInfo sets this flag, and nothing here clears it, Reset included.
        /// </summary>
        private bool m_isDataSaved = false;

        [XmlIgnore]
        public bool IsDataSaved
        {
            get { return m_isDataSaved; }
        }

        private CaptureSizeInfo m_captureSize;

        public CaptureSizeInfo CaptureSize
        {
            get { return m_captureSize; }
            set { m_captureSize = value; }
        }

        private EnzymaticFragmentationInfo m_enzymaticFragmentation;

        public EnzymaticFragmentationInfo EnzymaticFragmentation
        {
            get { return m_enzymaticFragmentation; }
            set { m_enzymaticFragmentation = value; }
        }

        /// <summary>
        /// The protocol's EF default after clamping to 1–120 minutes, kept in seconds. It is the
        /// baseline used for duration-change log entries.
        /// </summary>
        private int m_defaultEFDuration = DEFAULT_PCR_VALUE;
        /// <summary>
        /// An EF operation ID of zero means the protocol has no EF step; ValidatEFDurationRange
        /// only validates when the ID is positive.
        /// </summary>
        private int m_EFOperationID = 0;
        /// <summary>
        /// Current EF duration in seconds. The validator and the display string convert it to and
        /// from whole minutes.
        /// </summary>
        private int m_enzymaticFragmentationDuration;

        public int EnzymaticFragmentationDuration
        {
            get { return m_enzymaticFragmentationDuration; }
            set { m_enzymaticFragmentationDuration = value; }
        }

        [XmlIgnore]
        public int EnzymaticFragmentationID
        {
            get
            {
                return m_EFOperationID;
            }
        }

        /// <summary>
        /// The raw EF duration in seconds, as it came from the protocol before clamping. It is kept
        /// so the log can show when clamping changed it.
        /// </summary>
        private int m_defaultProtocolEFDuration = DEFAULT_PCR_VALUE;

        /// <summary>
        /// When false, WritePrePCRLog returns at once and writes nothing.
        /// </summary>
        private bool m_getPrePCROperation;

        [XmlIgnore]
        public bool GetPrePCROperation
        {
            get { return m_getPrePCROperation; }
            set { m_getPrePCROperation = value; }
        }

        [XmlIgnore]
        public int DefaultPCRValue
        {
            get
            {
                return DEFAULT_PCR_VALUE;
            }
        }

        /// <summary>
        /// The post-capture baseline recorded by UpdatePCRCycle. It has no public setter and goes
        /// back to zero on Reset and ResetForRescan.
        /// </summary>
        private int m_oriPCRCycleNumber = DEFAULT_PCR_VALUE;
        [XmlIgnore]
        public int OriPCRCycleNumber
        {
            get { return m_oriPCRCycleNumber; }
        }

        /// <summary>
        /// Dispose clears this object's amplification collections and then drops the reference.
        /// </summary>
        private ThermalConfiguration m_thermalConfiguration;

        [XmlIgnore]
        public ThermalConfiguration ThermalConfiguration
        {
            get { return m_thermalConfiguration; }
            set { m_thermalConfiguration = value; }
        }

        /// <summary>
        /// An extra offset added on top of the labware's own offset, for non-custom probes only.
        /// </summary>
        private int m_PCRCycleOffset;

        [XmlIgnore]
        public int PCRCycleOffset
        {
            get { return m_PCRCycleOffset; }
            set { m_PCRCycleOffset = value; }
        }

        private String m_confirmationMessage;

        [XmlIgnore]
        public String ConfirmationMessage
        {
            get { return m_confirmationMessage; }
            set { m_confirmationMessage = value; }
        }

        #region Methods

        /// <summary>
        /// Update the cycle number from SDK file.
        /// </summary>
        public void UpdatePCRCycle()
        {
            // If no labware matches, nothing changes. Custom probes use the raw cycle count; other
            // probes add both offsets. For example, raw 10, labware offset 2 and model offset 1
            // give 13.
            LabwareInfo labwareInfo = GetProbeLabware();
            if (labwareInfo != null)
            {
                if(labwareInfo.IsCustomProbe())
                    PCRCycleNumber = labwareInfo.PCRCycle;
                else
                    PCRCycleNumber = labwareInfo.PCRCycle+labwareInfo.PCRCycleOffset + PCRCycleOffset; 
                // The baseline equals the computed value, so WritePostPCRLog writes nothing unless
                // PCRCycleNumber is edited afterwards.
                m_oriPCRCycleNumber = PCRCycleNumber;

                // If this condition fails, CaptureSize keeps its previous value, which is
                // NotApplicable after Reset or ResetForRescan.
                if (labwareInfo.IsShowCaptureSize() && !labwareInfo.IsCustomProbe())
                {
                    // The capture size is judged from the raw labware cycle count, before any
                    // offsets are added. So 10 raw cycles gives Small, and 11 or more gives
                    // Large.
                    CaptureSize = (labwareInfo.PCRCycle < 11) ? CaptureSizeInfo.Small : CaptureSizeInfo.Large;
                }
            }
        }

        /// <summary>
        /// Save post run information to xml file.
        /// </summary>
        public void SavePostRunInfo()
        {
            // RunDataFullPath is joined with User without a separator, so it must end with one.
            // The month is not zero-padded, so March gives the folder "3".
            DateTime today = DateTime.Now;
            string folderPath = string.Format("{0}{1}/{2}/{3}",
                BluejaySettings.PathCollection.RunDataFullPath,
                User,
                today.ToString("yyyy"),
                today.Month
                );

            // CreateDirectory also creates any missing parent folders, including the user and year
            // levels.
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            // A missing file is created empty, and its handle is closed at once so that
            // serialization can open the same path.
            string filePath = string.Format("{0}/{1}.xml", folderPath, ExperimentName);
            if (!File.Exists(filePath))
                File.Create(filePath).Close();

            InstrumentName = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName);
            InstrumentSerialNumber = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber);
            FirmwareVersion = GenesisSettings.Info.SoftwareVersion;

            // The audit trail is serialized with everything else, so it must be cleared only after
            // this call.
            XMLSerialization.Serialize(this, filePath);

            // Clearing the trail after the save keeps entries already written from being added to
            // the next run's file.
            AuditTrails.Clear();
            m_isDataSaved = true;
        }

        /// <summary>
        /// Add log to audit trail list
        /// </summary>
        public void WriteLogToAuditTrail(string message)
        {
            // Only the empty string is filtered out. A null message still adds an entry that holds
            // just the timestamp and the separator.
            if (message != string.Empty)
            {
                // AuditTrails can be null after the setter or deserialization, so it is created
                // again instead of failing.
                if (AuditTrails == null)
                    AuditTrails = new List<string>();

                DateTime ts = DateTime.Now;
                // The date and time use the current culture's short formats, so the entry text
                // depends on the machine's locale.
                AuditTrails.Add(string.Format("{0} {1}|{2}", ts.ToShortDateString(), ts.ToShortTimeString(), message)); // to avoid adding empty string in the list
            }
        }

        /// <summary>
        /// Reset properties.
        /// </summary>
        public void Reset()
        {
            // Dispose clears the existing lists in place and does not replace them, and it drops
            // ThermalConfiguration. The audit trail is therefore lost on Reset.
            Dispose();
            ProtocolName = string.Empty;
            ProtocolVersion = string.Empty;
            // A fresh run starts with eight samples.
            SampleSize = 8;
            PCRCycleNumber = DEFAULT_PCR_VALUE;
            AliquoteSample = (RunMode == RunMode.Pre_PCROnly ) ? false : true;
            IsSupportAliquoteSample = false;
            CaptureSize = CaptureSizeInfo.NotApplicable;
            IsByPassExpirationDate = false;
            PrePCRCycleNumber = DEFAULT_PCR_VALUE;
            SampleType = string.Empty;
            InputAmount = DEFAULT_PCR_VALUE;
            GetPrePCROperation = false;
            m_oriPCRCycleNumber = DEFAULT_PCR_VALUE;
            ResetEnzymaticFragmentation();
            PCRCycleOffset = 0;
            ConfirmationMessage = string.Empty;
        }

        /// <summary>
        /// Returns EF to NotApplicable with zero durations and operation ID. After this,
        /// WriteEnzymaticFragmentationLog writes nothing and ValidatEFDurationRange accepts any
        /// input.
        /// </summary>
        public void ResetEnzymaticFragmentation()
        {
            m_defaultProtocolEFDuration = DEFAULT_PCR_VALUE;
            m_defaultEFDuration = DEFAULT_PCR_VALUE;
            EnzymaticFragmentation = EnzymaticFragmentationInfo.NotApplicable;
            EnzymaticFragmentationDuration = 0;
            m_EFOperationID = 0;
            m_isEFVisible = false;
        }

        /// <summary>
        /// Write Post PCR Cycle Log.
        /// </summary>
        public void WritePostPCRLog()
        {
            try
            {
                // An entry is written only when the user's value differs from the baseline. If no
                // probe labware was found, both values are 0 until the user edits PCRCycleNumber.
                if (PCRCycleNumber != OriPCRCycleNumber)
                {
                    string log = string.Format("Post-Capture PCR cycle number changed from {0} to {1}", OriPCRCycleNumber, PCRCycleNumber);
                    WriteLogToAuditTrail(log);
                    DebugLogger.Instance.AddDebug("RunDataModel", "Post-Capture PCR Cycles change", log);
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to HandleException.Process here instead of propagating to the
                // caller.
                HandleException.Process("RunDataModel.WritePostPCRLog", ex);
            }
        }

        /// <summary>
        /// Write pre-PCR cycle number to log.
        /// </summary>
        public void WritePrePCRLog()
        {
            if (!GetPrePCROperation)
                return;

            try
            {
                // The baseline stays 0 when the config file is missing, fails to load or has no
                // match. Any non-zero pre-capture value is then logged as a change from 0.
                int oriPrePCRCyclerNumber = 0;
                // The thermal config path is the selected protocol folder joined with the file
                // name of the ThermalConfig setting category.
                string configFilePath = string.Format("{0}/{1}",
                                                            CoreIntergration.Instance.SelectedProtocolFolderPath,
                                                            CoreIntergration.Instance.GetSettingCategory(Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.SettingCategory.ThermalConfig).FileName
                                                            );
                if (File.Exists(configFilePath))
                {
                    ThermalConfiguration tempConfig = XMLSerialization.Deserialize<ThermalConfiguration>(configFilePath);
                    if (tempConfig != null)
                    {
                        // Only the first PreAmplification whose SampleType matches is searched.
                        // For example, with SampleType "DNA" and InputAmount 50, a sample with
                        // Cycles 8 makes 8 the baseline, and a PrePCRCycleNumber of 10 is logged
                        // as "from 8 to 10".
                        foreach (PreAmplification pamp in tempConfig.PreAmplificationCollection)
                        {
                            if (pamp.SampleType != SampleType)
                                continue;

                            foreach (Sample sample in pamp.SampleCollection)
                            {
                                if (sample.InputAmount != InputAmount)
                                    continue;

                                oriPrePCRCyclerNumber = sample.Cycles;
                                break;
                            }

                            // This break ends the outer loop even when no sample matched, so later
                            // entries with the same sample type are never checked.
                            break;
                        }
                    }
                }

                if (PrePCRCycleNumber != oriPrePCRCyclerNumber)
                {
                    string log = string.Format("Pre-Capture PCR cycle number changed from {0} to {1}", oriPrePCRCyclerNumber, PrePCRCycleNumber);
                    WriteLogToAuditTrail(log);
                    DebugLogger.Instance.AddDebug("RunDataModel", "Pre-Capture PCR Cycles change", log);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("RunDataModel.WritePrePCRLog", ex);
            }
        }

        /// <summary>
        /// Get probe labware
        /// </summary>
        /// <returns></returns>
        private LabwareInfo GetProbeLabware()
        {
            // Returns the first labware with ID 4 in column 3, or null if there is none;
            // UpdatePCRCycle treats null as "no change".
            return LabwareInfos.Find(delegate(LabwareInfo li) { return (li.ID == 4 && li.Column == 3); });
        }

        /// <summary>
        /// Update the enzymatic fragmentation duration. 
        /// </summary>
        public void UpdateDefaultEFDuration(ushort duration, int operationID)
        {
            // duration is in seconds. Integer division drops leftover seconds: 1830 s gives 30
            // minutes and a default of 1800 s. 30 s gives 0 minutes, which is clamped to 1, or 60
            // s. 65535 s gives 1092 minutes, which is clamped to 120, or 7200 s.
            m_defaultProtocolEFDuration = duration; //save raw value from the protocol

            int minuteValue = duration / 60;
            if (minuteValue < EF_MIN_VALUE)
                minuteValue = EF_MIN_VALUE;
            else if (minuteValue > EF_MAX_VALUE)
                minuteValue = EF_MAX_VALUE;

            m_defaultEFDuration = minuteValue * 60; //save converted value
            m_EFOperationID = operationID;
            // The current duration starts equal to the default, so no duration-change entry is
            // logged unless the user edits it.
            EnzymaticFragmentationDuration = m_defaultEFDuration;
        }

        /// <summary>
        /// Get enzymatic fragmentation display string from the protocol file or new settings.
        /// </summary>
        /// <returns></returns>
        public string GetEnzymaticFragmentationDisplayString()
        {
            // With Yes and a positive duration, the text is whole minutes, so 1800 s shows "30
            // minute(s)". Yes with zero duration shows "Yes", No shows "No", and NotApplicable
            // shows an empty string.
            switch (EnzymaticFragmentation)
            {
                case EnzymaticFragmentationInfo.Yes:
                    return EnzymaticFragmentationDuration > 0? string.Format("{0} minute(s)", (EnzymaticFragmentationDuration / 60)) : "Yes";
                case EnzymaticFragmentationInfo.No:
                    return "No";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Write log if the enzymatic fragmentation settings are changed.
        /// </summary>
        public void WriteEnzymaticFragmentationLog()
        {
            // Unless EF is NotApplicable, the selection sentence is always logged, even when
            // nothing changed.
            if (EnzymaticFragmentation == EnzymaticFragmentationInfo.NotApplicable)
                return;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("The selection of Enzymatic Fragmentation  is {0}. ", EnzymaticFragmentation);
            if (EnzymaticFragmentation == EnzymaticFragmentationInfo.Yes)
            {
                // A difference here means clamping changed the protocol value. For example, 1830 s
                // becomes 1800 s, and the entry reads "from 1830s to 1800s".
                if (m_defaultProtocolEFDuration != m_defaultEFDuration)
                {
                    sb.AppendFormat("Default Enzymatic Fragmentation duration changed from {0}s to {1}s. ", m_defaultProtocolEFDuration, m_defaultEFDuration);
                }

                // The old value is printed as bare minutes and the new one as display text. A
                // default of 1800 s and a current value of 2700 s give "changed from 30 to 45
                // minute(s)."
                if (EnzymaticFragmentationDuration != m_defaultEFDuration)
                {
                    sb.AppendFormat("Enzymatic Fragmentation duration changed from {0} to {1}.",
                       m_defaultEFDuration / 60, GetEnzymaticFragmentationDisplayString());
                }
            }

            WriteLogToAuditTrail(sb.ToString());
            DebugLogger.Instance.AddDebug("RunDataModel", "Enzymatic Fragmentation", sb.ToString());
        }

        /// <summary>
        /// Verify if the value of EF Duration is within the valid range.
        /// </summary>
        /// <param name="durationInText"></param>
        /// <returns></returns>
        public string ValidatEFDurationRange(string durationInText)
        {
            // Validation runs only when EF is Yes and an EF operation exists; otherwise an empty
            // string, meaning valid, is returned. Valid input also updates
            // EnzymaticFragmentationDuration as a side effect.
            if (EnzymaticFragmentation == EnzymaticFragmentationInfo.Yes && EnzymaticFragmentationID > 0)
            {
                if (string.IsNullOrEmpty(durationInText))
                {
                    return "Enter the duration of Enzymatic Fragmentation.";
                }

                // Convert.ToUInt16 throws FormatException for non-numeric text and
                // OverflowException for negative numbers or numbers above 65535. Nothing in this
                // method catches them.
                int durationInMinute = Convert.ToUInt16(durationInText);

                if (durationInMinute >= EF_MIN_VALUE && durationInMinute <= EF_MAX_VALUE)
                {
                    // For example, the input "45" stores 2700 seconds, while "0" or "121" returns
                    // the range message and leaves the duration unchanged.
                    EnzymaticFragmentationDuration = durationInMinute * 60; // convert to second
                    return string.Empty;
                }

                return string.Format("Enter a time from {0} - {1} minutes for Enzymatic Fragmentation.", EF_MIN_VALUE, EF_MAX_VALUE);
            }
            return string.Empty; 
        }

        /// <summary>
        /// Verify if the PCR values is within the valid range.
        /// </summary>
        /// <param name="pcr"></param>
        /// <param name="pcrName"></param>
        /// <returns></returns>
        public string ValidatePCRCycle(int pcr, string pcrName)
        {
            // An empty string means valid. For example, a pcr of 0 with pcrName "Pre-Capture"
            // returns "The Pre-Capture PCR Cycle should be a number from 1 to 99."
            return ((pcr < PCR_MIN_VALUE || pcr > PCR_MAX_VALUE)
                           ? string.Format("The {0} PCR Cycle should be a number from {1} to {2}.", pcrName, PCR_MIN_VALUE, PCR_MAX_VALUE)
                           : string.Empty);
        }

        /// <summary>
        /// Get a (possibly truncated) version of the protocol for displaying
        /// </summary>
        public string GetDisplayedProtocolName()
        {
            // A name of exactly 35 characters is returned unchanged. Longer names become their
            // first 35 characters plus "...", which is 38 characters in all. Null or empty names
            // give an empty string.
            if(!String.IsNullOrEmpty(this.ProtocolName))
                return (this.ProtocolName.Length > PROTOCOL_NAME_MAX_DISP_CHAR ? String.Format("{0}...", this.ProtocolName.Substring(0, PROTOCOL_NAME_MAX_DISP_CHAR)) : this.ProtocolName);
            else
                return string.Empty;
	    }

        /// <summary>
        /// Reset some properties for rescan.
        /// </summary>
        public void ResetForRescan()
        {
            // Only the labware and the post-capture cycle state are cleared. EF settings,
            // pre-capture values, samples and the audit trail stay as they are for the rescanned
            // run.
            if (LabwareInfos != null)
            {
                LabwareInfos.Clear();
            }
            m_oriPCRCycleNumber = DEFAULT_PCR_VALUE;
            PCRCycleNumber = DEFAULT_PCR_VALUE;
            CaptureSize = CaptureSizeInfo.NotApplicable;
        }

        #endregion


        #region Destructor

        /// <summary>
        /// The lists are cleared in place, so any other code holding the same list instances sees
        /// them empty too. The same holds for the thermal configuration's collections, which are
        /// cleared before the reference is dropped.
        /// </summary>
        public void Dispose()
        {
            if (AuditTrails != null)
            {
                AuditTrails.Clear();
            }

            if (Samples != null)
            {
                Samples.Clear();
            }

            if (LabwareInfos != null)
            {
                LabwareInfos.Clear();
            }

            if (ThermalConfiguration != null)
            {
                if (ThermalConfiguration.PostAmplificationCollection != null)
                    ThermalConfiguration.PostAmplificationCollection.Clear();

                if (ThermalConfiguration.PreAmplificationCollection != null)
                    ThermalConfiguration.PreAmplificationCollection.Clear();

                ThermalConfiguration = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// A container for repeated Item elements. ItemList stays null until it is assigned or filled
    /// by deserialization.
    /// </summary>
    public class AdjustmentSpec
    {
        private List<Item> m_itemList;

        [XmlElement("Item")]
        public List<Item> ItemList
        {
            get { return m_itemList; }
            set { m_itemList = value; }
        }

        public AdjustmentSpec()
        {
        }
    }

    /// <summary>
    /// One name, description and value triple, read from XML attributes; Value is kept as text and
    /// is not parsed here.
    /// </summary>
    public class Item
    {
        private string m_name;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        private string m_description;

        [XmlAttribute("Description")]
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        private string m_value;

        [XmlAttribute("Value")]
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public Item()
        {
        }
    }

    /// <summary>
    /// Maps an element with Name, ID and IsMultipleThread attributes and repeated TestCase
    /// children. TestCaseList stays null until it is assigned or deserialized.
    /// </summary>
    public class Module
    {
        private List<TestCase> m_TestCaseList;

        [XmlElement("TestCase")]
        public List<TestCase> TestCaseList
        {
            get { return m_TestCaseList; }
            set { m_TestCaseList = value; }
        }

        private String m_name;

        [XmlAttribute("Name")]
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        private String m_Id;

        [XmlAttribute("ID")]
        public String Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        private bool m_isMultipleThread;

        [XmlAttribute("IsMultipleThread")]
        public bool IsMultipleThread
        {
            get { return m_isMultipleThread; }
            set { m_isMultipleThread = value; }
        }
    }
}
