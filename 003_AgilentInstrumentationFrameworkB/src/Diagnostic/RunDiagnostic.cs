/*
 * Shows the diagnostic test cases from an XML self-test list as master and slave checkboxes, and
 * keeps the Run button enabled only while some child box is checked. OnLoad loads the XML, builds
 * the single tab from modules that have diagnostic-enabled tests, and registers four broker
 * publications. btnRun_Click copies the checkbox state into the test cases, locks the screen and
 * starts StartDiagnosticTest on a new thread. Unless hardware is bypassed, that thread raises
 * status, init-flag and log events and reboots the modules. It then loads the user-interaction or
 * progress form through btnRun.Invoke and removes the publications in its finally block. Remote
 * commands reach the same checkbox logic by checkbox ID.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.UI.UIVirtualScrollBar;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.FileIO;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Remote;


namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    /// <summary>
    /// Perform the selected diagnostic test
    /// </summary>
    internal class RunDiagnostic : AppBase
    {
        /// <summary>
        /// Size of RDTab; every access in this class uses index 0.
        /// </summary>
        private const int RDTABCOUNT = 1;
        /// <summary>
        /// Key used to fetch the Run button from colControls in OnLoad.
        /// </summary>
        private const string BTN_RUN = "btnRun";
        private UIButton btnRun;
        /// <summary>
        /// Set to true in StartDiagnosticTest from the selected-test counts and passed to the next
        /// form as the first element of objArray.
        /// </summary>
        private bool m_isContainIHC = false;
        /// <summary>
        /// Set in StartDiagnosticTest; when true, DiagnosticUserInteractionTest is loaded instead
        /// of DiagnosticProgress.
        /// </summary>
        private bool m_isContainUI = false;
        /// <summary>
        /// Reset and recomputed by GetUserSelection on every Run click; btnRun_Click uses it to
        /// show the tip-box removal warning.
        /// </summary>
        private bool m_isRunBarcode = false;

        /// <summary>
        /// Read once when the instance is built; when true, StartDiagnosticTest skips the events,
        /// log directory handling and module reboot and goes straight to starting the tests.
        /// </summary>
        private bool isByPassHW = AppSetting.IsByPassHardware;

        /// <summary>
        /// Passed to the follow-on form as the fourth element of objArray.
        /// </summary>
        private bool m_isUserAbort = false;

        /// <summary>
        /// Event for start/stop Get Door Status Background Worker.
        /// </summary>
        public event System.EventHandler RunDiagStartStopGetDoorStatus;

        /// <summary>
        /// Raised with InstrumentStatus.Ready before the modules are rebooted.
        /// </summary>
        public event System.EventHandler InstrumentStatusChanged;

        /// <summary>
        /// A plain delegate field rather than an event; AddEventPublications registers it and
        /// RemoveEventPublications nulls it, like the events.
        /// </summary>
        public EventHandler SetHardwareInitFlag;

        /// <summary>
        /// Raised with true before the reboot, and with false when the reboot fails or the start
        /// throws.
        /// </summary>
        public event System.EventHandler SelfTestLogEnableChanged;

        /// <summary>
        /// Built from the current application path when the instance is created; InitializeXML
        /// deserializes the self-test list from it.
        /// </summary>
        private string SELFTEST_XML_PATH =
        string.Format("{0}{1}", BluejaySettings.PathCollection.CurrentAppPath, "/Settings/SelfTestList.xml");

        /// <summary>
        /// Holds the one tab, created in InitializeTab and disposed and nulled in OnDispose.
        /// </summary>
        private RunDiagnosticTab[] RDTab = new RunDiagnosticTab[RDTABCOUNT];

        /// <summary>
        /// Module and test-case tree from the XML. GetUserSelection writes IsSelected into it, and
        /// StartDiagnosticTest initializes it and hands it to the next form.
        /// </summary>
        SelfTestList m_selftestList;

        /// <summary>
        /// Host control for the checkboxes; its grandparent is cast to SmoothScrollListbox. It is
        /// disabled while a run starts and re-enabled on every failure path.
        /// </summary>
        protected System.Windows.Forms.Control ScrollCheckBoxControl;

        AutoResetEvent autoResetEvent = new AutoResetEvent(false);

        AutoResetEvent m_rebootAutoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Overloaded definition for <see cref="AppBase.OnLoad"/>. 
        /// </summary>
        /// <remarks>
        /// Provides custom initialization code.
        /// </remarks>
        public override void OnLoad()
        {
            base.OnLoad();

            try
            {
                // The screen stays locked while controls and the checkbox list are built; the lock
                // is released after the Run button state is decided.
                base.ComponentLock = true;

                //Get btnRun object
                btnRun = (UIButton)this.colControls[BTN_RUN];
                // Kept disabled until the checkbox state read below shows that at least one test
                // is checked.
                btnRun.UIEnabled = false;

                // Must run before InitializeTab, because LoadTab1 builds the checkboxes from
                // m_selftestList.
                InitializeXML();
                InitializeTab();

                // Each publication is added only if its field is still null. btnRun_Click calls
                // this again to restore what RemoveEventPublications cleared after the previous
                // start.
                AddEventPublications();
                
                //to check if the run button is enable or not when load the RunDiagnostic screen
                if (RDTab[0].RDTabCheckBoxCollection.ChildChecked)
                {
                    btnRun.UIEnabled = true;
                }
                else
                {
                    btnRun.UIEnabled = false;
                }

                // Closed here on success and in the catch block, so no progress dialog is left
                // open either way.
                StaticControl.Instance.CloseProgressDialog();
                base.ComponentLock = false;


            }
            catch (Exception ex)
            {
                StaticControl.Instance.CloseProgressDialog();
                // The error is reported with a method prefix and is not rethrown.
                HandleException.Process(string.Format("{0}{1}"
                    , "RunDiagnostic.cs - OnLoad : ", ex.Message));
            }
        }

        public override void OnDispose()
        {
            try
            {
                //Delete the objects to recycle memory
                if (RDTab[0] != null)
                {
                    // The slot is nulled after disposal, so a repeated OnDispose skips the tab.
                    RDTab[0].DisposeRunDignosticTab();
                    RDTab[0] = null;
                }

                if (m_selftestList != null)
                {
                    // Test-case lists are emptied first, then the module list, and then the field
                    // is dropped.
                    foreach (Module module in m_selftestList.ModuleList)
                    {
                        module.TestCaseList.Clear();
                    }

                    m_selftestList.ModuleList.Clear();
                    m_selftestList = null;

                }

                base.OnDispose();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}",
                    "RunDiagnostic.cs - OnDispose : ", ex.Message));
            }
        }

        /// <summary>
        /// Initialize the tab.
        /// </summary>
        private void InitializeTab()
        {
            try
            {
                // Fetched first, because InitializeScrollBar, TabSelect and the SSLBox cast below
                // all depend on it.
                ScrollCheckBoxControl = this.colControls["ScrollCheckBox"];

                //Diagnostic
                RDTab[0] = new RunDiagnosticTab("Instrument Health Test");
                // The single tab is bound to the "Tab2" layer.
                RDTab[0].TabControl = (UILayer)this.colControls["Tab2"];
                
                // Order: scroll bar, then checkbox entries from the XML, then TabSelect loads
                // those entries into ScrollCheckBoxControl.
                InitializeScrollBar();

                LoadCheckBoxText();

                TabSelect(0);

                // Same grandparent cast that TabSelect uses to refresh the list.
                RDTab[0].SSLBox = (SmoothScrollListbox)ScrollCheckBoxControl.Parent.Parent;
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}"
                    , "RunDiagnostic.cs - InitializeTab : ", ex.Message));
            }
        }

        /// <summary>
        /// Initialize the Scrollbar.
        /// </summary>
        private void InitializeScrollBar()
        {
            RDTab[0].ScrollBarControl = (UIVirtualScrollBar)this.colControls["VirtualScrollBar1"];
        }

        /// <summary>
        /// Initialize the XML.
        /// </summary>
        private void InitializeXML()
        {

            // The new instance serves only to call Deserializer; the object it returns replaces
            // it.
            m_selftestList = new SelfTestList();
            m_selftestList = m_selftestList.Deserializer(SELFTEST_XML_PATH);

            // Reset runs on the freshly loaded list before any checkbox is built from it.
            m_selftestList.Reset();
            
        }

        /// <summary>
        /// Tab is selected.
        /// </summary>
        private void TabSelect(int index)
        {
            // Loads the tab's checkboxes into the host control, then refreshes the enclosing
            // listbox so they are redrawn.
            RDTab[index].LoadCheckBox(ScrollCheckBoxControl);
            ((SmoothScrollListbox)ScrollCheckBoxControl.Parent.Parent).RefreshItem();
        }

        /// <summary>
        /// Load text to the checkboxes.
        /// </summary>
        private void LoadCheckBoxText()
        {
            LoadTab1();
        }

        /// <summary>
        /// Load test to Checkboxt on Tab 1.
        /// </summary>
        private void LoadTab1()
        {
            foreach (Module selfTestModule in m_selftestList.ModuleList)
            {
                // A module gets a checkbox group only if at least one test case has
                // EnableOnDiagnostic. For example, modules A (two enabled), B (none) and C (one
                // enabled) become groups 0 and 1. GetUserSelection depends on this same skipping.
                if (selfTestModule.TestCaseList.Where(n => n.EnableOnDiagnostic ).ToList().Count > 0)
                    LoadSubGroup(selfTestModule);
            }
        }

        /// <summary>
        /// Load the SubGroup to CheckBoxs.
        /// </summary>
        private void LoadSubGroup(Module selfTestModule)
        {
            // Master row: module name, an empty master name, the module Id, and true as the last
            // argument.
            RDTab[0].AddText(selfTestModule.Name,CheckBoxLevel.Master,"",selfTestModule.Id, true);

            foreach (TestCase testCase in selfTestModule.TestCaseList)
            {
                if (testCase.EnableOnDiagnostic)
                {
                    // Slave rows are added after their master, in XML order, with the module name
                    // as their master and IsMandatory as the last argument.
                    RDTab[0].AddText(testCase.Name, CheckBoxLevel.Slave, selfTestModule.Name, testCase.ID, testCase.IsMandatory);
                }
            }

        }

        /// <summary>
        /// Marks each test case IsSelected by matching its name against the checked slave boxes.
        /// Checkbox groups are matched to modules in order, skipping modules that LoadTab1 left
        /// without a group because they have no diagnostic-enabled tests. m_isRunBarcode
        /// becomes true when a checked test named "Scanning" is found.
        /// </summary>
        private void GetUserSelection()
        {
            m_isRunBarcode = false;
            // Starts at -1 so the first module with enabled tests maps to group 0. For modules A
            // (enabled), B (none) and C (enabled), i=0 gives 0, i=1 keeps 0 and skips, and i=2
            // gives 1.
            int groupIndex = -1;
            for (int i = 0; i < m_selftestList.ModuleList.Count; i++)
            {
                bool hasGroup = m_selftestList.ModuleList[i].TestCaseList.Any(n => n.EnableOnDiagnostic);
                if (hasGroup) groupIndex++;
                for (int j = 0; j < m_selftestList.ModuleList[i].TestCaseList.Count; j++)
                {
                    // Every test case is cleared first, including those in modules without a
                    // group, so selections from an earlier click do not carry over.
                    m_selftestList.ModuleList[i].TestCaseList[j].IsSelected = false;
                    if (!hasGroup) continue;
                    // Matching is by name inside the module's group, so any checked box whose text
                    // equals the test name selects that test.
                    foreach (RunDiagnosticCheckBox chkBox in RDTab[0].RDTabCheckBoxCollection[groupIndex].RDCheckBoxCollection)
                        if (chkBox.Check && (chkBox.MainText == m_selftestList.ModuleList[i].TestCaseList[j].Name))
                        {
                            if (chkBox.MainText == "Scanning") m_isRunBarcode = true;
                            m_selftestList.ModuleList[i].TestCaseList[j].IsSelected = true;
                            break;
                        }
                }
            }
        }

        private bool IsVerifyTeachPointSelected()
        {
            // SingleOrDefault throws if more than one module has this name; the exception reaches
            // btnRun_Click's catch block.
            Module teachpointModule = m_selftestList.ModuleList.SingleOrDefault(d => d.Name == "VerifyTeachPoint");

            // No module, a null list or an empty list all count as not selected.
            if (teachpointModule == null || teachpointModule.TestCaseList == null || teachpointModule.TestCaseList.Count == 0)
                return false;
            else
            {
                for (int i = 0; i < teachpointModule.TestCaseList.Count; i++)
                {
                    if (teachpointModule.TestCaseList[i].IsSelected) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs on the thread started by btnRun_Click, so every UI change inside it goes through
        /// btnRun.Invoke.
        /// </summary>
        private void StartDiagnosticTest()
        {
            try
            {
                // The reboot-failure path and the catch block delete this file again; the success
                // path leaves it in place.
                CoreLibrary.CoreIntergration.Instance.CreateUnplannedRebootFile("Self diagnostics");

                // With hardware bypassed, this whole block is skipped: no status events, no log
                // directory handling, no reboot and no ClearAllErrors.
                if (isByPassHW == false)
                {
                    // Door-status events are sent with false before the reboot. They are sent with
                    // true after a successful reboot and again in finally.
                    if (this.RunDiagStartStopGetDoorStatus != null)
                        RunDiagStartStopGetDoorStatus(this, new Agilent.Instrumentation.Framework.Bluejay.Event.StartStopGetDoorStatusEvent(false));

                    if (this.InstrumentStatusChanged != null)
                        this.InstrumentStatusChanged(this, new InstrumentStatusChangedEvent(InstrumentStatus.Ready));
                    if (this.SetHardwareInitFlag != null)
                        this.SetHardwareInitFlag(this, new SetHardwareInitializationFlagEvent(true));

                    // The self-test log directory is passed to DeleteDirectory before logging is
                    // enabled below.
                    DirectoryInfo di = new DirectoryInfo(BluejaySettings.PathCollection.SelfTestLogPath);
                    Agilent.Instrumentation.Framework.Core.FileIO.Directory.DeleteDirectory(di, false);

                    //Enable log
                    if (this.SelfTestLogEnableChanged != null)
                        this.SelfTestLogEnableChanged(this, new SelfTestEnableLogChangedEvent(true));

                    // A failed reboot aborts the run. The finally block still restarts door
                    // polling and removes the publications. The unplanned-reboot file is
                    // deleted and the screen unlocked on this path.
                    if (!CoreLibrary.CoreIntergration.Instance.RebootModules())
                    {
                        //Reboot could not complete - abort diagnostic test
                        StaticControl.Instance.CloseProgressDialog();
                        // The message box and control re-enabling run on the UI thread through the
                        // button's Invoke; this call waits until they finish.
                        btnRun.Invoke(new Action(() =>
                        {
                            this.ShowMessageBox("Failed to reboot modules. Aborting diagnostic test.",
                                                MessageBoxCaption.Error, System.Windows.Forms.MessageBoxIcon.Error, ButtonType.OKOnly);
                            ScrollCheckBoxControl.Enabled = true;
                            StaticControl.Instance.EnableErrorIcon();
                            StaticControl.Instance.EnableStatusBar();
                        }));

                        //Disable log
                        if (this.SelfTestLogEnableChanged != null)
                            this.SelfTestLogEnableChanged(this, new SelfTestEnableLogChangedEvent(false));

                        CoreLibrary.CoreIntergration.Instance.DeleteUnplannedRebootFile();
                        base.ComponentLock = false;
                        return;
                    }

                    //Start Get Door Status Thread
                    if (this.RunDiagStartStopGetDoorStatus != null)
                    {
                        RunDiagStartStopGetDoorStatus(this, new Agilent.Instrumentation.Framework.Bluejay.Event.StartStopGetDoorStatusEvent(true));
                    }

                    //Clear all reboot errors once after rebooting successfully
                    Agilent.Instrumentation.Framework.Core.Logger.ErrorLogger.Instance.ClearAllErrors();
                }

                // Initialize(false) runs on the list after GetUserSelection has set IsSelected;
                // the DiagResList counts are read right after.
                m_selftestList.Initialize(false);

                // Check if there is any IHC test case selected
                if (m_selftestList.DiagResList.TotaIHCtest > 0)
                {
                    // Only ever set to true here, from TotaIHCtest.
                    m_isContainIHC = true;
                }

                // Check if there is any UI test case selected
                if (m_selftestList.DiagResList.TotalUItest > 0)
                {
                    m_isContainUI = true;
                }

                StaticControl.Instance.CloseProgressDialog();

                // The receiving form gets these in this order: IHC flag, UI flag, the self-test
                // list and the abort flag.
                object[] objArray = { m_isContainIHC, m_isContainUI, m_selftestList, m_isUserAbort };

                // The form is loaded on the UI thread; m_isContainUI decides which of the two
                // forms receives objArray.
                btnRun.Invoke(new Action(() =>
                {
                    //To Start Diagnostic with user interaction tests
                    if (m_isContainUI)
                    {
                        LoadForm("DiagnosticUserInteractionTest", objArray);
                    }
                    //To Start Diagnostic without user interaction tests
                    else
                    {
                        LoadForm("DiagnosticProgress", objArray);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Undoes the start: the reboot file is deleted, the lock and progress dialog
                // released and the UI re-enabled; logging is switched off after the error is
                // reported.
                CoreLibrary.CoreIntergration.Instance.DeleteUnplannedRebootFile();

                StaticControl.Instance.CloseProgressDialog();
                base.ComponentLock = false;
                btnRun.Invoke(new Action(() =>
                {
                    // Handle error message for initializing tests.
                    this.ShowMessageBox("Failed to start the diagnostic test.",
                                        MessageBoxCaption.Error, System.Windows.Forms.MessageBoxIcon.Error, ButtonType.OKOnly);
                    ScrollCheckBoxControl.Enabled = true;
                    StaticControl.Instance.EnableErrorIcon();
                    StaticControl.Instance.EnableStatusBar();

                }));

                HandleException.Process(string.Format("{0}{1}"
                , "RunDiagnostic.cs - StartDiagnosticTest : ", ex.Message));

                //Disable log
                if (this.SelfTestLogEnableChanged != null)
                    this.SelfTestLogEnableChanged(this, new SelfTestEnableLogChangedEvent(false));
            }
            finally
            {
                //Start Get Door Status Thread
                if (this.RunDiagStartStopGetDoorStatus != null)
                {
                    // On the successful hardware path this is the second start request after the
                    // one above. On the bypass path it is the only door-status event raised.
                    RunDiagStartStopGetDoorStatus(this, new Agilent.Instrumentation.Framework.Bluejay.Event.StartStopGetDoorStatusEvent(true));
                }

                // Publications are removed after each start attempt, so the events raised above go
                // out only once per run. They are added again only by AddEventPublications, which
                // is called from OnLoad and btnRun_Click.
                RemoveEventPublications();
            }
        }
        
        /// <summary>
        /// Each topic is registered only when its field is null. The field is passed by ref so the
        /// broker call can change it.
        /// </summary>
        private void AddEventPublications()
        {

            //Start/Stop Get Door Status Thread
            if (RunDiagStartStopGetDoorStatus == null) CEventBroker.getInstance().AddPublication("RunDiagnostic.StartStopGetDoorStatusThread", this, ref RunDiagStartStopGetDoorStatus);

            //Instrument Status
            if (this.InstrumentStatusChanged == null) CEventBroker.getInstance().AddPublication("Instrument.InstrumentStatusChanged", this, ref this.InstrumentStatusChanged);

            //Set Hardware Init Flag
            if (this.SetHardwareInitFlag == null) CEventBroker.getInstance().AddPublication("Instrument.SetPerformHardwareInitializationFlag", this, ref this.SetHardwareInitFlag);

            //Enable log
            if (this.SelfTestLogEnableChanged == null) CEventBroker.getInstance().AddPublication("SelfTest.EnableLogChanged", this, ref this.SelfTestLogEnableChanged);
        }

        /// <summary>
        /// Each publication is removed only if its field is non-null, and the field is then nulled
        /// so the next AddEventPublications registers it again.
        /// </summary>
        private void RemoveEventPublications()
        {
            //Start/Stop Get Door status thread
            if (RunDiagStartStopGetDoorStatus != null)
            {
                CEventBroker.getInstance().RemovePublication("RunDiagnostic.StartStopGetDoorStatusThread", this, ref RunDiagStartStopGetDoorStatus);
                RunDiagStartStopGetDoorStatus = null;
            }

            //Instrument Status
            if (this.InstrumentStatusChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("Instrument.InstrumentStatusChanged", this, ref this.InstrumentStatusChanged);
                this.InstrumentStatusChanged = null;
            }

            //Set Hardware Init Flag
            if (this.SetHardwareInitFlag != null)
            {
                CEventBroker.getInstance().RemovePublication("Instrument.SetPerformHardwareInitializationFlag", this, ref this.SetHardwareInitFlag);
                this.SetHardwareInitFlag = null;
            }

            //Enable log
            if (this.SelfTestLogEnableChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("SelfTest.EnableLogChanged", this, ref this.SelfTestLogEnableChanged);
                this.SelfTestLogEnableChanged = null;
            }
        }

        /// <summary>
        /// Event fired when a remote expand or collape request is received for RunDiagnosticCheckbox
        /// </summary>
        private void RunDiagnosticCheckBox_RemoteExpandCollapse(RunDiagnosticCheckBox chkbox)
        {
            try
            {
                // A master that cannot expand is left unchanged, and only the Run button state
                // below is refreshed. An expandable master toggles Expanded, and a leaf box
                // toggles Check if it is enabled.
                if (chkbox.HasSlave && (chkbox.NotExpandable == true))
                {
                    if (!chkbox.EnabledChkBox) return;

                }
                else if (chkbox.Expanded && chkbox.HasSlave)
                {
                    chkbox.Expanded = false;
                }

                else if (!chkbox.Expanded && chkbox.HasSlave)
                {
                    chkbox.Expanded = true;
                }

                else if (!chkbox.HasSlave)
                {
                    if (!chkbox.EnabledChkBox) return;
                    chkbox.Check = !chkbox.Check;

                    if (chkbox.Master != "")
                    {
                        if (chkbox.HasSlave)
                            return;

                        // The master ID comes from replacing the last two characters of the child
                        // ID with "00"; for example, "0203" gives "0200". An ID shorter than two
                        // characters throws, and the catch below reports it.
                        string under = chkbox.ID.Substring(0, chkbox.ID.Length - 2) + "00";

                        //Check Master ID Index.
                        if (RDTab[0].RDTabCheckBoxCollection.IndexOf(under) == -1)
                        {
                            return;
                        }
                        //If Master Check False & Child Check True 
                        else if ((!RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].Check)
                            && chkbox.Check)
                        {
                            RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].Check = true;
                        }
                        //If Child Is Not Check And Child.ChildCheck = False
                        else if ((chkbox.Check == false) && (!RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].RDCheckBoxCollection.ChildChecked))
                        {
                            RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].Check = false;
                        }
                    }
                }

                //to check if the run button is enable or not when the user select or unselect the test                
                if (RDTab[0].RDTabCheckBoxCollection.ChildChecked)
                {
                    btnRun.UIEnabled = true;
                }
                else
                {
                    btnRun.UIEnabled = false;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("Error in RunDiagnosticCheckBox.cs - RunDiagnosticCheckBox_RemoteExpandCollapse : " + ex.Message);
            }
        }

        /// <summary>
        /// Event fired when a remote select/deselect request is received for RunDiagnosticCheckbox
        /// </summary>
        private void RunDiagnosticCheckBox_RemoteSelect(RunDiagnosticCheckBox chkbox)
        {
            try
            {
                // Disabled boxes ignore remote selection entirely.
                if (!chkbox.EnabledChkBox) return;
                // A MustRun box can only be set to checked; other boxes toggle.
                if (chkbox.MustRun == false)
                {
                    chkbox.Check = !chkbox.Check;

                }
                else
                {
                    chkbox.Check = true;
                }
                if (chkbox.HasSlave)
                {
                    // A non-expandable master pushes its own state to all children. An expandable
                    // master checks all children unless all are already checked: with 2 of 3
                    // checked, all become checked; with 3 of 3 checked, all are cleared.
                    if (chkbox.NotExpandable == true)
                    {
                        chkbox.RDCheckBoxCollection.Check = chkbox.Check;
                        
                    }
                    else
                    {
                        chkbox.RDCheckBoxCollection.Check = !chkbox.RDCheckBoxCollection.AllChildChecked;
                    }
                }
                else
                {
                    if (chkbox.Master != "")
                    {
                        // The inner catch reports its errors under RemoteSelect, and the Run
                        // button update below still runs afterwards.
                        try
                        {
                            if (chkbox.HasSlave)
                                return;

                            // Same master-ID derivation as in the expand handler; for example,
                            // "0507" gives "0500".
                            String under = chkbox.ID.Substring(0, chkbox.ID.Length - 2) + "00";

                            //Check Master ID Index.
                            if (RDTab[0].RDTabCheckBoxCollection.IndexOf(under) == -1)
                            {
                                return;
                            }

                            //If Master ID Is Not Check And Child Is Check 
                            if ((!RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].Check)
                                && chkbox.Check)
                            {
                                RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].Check = true;
                            }
                            //If Child Is Not Check And Child.ChildCheck = False
                            else if ((chkbox.Check == false)
                                && (!RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].RDCheckBoxCollection.ChildChecked))
                            {
                                RDTab[0].RDTabCheckBoxCollection[RDTab[0].RDTabCheckBoxCollection.IndexOf(under)].Check = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            HandleException.Process("Error in RunDiagnosticCheckBox.cs - RunDiagnosticCheckBox_RemoteSelect : " + ex.Message);
                        }
                    }

                }
                //to check if the run button is enable or not when the user select or unselect the test
                   if (RDTab[0].RDTabCheckBoxCollection.ChildChecked)
                   {
                       btnRun.UIEnabled = true;
                   }
                   else
                   {
                       btnRun.UIEnabled = false;
                   }
            }
            catch (Exception ex)
            {
                HandleException.Process("Error in RunDiagnostic.cs - RunDiagnosticCheckBox_RemoteCheck : " + ex.Message);
            }
        }

        #region EventHandler

        [EventSubscriptionAttribute("RunDiagnostic.btnRun.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnRun_Click(object sender, System.EventArgs e)
        {
            Thread threadDiagnostic = null;

            try
            {
                // The checkboxes are frozen so the selection cannot change during the start. Each
                // failure path re-enables them.
                ScrollCheckBoxControl.Enabled = false;

                // The selection must be copied into the test cases before the checks below, which
                // read IsSelected and m_isRunBarcode.
                GetUserSelection();

                // The teach-point labware message takes priority; the tip-box warning appears only
                // when no VerifyTeachPoint test is selected.
                if (IsVerifyTeachPointSelected()) StaticControl.Instance.ShowRemoveLabwareMessage();
                else if (m_isRunBarcode) this.ShowMessageBox("Remove all tips boxes from the instrument deck. \nPress \"OK\" to proceed.", MessageBoxCaption.Warning, System.Windows.Forms.MessageBoxIcon.Warning, ButtonType.OKOnly, false, true);

                // The lock, error icon, status bar and progress dialog set here are released or
                // closed by StartDiagnosticTest or its failure paths.
                base.ComponentLock = true;
                StaticControl.Instance.DisableErrorIcon();
                StaticControl.Instance.DisableStatusBar();
                StaticControl.Instance.ShowProgressDialog("Rebooting all modules...");

                // Restores the publications that the previous run's finally block removed.
                AddEventPublications();
                // The reboot and test start run off the UI thread, and this handler returns right
                // after starting the thread.
                threadDiagnostic = new Thread(StartDiagnosticTest);
                threadDiagnostic.Start();
            }
            catch (Exception ex)
            {
                // Reverses the UI state set above when anything before the thread start throws.
                HandleException.Process(string.Format("{0}{1}"
                     , "RunDiagnostic.cs - btnRun_Click : ", ex.Message));

                StaticControl.Instance.CloseProgressDialog();
                ScrollCheckBoxControl.Enabled = true;

                base.ComponentLock = false;
                StaticControl.Instance.EnableErrorIcon();
                StaticControl.Instance.EnableStatusBar();
            }
        }

        [EventSubscriptionAttribute("RunDiagnostic.btnClose.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void OnCancel(object sender, System.EventArgs e)
        {
            try
            {
                // Returns to DiagnosticForm with false as its argument.
                LoadForm("DiagnosticForm", false);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}"
                     , "RunDiagnostic.cs - OnCancel : ", ex.Message));
            }
        }

        [EventSubscriptionAttribute("RunDiagnostic.CheckBox.CheckChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void CheckCheckBoxTicked(object sender, System.EventArgs e)
        {
            // Any checkbox change re-applies the rule that Run is enabled only while some child
            // box is checked.
            if (RDTab[0].RDTabCheckBoxCollection.ChildChecked)
            {
                btnRun.UIEnabled = true;
            }
            else
            {
                btnRun.UIEnabled = false;
            }
        }

        #endregion
        #region Remote_EventHandler

        /// <summary>
        /// Event fired when a remote command is received for RunDiagnostic.
        /// </summary>
        [EventSubscriptionAttribute("RunDiagnostic.RunDiagnosticRemoteBtn.UIButtonRemoteFireEvent", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void RunDiagnostic_Remote(object sender, EventArgs e)
        {
            try
            {
                // The cast requires RemoteCommandEventArgs; any other type throws, and the catch
                // below reports it. Arg1 is the command and Arg2 the target checkbox ID.
                String remoteCommand = ((Agilent.Instrumentation.Framework.UI.UIButton.RemoteCommandEventArgs)e).Arg1;
                String inputString = ((Agilent.Instrumentation.Framework.UI.UIButton.RemoteCommandEventArgs)e).Arg2;

                // Commands are matched case-insensitively. IDs and "ALL" are compared
                // case-sensitively, and unknown commands are ignored.
                switch (remoteCommand.ToLower())
                {
                    case "expand":
                        // Expand searches only the top-level master boxes; "ALL" does nothing for
                        // this command.
                        if (inputString != "ALL")
                        {

                            foreach (RunDiagnosticCheckBox chkbox in RDTab[0].RDTabCheckBoxCollection)
                            {
                                if (inputString == chkbox.ID)
                                {
                                    RunDiagnosticCheckBox_RemoteExpandCollapse(chkbox);
                                    break;
                                }
                            }
                        }
                        break;

                    case "select":
                        if (inputString == "ALL")
                        {
                            // Select ALL applies the select logic to the tab's master checkbox.
                            RunDiagnosticCheckBox_RemoteSelect(RDTab[0].RDChkBoxMaster);
                        }
                        else
                        {
                            // Each master is compared first, then its slaves. A match on a slave
                            // breaks only the slave loop, so the scan goes on over the remaining
                            // masters.
                            foreach (RunDiagnosticCheckBox chkbox in RDTab[0].RDTabCheckBoxCollection)
                            {
                                if (inputString == chkbox.ID)
                                {
                                    RunDiagnosticCheckBox_RemoteSelect(chkbox);
                                    break;
                                }
                                else
                                {
                                    foreach (RunDiagnosticCheckBox subchkbox in chkbox.RDCheckBoxCollection)
                                    {
                                        if (inputString == subchkbox.ID)
                                        {
                                            RunDiagnosticCheckBox_RemoteSelect(subchkbox);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case "getinfo":
                        // Replies with the box state as "Is Checked:True|" or "Is Checked:False|".
                        // Nothing is sent for "ALL" or for an ID that matches no box.
                        String info = string.Empty;
                        if (inputString != "ALL")
                        {
                            foreach (RunDiagnosticCheckBox chkbox in RDTab[0].RDTabCheckBoxCollection)
                            {
                                if (inputString == chkbox.ID)
                                {
                                    info = string.Format("Is Checked:{0}|", chkbox.Check.ToString());
                                    Agilent.Instrumentation.Framework.Core.Remote.RemoteAccessLoader.remote.SendRemoteDataOut(info);
                                    break;
                                }
                                else
                                {
                                    foreach (RunDiagnosticCheckBox subchkbox in chkbox.RDCheckBoxCollection)
                                    {
                                        if (inputString == subchkbox.ID)
                                        {
                                            info = string.Format("Is Checked:{0}|", subchkbox.Check.ToString());
                                            Agilent.Instrumentation.Framework.Core.Remote.RemoteAccessLoader.remote.SendRemoteDataOut(info);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}"
                    , "RunDiagnostic.cs - RunDiagnostic_Remote : ", ex.Message));
            }
        }
        #endregion

        #region Delegate

        private delegate void UpdateCheckBoxHandler(int Chkindex);
              
        #endregion

    }
}
