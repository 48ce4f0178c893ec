/*
 * Runs a set of diagnostic test cases against the instrument and writes each outcome back into the
 * same SelfTestList object, which the events and the saved report then carry. The list-taking
 * overload of PerformInstrumentHealthCheck prepares the hardware on a diagnostic run, then drives
 * RunModule for each single-thread module in turn, RunMultiThreadModules for the parallel ones and
 * VerifyTeachPoints last, before LogSelfTestResult writes the report. RunModule builds each
 * module's test object by reflection, and RunTestCase binds each test method's parameters by name.
 * The fields m_isIHC, m_totalTest and m_currentTest are shared by all of these, and m_currentTest
 * is advanced with Interlocked because parallel modules finish tests at the same time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Ionic.Zip;

using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.BlueJay.AutoTeach;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.SelfTests;
using Module = Agilent.Instrumentation.Framework.Bluejay.Model.Module;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Runs the automatic self tests of Settings/SelfTestList.xml: the instrument health check at
    /// start-up and the tests the user picked on the diagnostic page. Each test case calls the
    /// method of the same name on the SelfTests class named after its module ("PCR" runs
    /// PCRSelfTest); lowSpec/highSpec come from the test case, isLastTestOfModule from its place
    /// in the module, and any other argument from the AdjustmentSpec item of the same name.
    /// Single-thread modules run one after the other, then the multi-thread modules (PCR, HSM,
    /// Chiller) run side by side, then the teach points are verified. Progress is reported through
    /// RaiseSelfTestEvent and the results are saved as a report.
    /// </summary>
    public class SelfTest
    {
        #region Enums

        /// <summary>
        /// The stage carried by each SelfTestEventArgs. Start, Running, UpdateMaxDuration and
        /// Finalizing report progress, End closes a normal run, and the remaining values name the
        /// reason a run stopped early or ended badly.
        /// </summary>
        public enum SelfTestState
        {
            Start,
            Running,
            UpdateMaxDuration,
            Finalizing,
            End,
            Error,
            TeachPointFail,
            HwInitFail,
            InitAutoTeachFail,
            LookDoorFail,
            FailToSetMotorRotation,
            SelfTestObjectEmpty
        }

        #endregion

        #region Private members

        /// <summary>
        /// The module name and "SelfTest" are appended directly after the trailing dot to form the
        /// full type name. Type.GetType without an assembly name searches only the calling assembly
        /// and mscorlib.
        /// </summary>
        private const string SELFTEST_NAMESPACE = "Agilent.Instrumentation.Framework.Bluejay.SelfTests.";
        /// <summary>
        /// A module with this name gets no reflected test object. Its ModuleVersion test case is
        /// answered by ReadModuleVersions instead.
        /// </summary>
        private const string MODULE_CAN = "CAN";
        private const string TEST_MODULE_VERSION = "ModuleVersion";
        /// <summary>
        /// A VerifyTeachPoint test case with this name is mapped to DeckStation.TipBox3. Every
        /// other name is parsed directly as a DeckStation.
        /// </summary>
        private const string TIPBOX = "TipBox";

        /// <summary>
        /// Set at the start of each run. It picks the report folder and file prefix in
        /// LogSelfTestResult and is passed on to AutoTeachingSelfTest.
        /// </summary>
        private bool m_isIHC = false;
        /// <summary>
        /// Taken from DiagResList.TotaIHCtest once hardware preparation has passed and sent as the
        /// total in every event. Events raised before that point carry whatever value the field
        /// already held.
        /// </summary>
        private int m_totalTest = 0;
        /// <summary>
        /// Count of finished test cases, reset at the start of each run. RunModule and
        /// VerifyTeachPoints add one after recording each result, so a Running event always
        /// includes the test that just ended.
        /// </summary>
        private int m_currentTest = 0;

        #endregion

        #region Events

        /// <summary>
        /// Raised synchronously on whichever thread reaches the stage. Running events from
        /// RunMultiThreadModules come from its worker threads, so handlers can be called from
        /// several threads at once.
        /// </summary>
        public event EventHandler<SelfTestEventArgs> RaiseSelfTestEvent;

        #endregion

        #region Public methods

        /// <summary>
        /// Start-up health check: loads the test list and runs every test case enabled on IHC.
        /// </summary>
        public void PerformInstrumentHealthCheck(bool isIHC)
        {
            SelfTestList selfTestList = null;
            try
            {
                // The list is read from the Settings folder under the application path. Reset runs
                // before Initialize(isIHC), so the schedule is prepared from a cleared state.
                selfTestList = new SelfTestList().Deserializer(string.Format("{0}/Settings/SelfTestList.xml", PathCollection.CurrentAppPath));
                selfTestList.Reset();
                selfTestList.Initialize(isIHC);
            }
            catch (Exception ex)
            {
                HandleException.Process("SelfTest.PerformInstrumentHealthCheck: " + ex.Message);
                // Any failure while loading or preparing the list leaves it null. The overload
                // below then reports SelfTestObjectEmpty instead of throwing.
                selfTestList = null;
            }
            // Called with isUserAbort false, so a diagnostic run started here (isIHC false) still
            // locks the door and initialises the hardware.
            PerformInstrumentHealthCheck(isIHC, selfTestList, false, false);
        }

        /// <summary>
        /// Runs the test cases of an initialised list. The diagnostic run (isIHC false) locks the
        /// door and initialises the hardware first; a user abort during the user interaction
        /// tests marks the automatic tests aborted.
        /// </summary>
        public void PerformInstrumentHealthCheck(bool isIHC, SelfTestList selfTestList, bool isUserAbort, bool isContainUI)
        {
            m_isIHC = isIHC;
            // Reset before the null check, so even a SelfTestObjectEmpty event reports zero
            // finished tests.
            m_currentTest = 0;

            // All three parts are used below without further checks: the module list, the result
            // header and the schedule dictionaries built from them.
            if (selfTestList == null || selfTestList.ModuleList == null || selfTestList.DiagResList == null)
            {
                RaiseEvent(SelfTestState.SelfTestObjectEmpty, selfTestList);
                return;
            }

            try
            {
                // Only a diagnostic run that was not aborted prepares the hardware. The order is
                // lock door, initialise hardware, then cumulative motor rotation tracking. Each
                // failure ends the run with its own state before any Start event is raised.
                if (!isIHC && !isUserAbort)
                {
                    if (!StaticControl.Instance.LockDoor())
                    {
                        RaiseEvent(SelfTestState.LookDoorFail, selfTestList);
                        return;
                    }
                    if (!StaticControl.Instance.HardwareInitialization(true))
                    {
                        RaiseEvent(SelfTestState.HwInitFail, selfTestList);
                        return;
                    }
                    if (!StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.CumulativeMode, true))
                    {
                        RaiseEvent(SelfTestState.FailToSetMotorRotation, selfTestList);
                        return;
                    }
                }

                m_totalTest = selfTestList.DiagResList.TotaIHCtest;
                int duration = 0;
                // A missing or non-numeric duration leaves 0, because TryParse writes 0 on
                // failure, and the Start event then carries 0 seconds.
                int.TryParse(selfTestList.DiagResList.IhcTestDuration, out duration);
                RaiseEvent(SelfTestState.Start, selfTestList, duration);

                bool isPass = true;
                bool isTeachPointPass = true;
                bool isInitAutoTeachFail = false;

                if (isUserAbort)
                {
                    // An abort runs no test but still falls through to Finalizing and
                    // LogSelfTestResult, so the saved report records every scheduled case as
                    // Aborted.
                    MarkAborted(selfTestList);
                }
                else
                {
                    // Keys index ModuleList and values index that module's TestCaseList. Because
                    // the result is combined with &=, a failing module does not stop the next one
                    // from running.
                    foreach (KeyValuePair<int, List<int>> pair in selfTestList.SingleThreadDictionary)
                    {
                        isPass &= RunModule(selfTestList, pair.Key, pair.Value);
                    }

                    // Parallel modules start only after every single-thread module has finished.
                    isPass &= RunMultiThreadModules(selfTestList);

                    if (selfTestList.VerifyTeachPointDictionary.Count > 0)
                    {
                        // Teach points are verified last, and only when the schedule holds at
                        // least one VerifyTeachPoint case.
                        isTeachPointPass = VerifyTeachPoints(selfTestList, out isInitAutoTeachFail);
                    }
                }

                // Finalizing is raised before the report is written, and the closing state is
                // raised after it.
                RaiseEvent(SelfTestState.Finalizing, selfTestList);
                LogSelfTestResult(selfTestList);

                // The closing state is chosen in priority order. An auto-teach init failure wins
                // on any run. Failed tests and failed teach points turn into Error or
                // TeachPointFail only on the health check, so a diagnostic run ends with End even
                // when tests failed, leaving the results in the list. For example, a health check
                // with one failed test and one failed teach point reports Error.
                if (isInitAutoTeachFail)
                {
                    RaiseEvent(SelfTestState.InitAutoTeachFail, selfTestList);
                }
                else if (isIHC && !isPass)
                {
                    RaiseEvent(SelfTestState.Error, selfTestList);
                }
                else if (isIHC && !isTeachPointPass)
                {
                    RaiseEvent(SelfTestState.TeachPointFail, selfTestList);
                }
                else
                {
                    RaiseEvent(SelfTestState.End, selfTestList);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("SelfTest.PerformInstrumentHealthCheck: " + ex.Message);
                // An exception anywhere in the run ends it with Error. LogSelfTestResult is
                // skipped if the exception happened before that call was reached.
                RaiseEvent(SelfTestState.Error, selfTestList);
            }
        }

        /// <summary>
        /// Stamps the end of the run and the pass count, saves the list with the self test and
        /// error logs as a .res report (zip) under Files/Diagnostic/IHCResults or
        /// DiagnosticResults, and records the outcome in Diag_Info.txt.
        /// </summary>
        public void LogSelfTestResult(SelfTestList selfTestList)
        {
            try
            {
                // One timestamp feeds the date, end time, report name and info file, so all four
                // agree.
                DateTime now = DateTime.Now;
                int passCount = 0;
                bool isPass = true;
                // Only Error and Aborted mark the run failed. A result with any other value is
                // neither counted nor failing. For example, 10 cases with 8 Passed, 1 Error and 1
                // left unset give PassCount 8 and status Failed.
                foreach (Module module in selfTestList.ModuleList)
                {
                    if (module == null || module.TestCaseList == null)
                    {
                        continue;
                    }
                    foreach (TestCase testCase in module.TestCaseList)
                    {
                        if (testCase.Result == DiagUserTestStatus.Passed.ToString())
                        {
                            passCount++;
                        }
                        else if (testCase.Result == DiagUserTestStatus.Error.ToString() || testCase.Result == DiagUserTestStatus.Aborted.ToString())
                        {
                            isPass = false;
                        }
                    }
                }

                selfTestList.DiagResList.Date = now.ToString("yyyy-MM-dd");
                selfTestList.DiagResList.EndTime = now.ToString("HH:mm:ss");
                selfTestList.DiagResList.PassCount = passCount;

                string reportFolder = m_isIHC ? PathCollection.IHCResultsPath : PathCollection.DiagResultsPath;
                // The name is the prefix followed by the timestamp in yyyy-MM-dd_HH-mm-ss form, so
                // two runs saved within the same second would get the same name.
                string reportName = string.Format("{0}_{1}", m_isIHC ? "IHCResult" : "DiagnosticResult", now.ToString("yyyy-MM-dd_HH-mm-ss"));
                // The XML is first serialised into the temp folder, then added at the root of the
                // archive (empty directory path) and deleted after the save.
                string xmlPath = System.IO.Path.Combine(PathCollection.TempPath, reportName + ".xml");

                // CreateDirectory does nothing when the folder already exists, so both calls are
                // cheap on repeat runs.
                System.IO.Directory.CreateDirectory(reportFolder);
                System.IO.Directory.CreateDirectory(PathCollection.TempPath);
                selfTestList.Serialize(selfTestList, xmlPath);

                using (ZipFile zipFile = new ZipFile())
                {
                    zipFile.AddFile(xmlPath, string.Empty);
                    // The other result files are added to the same ZipFile object. This call must
                    // come before Save, or its entries would not reach the .res file.
                    CoreIntergration.Instance.StartZipResultFiles(zipFile);
                    zipFile.Save(System.IO.Path.Combine(reportFolder, reportName + ".res"));
                }
                // The temp XML is deleted only after a successful save. If Save throws, the catch
                // logs the error and the temp file stays.
                System.IO.File.Delete(xmlPath);

                // The info file is overwritten on every run, whether health check or diagnostic,
                // with exactly two key=value lines.
                System.IO.File.WriteAllText(PathCollection.DiagnosticInfoFileFullPath, string.Format("InstrumentHealthCheckStatus={0}\r\nDiagLastRunDate={1}\r\n",
                    isPass ? DiagUserTestStatus.Passed.ToString() : "Failed", now.ToString("yyyy-MM-dd HH:mm:ss")));
            }
            catch (Exception ex)
            {
                HandleException.Process("SelfTest.LogSelfTestResult: " + ex.Message);
            }
        }

        #endregion

        #region Private methods

        private void RaiseEvent(SelfTestState state, SelfTestList selfTestList)
        {
            RaiseEvent(state, selfTestList, 0);
        }

        private void RaiseEvent(SelfTestState state, SelfTestList selfTestList, int duration)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list, even if a handler unsubscribes between them.
            EventHandler<SelfTestEventArgs> handler = RaiseSelfTestEvent;
            if (handler != null)
            {
                // The counters are read at the moment of raising, so each event reflects the
                // progress reached at that point.
                handler(this, new SelfTestEventArgs(state, m_totalTest, m_currentTest, duration, selfTestList));
            }
        }

        private void MarkAborted(SelfTestList selfTestList)
        {
            // All three schedules are marked, so teach point cases also appear as Aborted in the
            // report.
            foreach (Dictionary<int, List<int>> dict in new Dictionary<int, List<int>>[] { selfTestList.SingleThreadDictionary, selfTestList.MultiThreadDictionary, selfTestList.VerifyTeachPointDictionary })
            {
                foreach (KeyValuePair<int, List<int>> pair in dict)
                {
                    foreach (int testIndex in pair.Value)
                    {
                        selfTestList.ModuleList[pair.Key].TestCaseList[testIndex].Result = DiagUserTestStatus.Aborted.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// The multi-thread modules each run on their own thread; the remaining time shown is the
        /// longest of them.
        /// </summary>
        private bool RunMultiThreadModules(SelfTestList selfTestList)
        {
            bool isPass = true;
            List<Thread> threads = new List<Thread>();
            // The parallel modules run together, so the slowest one bounds the remaining time. For
            // example, PCR 300, HSM 120 and Chiller 60 give 300.
            int maxDuration = Math.Max(selfTestList.PCRModuleDuration, Math.Max(selfTestList.HSMModuleDuration, selfTestList.ChillerModuleDuration));

            // With nothing to run in parallel, no UpdateMaxDuration event is raised.
            if (selfTestList.MultiThreadDictionary.Count == 0)
            {
                return true;
            }

            RaiseEvent(SelfTestState.UpdateMaxDuration, selfTestList, maxDuration);
            foreach (KeyValuePair<int, List<int>> pair in selfTestList.MultiThreadDictionary)
            {
                // Copying the loop variable gives each lambda its own module. In older C# a
                // captured foreach variable is shared across iterations.
                KeyValuePair<int, List<int>> modulePair = pair;
                Thread thread = new Thread(() =>
                {
                    // Threads only ever write false to the shared flag, so any failing module
                    // makes the result false, whichever thread writes last.
                    if (!RunModule(selfTestList, modulePair.Key, modulePair.Value))
                    {
                        isPass = false;
                    }
                });
                thread.Start();
                threads.Add(thread);
            }
            // Every thread is joined, so all results and Running events are in place before teach
            // point verification starts.
            foreach (Thread thread in threads)
            {
                thread.Join();
            }
            return isPass;
        }

        private bool RunModule(SelfTestList selfTestList, int moduleIndex, List<int> testIndexes)
        {
            Module module = selfTestList.ModuleList[moduleIndex];
            bool isPass = true;
            object testModule = null;

            if (module.Name != MODULE_CAN)
            {
                // The lookup ignores case and throws on an unknown name. On the single-thread path
                // that exception leaves RunModule and ends the whole run in the outer catch.
                Type testType = Type.GetType(SELFTEST_NAMESPACE + module.Name + "SelfTest", true, true);
                testModule = Activator.CreateInstance(testType);
            }

            // The last-test flag is based on position in the scheduled indexes, not in the
            // module's full list. For example, indexes [0, 2, 5] give true only to case 5.
            for (int i = 0; i < testIndexes.Count; i++)
            {
                TestCase testCase = module.TestCaseList[testIndexes[i]];
                DateTime start = DateTime.Now;
                bool result = false;
                try
                {
                    if (module.Name == MODULE_CAN && testCase.Name == TEST_MODULE_VERSION)
                    {
                        result = ReadModuleVersions(selfTestList);
                    }
                    else
                    {
                        result = RunTestCase(selfTestList, testModule, testCase, i == testIndexes.Count - 1);
                    }
                }
                catch (Exception ex)
                {
                    // Invoke wraps a test's own exception in a TargetInvocationException, so the
                    // inner one is unwrapped to record the test's real message.
                    Exception cause = (ex is TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
                    testCase.ErrDiscription = cause.Message;
                    HandleException.Process(string.Format("SelfTest.RunModule: {0}.{1}: {2}", module.Name, testCase.Name, cause.Message));
                }

                // The duration is truncated to whole seconds, so a test shorter than one second
                // records "0".
                testCase.RunDuration = ((int)(DateTime.Now - start).TotalSeconds).ToString();
                // result starts false, so any exception above is recorded as Error.
                testCase.Result = (result ? DiagUserTestStatus.Passed : DiagUserTestStatus.Error).ToString();
                isPass &= result;

                Interlocked.Increment(ref m_currentTest);
                RaiseEvent(SelfTestState.Running, selfTestList);
            }
            return isPass;
        }

        private bool RunTestCase(SelfTestList selfTestList, object testModule, TestCase testCase, bool isLastTestOfModule)
        {
            // GetMethod(string) finds only public methods with the exact name. It throws
            // AmbiguousMatchException on overloads, and RunModule records that as Error.
            MethodInfo method = testModule.GetType().GetMethod(testCase.Name);
            if (method == null)
            {
                throw new MissingMethodException(testModule.GetType().Name, testCase.Name);
            }

            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            // Arguments are matched by parameter name, not by position. For example, a method
            // taking (double lowSpec, double highSpec, int maxAllowX) receives LoSpec, HiSpec and
            // the AdjustmentSpec item maxAllowX converted to int.
            for (int i = 0; i < parameters.Length; i++)
            {
                object value;
                switch (parameters[i].Name)
                {
                    case "lowSpec":
                        value = testCase.LoSpec;
                        break;
                    case "highSpec":
                        value = testCase.HiSpec;
                        break;
                    case "isLastTestOfModule":
                        value = isLastTestOfModule;
                        break;
                    default:
                        value = GetAdjustmentSpec(selfTestList, parameters[i].Name);
                        break;
                }
                // Enums are parsed from text without regard to case. Other values are converted
                // with the invariant culture, so a value like "1.5" reads the same on any device
                // locale. A value that cannot be converted throws, and that test is recorded as
                // Error.
                args[i] = parameters[i].ParameterType.IsEnum
                    ? Enum.Parse(parameters[i].ParameterType, value.ToString(), true)
                    : Convert.ChangeType(value, parameters[i].ParameterType, CultureInfo.InvariantCulture);
            }
            // The cast requires every test method to return bool.
            return (bool)method.Invoke(testModule, args);
        }

        /// <summary>
        /// The first item with a matching name across all AdjustmentSpec groups wins, and names are
        /// compared case-sensitively. A missing name throws, which fails only the test or teach
        /// point that asked for it.
        /// </summary>
        private string GetAdjustmentSpec(SelfTestList selfTestList, string name)
        {
            if (selfTestList.AdjustmentSpec != null)
            {
                foreach (AdjustmentSpec spec in selfTestList.AdjustmentSpec)
                {
                    if (spec == null || spec.ItemList == null)
                    {
                        continue;
                    }
                    foreach (Item item in spec.ItemList)
                    {
                        if (item.Name == name)
                        {
                            return item.Value;
                        }
                    }
                }
            }
            throw new KeyNotFoundException("No AdjustmentSpec item " + name);
        }

        /// <summary>
        /// Reads every module's firmware version into ModulesVer.
        /// </summary>
        private bool ReadModuleVersions(SelfTestList selfTestList)
        {
            CANSelfTest canSelfTest = new CANSelfTest();
            // An existing ModulesVer object is reused, so its fields are overwritten in place.
            if (selfTestList.ModulesVer == null)
            {
                selfTestList.ModulesVer = new ModulesVersion();
            }
            ModulesVersion versions = selfTestList.ModulesVer;

            // The test passes whenever all fourteen reads return. A read that throws ends the
            // method in RunModule's catch, leaving the later fields as they were.
            versions.GantryX = ReadModuleVersion(canSelfTest, BlueJayModuleID.GANTRY_X);
            versions.GantryY = ReadModuleVersion(canSelfTest, BlueJayModuleID.GANTRY_Y);
            versions.GantryZ = ReadModuleVersion(canSelfTest, BlueJayModuleID.GANTRY_Z);
            versions.Pipette = ReadModuleVersion(canSelfTest, BlueJayModuleID.PIPETTE);
            versions.Pcr = ReadModuleVersion(canSelfTest, BlueJayModuleID.PCR);
            versions.PcrHottopX = ReadModuleVersion(canSelfTest, BlueJayModuleID.PCR_HOTTOP_X);
            versions.PcrHottopZ = ReadModuleVersion(canSelfTest, BlueJayModuleID.PCR_HOTTOP_Z);
            versions.Heater = ReadModuleVersion(canSelfTest, BlueJayModuleID.HEATER);
            versions.Shaker = ReadModuleVersion(canSelfTest, BlueJayModuleID.SHAKER);
            versions.MagnetX = ReadModuleVersion(canSelfTest, BlueJayModuleID.MAGNET_X);
            versions.MagnetZ = ReadModuleVersion(canSelfTest, BlueJayModuleID.MAGNET_Z);
            versions.Chiller = ReadModuleVersion(canSelfTest, BlueJayModuleID.CHILLER);
            versions.Powerdist = ReadModuleVersion(canSelfTest, BlueJayModuleID.POWER_MISC);
            versions.Barcode = ReadModuleVersion(canSelfTest, BlueJayModuleID.BARCODE_SCANNER);
            return true;
        }

        private string ReadModuleVersion(CANSelfTest canSelfTest, byte deviceID)
        {
            // The version stays empty if ModuleVersion does not set it, and that empty string is
            // what gets stored.
            string version = string.Empty;
            canSelfTest.ModuleVersion(deviceID, ref version);
            return version;
        }

        /// <summary>
        /// Verifies the teach point of each deck station named by a VerifyTeachPoint test case.
        /// </summary>
        private bool VerifyTeachPoints(SelfTestList selfTestList, out bool isInitAutoTeachFail)
        {
            // m_isIHC is passed through, so the auto-teach helper knows which kind of run it
            // serves.
            AutoTeachingSelfTest autoTeaching = new AutoTeachingSelfTest(m_isIHC);
            bool isPass = true;
            isInitAutoTeachFail = false;

            try
            {
                // If initialisation fails, no case is run and none gets a new Result.
                // DeInitAutoTeachSettings is still called, and the out flag makes the caller
                // report InitAutoTeachFail.
                autoTeaching.InitAutoTeachSettings();
            }
            catch (Exception ex)
            {
                HandleException.Process("SelfTest.VerifyTeachPoints: " + ex.Message);
                isInitAutoTeachFail = true;
                autoTeaching.DeInitAutoTeachSettings();
                return false;
            }

            // The finally block runs DeInitAutoTeachSettings once initialisation has succeeded,
            // even if the loop throws.
            try
            {
                foreach (KeyValuePair<int, List<int>> pair in selfTestList.VerifyTeachPointDictionary)
                {
                    foreach (int testIndex in pair.Value)
                    {
                        TestCase testCase = selfTestList.ModuleList[pair.Key].TestCaseList[testIndex];
                        DateTime start = DateTime.Now;
                        bool result = false;
                        try
                        {
                            // An unknown station name makes Enum.Parse throw ArgumentException,
                            // which records that case as Error and moves on to the next one.
                            DeckStation deckStation = (testCase.Name == TIPBOX) ? DeckStation.TipBox3 : (DeckStation)Enum.Parse(typeof(DeckStation), testCase.Name, true);
                            // The X, Y and Z tolerances are looked up again for each case and
                            // converted with Convert.ToInt32 in the current culture.
                            result = autoTeaching.PerformTeaching(deckStation, TeachAction.VERIFY,
                                Convert.ToInt32(GetAdjustmentSpec(selfTestList, "maxAllowX")),
                                Convert.ToInt32(GetAdjustmentSpec(selfTestList, "maxAllowY")),
                                Convert.ToInt32(GetAdjustmentSpec(selfTestList, "maxAllowZ")),
                                false, CoreIntergration.Instance.IsIntergratedPlate);
                        }
                        catch (Exception ex)
                        {
                            testCase.ErrDiscription = ex.Message;
                            HandleException.Process(string.Format("SelfTest.VerifyTeachPoints: {0}: {1}", testCase.Name, ex.Message));
                        }

                        testCase.RunDuration = ((int)(DateTime.Now - start).TotalSeconds).ToString();
                        testCase.Result = (result ? DiagUserTestStatus.Passed : DiagUserTestStatus.Error).ToString();
                        isPass &= result;

                        Interlocked.Increment(ref m_currentTest);
                        RaiseEvent(SelfTestState.Running, selfTestList);
                    }
                }
            }
            finally
            {
                autoTeaching.DeInitAutoTeachSettings();
            }
            return isPass;
        }

        #endregion
    }
}
