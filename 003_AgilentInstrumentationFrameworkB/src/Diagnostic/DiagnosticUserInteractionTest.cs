/*
 * Runs the user-interaction part of the instrument self test, one prompt at a time. A worker
 * thread is started from OnDataFromPreviousForm. It walks the selected test cases of the UI module
 * and, for each step, shows a title, instruction text, an image and buttons. It then blocks on
 * autoResetEvent until a button handler records a status in m_uiStatus and signals it. After a
 * Check press, the step reads door, chiller, waste bin, USB or UV hardware through
 * CoreIntergration to confirm what the user did. Each case gets a result string, pass and skip
 * counts are added to the shared result list, and control moves to the DiagnosticProgress form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.Menu;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.UI.UIAnimation;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    /// <summary>
    /// Diagnostic Self test (User Interaction) class
    /// </summary>
    internal class DiagnosticUserInteractionTest : AppBase
    {
        #region - Members -
        /// <summary>
        /// diagnostic user interaction test
        /// </summary>
        public enum DiagnosticTestList
        {
            /// <summary>
            /// The values name the kinds of check VerifyDiagnosticTest can make. NOT_SENSOR means
            /// the user judges the outcome with Yes/No, and every other value shows a Check button
            /// followed by a hardware reading.
            /// </summary>
            OpenDoor = 0,
            CloseDoor,
            OpenChiller,
            CloseChiller,
            OpenWasteContainer,
            CloseWasteContainer,
            LockDoor,
            USBport_default,
            USBport1_plugin,
            USBport1_unplug,
            USBport2_plugin,
            USBport2_unplug,
            TurnOnUV,
            TurnOffUV,
            NOT_SENSOR
        }
        #region - Constants -
        private const bool IS_ENABLE_REPEAT_ERROR = false;
        private const string ABORT_MESSAGE = "Aborted by user.";
        /// <summary>
        /// Used in the error description stored on a failed test case and in the error log entry
        /// written by SetupDiagnosticTest.
        /// </summary>
        private const string ERROR_MESSAGE = "Failed to complete.";

        #region UserControl ID
        /// <summary>
        /// These are keys into colControls; OnLoad casts each one to UILayer or UIButton, so a key
        /// that is missing or of another type makes OnLoad fail into its catch block.
        /// </summary>
        private const string USER_PROGRESS_TEXT = "UserProgressText";
        private const string TEST_CASE_TITLE = "TestCaseTitle";
        private const string TEST_CASE_DESCRIPTION_TEXT = "TestCaseDescriptionText";
        private const string STEP_IMAGES = "stepImages";
        private const string BUTTON_YES = "btnYes";
        private const string BUTTON_NO = "btnNo";
        private const string BUTTON_SKIP = "btnSkip";
        private const string BUTTON_ABORT = "btnAbort";
        private const string BUTTON_CHECK = "btnCheck";
        #endregion UserControl ID

        #region - Module & Hardware ID -

        /// <summary>
        /// Only the module whose Id equals this value is run by SetupDiagnosticTest; the test cases
        /// of other modules in the list are ignored.
        /// </summary>
        private const string ID_UIMODULE = "000";
        /// <summary>
        /// The values from here down are compared with each selected test case's ID in RunTestItem;
        /// an ID not listed falls through to the default branch and does nothing, so the case ends
        /// as Passed.
        /// </summary>
        private const string ID_MAINDOOR_SENSOR = "001";
        private const string ID_CHILLERDOOR_SENSOR = "002";
        private const string ID_WASTECONTAINER_SWITCH = "003";
        private const string ID_DOOR_LOCK_SENSOR = "004";
        private const string ID_USB = "005";
        private const string ID_UV_LIGHT = "006";
        private const string ID_LAN_CONNECTION = "007";
        private const string ID_POWER_SWITCH_LED = "008";
        private const string ID_STATUS_LIGHT = "009";
        #endregion - Module & Hardware ID -
        #endregion - Constants -

        #region Private Fields
        /// <summary>
        /// Set in OnLoad from colControls. The worker thread touches them only through Invoke
        /// calls.
        /// </summary>
        private UILayer m_UserProgressText = null;
        private UILayer m_TestCaseTitle = null;
        private UILayer m_TestCaseDescriptionText = null;
        private UILayer m_stepImages = null;
        private UIButton m_btnYes = null;
        private UIButton m_btnNo = null;
        private UIButton m_btnSkip = null;
        private UIButton m_btnAbort = null;
        private UIButton m_btnCheck = null;
        /// <summary>
        /// Shared between the Test_ methods and Update_ImageSteps. Each Test_ method sets it before
        /// calling VerifyDiagnosticTest, so the image shown matches the prompt.
        /// </summary>
        private string m_imagePath;
        /// <summary>
        /// Title and description of the current prompt, built on the worker thread and read by the
        /// delegate passed to Invoke.
        /// </summary>
        private string tct_txt             = string.Empty;
        private string tcd_txt             = string.Empty;
        private string m_stEndTime         = string.Empty;
        private string m_currentTestName   = string.Empty;
        /// <summary>
        /// Folder that holds the step images. m_imagePath is this folder followed by a file name
        /// such as InstrumentDoorOpened.png.
        /// </summary>
        private string m_imageDirPath      = string.Concat(PathCollection.CurrentAppPath, @"/Files/Images/");
        /// <summary>
        /// The test case counter holds the case count of the UI module. The pass and skip counters
        /// count only this run until the finally block in SetupDiagnosticTest adds them to the
        /// shared totals.
        /// </summary>
        private int m_totalModule          = 0;
        private int m_testCaseCount        = 0;
        private int m_totalSkipCount       = 0;
        private int m_totalPassCount       = 0;
        /// <summary>
        /// Arrives as the third argument of OnDataFromPreviousForm. Its test cases receive Result,
        /// IsMandatory and error text, and it is passed on to the next form.
        /// </summary>
        private SelfTestList m_selftestList;
        private List<string> m_fullTestList= new List<string>();
        /// <summary>
        /// These two flags are not read here; they are handed on unchanged to the
        /// DiagnosticProgress form.
        /// </summary>
        private bool m_isContainIHC        = false;
        private bool m_isContainUI         = false;
        /// <summary>
        /// Set only by a confirmed Abort. It is passed to the next form as the fourth argument.
        /// </summary>
        private bool m_isUserAbort         = false;
        /// <summary>
        /// Starts from the explorer's state in OnLoad and then follows USBStorageChanged events.
        /// DetectUSBDrive and the unplug checks poll this field.
        /// </summary>
        private bool m_isUSBPluggedIn      = false;
        /// <summary>
        /// Cleared when any case ends in Error or Aborted.
        /// </summary>
        private bool m_isTestPass          = true;
        /// <summary>
        /// True only after a Check press. VerifyDiagnosticTest returns early when it is false,
        /// because then Yes, No, Skip or Abort already set the status.
        /// </summary>
        private bool m_onVerify            = false;
        /// <summary>
        /// Scratch result of the latest hardware query. The same field is reused by RunTestItem and
        /// VerifyDiagnosticTest.
        /// </summary>
        private bool m_isComlpete          = false;
        /// <summary>
        /// The worker waits on this after showing a prompt, and each button handler calls Set to
        /// release it. Auto-reset means one Set releases exactly one wait.
        /// </summary>
        private AutoResetEvent autoResetEvent  = new AutoResetEvent(false);
        private AutoResetEvent msgBoxResetEvent = new AutoResetEvent(false);
        private USBFileExplorer m_USBFileExplorer;
        private FileFolderBrowserArguments m_filerFolderBrowserArgs;
        /// <summary>
        /// Shared between the worker thread and the click handlers. Reset at the start of each
        /// case; Passed, Error, Skipped or Aborted afterwards decides the case's result.
        /// </summary>
        private DiagUserTestStatus m_uiStatus = DiagUserTestStatus.Idle;
        private Frame[] m_stepImagesFrame = null;
        /// <summary>
        /// Last door status read from CoreIntergration, used to choose which preparation steps
        /// RunTestItem runs.
        /// </summary>
        private InstrumentDoorStatus m_status = InstrumentDoorStatus.Unknown;

        private DialogResult userDialogResult;

        /// <summary>
        /// Runs SetupDiagnosticTest so that the blocking waits on autoResetEvent do not stall the
        /// UI that must deliver the button clicks.
        /// </summary>
        private Thread m_DiagTestThead;
        #endregion
        #endregion
        #region - Events -
        /// <summary>
        /// Callback event when the AppBase is loaded, typically used to initialized the data or GUI controls. 
        /// </summary>
        public override void OnLoad()
        {
            // Resolves the controls, subscribes to USB storage changes and reads the current USB
            // state before base.OnLoad. On failure it shows the error icon and status bar and
            // releases ComponentLock.
            try
            {
                //Control declaration
                m_UserProgressText = (UILayer)colControls[USER_PROGRESS_TEXT];
                m_TestCaseTitle = (UILayer)colControls[TEST_CASE_TITLE];
                m_TestCaseDescriptionText = (UILayer)colControls[TEST_CASE_DESCRIPTION_TEXT];
                m_btnYes = (UIButton)colControls[BUTTON_YES];
                m_btnNo = (UIButton)colControls[BUTTON_NO];
                m_btnSkip = (UIButton)colControls[BUTTON_SKIP];
                m_btnAbort = (UIButton)colControls[BUTTON_ABORT];
                m_btnCheck = (UIButton)colControls[BUTTON_CHECK];
                m_stepImages = (UILayer)colControls[STEP_IMAGES];
                m_filerFolderBrowserArgs = new FileFolderBrowserArguments
                {
                    PathSelectionType   = PathSelectionType.USB,
                    BrowseSelectionType = BrowseSelectionType.UserSelection
                };
                
                // Subscribing before the explorer is created lets UpdateUSBStorageChanged keep
                // m_isUSBPluggedIn current for DetectUSBDrive.
                AddEventSubscriptions();
                m_USBFileExplorer   = new USBFileExplorer(m_filerFolderBrowserArgs);
                m_isUSBPluggedIn    = m_USBFileExplorer.IsUSBPluggedIn;
                base.OnLoad();
            }
            catch (Exception ex)
            {
                // On any failure the error icon and status bar are shown, the progress dialog is
                // closed and ComponentLock is released, so the screen is not left locked.
                StaticControl.Instance.EnableErrorIcon();
                StaticControl.Instance.EnableStatusBar();
                StaticControl.Instance.CloseProgressDialog();
                this.ComponentLock = false;
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - OnLoad : ", ex.Message));
            }
        }

        /// <summary>
        /// Callback event when the AppBase receives the object arguments from view paramaters (passed from previous form).
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                // Expected order is [bool IHC flag, bool UI flag, SelfTestList]. The fields must
                // be stored before the thread starts, because SetupDiagnosticTest reads
                // m_selftestList straight away.
                if(objParams != null)
                {
                    m_isContainIHC = (bool)objParams[0];
                    m_isContainUI = (bool)objParams[1];
                    m_selftestList = (SelfTestList)objParams[2];
                }
                // Starting the run here means it begins as soon as the arguments arrive. This
                // handler returns right after, releasing ComponentLock and closing the progress
                // dialog while the worker shows its first prompt.
                m_DiagTestThead = new Thread(()=>  SetupDiagnosticTest());
                m_DiagTestThead.Start();
                this.ComponentLock = false;
                StaticControl.Instance.CloseProgressDialog();
            }
            catch (Exception ex)
            {
                StaticControl.Instance.EnableErrorIcon();
                StaticControl.Instance.EnableStatusBar();
                StaticControl.Instance.CloseProgressDialog();
                this.ComponentLock = false;
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - OnDataFromPreviousForm : ", ex.Message));
            }
        }

        /// <summary>
        /// Event when AppBase is Disposing, use this event to dispose any resources (Controls, Events & other objects)
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                // After the base dispose, the animation frames and the step image layer are
                // released and the USB subscription is removed.
                base.OnDispose();
                DisposeAnimationFrame();
                if (m_stepImages != null)
                {
                    m_stepImages.Dispose();
                    m_stepImages = null;
                }
                RemoveEventSubscriptions();
                GC.Collect();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - OnDispose : ", ex.Message));
            }
        }
        #endregion

        #region - Helper Methods -

        /// <summary>
        /// Events Registration
        /// </summary>
        private void AddEventSubscriptions()
        {
            //EventBroker subscription
            CEventBroker.getInstance().AddSubscription("USBFileExplorer.USBStorageChanged", this, new EventHandler(UpdateUSBStorageChanged), new Handlers.UserInterface());
        }
        
        /// <summary>
        /// Events unsubscription
        /// </summary>
        private void RemoveEventSubscriptions()
        {
            //EventBroker subscription
            CEventBroker.getInstance().RemoveSubscription("USBFileExplorer.USBStorageChanged", this, new EventHandler(UpdateUSBStorageChanged));
        }

        /// <summary>
        /// Update the USB Storage status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateUSBStorageChanged(object sender, EventArgs e)
        {
            // The USBFileExplorer.USBStorageChanged topic is expected to carry
            // USBStorageChangedEventArgs. Only the plugged-in flag is kept.
            USBStorageChangedEventArgs args = (USBStorageChangedEventArgs)e;
            this.m_isUSBPluggedIn = args.IsUSBPluggedIn;

        }
        
        /// <summary>
        /// Runs the selected user interaction test cases and records their results
        /// </summary>
        private void SetupDiagnosticTest()
        {
            // diagID holds the format "DIAG{0}" until a failure, skip or abort fills in the test
            // case ID.
            string diagID       = string.Empty;
            string diagDescName = string.Empty;

            try
            {
                // Outer loop over all modules; only the UI module (ID_UIMODULE) has its selected
                // test cases run, in list order.
                m_totalModule = m_selftestList.ModuleList.Count();
                for (int i = 0; i < m_totalModule; i++)
                {
                    if (string.Compare(m_selftestList.ModuleList[i].Id, ID_UIMODULE) == 0)
                    {
                        m_testCaseCount = m_selftestList.ModuleList[i].TestCaseList.Count;
                        for (int y = 0; y < m_testCaseCount; y++)
                        {
                            //Running all the testcase base on the checkbox.
                            if (m_selftestList.ModuleList[i].TestCaseList[y].IsSelected)
                            {
                                //Generate the diagnostic error code
                                diagID          = "DIAG{0}";
                                // Reset for every selected case so a name from an earlier case is
                                // not carried over.
                                diagDescName    = string.Empty;
                                // Once a case is aborted, m_uiStatus stays Aborted. Every later
                                // selected case skips RunTestItem and drops straight into the
                                // Aborted branch of the switch below.
                                if (!object.Equals(m_uiStatus, DiagUserTestStatus.Aborted))
                                {
                                    m_currentTestName = m_selftestList.ModuleList[i].TestCaseList[y].Name;
                                    // With hardware bypass set, each selected case is marked
                                    // Passed and counted without any prompt. The continue skips
                                    // the switch and the result assignment at the end.
                                    if (AppSetting.IsByPassHardware)
                                    {
                                        ///For PASS status
                                        m_uiStatus = DiagUserTestStatus.Passed;
                                        m_selftestList.ModuleList[i].TestCaseList[y].IsMandatory = false;
                                        m_selftestList.ModuleList[i].TestCaseList[y].Result = m_uiStatus.ToString();
                                        m_totalPassCount++;
                                        continue;
                                    }

                                    // Reset marks a case that has not yet failed or been skipped.
                                    // The Test_ steps only change it on Yes, No, Skip, Abort or a
                                    // failed hardware check.
                                    m_uiStatus = DiagUserTestStatus.Reset;
                                    //to run the testings
                                    RunTestItem(m_selftestList.ModuleList[i].TestCaseList[y].ID);
                                }
                                // Maps the final status of the case to its result. For example a
                                // door case whose Check readings all match stays Reset, lands in
                                // the first branch and is stored as Passed.
                                switch (m_uiStatus)
                                {
                                    // Reset counts as a pass because no step reported a problem.
                                    // It is turned into Passed so the stored Result reads Passed.
                                    case DiagUserTestStatus.Passed:
                                    case DiagUserTestStatus.Reset:
                                        ///For PASS status
                                        m_uiStatus = DiagUserTestStatus.Passed;
                                        m_selftestList.ModuleList[i].TestCaseList[y].IsMandatory = false;
                                        m_totalPassCount++;
                                        break;

                                    // Failed cases become mandatory and get an error description
                                    // and a log entry.
                                    case DiagUserTestStatus.Error:
                                        ///For FAILED status
                                        diagID = string.Format(diagID, m_selftestList.ModuleList[i].TestCaseList[y].ID);
                                        diagDescName = m_selftestList.ModuleList[i].TestCaseList[y].Name;
                                        m_selftestList.ModuleList[i].TestCaseList[y].IsMandatory = true;
                                        m_selftestList.ModuleList[i].TestCaseList[y].ErrDiscription = string.Format("ERROR {0}: {1}", diagID, ERROR_MESSAGE);
                                        m_isTestPass = false;
                                        ErrorLogger.Instance.AddError(diagID, diagDescName, ERROR_MESSAGE, LogType.Error, false);
                                        break;

                                    // Aborted cases are marked mandatory and fail the overall run,
                                    // but unlike Error they get no log entry or error description.
                                    case DiagUserTestStatus.Aborted:
                                        ///For ABORTED status, just need to stop the remaining testings.
                                        diagID = string.Format(diagID, m_selftestList.ModuleList[i].TestCaseList[y].ID);
                                        diagDescName = m_selftestList.ModuleList[i].TestCaseList[y].Name;
                                        m_selftestList.ModuleList[i].TestCaseList[y].IsMandatory = true;
                                        m_isTestPass = false;
                                        break;

                                    // Skipped cases are counted but stay optional. The next case
                                    // starts from Reset, so a skip affects only the current case.
                                    case DiagUserTestStatus.Skipped:
                                        ///For SKIPPED status
                                        diagID = string.Format(diagID, m_selftestList.ModuleList[i].TestCaseList[y].ID);
                                        diagDescName = m_selftestList.ModuleList[i].TestCaseList[y].Name;
                                        m_selftestList.ModuleList[i].TestCaseList[y].IsMandatory = false;
                                        m_totalSkipCount++;
                                        break;
                                }
                                // Stores the status name, for example "Passed" or "Skipped", on
                                // the case. Non-selected cases keep their previous Result.
                                m_selftestList.ModuleList[i].TestCaseList[y].Result = m_uiStatus.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error icon and status bar are updated through m_stepImages.Invoke because
                // this method runs on the worker thread.
                m_stepImages.Invoke(new Action(() =>
                                    {
                                        StaticControl.Instance.EnableErrorIcon();
                                        StaticControl.Instance.EnableStatusBar();
                                     }));
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - SetupDiagnosticTest : ", ex.Message));
            }
            finally
            {
                // Runs on success and failure alike: it clears the prompt, merges the counts and
                // hands the results to the progress form.
                StaticControl.Instance.CloseProgressDialog();
                m_stepImages.Invoke(new Action(() =>
                {
                    this.m_TestCaseTitle.MainText = string.Empty;
                    this.m_TestCaseDescriptionText.MainText = string.Empty;
                   
                    #region Higher layer test items
                    // Adds this run's counts to the shared totals, for example PassCount 4 plus 3
                    // passes here gives 7. When the count is zero the total is left as it is.
                    if (m_totalPassCount > 0)
                    {
                        m_totalPassCount = m_selftestList.DiagResList.PassCount + m_totalPassCount;
                        m_selftestList.DiagResList.PassCount = m_totalPassCount;
                    }
                    //Update Higher Layer UI Skip Count
                    if (m_totalSkipCount > 0)
                    {
                        m_totalSkipCount = m_selftestList.DiagResList.SkipCount + m_totalSkipCount;
                        m_selftestList.DiagResList.SkipCount = m_totalSkipCount;
                    }
                    #endregion
                    // Argument order matches what OnDataFromPreviousForm reads, followed by the
                    // abort flag.
                    object[] obj = {m_isContainIHC, m_isContainUI, m_selftestList, m_isUserAbort };
                    this.LoadForm("DiagnosticProgress", obj);
                }));
                // Releases ComponentLock after the form load has been requested.
                this.ComponentLock = false;
            }            
        }

        /// <summary>
        /// Diagnostic Run_Test_Case
        /// </summary>
        /// <param name="testID"></param>
        private void RunTestItem(string testID)
        {
            // Runs the prompt sequence for one test case ID. Each Test_ step checks m_uiStatus
            // first, so after a No, skip, abort or failed check the remaining steps of the case do
            // nothing. Any exception marks the case as Error.
            string uvMessage = string.Empty;
            try
            {
                switch (testID)
                {
                    #region User Interaction
                    // Open then close; both must match the door sensor after Check for the case to
                    // stay Reset.
                    case ID_MAINDOOR_SENSOR:
                        Test_OpenMainDoor();
                        Test_CloseMainDoor();
                        break;

                    // If the main door is closed, it is unlocked when locked and the user is asked
                    // to open it before the chiller steps.
                    case ID_CHILLERDOOR_SENSOR:
                        m_isComlpete = CoreIntergration.Instance.ModuleController.PowerMiscModule.IsDoorClosed();
                        if(m_isComlpete)
                        {
                            m_status = CoreIntergration.Instance.GetInstrumentDoorStatus();
                            if(m_status == InstrumentDoorStatus.Locked)
                                UnlockInstrumentDoor();

                            Test_OpenMainDoor();

                        }
                        Test_OpenChillerDoor();
                        Test_CloseChillerDoor();
                        break;

                    // Waste container is tested by opening then closing it, each confirmed by
                    // IsWasteBinClose.
                    case ID_WASTECONTAINER_SWITCH:
                        Test_OpenWasteConDoor();
                        Test_CloseWasteConDoor();
                        break;

                    // The door is brought to a closed, unlocked state first. A closed door only
                    // needs a confirming Check, and an ajar door is unlocked and then closed. The
                    // lock step then locks and unlocks through VerifyDiagnosticTest.
                    case ID_DOOR_LOCK_SENSOR:
                        //Verify the conditions to pass the testing item
                        m_status = CoreIntergration.Instance.GetInstrumentDoorStatus();
                        if (m_status == InstrumentDoorStatus.Closed)
                        {
                            Test_CloseMainDoor();
                        }
                        else if (m_status == InstrumentDoorStatus.Ajar)
                        {
                            UnlockInstrumentDoor();
                            Test_CloseMainDoor();
                        }
                        //lock door
                        Test_LockDoor();
                        break;

                    // The sequence starts with all ports empty, then plugs and unplugs a drive in
                    // port 1 and port 2 in turn. Each step relies on m_isUSBPluggedIn being
                    // updated by the storage-change event.
                    case ID_USB:
                        Test_USB_Default();
                        Test_USB1_Plugin();
                        Test_USB1_Unplug();
                        Test_USB2_Plugin();
                        Test_USB2_Unplug();
                        break;
                    #endregion

                    #region Single Hardware
                    // LAN, power LED and status light have no sensor, so these steps ask a Yes/No
                    // question and the answer alone decides the result.
                    case ID_LAN_CONNECTION:
                        Test_LANConnected();
                        Test_LANDisconnected();
                        break;

                    case ID_POWER_SWITCH_LED:
                        Test_PowerSwitchLED();
                        break;

                    // Each color is set on the light before its question is shown.
                    case ID_STATUS_LIGHT:
                        Test_StatusLight_RED();
                        Test_StatusLight_BLUE();
                        Test_StatusLight_GREEN();
                        Test_StatusLight_WHITE();
                        // Runs after the four colors even if a step failed, so the light leaves
                        // the test colors behind.
                        StaticControl.Instance.UpdateStatusLightColor();
                        break;

                    // Before the UV step the door is closed and the waste bin closed, and the door
                    // is locked only if none of those steps failed, was skipped or was aborted.
                    case ID_UV_LIGHT:
                        //Verify the conditions to pass the testing item
                        m_status = CoreIntergration.Instance.GetInstrumentDoorStatus();
                        if (m_status == InstrumentDoorStatus.Closed)
                        {
                            Test_CloseMainDoor();
                        }
                        else if (m_status == InstrumentDoorStatus.Ajar)
                        {
                            UnlockInstrumentDoor();
                            Test_CloseMainDoor();
                        }
                        // The close prompt is shown only when the bin reads open, so an already
                        // closed bin needs no user action.
                        m_isComlpete = CoreIntergration.Instance.IsWasteBinClose();
                        if (!m_isComlpete)
                            Test_CloseWasteConDoor();

                        if (!object.Equals(m_uiStatus, DiagUserTestStatus.Skipped) &&
                            !object.Equals(m_uiStatus, DiagUserTestStatus.Error) &&
                            !object.Equals(m_uiStatus, DiagUserTestStatus.Aborted))
                        {
                            LockInstrumentDoor();
                        }

                        Test_UV_Light_ON();

                        // The UV input pin is read again after the step. If it still reports on,
                        // the light is turned off and any message from that call is shown as a
                        // warning.
                        bool isUVOn = CoreIntergration.Instance.ModuleController.PowerMiscModule.IoInput2(IoInput2Pin.Pin5_Uv);
                        uvMessage = string.Empty;
                        if (isUVOn)
                        {
                            CoreIntergration.Instance.TurnOffUV(out uvMessage);
                            if (!string.IsNullOrEmpty(uvMessage))
                            {
                                m_stepImages.Invoke(new Action(() => this.ShowMessageBox(uvMessage, "Turn Off UV", MessageBoxIcon.Warning, ButtonType.OK)));
                                this.ComponentLock = false;
                            }
                        }
                        // Runs on every path through this case that reaches here, so the door is
                        // left unlocked after the UV test whatever its result.
                        UnlockInstrumentDoor();
                        break;

                    default:
                        break;
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception while running a case turns it into a failure, which
                // SetupDiagnosticTest logs with its DIAG code.
                m_uiStatus = DiagUserTestStatus.Error;
                #region - Log -
                CoreIntergration.Instance.LogError(ex, "DiagnosticUserInteractionTest.RunTestItem");
                #endregion
            }
        }

        /// <summary>
        /// This method is verify to test the functionality
        /// </summary>
        /// <param name="maintxt">content will prompt according to the situation</param>
        /// <param name="m_diagTestList"> Indicate the testing item & the verification to ensure that prompt the verificaiton accordingly</param>
        private void VerifyDiagnosticTest(String maintxt, DiagnosticTestList m_diagTestList)
        {
            // Shows one prompt and blocks the worker until a button is pressed. On Check it
            // verifies the hardware state for the given check kind, leaving m_uiStatus unchanged
            // on success and setting Error on mismatch.
            tct_txt = string.Format("{0}{1}", m_currentTestName, " Test");
            tcd_txt = maintxt;
            // Clears any Set left over from an earlier press, so the wait below only returns for a
            // click on this prompt.
            autoResetEvent.Reset();
            m_onVerify = false;
            // Sensor checks show only Check, and NOT_SENSOR questions show only Yes and No. Skip
            // and Abort are shown in both cases by Update_ImageSteps.
            if (object.Equals(m_diagTestList, DiagnosticTestList.NOT_SENSOR))
                m_stepImages.Invoke(new Action(() => Update_ImageSteps(tct_txt, tcd_txt, showBtnYes: true, showBtnNo: true, showBtnVerify: false)));
            else
                m_stepImages.Invoke(new Action(() => Update_ImageSteps(tct_txt, tcd_txt, showBtnYes: false, showBtnNo: false, showBtnVerify: true)));
            // The Yes, No, Check, Skip and Abort handlers each call Set; Skip and Abort do so only
            // after the user confirms.
            autoResetEvent.WaitOne();

            // Without a Check press the handler has already decided the status (Passed, Error,
            // Skipped or Aborted), so there is nothing to verify.
            if (!m_onVerify)
                return;

            // Hides Check so it cannot be pressed again while the hardware is read.
            m_stepImages.Invoke(new Action(() => m_btnCheck.Visible = false));
            m_isComlpete = false;

            switch (m_diagTestList)
            {
                // Open passes when IsDoorClosed reports false and close passes when it reports
                // true; a mismatch sets Error.
                case DiagnosticTestList.OpenDoor:
                    m_isComlpete = CoreIntergration.Instance.ModuleController.PowerMiscModule.IsDoorClosed();
                    if (object.Equals(m_isComlpete, false))
                        return;

                    m_uiStatus = DiagUserTestStatus.Error;
                    break;

                case DiagnosticTestList.CloseDoor:
                    m_isComlpete = CoreIntergration.Instance.ModuleController.PowerMiscModule.IsDoorClosed();
                    if (object.Equals(m_isComlpete, true))
                        return;

                    m_uiStatus = DiagUserTestStatus.Error;
                    break;

                // Chiller open requires DoorStatus.Ajar and chiller close requires
                // DoorStatus.Close; any other reading is an error.
                case DiagnosticTestList.OpenChiller:
                    DoorStatus currentChillerStatus = CoreIntergration.Instance.ModuleController.Chiller.GetChillerDoorStatus();
                    if (object.Equals(currentChillerStatus, DoorStatus.Ajar))
                        return;
                    m_uiStatus = DiagUserTestStatus.Error;
                    break;

                case DiagnosticTestList.CloseChiller:
                    currentChillerStatus = CoreIntergration.Instance.ModuleController.Chiller.GetChillerDoorStatus();
                    if (object.Equals(currentChillerStatus, DoorStatus.Close))
                        return;
                    m_uiStatus = DiagUserTestStatus.Error;
                    break;

                // The waste bin must read open here and closed in the next case. A mismatch waits
                // one second after setting Error.
                case DiagnosticTestList.OpenWasteContainer://same with ID_WASTECONTAINER_SWITCH
                    m_isComlpete = CoreIntergration.Instance.IsWasteBinClose();

                    if (!m_isComlpete)
                        return;

                    m_uiStatus = DiagUserTestStatus.Error;
                    Thread.Sleep(1000);
                    break;

                case DiagnosticTestList.CloseWasteContainer://same with ID_WASTECONTAINER_SWITCH
                    m_isComlpete = CoreIntergration.Instance.IsWasteBinClose();

                    if (m_isComlpete)
                        return;

                    m_uiStatus = DiagUserTestStatus.Error;
                    Thread.Sleep(1000);
                    break;

                // Turns the UV light on, waits two seconds and then turns it off again. A message
                // from the turn-off is shown as a warning. After a successful turn-on the result
                // is forced to true, so only a failed turn-on leads to Error.
                case DiagnosticTestList.TurnOnUV:
                    m_isComlpete = CoreIntergration.Instance.TurnOnUVLight();
                    Thread.Sleep(2 * 1000);
                    if (m_isComlpete)
                    {
                        string message = string.Empty;
                        #region Auto Turn Off UV
                        m_isComlpete = CoreIntergration.Instance.TurnOffUVLight(out message);
                        if (!string.IsNullOrEmpty(message))
                        {
                            m_stepImages.Invoke(new Action(() => this.ShowMessageBox(message, "Turn Off UV", MessageBoxIcon.Warning, ButtonType.OK)));
                            this.ComponentLock = false;
                        }
                        if (!m_isComlpete)
                            m_isComlpete = true;
                        #endregion
                    }
                    if (!m_isComlpete)
                        m_uiStatus = DiagUserTestStatus.Error;
                    break;

                // Passes only if both the lock and the following unlock succeed. The break after a
                // successful unlock skips the one-second pause that the failure path takes.
                case DiagnosticTestList.LockDoor:
                    m_isComlpete = CoreIntergration.Instance.LockInstrumentDoor();
                    if(m_isComlpete)
                    {
                        m_isComlpete = CoreIntergration.Instance.UnLockInstrumentDoor();
                        if (m_isComlpete)
                            break;
                    }
                    if (!m_isComlpete)
                        m_uiStatus = DiagUserTestStatus.Error;
                    Thread.Sleep(1 * 1000);
                    break;

                //USB testing items
                case DiagnosticTestList.USBport_default:
                    // DetectUSBDrive returns true once a drive is seen, which here means a port is
                    // still occupied, so true is the failure. With every port empty it polls for
                    // up to a minute before passing.
                    if(DetectUSBDrive("Checking USB ports..."))
                        m_uiStatus = DiagUserTestStatus.Error;
                    break;

                // Passes only if the storage-change event has already reported the drive removed.
                // There is no polling here.
                case DiagnosticTestList.USBport1_unplug:
                case DiagnosticTestList.USBport2_unplug:
                    if (!m_isUSBPluggedIn)
                        return;

                    m_uiStatus = DiagUserTestStatus.Error;
                    break;

                // Waits up to a minute for a drive to be reported, and fails if none appears.
                case DiagnosticTestList.USBport1_plugin:
                case DiagnosticTestList.USBport2_plugin:
                    if (!DetectUSBDrive("Detecting USB drive..."))
                        m_uiStatus = DiagUserTestStatus.Error;
                    break;                    

                // A check kind not handled above returns without changing the status.
                default:
                    return;
            }
        }
        #endregion - Verify & Testing -

        #region - UI Interaction Hardware -

        /// <summary>
        /// Test Item - Open Main Door
        /// </summary>
        private void Test_OpenMainDoor()
        {
            // Every Test_ method follows the same pattern: return if the case already failed, was
            // skipped or was aborted, then set the description and image path, then prompt.
            // m_imagePath must be assigned before VerifyDiagnosticTest, because Update_ImageSteps
            // reads the field.
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Open the instrument door then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "InstrumentDoorOpened.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.OpenDoor);
        }

        /// <summary>
        /// Test Item - Close Main Door
        /// </summary>
        private void Test_CloseMainDoor()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Close the instrument door then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "InstrumentDoorClosed.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.CloseDoor);
        }

        /// <summary>
        /// Test Item - Open Chiller Door
        /// </summary>
        private void Test_OpenChillerDoor()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Open the chiller door then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_OpenChillerDoor.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.OpenChiller);
        }

        /// <summary>
        /// Test Item - Close Chiller Door
        /// </summary>
        private void Test_CloseChillerDoor()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Close the chiller door then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_CloseChillerDoor.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.CloseChiller);
        }

        /// <summary>
        /// Test Item - Open Waste Container Door
        /// </summary>
        private void Test_OpenWasteConDoor()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Open the waste container then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_OpenWasteConDoor.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.OpenWasteContainer);
        }

        /// <summary>
        /// Test Item - Lock the Door
        /// </summary>
        private void Test_LockDoor()
        {
            if (!CheckCurrentTestStatus())
                return;

            // Reuses the closed-door image because the door is expected closed when it is locked.
            this.tcd_txt = "Press \"Check\" to lock the instrument door.";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "InstrumentDoorClosed.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.LockDoor);
        }

        /// <summary>
        /// Test Item - Close Waste Container Door
        /// </summary>
        private void Test_CloseWasteConDoor()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Close the waste container then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_CloseWasteConDoor.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.CloseWasteContainer);
        }

        /// <summary>
        /// Test Item - USB Ports
        /// </summary>
        private void Test_USB_Default()
        {
            if (!CheckCurrentTestStatus())
                return;

            // This step expects no drive, so it fails when a drive is detected.
            this.tcd_txt = "Remove all USB drives from the USB ports then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_USB_Default.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.USBport_default);
        }

        /// <summary>
        /// Test Item - USB1 - Plugin
        /// </summary>
        private void Test_USB1_Plugin()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Plug a USB drive into USB port 1 then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_USB1_Plugin.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.USBport1_plugin);
        }

        /// <summary>
        /// Test Item - USB1 - Unplug
        /// </summary>
        private void Test_USB1_Unplug()
        {
            if (!CheckCurrentTestStatus())
                return;

            // The five-second wait gives the storage-change event time to clear m_isUSBPluggedIn
            // before the unlock check reads it.
            this.tcd_txt = "Remove the USB drive. Wait 5 seconds then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_USB1_Unplug.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.USBport1_unplug);
        }

        /// <summary>
        /// Test Item - USB2 - Plugin
        /// </summary>
        private void Test_USB2_Plugin()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Plug a USB drive into USB port 2 then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_USB2_Plugin.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.USBport2_plugin);
        }

        /// <summary>
        /// Test Item - USB2 - Unplug
        /// </summary>
        private void Test_USB2_Unplug()
        {
            if(!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Remove the USB drive. Wait 5 seconds then press \"Check\".";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_USB2_Unplug.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.USBport2_unplug);
        }

        /// <summary>
        /// Test Item - LAN Connection Connected
        /// </summary>
        private void Test_LANConnected()
        {
            if (!CheckCurrentTestStatus())
                return;

            // NOT_SENSOR shows Yes and No; the user's answer alone sets Passed or Error.
            this.tcd_txt = "Connect the instrument to an Ethernet cable that is connected to a local network. Wait 30 seconds. Does the network icon indicate that the instrument is connected?";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_LANConnected.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.NOT_SENSOR);
        }

        /// <summary>
        /// Test Item - LAN Connection Disconnected
        /// </summary>
        private void Test_LANDisconnected()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Disconnect the instrument from the Ethernet cable. Does the network icon indicate that the instrument is disconnected?";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_LANDisconnected.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.NOT_SENSOR);
        }

        /// <summary>
        /// Test Item - Power Switch LED
        /// </summary>
        private void Test_PowerSwitchLED()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Is the indicator light on the power button green?";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_PowerSwitchLED.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.NOT_SENSOR);
        }
        /// <summary>
        /// Test Item - Status Light RED
        /// </summary>
        private void Test_StatusLight_RED()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Is the status light red?";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_StatusLight_RED.png");
            // The light is switched to red before the question so the user can compare it with the
            // image.
            CoreIntergration.Instance.SetLightColor(StatusLightColor.Red);
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.NOT_SENSOR);
        }

        /// <summary>
        /// Test Item - Status Light White
        /// </summary>
        private void Test_StatusLight_WHITE()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Is the status light white?";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_StatusLight_WHITE.png");
            CoreIntergration.Instance.SetLightColor(StatusLightColor.White);
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.NOT_SENSOR);
        }

        /// <summary>
        /// Test Item - Status Light BLUE
        /// </summary>
        private void Test_StatusLight_BLUE()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Is the status light blue?";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_StatusLight_BLUE.png");
            CoreIntergration.Instance.SetLightColor(StatusLightColor.Blue);
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.NOT_SENSOR);
        }

        /// <summary>
        /// Test Item - Status Light GREEN
        /// </summary>
        private void Test_StatusLight_GREEN()
        {
            if (!CheckCurrentTestStatus())
                return;

            this.tcd_txt = "Is the status light green?";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_StatusLight_GREEN.png");
            CoreIntergration.Instance.SetLightColor(StatusLightColor.Green);
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.NOT_SENSOR);
        }

        /// <summary>
        /// Test Item - Turn On UV Light
        /// </summary>
        private void Test_UV_Light_ON()
        {
            if (!CheckCurrentTestStatus())
                return;

            // The light turns on only after Check, inside VerifyDiagnosticTest's TurnOnUV branch.
            this.tcd_txt = "Press \"Check\" to turn on the UV light.";
            m_imagePath = string.Format("{0}{1}", m_imageDirPath, "Test_UV.png");
            VerifyDiagnosticTest(this.tcd_txt, DiagnosticTestList.TurnOnUV);
        }
        #endregion

        #region - UI Methods -
        /// <summary>
        /// Lock the instrument door
        /// </summary>
        private void LockInstrumentDoor()
        {
            // Shows a progress dialog around the lock call and updates the door status display
            // through Invoke. On an exception the dialog is closed and the error is handed to
            // HandleException. The return value of the lock call is not checked.
            try
            {
                StaticControl.Instance.ShowProgressDialog("Locking the instrument door...");
                CoreIntergration.Instance.LockInstrumentDoor();
                m_UserProgressText.Invoke(new Action(() => 
                    StaticControl.Instance.UpdateDoorStatus(InstrumentDoorStatus.Locked)));
                StaticControl.Instance.CloseProgressDialog();
            }
            catch (Exception ex)
            {
                StaticControl.Instance.CloseProgressDialog();
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - LockInstrumentDoor()", ex.Message));
            }
        }

        /// <summary>
        /// Unlock the instrument door
        /// </summary>
        private void UnlockInstrumentDoor()
        {
            try
            {
                // Mirrors LockInstrumentDoor: the display shows Unlocked once the call returns,
                // and on an exception the dialog is closed and the error reported.
                StaticControl.Instance.ShowProgressDialog("Unlocking the instrument door...");
                CoreIntergration.Instance.UnLockInstrumentDoor();
                m_UserProgressText.Invoke(new Action(() =>
                     StaticControl.Instance.UpdateDoorStatus(InstrumentDoorStatus.Unlocked)));
                StaticControl.Instance.CloseProgressDialog();
            }
            catch (Exception ex)
            {
                StaticControl.Instance.CloseProgressDialog();
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - UnlockInstrumentDoor()", ex.Message));
            }
        }

        /// <summary>
        /// Check Wether is User Abort & User Skipped UI Operation
        /// </summary>
        /// <returns>Returns TRUE on continue to Run Tests, FALSE on User Abort & User Skipped UI Operation</returns>
        private bool CheckCurrentTestStatus()
        {
            // Skipped, Error and Aborted all stop the remaining steps of the current case. Reset
            // and Passed let them run, so a Yes answer lets the next Yes/No step of the same case
            // run.
            if (object.Equals(m_uiStatus, DiagUserTestStatus.Skipped)
                || object.Equals(m_uiStatus, DiagUserTestStatus.Error)
                || object.Equals(m_uiStatus, DiagUserTestStatus.Aborted))
                return false;
            return true;
        }

        /// <summary>
        /// updates the steps images
        /// </summary>
        /// <param name="tcTitle"></param>
        /// <param name="tcdDescription"></param>
        /// <param name="showBtnYes"></param>
        /// <param name="showBtnNo"></param>
        /// <param name="showBtnVerify"></param>
        private void Update_ImageSteps(
                string tcTitle,
                string tcdDescription,
                bool showBtnYes = false,
                bool showBtnNo = false,
                bool showBtnVerify = false)
        {
            try
            {
                // ComponentLock is held while the controls change and released at the end, or in
                // the catch block if a step throws.
                this.ComponentLock = true;
                m_TestCaseTitle.MainText = tcTitle;
                m_TestCaseDescriptionText.MainText = tcdDescription;
                m_stepImages.SuspendLayout();
               
                // The previous background image is released before the new path is assigned, so
                // each prompt holds only its own image.
                if(!string.IsNullOrEmpty(m_stepImages.ImagePath))
                    m_stepImages.DisposeBackgroundImage();

                DebugLogger.Instance.AddDebug(string.Format("imagePath: {0}", m_imagePath));
                m_stepImages.ImagePath = m_imagePath;

                m_btnYes.Visible = showBtnYes;
                m_btnNo.Visible = showBtnNo;
                m_btnCheck.Visible = showBtnVerify;
                #region Enable Skip & Abort Button
                // Skip and Abort are shown and enabled on every prompt. CheckButton_OnClick
                // disables them once Check is pressed.
                m_btnSkip.Visible = true;
                m_btnAbort.Visible = true;
                m_btnSkip.Enabled = true;
                m_btnAbort.Enabled = true;
                #endregion
                m_TestCaseTitle.UIVisible = true;
                m_TestCaseDescriptionText.UIVisible = true;
                m_stepImages.UIVisible = true;
                m_stepImages.ResumeLayout(false);
                this.ComponentLock = false;
            }
            catch (Exception ex)
            {
                this.ComponentLock = false;
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - Update_ImageSteps : ", ex.Message));
            }
        }

        /// <summary>
        /// Dispose AnimationFrames
        /// </summary>
        private void DisposeAnimationFrame()
        {
            // Releases each non-null frame picture and drops the array; a null array is left
            // alone.
            if (m_stepImagesFrame != null)
            {
                foreach (Frame result in m_stepImagesFrame)
                {
                    if (result != null)
                    {
                        result.Picture.Dispose();
                    }
                }
                m_stepImagesFrame = null;
            }
        }
        #endregion

        #region - USB -
        /// <summary>
        /// Detect USB
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool DetectUSBDrive(string message)
        {
            // Polls once a second, up to 60 times, leaving the loop as soon as m_isUSBPluggedIn is
            // true. With no drive this waits about 60 seconds before returning false.
            StaticControl.Instance.ShowProgressDialog(message);
            int maxTime = 1 * 60;//1 minute
            for(int i = 0; i < maxTime; i++)
            {
                if(m_isUSBPluggedIn)
                    break;
                Thread.Sleep(1 * 1000);
            }
            StaticControl.Instance.CloseProgressDialog();
            // Returns the flag as it stands after the wait, so a drive reported at any point in
            // the loop yields true.
            return m_isUSBPluggedIn;
        }
        #endregion USB

        #region - UI Interaction Events -
        /// <summary>
        ///  Event trigger when clicked: Yes Button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DiagnosticUserInteractionTest.btnYes.Click", typeof(Handlers.UserInterface))]
        public void YesButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // A Yes answer passes the current question and releases the waiting worker.
                m_uiStatus = DiagUserTestStatus.Passed;
                autoResetEvent.Set();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - YesButton_OnClick : ", ex.Message));
            }
        }

        /// <summary>
        ///  Event trigger when clicked: No Button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DiagnosticUserInteractionTest.btnNo.Click", typeof(Handlers.UserInterface))]
        public void NoButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // A No answer fails the current case; CheckCurrentTestStatus then stops its
                // remaining steps.
                m_uiStatus = DiagUserTestStatus.Error;
                autoResetEvent.Set();

            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - NoButton_OnClick : ", ex.Message));
            }
        }

        /// <summary>
        ///  Event trigger when clicked: Test Button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DiagnosticUserInteractionTest.btnCheck.Click", typeof(Handlers.UserInterface))]
        public void CheckButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // m_onVerify tells the worker to read the hardware. Skip and Abort are disabled so
                // the status cannot change while the check runs.
                m_onVerify = true;
                m_btnSkip.Enabled = false;
                m_btnAbort.Enabled = false;
                autoResetEvent.Set();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - TestButton_OnClick : ", ex.Message));
            }
        }

        /// <summary>
        ///  Event trigger when clicked: Skip Button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DiagnosticUserInteractionTest.btnSkip.Click", typeof(Handlers.UserInterface))]
        public void SkipButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // The worker stays blocked until the user confirms; choosing No leaves the prompt
                // waiting as it was.
                userDialogResult = this.ShowMessageBox("Do you want to bypass this test?",
                    MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo);

                // Skipped ends the current case only; SetupDiagnosticTest resets the status for
                // the next case.
                if (userDialogResult.Equals(DialogResult.Yes))
                {
                    //Skip Operation
                    m_uiStatus = DiagUserTestStatus.Skipped;
                    autoResetEvent.Set();
                }
                this.ComponentLock = false;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - SkipButton_OnClick : ", ex.Message));
            }
        }

        /// <summary>
        ///  Event trigger when clicked: Abort Button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DiagnosticUserInteractionTest.btnAbort.Click", typeof(Handlers.UserInterface))]
        public void AbortButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Only a confirmed abort changes state. It stops the current case and, through the
                // Aborted status, every later selected case.
                userDialogResult = this.ShowMessageBox("Are you sure you want to abort the remaining tests?",
                    MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo);
                if (userDialogResult.Equals(DialogResult.Yes))
                {
                    //Abort Operation
                    m_uiStatus = DiagUserTestStatus.Aborted;
                    // Passed to the progress form so it can tell a user abort apart from a
                    // failure.
                    m_isUserAbort = true;
                    autoResetEvent.Set();
                }
                this.ComponentLock = false;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}", "DiagnosticUserInteractionTest.cs - AbortButton_OnClick : ", ex.Message));
            }
        }

        #endregion - UI Interaction Events -
    }
}
