/*
 * Root object for the diagnostic suite XML. It holds the modules with their test cases, the
 * adjustment specs, a run summary and module versions, all read and written by XmlSerializer
 * through Serialize and Deserializer. Initialize plans a run by walking every test case and
 * skipping those disabled for the run type. It sorts the selected tests into three maps of module
 * index to test case indexes, sums their durations and fills the run summary. Reset clears
 * per-test results, the summary and the versions before a new run. It leaves the maps and duration
 * totals that Initialize adds to untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.SystemSettings;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
	/// SelfTestList class is  used for serializing and deserializing the xml elements into class and vice versa
	/// </summary>
	public class SelfTestList
	{
        #region Private Variables.

        /// <summary>
        /// Module names that Initialize compares with ==, so matching is exact and case-sensitive.
        /// </summary>
        private const string UI_MODULE = "UserInteraction";
        private const string VERIFY_TEACH_MODULE = "VerifyTeachPoint";
        private const string MODULE_PCR = "PCR";
        private const string MODULE_HSM = "HSM";
        private const string MODULE_CHILLER = "Chiller";

        #endregion

		//To get module list from diagSuite.xml file
		List<Module> moduleList;
		//To get AdjustmentSpec list from diagSuite.xml file
		List<AdjustmentSpec> adjustmentSpec;
		//To get diagnosticResult as item from diagSuite.xml file
        DiagnosticResult diagResList;
		//To get modulesVersion as item from diagSuite.xml file
		ModulesVersion modulesVer;

        /// <summary>
        /// Module index to the test case indexes chosen in it, in visit order. Indexes point into
        /// ModuleList and each TestCaseList, so reordering those lists after Initialize makes the
        /// entries point at other tests.
        /// </summary>
        Dictionary<int, List<int>> m_verifyTeachPointDict = new Dictionary<int, List<int>>();
        /// <summary>
        /// Tests from modules that are not multi-threaded; their durations add straight into the
        /// total.
        /// </summary>
        Dictionary<int, List<int>> m_singleThreadDict = new Dictionary<int, List<int>>();
        /// <summary>
        /// Tests from modules flagged IsMultipleThread; only PCR, HSM and Chiller totals affect the
        /// duration estimate.
        /// </summary>
        Dictionary<int, List<int>> m_multiThreadDict = new Dictionary<int, List<int>>();

        /// <summary>
        /// Sums of Duration for selected tests in each multi-threaded module. Only the largest of
        /// the three is added to the estimated run duration.
        /// </summary>
        int m_PCRModuleDuration = 0;
        int m_hsmModuleDuration = 0;
        int m_chillerModuleDuration = 0;
        /// <summary>
		/// ModuleList of the SelfTestList
		/// </summary>
		[XmlElement("Module")]
		public List<Module> ModuleList
		{
			set
			{
				moduleList = value;
			}
			get { return moduleList; }
		}
		/// <summary>
		/// AdjustmentSpec of the SelfTestList
		/// </summary>
		[XmlElement("AdjustmentSpec")]
		public List<AdjustmentSpec> AdjustmentSpec
		{
			set
			{
				adjustmentSpec = value;
			}
			get { return adjustmentSpec; }
		}
		/// <summary>
		/// diagnosticResult of the SelfTestList
		/// </summary>
		[XmlElement("DiagnosticResult")]
		public DiagnosticResult DiagResList
		{
			set{diagResList = value;}
			get{return diagResList;}
		}
		/// <summary>
		/// modulesVersion of the SelfTestList
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("ModulesVersion")]
		public ModulesVersion ModulesVer
		{
			set{modulesVer = value;}
			get{return modulesVer;}
		}

        /// <summary>
        /// XmlIgnore keeps these computed maps and totals out of the XML; after Deserializer they
        /// start empty.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, List<int>> VerifyTeachPointDictionary
        {
            get
            {
                return m_verifyTeachPointDict;
            }
        }

        [XmlIgnore]
        public Dictionary<int, List<int>> SingleThreadDictionary
        {
            get
            {
                return m_singleThreadDict;
            }
        }

        [XmlIgnore]
        public Dictionary<int, List<int>> MultiThreadDictionary
        {
            get
            {
                return m_multiThreadDict;
            }
        }

        [XmlIgnore]
        public int PCRModuleDuration
        {
            get
            {
                return m_PCRModuleDuration;
            }
        }

        [XmlIgnore]
        public int HSMModuleDuration
        {
            get
            {
                return m_hsmModuleDuration;
            }
        }

        [XmlIgnore]
        public int ChillerModuleDuration
        {
            get
            {
                return m_chillerModuleDuration;
            }
        }

		/// <summary>
		/// Serializing xml elements 
		/// </summary>
		/// <param name="selfTest">SelfTestList</param>
	    public void Serialize(SelfTestList selfTest, string path)
		{
			// Create an instance of the XmlSerializer class;
			// specify the type of object to serialize.
			XmlSerializer serializer = new XmlSerializer(typeof(SelfTestList));
			// StreamWriter(path) overwrites any existing file, and the using block closes it even
			// if serialization throws.
			using (TextWriter writer = new StreamWriter(path))
			{
				// Writes the passed object, not necessarily this instance.
				serializer.Serialize(writer, selfTest);
			}
		}

		/// <summary>
		/// Deserializing from xml elements  
		/// </summary>
		/// <returns>SelfTestList</returns>
		public SelfTestList Deserializer(string path)
		{
			// Create an instance of the XmlSerializer class;
			// specify the type of object to be deserialized.
			XmlSerializer serializer = new XmlSerializer(typeof(SelfTestList));

			// A TextReader is needed to read the XML document.
			TextReader reader = new StreamReader(path);
			/* Use the Deserialize method to restore the object's state with
			data from the XML document. */
			object obj = serializer.Deserialize(reader);
			// Deserialize builds a new object; this instance is not changed, and the caller must
			// use the returned one.
			SelfTestList tempObjects = (SelfTestList)obj;
			reader.Close();

			return tempObjects;

		}

        /// <summary>
        /// Tolerates null lists and null entries at every level, so it can run on a partly loaded
        /// suite.
        /// </summary>
        public void Reset()
        {
            if (ModuleList != null && ModuleList.Count > 0)
            {
                foreach (Module module in ModuleList)
                {
                    if (module == null)
                        continue;

                    if (module.TestCaseList == null || module.TestCaseList.Count == 0)
                        continue;

                    foreach (TestCase testcase in module.TestCaseList)
                    {
                        if (testcase != null)
                            testcase.Reset();
                    }
                }
            }

            if (DiagResList != null)
            {
                DiagResList.Reset();
            }

            if (ModulesVer != null)
            {
                ModulesVer.Reset();
            }
        }

        /// <summary>
        /// Requires ModuleList, every TestCaseList and DiagResList to be non-null. Example in
        /// diagnostic mode with all tests enabled: a multi-thread PCR module with selected tests of
        /// 30 and 20, a multi-thread Chiller module with a selected test of 40, and a single-thread
        /// module with one selected 10 and one unselected. This gives cnt 4, skipCnt 1, a
        /// single-thread sum of 10, PCR 50, Chiller 40 and HSM 0, so the duration is 10 + 50 =
        /// "60".
        /// </summary>
        public void Initialize(bool isIHC)
        {
            int uiCnt = 0;
            int cnt = 0;
            int skipCnt = 0;
            bool istestCaseEnabled = false;
            int singleThreadDuration = 0;

            for (int moduleIndex = 0; moduleIndex < ModuleList.Count; moduleIndex++)
            {
                for (int testCaseIndex = 0; testCaseIndex < ModuleList[moduleIndex].TestCaseList.Count; testCaseIndex++)
                {
                    // Tests not enabled for the current run type are passed over entirely: not
                    // counted, not marked Skipped, and their Result is left as it was.
                    if (isIHC && !ModuleList[moduleIndex].TestCaseList[testCaseIndex].EnableOnIHC)
                    {
                        continue;
                    }
                    else if (!isIHC && !ModuleList[moduleIndex].TestCaseList[testCaseIndex].EnableOnDiagnostic)
                    {
                        continue;
                    }

                    // In IHC every enabled test runs whatever IsSelected says; in diagnostic mode
                    // only the selected ones run.
                    istestCaseEnabled = isIHC || ModuleList[moduleIndex].TestCaseList[testCaseIndex].IsSelected;

                    if (istestCaseEnabled)
                    {
                        if (ModuleList[moduleIndex].Name == UI_MODULE)
                        {
                            // UI tests are only counted; they go into no map and add no duration.
                            uiCnt++;
                        }
                        else if (ModuleList[moduleIndex].Name == VERIFY_TEACH_MODULE)
                        {
                            // Verify-teach-point tests always run in diagnostic mode. In IHC they
                            // run only on the first IHC run with auto-verify enabled, and
                            // otherwise they are marked Skipped.
                            if ((Bar.StaticControl.Instance.IsFirstRunIHC
                                && CoreLibrary.CoreIntergration.Instance.AutoTeachSettings.RunAutoVerifyOnIHC)
                                || !isIHC)
                            {
                                CheckAndAddToSelfTestDictionary(m_verifyTeachPointDict, moduleIndex, testCaseIndex);
                                // Its duration joins the single-thread total even though the test
                                // goes into its own map.
                                singleThreadDuration += ModuleList[moduleIndex].TestCaseList[testCaseIndex].Duration;
                                cnt++;
                            }
                            else
                            {
                                ModuleList[moduleIndex].TestCaseList[testCaseIndex].Result = DiagUserTestStatus.Skipped.ToString();
                                skipCnt++;
                            }
                        }
                        else
                        {
                            // Counted before the thread split, so both single- and multi-thread
                            // tests add to the IHC test count.
                            cnt++;

                            if (ModuleList[moduleIndex].IsMultipleThread)
                            {
                                CheckAndAddToSelfTestDictionary(m_multiThreadDict, moduleIndex, testCaseIndex);

                                // A multi-threaded module with any other name is mapped but adds
                                // nothing to the duration estimate.
                                switch (ModuleList[moduleIndex].Name)
                                {
                                    case MODULE_PCR:
                                        m_PCRModuleDuration += ModuleList[moduleIndex].TestCaseList[testCaseIndex].Duration;
                                        break;
                                    case MODULE_HSM:
                                        m_hsmModuleDuration += ModuleList[moduleIndex].TestCaseList[testCaseIndex].Duration;
                                        break;
                                    case MODULE_CHILLER:
                                        m_chillerModuleDuration += ModuleList[moduleIndex].TestCaseList[testCaseIndex].Duration;
                                        break;
                                }
                            }
                            else
                            {
                                CheckAndAddToSelfTestDictionary(m_singleThreadDict, moduleIndex, testCaseIndex);
                                singleThreadDuration += ModuleList[moduleIndex].TestCaseList[testCaseIndex].Duration;
                            }
                        }
                    }
                    else
                    {
                        // Enabled but unselected diagnostic tests are marked Skipped and counted.
                        ModuleList[moduleIndex].TestCaseList[testCaseIndex].Result = DiagUserTestStatus.Skipped.ToString();
                        skipCnt++;
                    }
                }
            }

            // The summary is filled only after the loop, when all counts are final.
            DiagResList.UserName = CoreLibrary.CoreIntergration.Instance.User;
            DiagResList.InstrumentName = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentName);
            DiagResList.SerialNumber = InstrumentSettingsHelper.ReadFromTxt(InstrumentInformation.InstrumentSerialNumber);
            DiagResList.StartTime = System.DateTime.Now.ToString("HH:mm:ss");
            DiagResList.TotaIHCtest = cnt;
            DiagResList.TotalUItest = uiCnt;
            // Skipped tests are excluded, e.g. 4 run plus 2 UI gives 6 whatever skipCnt is.
            DiagResList.TotalCount = cnt + uiCnt;
            DiagResList.SkipCount = skipCnt;
            // Single-thread time runs in sequence and is summed, while only the longest
            // multi-thread module counts.
            DiagResList.IhcTestDuration = (singleThreadDuration + UpdateMaxDurationFromMultiThread()).ToString();
        }

        /// <summary>
        /// Appends testCaseIndex to the list for moduleIndex, creating the list on the first test
        /// of that module. Calling it twice with the same pair stores the index twice.
        /// </summary>
        private void CheckAndAddToSelfTestDictionary(Dictionary<int, List<int>> dict, int moduleIndex, int testCaseIndex)
        {
            List<int> tempList = new List<int>();

            if (dict.ContainsKey(moduleIndex))
            {
                dict.TryGetValue(moduleIndex, out tempList);
                tempList.Add(testCaseIndex);
                dict[moduleIndex] = tempList;
            }
            else
            {
                dict.Add(moduleIndex, new List<int>() { testCaseIndex });
            }
        }

        /// <summary>
        /// Returns the largest of the three module totals, e.g. PCR 50, HSM 0 and Chiller 40 give
        /// 50. The list always has three entries, so Max never sees an empty list.
        /// </summary>
        private int UpdateMaxDurationFromMultiThread()
        {
            List<int> durationList = new List<int>();
            durationList.Add(PCRModuleDuration);
            durationList.Add(HSMModuleDuration);
            durationList.Add(ChillerModuleDuration);

            return durationList.Max();
        }
	}
}
