/*
 * Holds the summary of one diagnostic or self-test run as XML attributes of a DiagnosticResult
 * element: who ran it, which instrument, when, how many tests ran or were skipped, and the
 * estimated duration. Dates, times and the duration are stored as preformatted strings, so
 * whatever text a caller writes is what goes to the file. SelfTestList.Initialize fills most
 * fields when a run is planned, and Reset clears them before the next run.
 */
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// File process to log go/no go xml from xml are stored in this class
    /// </summary>
    public class DiagnosticResult
    {
        string userName;
        string instrumentName;
        string serialNumber;
        /// <summary>
        /// Date, start and end times are plain text. Initialize writes StartTime as 24-hour
        /// "HH:mm:ss" and does not set Date or EndTime.
        /// </summary>
        string date;
        string startTime;
        string endTime;
        /// <summary>
        /// In Initialize this is set to ihcTestCount plus uiTestCount; skipped tests are not part
        /// of it.
        /// </summary>
        int totalCount;
        /// <summary>
        /// Nothing shown in this model sets passCount apart from Reset zeroing it.
        /// </summary>
        int passCount;
        int skipCount;
        /// <summary>
        /// Initialize counts here every enabled test outside the UserInteraction module that will
        /// run, verify-teach-point tests included.
        /// </summary>
        int ihcTestCount;
        /// <summary>
        /// Counts only enabled tests of the UserInteraction module.
        /// </summary>
        int uiTestCount;
        /// <summary>
        /// Text form of an integer duration sum, in the same units as TestCase.Duration.
        /// </summary>
        string ihcTestDuration;

        /// <summary>
        /// userName of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("userName")]
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }
        /// <summary>
        /// instrumentName of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("instrumentName")]
        public string InstrumentName
        {
            get
            {
                return instrumentName;
            }
            set
            {
                instrumentName = value;
            }
        }
        /// <summary>
        /// serialNumber of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("serialNumber")]
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
            }
        }
        /// <summary>
        /// date of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Date")]
        public string Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }
        /// <summary>
        /// startTime of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("startTime")]
        public string StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
            }
        }
        /// <summary>
        /// endTime of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("endTime")]
        public string EndTime
        {
            get
            {
                return endTime;
            }
            set
            {
                endTime = value;
            }
        }
        /// <summary>
        /// totalCount of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("totalCount")]
        public int TotalCount
        {
            get
            {
                return totalCount;
            }
            set
            {
                totalCount = value;
            }
        }
        /// <summary>
        /// passCount of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("passCount")]
        public int PassCount
        {
            get
            {
                return passCount;
            }
            set
            {
                passCount = value;
            }
        }
        /// <summary>
        /// skipCount of the DiagnosticResult
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("skipCount")]
        public int SkipCount
        {
            get
            {
                return skipCount;
            }
            set
            {
                skipCount = value;
            }
        }

        /// <summary>
        /// The XML attribute name is ihcTestCount, not the property name, so renaming this property
        /// leaves saved files readable but changing the attribute string does not.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ihcTestCount")]
        public int TotaIHCtest
        {
            get
            {
                return ihcTestCount;
            }
            set
            {
                ihcTestCount = value;
            }
        }

        /// <summary>
        /// Stored under the attribute name uiTestCount, which is what existing XML files must
        /// contain.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("uiTestCount")]
        public int TotalUItest
        {
            get
            {
                return uiTestCount;
            }
            set
            {
                uiTestCount = value;
            }
        }

        /// <summary>
        /// Initialize writes the single-thread duration sum plus the largest multi-thread module
        /// total, e.g. 10 + 50 gives "60".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ihcTestDuration")]
        public string IhcTestDuration
        {
            get
            {
                return ihcTestDuration;
            }
            set
            {
                ihcTestDuration = value;
            }
        }

        /// <summary>
        /// Strings become empty rather than null, so XmlSerializer still writes each attribute,
        /// which it leaves out for a null string.
        /// </summary>
        public void Reset()
        {
            UserName = string.Empty;
            InstrumentName = string.Empty;
            SerialNumber = string.Empty;
            Date = string.Empty;
            StartTime = string.Empty;
            EndTime = string.Empty;
            TotalCount = 0;
            PassCount = 0;
            SkipCount = 0;
            TotaIHCtest = 0;
            TotalUItest = 0;
            // Set to "0" rather than empty so the field still holds a number after a reset.
            IhcTestDuration = "0";
        }
    }
}
