/*
 * Drives the run-setup step that checks the labware loaded on the instrument deck by reading
 * barcodes and showing a pass or fail status for each row. When the form receives data from the
 * previous step, a worker thread loads the protocol and labware tables and builds two scroll lists
 * of up to eight rows each from the mandatory deck entries. It then either redraws results already
 * stored in the run data model or starts a scanning thread. Scanning prepares the hardware, reads
 * every item of each row in order, and hands the collected LabwareInfo list to the run data model
 * when it completes or is aborted. Aborts come from the Abort button, gantry module exceptions and
 * the waste bin door: they set a shared flag that the scan loop polls, and an AutoResetEvent
 * releases the abort thread.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Agilent.Common.Compact.IO;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Labware = Agilent.Instrumentation.Framework.Bluejay.Model.Labware;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using InstrumentStatus = Agilent.Instrumentation.Framework.Bluejay.Bar.InstrumentStatus;
using RetryManager = Agilent.Exquisitor.Compact.Infrastructure.RetryManager;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    internal class VerifyLabware : AppBase
    {
        #region Constants

        /// <summary>
        /// Rows per scroll list: display rows 1 to 8 go to labwareList1 and rows 9 onward go to
        /// labwareList2. It also caps m_selectedIndex.
        /// </summary>
        private const int LABWARE_LIST = 8;
        /// <summary>
        /// Status texts are written into each row's sub text, and GetImageName compares against
        /// them to pick the row image. Any other value, including empty, gets the blank image.
        /// </summary>
        private const string PASS = "Pass";
        private const string FAIL = "Fail";
        private const string IN_PROGRESS = "In Progress";
        private const string NOT_STARTED = "Not Started";
        private const string BTN_PREVIOUS = "btnPrevious";
        private const string BTN_NEXT = "btnNext";
        private const string BTN_ABORT = "btnAbort";
        private const string BTN_VIEW_ERROR = "btnViewError";
        private const string BTN_RESCAN = "btnRescan";
        private const string COMPLETED_LABEL = "lblCompleted";
        private const string SCANNING_LABEL = "lblScanning";
        /// <summary>
        /// Image paths are relative and are appended to m_path.
        /// </summary>
        private const string BLANK_IMAGE_PATH = "/Images/blue_32x32.png";
        private const string IN_PROGRESS_IMAGE_PATH = "/Images/InProgress_blue.png";
        private const string PASS_IMAGE_PATH = "/Images/Pass_blue.png";
        private const string FAIL_IMAGE_PATH = "/Images/Fail_blue.png";
        private const string ERROR_IN_PROTOCOL = "Error in protocol file! Please run protocol update!";
        private const string WASTE_BIN_OPEN = "Waste container is open. Close the waste container and try again.";
        /// <summary>
        /// Row caption used for column 5 of the strip tube when the run aliquots samples.
        /// </summary>
        private const string QC_STRIP = "QC Strip";

        #endregion

        #region Fields

        /// <summary>
        /// Public delegate field rather than an event, because the broker's AddPublication and
        /// RemovePublication take it by ref. It is raised from both the UI thread and worker
        /// threads.
        /// </summary>
        public EventHandler RunSetupCurrentStepChanged;

        #region Visible controls lists
        /// <summary>
        /// Position, within the list currently being filled, of the row that UpdateLabwareStatus
        /// writes next. It is reset to 0 before each list and advances up to LABWARE_LIST.
        /// </summary>
        private int m_selectedIndex = -1;
        private UIScrollListBox m_labwareList1 = null;
        private UIScrollListBox m_labwareList2 = null;

        #endregion

        /// <summary>
        /// Becomes true when any row resolves to Fail, through GetImageName or
        /// GetLabwareInfoResult, and stays true until OnDataFromPreviousForm clears it. It decides
        /// whether View Error is shown.
        /// </summary>
        private bool m_getError = false;
        /// <summary>
        /// Application folder beside the executing assembly; every row image path is appended to
        /// it.
        /// </summary>
        private string m_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder;
        private string m_labwareTablePath;
        private LabwareTables m_labwareTable;
        private bool m_scanningFirstList = false; // True: first half list, False: second half list

        /// <summary>
        /// Labware entries read from Settings/LabwareList.xml. Their order sets the row order built
        /// by InitializeLabwareList.
        /// </summary>
        private LabwareList m_labwareList;
        /// <summary>
        /// One entry per physical item to scan. Several entries share a DisplayIndex when they
        /// belong to the same row, for example each well of a tube holder.
        /// </summary>
        private List<LabwareInfo> m_labwares = new List<LabwareInfo>();
        private string m_labwareListPath = BluejaySettings.PathCollection.CurrentAppPath + "/Settings/LabwareList.xml";
        /// <summary>
        /// Set by every abort path and polled by the scan loop before each row and each item.
        /// OnDataFromPreviousForm clears it.
        /// </summary>
        private bool m_aborted = false;
        private int m_selectedLabwareID = 0;
        /// <summary>
        /// Handshake for aborting: AbortScanning blocks on it, and the scan loop, StopScanning and
        /// CheckException set it once the scan has stopped or will not run. Because it auto-resets,
        /// one Set releases one wait.
        /// </summary>
        private AutoResetEvent m_autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Held for the whole of StartScanning, so a second scan thread waits until the first one
        /// finishes.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// Result of the labware table's compatibility check, passed to every DecodeBarCode call.
        /// </summary>
        private bool m_isLabwareTableSupportVersion = false;
        /// <summary>
        /// True only while the row loop in StartScanning runs. Module exception and waste bin
        /// events are acted on only in that window.
        /// </summary>
        private bool m_processModuleException = false;
        /// <summary>
        /// Message shown after an abort completes; an empty value means no message box.
        /// </summary>
        private string m_errorMessage = string.Empty;
        /// <summary>
        /// Latest waste bin door state. It is also recorded outside the row loop, so StartScanning
        /// can refuse to start while the bin is open.
        /// </summary>
        private bool m_isWasteBinOpen = false;

        #endregion

        #region Event

        public event EventHandler InstrumentStatusChanged;

        #endregion

        #region Public Method

        /// <summary>
        /// Subscribes to module exception and waste bin events, then registers each outgoing
        /// publication only if its delegate is still null, so a repeated load does not register it
        /// twice. Errors are logged rather than thrown.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                AddEventSubscription();

                if (RunSetupCurrentStepChanged == null) CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
                if (InstrumentStatusChanged == null) CEventBroker.getInstance().AddPublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged);

                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process("OnLoad Error: " + ex.Message); 
            }
        }

        /// <summary>
        /// Entry point each time the step is shown. It clears the abort, error, waste bin and
        /// message state left from a previous visit, then loads the protocol off the UI thread; all
        /// further work starts from LoadProtocol.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm();

            m_errorMessage = string.Empty;
            m_isWasteBinOpen = false;
            m_aborted = false;
            m_getError = false;

            StartLoadingProtocolInThread();
        }

        public override void OnRecall_FromHistory(params object[] args)
        {
            // Returning to this step from history only re-announces VerifyLabware; the lists are
            // rebuilt only through OnDataFromPreviousForm.
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, true));
        }

        /// <summary>
        /// Tears down in reverse order of setup: the image layer, both lists, the published
        /// delegates and the labware list through CleanUp, then the subscriptions, then the base
        /// form.
        /// </summary>
        public override void OnDispose()
        {
            // Dispose UILayer
            UI.UILayer.UILayer layer = (UI.UILayer.UILayer)colControls["LabwareImage"];
            if (layer != null)
            {
                layer.Dispose();
                layer = null;
            }

            if (m_labwareList1 != null)
            {
                m_labwareList1.ClearList();
                m_labwareList1.Items.Clear();
                m_labwareList1 = null;
            }

            if (m_labwareList2 != null)
            {
                m_labwareList2.ClearList();
                m_labwareList2.Items.Clear();
                m_labwareList2 = null;
            }
            
            // Dispose from EventHelper
            CleanUp();
            RemoveEventSubscription();
            
            base.OnDispose();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Finds the barcode reader station for an item and reads it. Stations in the module
        /// configuration are matched by LabwareID, then by column for strip tubes, by column and
        /// row for tube holders, and by the first matching entry for any other station. Example: a
        /// tube holder item in column 2, row B needs an entry with the tube holder's LabwareID,
        /// Column 2 and Row B. With no match it returns the text Failed to read barcode. An
        /// exception leaves the result empty.
        /// </summary>
        private string GetBarcode(int deckStation, bool returnZToHome, int column, string row)
        {
            string result = string.Empty;

            try
            {
                BarcodeStation barCodeStation = null;
                DeckStation station = (DeckStation)deckStation;

                //Get BarCode Station by DeckStation and Column
                foreach (var info in CoreIntergration.Instance.ModuleController.Configuration.BarcodeInfo)
                {
                    if (info.LabwareID != deckStation) continue;

                    if (station == DeckStation.StripTube)
                    {
                        if (column == info.Column)
                        {
                            barCodeStation = info;
                            break;
                        }
                    }
                    else if (station == DeckStation.TubeHolder)
                    {
                        if (column == info.Column && row == info.Row)
                        {
                            barCodeStation = info;
                            break;
                        }
                    }
                    else
                    {
                        barCodeStation = info;
                        break;
                    }
                }

                if (barCodeStation == null) return "Failed to read barcode.";

                result = GetBarcode(barCodeStation, returnZToHome);
            }
            catch (Exception ex)
            {
                HandleException.Process("GetBarcode Error: " + ex.Message);
            }

            return result;
        }
        /// <summary>
        /// Reads at the station's primary location. When that yields an empty string and the
        /// station allows retry, it reads once more at the retry location. Both reads are skipped
        /// once m_aborted is set. Exceptions are logged and their inner exception goes to
        /// CheckException, which can abort the scan on a gantry fault; the method then returns an
        /// empty string.
        /// </summary>
        private string GetBarcode(BarcodeStation station, bool returnZToHome)
        {
            string strBarcode = string.Empty;

            try
            {
                if (!m_aborted) strBarcode = CoreIntergration.Instance.ModuleController.Barcode.RetrieveBarcodeAt(station.Location, false);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("GetBarcode Error when scanning {0}: {1}", station.Location, ex.Message));

                CheckException(ex.InnerException); // If main module error, get the module name from inner exception.
            }

            if (!m_aborted && station.AllowRetry && strBarcode.Length == 0)
            {
                try
                {
                    strBarcode = CoreIntergration.Instance.ModuleController.Barcode.RetrieveBarcodeAt(station.RetryLocation, false);
                }
                catch (Exception ex)
                {
                    HandleException.Process(string.Format("GetBarcode Retry Error when scanning {0}: {1}", station.RetryLocation, ex.Message));

                    CheckException(ex.InnerException); // If main module error, get the module name from inner exception.
                }
            }

            return strBarcode;
        }

        /// <summary>
        /// Decides whether a failed read must abort the whole scan. It unwraps one retry-abort
        /// wrapper, takes the module name from a firmware error, firmware warning or system error,
        /// and looks up the module ID from that name. Any other exception type, a null argument or
        /// an empty name returns early.
        /// </summary>
        private void CheckException(Exception ex)
        {
            if (ex is RetryManager.AbortOperationException) ex = ex.InnerException;

            string moduleName = string.Empty;

            if (ex is FirmwareErrorException)
            {
                FirmwareErrorException fwException = ex as FirmwareErrorException;
                if (fwException != null) moduleName = fwException.ModuleName;
            }
            else if (ex is FirmwareWarningException)
            {
                FirmwareWarningException fwException = ex as FirmwareWarningException;
                if (fwException != null) moduleName = fwException.ModuleName;
            }
            else if (ex is SystemErrorException)
            {
                SystemErrorException sysException = ex as SystemErrorException;
                if (sysException != null) moduleName = sysException.ModuleName;
            }

            if (string.IsNullOrEmpty(moduleName)) return;

            //Only take effect on Gantry Y and Z.
            byte id = ModuleName.ModuleDictionary.FirstOrDefault(d => d.Value == moduleName).Key;
            // Only Gantry Y and Z faults stop scanning here. A name not found in the dictionary
            // gives the default key from FirstOrDefault.
            if (id != (byte)CoreIntergration.BlueJayModuleID.GantryY && id != (byte)CoreIntergration.BlueJayModuleID.GantryZ)
                return;

            // An abort already in progress owns the cleanup, so nothing more is done.
            if (m_aborted) return;

            //Get Mid Run running abort instrument 
            CoreIntergration.Instance.ModuleController.GantryXYZ.Abort();

            // During the row loop, this starts the abort thread and signals the event, so the
            // abort thread need not wait for the loop to reach its next abort check.
            if (m_processModuleException)
            {
                StartAbortScanning(moduleName);
                m_autoResetEvent.Set();
            }

            CoreIntergration.Instance.LogError(ex, "VerifyLabware.GetBarcode");
        }
        #endregion

        #region Event Subscription

        [EventSubscription("VerifyLabware.btnPrevious.Click", typeof(UserInterface))]
        public void PreviousStep_OnClick(object sender, EventArgs e)
        {
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.DeckSetup, true));
        }

        [EventSubscription("VerifyLabware.btnNext.Click", typeof(UserInterface))]
        public void NextStep_OnClick(object sender, EventArgs e)
        {
            // The next step depends on whether any stored labware is a bait probe. GetBaitLabware
            // reads RunDataModel.LabwareInfos, which CompleteScanning or AbortScanning filled.
            if (GetBaitLabware())
            {
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterBaitInfo, true));
            }
            else
            {
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterSampleInfo, true));
            }            
        }

        [EventSubscription("VerifyLabware.btnViewError.Click", typeof(UserInterface))]
        public void ViewError_OnClick(object sender, EventArgs e)
        {

            try
            {
                // Opens the labware error list step; exceptions from the navigation handlers are
                // logged.
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.ViewLabwareErrorList, false));
            }
            catch (Exception ex)
            {
                HandleException.Process("VerifyLabware.btnViewError.Click", ex);
            }
        }

        [EventSubscription("VerifyLabware.btnAbort.Click", typeof(UserInterface))]
        public void Abort_OnClick(object sender, EventArgs e)
        {
            // The flag is set before the thread starts, so the scan loop stops at its next check.
            // AbortScanning then waits on m_autoResetEvent until it is signalled.
            m_aborted = true;
            
            StaticControl.Instance.ShowProgressDialog();

            Thread thread = new Thread(AbortScanning);
            thread.Start();
        }

        [EventSubscription("VerifyLabware.btnRescan.Click", typeof(UserInterface))]
        public void Rescan_OnClick(object sender, EventArgs e)
        {
            try{ 
            // Resets the run data for a rescan and moves to the running variant of this step.
            // ComponentLock is released in finally even if either call throws.
            ComponentLock = true;
                CoreIntergration.Instance.RunDataModel.ResetForRescan();
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware_Running, false));
            }
            catch (Exception ex) 
            { 
                HandleException.Process("VerifyLabware.btnRescan.Click(): " + ex.ToString()); }
            finally { ComponentLock = false; }
        }

        [EventSubscription(@"ModuleExceptionReceived", typeof(Publisher))]
        private void OnExceptionReceived(object sender, CANDataReceivedEventArgs e)
        {
            // Module exceptions matter only while rows are being scanned.
            if (!m_processModuleException)
                return;

            // The name is used in the error message built by StartAbortScanning.
            string name = ModuleName.ModuleDictionary[e.Data.SourceAddress];

            // Unlike CheckException, this handler also aborts on Gantry X faults.
            if (e.Data.SourceAddress != (byte)CoreIntergration.BlueJayModuleID.GantryY 
                && e.Data.SourceAddress != (byte)CoreIntergration.BlueJayModuleID.GantryZ 
                && e.Data.SourceAddress != (byte)CoreIntergration.BlueJayModuleID.GantryX)
            {
                return;
            }

            if (m_aborted) return;
            
            // change the order so that the message box will not hang the main thread preventing any messages from getting processed. 
            StaticControl.Instance.ShowProgressDialog();
            // StartAbortScanning sets m_aborted again and records the module error message. The
            // abort thread then waits for a signal from the scan loop or CheckException.
            m_aborted = true;
            StartAbortScanning(name);

        }

        [EventSubscription("Instrument.WasteBinDoorStatusChanged", typeof(Publisher))]
        private void WasteBinDoor_StatusChanged(object sender, EventArgs e)
        {
            // Door changes after an abort are ignored entirely, so the stored state keeps its last
            // value.
            if (m_aborted) return;

            m_isWasteBinOpen = ((WasteBinDoorStatusChangedEvent)e).IsOpen;

            // Outside the row loop only the state is kept; StartScanning checks it before scanning
            // starts.
            if (!m_processModuleException) return;

            if (m_isWasteBinOpen)
            {
                // change the order so that the message box will not hang the main thread preventing any messages from getting processed. 
                StaticControl.Instance.ShowProgressDialog();
                // Sets the abort state directly instead of calling StartAbortScanning, so the
                // waste bin message, not a module message, is shown after the abort.
                m_aborted = true;
                m_errorMessage = WASTE_BIN_OPEN;
                Thread thread = new Thread(AbortScanning);
                thread.Start();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs LoadProtocol on a new thread; only failures to create or start the thread are
        /// caught here.
        /// </summary>
        private void StartLoadingProtocolInThread()
        {
            try
            {
                Thread thread = new Thread(LoadProtocol);
                thread.Start();
            }
            catch (Exception ex)
            {
                HandleException.Process("VerifyLabware:StartLoadingProtocolInThread(): " + ex.Message);
            }
        }
        
        /// <summary>
        /// Prepares the step on a worker thread and chooses between redrawing and scanning. The
        /// order is: reload the protocol if its run category changed, take the bypass path if set,
        /// check the barcode info and tables, then build the lists on the UI thread. Each failure
        /// shows ERROR_IN_PROTOCOL through ShowErrorMessage, which also releases ComponentLock.
        /// </summary>
        private void LoadProtocol()
        {
            try
            {
                ComponentLock = true;
                //load the protocol from server if protocol category Changed.
                if (CoreIntergration.Instance.IsProtocolRunCategoryChanged())
                {
                    var isSuceess = CoreIntergration.Instance.LoadSelectedProtocol(CoreIntergration.Instance.RunDataModel.ProtocolName);
                    if (!isSuceess)
                    {
                        //Error Happened
                        ShowErrorMessage(ERROR_IN_PROTOCOL);
                        return;
                    }
                }

                // With verification bypassed, no list is built and nothing is scanned.
                // CompleteScanning runs at once on the UI thread and publishes m_labwares as it
                // stands.
                if (AppSetting.IsByPassLabwareVerification)
                {
                    DebugLogger.Instance.AddDebug("VefiyLabware:LoadProtocol:Labware Verification is by-passed");
                    CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail("Labware Verification is by-passed.");

                    base.colControls["labwareList1"].Invoke((Action)(() =>
                    {
                        CompleteScanning();
                        StaticControl.Instance.CloseProgressDialog();
                    }));

                    ComponentLock = false;
                    return;
                }

                if (CoreIntergration.Instance.CurrentProtocolConfiguration.BarcodeInfo == null)
                {
                    ShowErrorMessage(ERROR_IN_PROTOCOL);
                    return;
                }

                if (!LoadXML())
                {
                    ShowErrorMessage(ERROR_IN_PROTOCOL);
                    return;
                }

                // Taken before the UI block, because InitializeLabwareList and the scan code use
                // these fields.
                m_labwareList1 = (UIScrollListBox)colControls["labwareList1"];
                m_labwareList2 = (UIScrollListBox)colControls["labwareList2"];

                base.colControls["labwareList1"].Invoke((Action)(() =>
                {
                    ChangeButtonStatus(false);
                    InitializeLabwareList();
                    
                    //Labwares are passed verified from IgnoreBarcodeDialog. Don't rescan them.
                    if (CoreIntergration.Instance.RunDataModel.LabwareInfos != null && CoreIntergration.Instance.RunDataModel.LabwareInfos.Count > 0)
                    {
                        GetLabwareInfoResult();
                    }
                    else
                    {
                        // A scan starts only if the instrument is not in error. Otherwise
                        // StopScanning runs the abort path, which restores the buttons.
                        if (StaticControl.Instance.InstrumentStatus != InstrumentStatus.Error)
                        {
                            // Hides the navigation and rescan controls and shows Abort and the
                            // scanning label for the duration of the scan.
                            StaticControl.Instance.DisableStatusBar();
                            colControls[BTN_PREVIOUS].UIVisible = false;
                            colControls[BTN_RESCAN].UIVisible = false;
                            colControls[BTN_VIEW_ERROR].UIVisible = false;
                            colControls[SCANNING_LABEL].UIVisible = true;
                            colControls[BTN_ABORT].UIVisible = true;

                            InitializeBackgroundWorker();
                        }
                        else
                        {
                            StopScanning();
                        }
                    }                     
                }));
                
                StaticControl.Instance.CloseProgressDialog();

                ComponentLock = false;                                
            }
            catch (Exception ex)
            {
                HandleException.Process("VerifyLabware:LoadProtocol(): " + ex.Message);
                ComponentLock = false;
            }
        }

        /// <summary>
        /// Shows the message on the thread of labwareList1 and tells StaticControl that protocol
        /// loading failed. It also releases ComponentLock, so callers can simply return.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            colControls["labwareList1"].Invoke((Action)(() =>
            {
                ShowMessageBox(message,
                               MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.Ok, true, true);
                StaticControl.Instance.HandleErrorLoadingProtocol();
            }));
            ComponentLock = false;
        }

        /// <summary>
        /// Redraws rows from results already in RunDataModel.LabwareInfos without moving hardware.
        /// For each row it finds the stored entry with the same ID, Column and Row as each item and
        /// derives one status. A non-empty Index gives Pass or Fail from IsPassed, a failed entry
        /// with an error gives Fail, and anything else leaves the row blank. Example: if item A
        /// passes and item B has no Index and no error, B sets breakLoop and the row shows blank.
        /// </summary>
        private void GetLabwareInfoResult()
        {
            string result = string.Empty;
            m_scanningFirstList = true; //reset the variable.
            bool breakLoop = false;
            List<LabwareInfo> labwareItemsList = null;
            for (short i = 0; i < m_labwareList1.Items.Count; i++)
            {
                result = string.Empty;
                //step 1: find Total LabwareInfo item in same Display Index
                labwareItemsList = GetTotalItemInSameDisplayIndex(i + 1);//add 1 to match displayIndex in m_labwares.

                breakLoop = false;
                //step 2: check if all LabwareInfo complete
                foreach (LabwareInfo info in labwareItemsList)
                {
                    foreach (LabwareInfo item in CoreIntergration.Instance.RunDataModel.LabwareInfos)
                    {
                        if (item.ID == info.ID && item.Column == info.Column && item.Row == info.Row)
                        {
                            //Only Support Status:Pass[Green],Fail[Red],and In progress[Blue].
                            if (!string.IsNullOrEmpty(item.Index))
                                result = item.IsPassed ? PASS : FAIL;
                            else if (!item.IsPassed && !string.IsNullOrEmpty(item.Error))
                                result = FAIL;
                            else
                                breakLoop = true;
                            break;
                        }
                    }

                    // A Fail stops checking the row's remaining items and flags the page as having
                    // errors. Otherwise the row shows the result of the last matched item.
                    if (result == FAIL)
                    {
                        m_getError = true;
                        break;
                    }

                    if (breakLoop)
                    {
                        result = string.Empty;
                        break;
                    }
                }
                //step 3
                UpdateLabwareStatus(result, true);
            }
            m_scanningFirstList = false; //reset the variable.
            // The row pointer is reset because it stopped at LABWARE_LIST after the first list.
            // Rows of the second list map to display index i + 9, so its row 0 is display index 9.
            m_selectedIndex = 0;
            for (short i = 0; i < m_labwareList2.Items.Count; i++)
            {
                result = string.Empty;
                //step 1: find Total LabwareInfo item in same Display Index
                labwareItemsList = GetTotalItemInSameDisplayIndex(i + LABWARE_LIST + 1);//add 1 to match displayIndex in m_labwares.

                breakLoop = false;
                //step 2: check if all LabwareInfo complete
                foreach (LabwareInfo info in labwareItemsList)
                {
                    foreach (LabwareInfo item in CoreIntergration.Instance.RunDataModel.LabwareInfos)
                    {                        
                        if (item.ID == info.ID && item.Column == info.Column && item.Row == info.Row)
                        {
                            if (!string.IsNullOrEmpty(item.Index))
                                result = item.IsPassed ? PASS : FAIL;
                            else if (!item.IsPassed && !string.IsNullOrEmpty(item.Error))
                                result = FAIL;
                            else
                                breakLoop = true;
                            break;
                        }
                    }

                    if (result == FAIL)
                    {
                        m_getError = true;
                        break;
                    }                    
                    if (breakLoop)
                    {
                        result = string.Empty;
                        break;
                    }
                }
                //step 3
                UpdateLabwareStatus(result, true);
            }

            // Button layout mirrors CompleteScanning, with one extra case. When there are no
            // failures but some entries still have no Index, some items were never decoded, so
            // Rescan and Previous are offered instead of Next.
            if (m_getError)
            {
                colControls[BTN_VIEW_ERROR].UIVisible = true;
                colControls[BTN_RESCAN].UIVisible = (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error ? false : true);
                colControls[BTN_PREVIOUS].UIVisible = true;
                colControls[COMPLETED_LABEL].UIVisible = false;
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, false));
            }
            else
            {
                if (CoreIntergration.Instance.RunDataModel.LabwareInfos.Any(d => string.IsNullOrEmpty(d.Index)))
                {
                    colControls[BTN_RESCAN].UIVisible = (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error ? false : true);
                    colControls[BTN_PREVIOUS].UIVisible = true;
                    colControls[COMPLETED_LABEL].UIVisible = false;
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, false));
                }
                else
                {
                    ChangeButtonStatus(true);
                    colControls[BTN_RESCAN].UIVisible = false;
                    colControls[COMPLETED_LABEL].UIVisible = true;

                    // The flag on the step event is false when a bait probe is present and true
                    // otherwise, the same rule CompleteScanning uses.
                    if (GetBaitLabware())
                    {
                        RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, false));
                    }
                    else
                    {
                        RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, true));
                    }                    
                }
            }
        }

        private void AddEventSubscription()
        {
            CEventBroker.getInstance().AddSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, OnExceptionReceived, new UserInterface());        
            CEventBroker.getInstance().AddSubscription("Instrument.WasteBinDoorStatusChanged", this, WasteBinDoor_StatusChanged, new UserInterface());
        }

        private void RemoveEventSubscription()
        {
            CEventBroker.getInstance().RemoveSubscription<CANDataReceivedEventArgs>("ModuleExceptionReceived", this, OnExceptionReceived);         
            CEventBroker.getInstance().RemoveSubscription("Instrument.WasteBinDoorStatusChanged", this, WasteBinDoor_StatusChanged);
        }
        
        /// <summary>
        /// Removes each broker publication only when it is set and then nulls it, then clears and
        /// drops m_labwares.
        /// </summary>
        private void CleanUp()
        {
            if (RunSetupCurrentStepChanged != null) { CEventBroker.getInstance().RemovePublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged); RunSetupCurrentStepChanged = null; }
            if (InstrumentStatusChanged != null) { CEventBroker.getInstance().RemovePublication("Instrument.InstrumentStatusChanged", this, ref InstrumentStatusChanged); InstrumentStatusChanged = null; }

            if (m_labwares != null)
            {
                m_labwares.Clear();
                m_labwares = null;
            }

        }

        /// <summary>
        /// Loads the two XML inputs. The first is the protocol's labware table, whose file name
        /// comes from the LabwareTable setting category and sits in the selected protocol folder;
        /// the second is the application's LabwareList.xml. A missing setting category or any
        /// deserialization exception returns false.
        /// </summary>
        private bool LoadXML()
        {
            bool result;

            try
            {
                m_labwareTable = new LabwareTables();

                //Load the labware table include deck height and deals with tips.
                ProtocolSetting labwareTableInfo = CoreIntergration.Instance.GetSettingCategory(SettingCategory.LabwareTable);

                if (labwareTableInfo == null)
                {
                    HandleException.Process("VerifyLabware:LoadXML():LabwareTableInfo is null");
                    return false;
                }

                m_labwareTablePath = string.Format("{0}/{1}", CoreIntergration.Instance.SelectedProtocolFolderPath, labwareTableInfo.FileName);
                m_labwareTable = XMLSerialization.Deserialize<LabwareTables>(m_labwareTablePath); 
                // Stored and passed to every DecodeBarCode call during verification.
                m_isLabwareTableSupportVersion = m_labwareTable.CheckCompatibility();

                m_labwareList = new LabwareList();
                m_labwareList = XMLSerialization.Deserialize<LabwareList>(m_labwareListPath);
                result = true;
            }
            catch (Exception ex)
            { 
                HandleException.Process(string.Format("VerifyLabware:LoadXML(): {0} ", ex.ToString()));  
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Shared cleanup for every abort or refusal to scan, run on its own thread. It first waits
        /// for the handshake on m_autoResetEvent, then publishes the partial m_labwares to the run
        /// data model, homes Z, unlocks the door and restores the buttons on the UI thread. The
        /// finally block always raises the step event, re-enables the status bar, shows any stored
        /// error message, and switches off teaching mode and motor rotation tracking.
        /// </summary>
        private void AbortScanning()
        {
            try
            {
                m_autoResetEvent.WaitOne();

                ComponentLock = true;

                // After this, module exceptions and waste bin events no longer trigger another
                // abort.
                m_processModuleException = false;

                if (CoreIntergration.Instance.RunDataModel.LabwareInfos != null) CoreIntergration.Instance.RunDataModel.LabwareInfos.Clear();
                // The new list holds the same LabwareInfo objects, so results from rows already
                // scanned survive for a later redraw by GetLabwareInfoResult.
                CoreIntergration.Instance.RunDataModel.LabwareInfos = new List<LabwareInfo>(m_labwares);

                HomeGantryZ();
                StaticControl.Instance.UnLockDoor();

                StaticControl.Instance.CloseProgressDialog();

                colControls[SCANNING_LABEL].Invoke((Action)(() =>
                {
                    // Clears the status of the row that was in progress without advancing the row
                    // pointer.
                    UpdateLabwareStatus(string.Empty, false);
                    colControls[BTN_ABORT].UIVisible = false;
                    colControls[BTN_PREVIOUS].UIVisible = true;                    
                    colControls[SCANNING_LABEL].UIVisible = false;
                    colControls[BTN_RESCAN].UIVisible = StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error ? false : true;
                    // View Error appears only if a row has already failed.
                    colControls[BTN_VIEW_ERROR].UIVisible = m_getError; 
                }));
            }
            catch (Exception ex)
            {
             
                HandleException.Process("VerifyLabware:AbortScanning(): " + ex.ToString());
            }
            finally
            {
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, false));

                colControls[SCANNING_LABEL].Invoke((Action)(() =>
                {
                    StaticControl.Instance.EnableStatusBar();

                    if (!string.IsNullOrEmpty(m_errorMessage))
                    {
                        ShowMessageBox(m_errorMessage,
                                   MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok, true, true);
                    }
                }));

                ComponentLock = false;
                CoreIntergration.Instance.InstrumentCalibration.TravelPath.TeachingMode = false;
                //Reset Track mode and Close module by method above
                StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.Off, true);
                StaticControl.Instance.CloseProgressDialog();
            }
        }
        /// <summary>
        /// Shows or hides Next and Previous together.
        /// </summary>
        private void ChangeButtonStatus(bool status)
        {
            colControls[BTN_NEXT].UIVisible = status;
            colControls[BTN_PREVIOUS].UIVisible = status;
        }
        /// <summary>
        /// Builds the rows and m_labwares by crossing LabwareList.xml with the protocol's mandatory
        /// deck entries. count is the number of rows added so far and becomes each item's
        /// DisplayIndex, so row n has DisplayIndex n, starting at 1. Items added without creating a
        /// new row take the current count and so join the most recently added row.
        /// </summary>
        private void InitializeLabwareList()
        {
            try
            {
                m_labwareList1.UISuspendLayout = true;
                m_labwareList2.UISuspendLayout = true;

                m_labwareList1.Items.Clear();
                m_labwareList2.Items.Clear();
                m_labwares.Clear();
                int count = 0;
                string listItemName = string.Empty;
                List<Tube> mandatoryTubeList = null;
                string name = string.Empty;
                foreach (var labware in m_labwareList.LabwaresList)
                {
                    foreach (var deck in CoreIntergration.Instance.CurrentProtocolConfiguration.DeckInfo)
                    {
                        if (!deck.IsMandatory) continue;
                        if (deck.ID != labware.ID) continue;

                        name = GetDisplayName(labware);

                        //Record more detailed tube name for STRIP_TUBE.
                        if (deck is StripTubeInfo)
                        {
                            //Got all mandatory tube in the strip tube.
                            if (mandatoryTubeList == null)
                            {
                                mandatoryTubeList = new List<Tube>();

                                StripTubeInfo stripTubeInfo = deck as StripTubeInfo;
                                List<Tube> tubeList = stripTubeInfo.StripTube.Tube;
                                for (int j = 0; j < tubeList.Count; j++)
                                {
                                    if (tubeList[j].IsMandatory)
                                        mandatoryTubeList.Add(tubeList[j]);
                                }
                            }

                            foreach (var tube in mandatoryTubeList)
                            {
                                // Only the tube in the labware's own column is handled, and the
                                // break after adding limits it to one per labware.
                                if (tube.Column != labware.Column) continue;

                                //Default: displayName from LabwareMatrix or LabwareInfo when no matchup found.
                                name = GetDisplayName(labware);

                                //Need to remove Tube Info in Module RNA run.
                                if (tube.Column == 1 && CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Post_PCROnly
                                    || tube.Column == 6 && CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Pre_PCROnly)
                                {
                                    break;
                                }

                                // Column 5 gets a QC Strip row when samples are aliquoted and a
                                // normal row when aliquoting is not supported. It is skipped, with
                                // no item added, when aliquoting is supported but not selected.
                                if (tube.Column == 5)
                                {
                                    //For aliquoting sample scenarios (i.e. Complete, SMRT Cell)...
                                    if (CoreIntergration.Instance.RunDataModel.AliquoteSample)
                                    {
                                        listItemName = QC_STRIP;
                                        AddListBoxItem(deck, listItemName);
                                        count++;
                                    }
                                    else if (!CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample)
                                    {
                                        AddListBoxItem(deck, name);
                                        count++;
                                    }
                                    else
                                        continue;
                                }
                                // we need to make sure that the count and the tags parameters passed into the labwareinfo used to look up the barcode list are consistent.
                                else if (labware.Visible)
                                {
                                    AddListBoxItem(deck, name);
                                    count++;
                                }

                                // Runs for every tube that reaches this point, visible or not. An
                                // invisible labware adds no row but still adds its item under the
                                // current count, so it is scanned with the preceding row.
                                AddLabwareInfo(tube.Column, deck.ID, count, name);
                                break;
                            }
                        }
                        else if (deck is TubeHolderInfo)
                        {
                            //for Tube, need to check which coloumn is loaded with tube.
                            if (m_labwares.Any(d => d.ID == deck.ID))
                            {
                                // Each tube holder deck gives one row. A later labware with the
                                // same ID is skipped because its wells are already listed.
                                continue;
                            }

                            TubeHolderInfo tubeHolderInfo = deck as TubeHolderInfo;
                            if (tubeHolderInfo.TubeHolder == null || tubeHolderInfo.TubeHolder.TubeWell == null || tubeHolderInfo.TubeHolder.TubeWell.Count == 0)
                            {
                                continue;
                            }

                            AddListBoxItem(deck, name);
                            count++;

                            // Every well becomes its own item under the row, named after the
                            // well's row and column, for example name A1 for row A, column 1.
                            foreach (var item in tubeHolderInfo.TubeHolder.TubeWell)
                            {
                                AddLabwareInfo(tubeHolderInfo.ID, count, item.Row, item.Column, string.Format("{0} {1}{2}", name, item.Row, item.Column));
                            }
                        }
                        else
                        {
                            //for plate, trough, reagent, if added one, then skip to avoid , adding the same deck info.
                            if (deck is TipBoxInfo) listItemName = "Tip Boxes";
                            else listItemName = name; // changing sample_plate to 96-well plate 
                            // Tip boxes share one Tip Boxes row, and any duplicate caption is
                            // added only once. When the row already exists count does not grow, so
                            // the item joins the latest row. Example: tip box 1 creates row 3, and
                            // tip box 2, met next, also gets DisplayIndex 3.
                            if(!m_labwareList1.Items.Any(d => d.MainText == listItemName) && !m_labwareList2.Items.Any(d => d.MainText == listItemName))
                            {
                                AddListBoxItem(deck,listItemName);
                                count++;
                            }
                            AddLabwareInfo(deck, count, name);
                            // Leaves the deck loop after the first matching deck for this labware.
                            break;
                        }
                    }
                }
                
                //Disable the items.
                m_labwareList1.Enabled = false;
                // Rows are for display only and cannot be selected. The row pointer starts at the
                // top of the first list.
                m_labwareList2.Enabled = false;

                m_selectedIndex = 0;
                m_labwareList1.UISuspendLayout = false;
                m_labwareList2.UISuspendLayout = false;

                if (mandatoryTubeList != null) { mandatoryTubeList.Clear(); mandatoryTubeList = null; }
            }
            catch (Exception ex)
            {
                HandleException.Process("VerifyLabware|InitializeLabwareList", ex);
                // On failure the layout is resumed so the lists still redraw; rows added so far
                // stay.
                m_labwareList1.UISuspendLayout = false;
                m_labwareList2.UISuspendLayout = false;
            }
        }

        private void AddLabwareInfo(int column, int id, int count, string name)
        {
            AddLabwareInfo(id, count, string.Empty, column, name);
        }

        /// <summary>
        /// Count is the item's position in m_labwares before insertion, 0 for the first item. Row
        /// stays empty except for tube holder wells.
        /// </summary>
        private void AddLabwareInfo(int id, int count, string row, int column, string name)
        {
            m_labwares.Add(new LabwareInfo()
            {
                Name = name,
                Column = column,
                ID = id,
                DisplayIndex = count,
                Row = row,
                Count = m_labwares.Count
            });
        }
        /// <summary>
        /// New rows start with the blank image and the Not Started text. The Tag holds the deck ID,
        /// which the scan loop copies to m_selectedLabwareID. The first eight rows go to
        /// labwareList1 and the rest to labwareList2.
        /// </summary>
        private void AddListBoxItem(Deck deck, string name)
        {
            UIScrollListBoxItem item = null;
            item = new UIScrollListBoxItem(m_path + BLANK_IMAGE_PATH, name);
            item.Tag = deck.ID;
            item.ItemImage.Size = new Size(34, 32);
            item.SubText1 = NOT_STARTED;

            if (m_labwareList1.Items.Count < LABWARE_LIST)
                m_labwareList1.AddItem(item);
            else
                m_labwareList2.AddItem(item);
        }
        /// <summary>
        /// Non-tube decks are stored with column 0 and no row, and GetBarcode matches them by
        /// LabwareID alone.
        /// </summary>
        private void AddLabwareInfo(Deck deck, int count, string name)
        {
            AddLabwareInfo(deck.ID, count, string.Empty, 0, name);
        }

        /// <summary>
        /// Takes the description of the first LabwareMatrix entry with the same ID, also requiring
        /// the same column for strip tubes. With no match, the labware's own name is used.
        /// </summary>
        private string GetDisplayName(Labware info)
        {
            foreach (LabwareMatrix item in m_labwareTable.LabwareMatrixList)
            {
                //Find the Item from LabwareMatrix
                if (info.ID == item.ID)
                {
                    //Strip tube description depends on the column.
                    if (info.ID == (int)DeckStation.StripTube && info.Column != item.Column)
                    {
                        continue;
                    }

                    return item.Description;
                }                
            }

            return info.Name;
        }

        /// <summary>
        /// Starts StartScanning on a new thread; LoadProtocol calls it from inside its UI-thread
        /// block.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            try
            {
                Thread thread = new Thread(StartScanning);
                thread.Start();
            }
            catch (Exception ex)
            {
                HandleException.Process("VerifyLabware|InitializeBackgroundWorker", ex);
            }
        }

        /// <summary>
        /// Runs the full scan sequence on a worker thread. Before reading any barcode it shows the
        /// optional confirmation message and the tip box reminder. It then requires no instrument
        /// error, a locked door, hardware initialization, motor rotation tracking, a checked
        /// thermal cycler lid, both tube holder lids and a closed waste bin, and any failed check
        /// ends through StopScanning. Rows are then scanned list by list, with an abort check
        /// before each row that signals m_autoResetEvent.
        /// </summary>
        private void StartScanning()
        {
            lock (lockObject)
            {
                try
                {
                    m_processModuleException = false;
                    CoreIntergration.Instance.RunDataModel.ConfirmationMessage = string.Empty;

                    // The confirmation dialog is shown only when both the title and the message
                    // are non-blank after trimming. The trimmed message is then saved in the run
                    // data.
                    if (m_labwareTable.ConfirmationMessage != null
                        && m_labwareTable.ConfirmationMessage.Title != null && !string.IsNullOrEmpty(m_labwareTable.ConfirmationMessage.Title.Trim())
                        && m_labwareTable.ConfirmationMessage.Message != null && !string.IsNullOrEmpty(m_labwareTable.ConfirmationMessage.Message.Trim()))
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() =>
                        {
                            LoadDialog("ConfirmationMessageDialog", m_labwareTable.ConfirmationMessage);
                        }));

                        CoreIntergration.Instance.RunDataModel.ConfirmationMessage = m_labwareTable.ConfirmationMessage.Message.Trim();
                    }
                    
                    // Messagebox pop up before home the instrument alway any way because there is a safty issue if the instrument hit something on the deck. 
                    colControls[SCANNING_LABEL].Invoke((Action)(() =>
                    {
                        ShowMessageBox("Verify all tip boxes have lids removed and are fully loaded with tips.",
                            MessageBoxCaption.Information, MessageBoxIcon.Information, ButtonType.Ok, true, true);
                    }));

                    // ComponentLock is released before the hardware checks begin.
                    ComponentLock = false;
                
                    //Make sure the instrument status is idle if the user has not aborted the protocol.
                    if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() => StopScanning()));
                        ComponentLock = false;
                        return;
                    }

                    if (!StaticControl.Instance.LockDoor())
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() => StopScanning()));
                        ComponentLock = false;
                        return;
                    }

                    if (!StaticControl.Instance.HardwareInitialization(true) || StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() => StopScanning()));
                        ComponentLock = false;
                        return;
                    }

                    //Open Module close.
                    if (!StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.On, true))
                    {
                        StopScanning();
                        return;
                    }

                    StaticControl.Instance.ShowProgressDialog("Checking thermal cycler lid position...");

                    if (!CoreIntergration.Instance.CheckandHomePCR())
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() =>
                        {
                            ShowMessageBox("Failed to check thermal cycler lid position.",
                            MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);

                            StopScanning();
                        }));

                        ComponentLock = false;
                        return;
                    }

                    // Teaching mode stays on during the scan and is switched off in
                    // CompleteScanning or AbortScanning.
                    CoreIntergration.Instance.InstrumentCalibration.TravelPath.TeachingMode = true;

                    colControls[SCANNING_LABEL].Invoke((Action)(() => { StaticControl.Instance.ShowProgressDialog("Checking tube holder\nlid..."); }));

                    if (!CheckNaOHLid())
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() => StopScanning()));
                        return;
                    }
                    if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() => StopScanning()));
                        return;
                    }
                    
                    // Pop up window ask user close the waste container and start the scan again.
                    if (m_isWasteBinOpen)
                    {
                        colControls[SCANNING_LABEL].Invoke((Action)(() =>
                        {
                            ShowMessageBox(WASTE_BIN_OPEN,
                                MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                            StopScanning();
                        }));

                        ComponentLock = false;
                        return;
                    }

                    StaticControl.Instance.CloseProgressDialog();

                    // From here on, module exceptions and the waste bin door can abort the scan.
                    m_processModuleException = true;

                    string result = string.Empty;
                    m_scanningFirstList = true; //reset the variable.
                    m_selectedLabwareID = 0;

                    //1. scan first half
                    for (short i = 0; i < m_labwareList1.Items.Count; i++)
                    {
                        // Set releases the abort thread's wait, and the return leaves this row and
                        // all later ones unscanned.
                        if (m_aborted)
                        {
                            m_autoResetEvent.Set();
                            return;
                        }

                        result = string.Empty;
                        // The row is drawn as In Progress without advancing, then overwritten by
                        // its result with advancing, so m_selectedIndex moves once per row.
                        UpdateLabwareStatus(IN_PROGRESS, false);
                        m_selectedLabwareID = Convert.ToInt32(m_labwareList1.Items[i].Tag);
                        result = ScanBarCode(i);
                        UpdateLabwareStatus(result, true);
                    }

                    if (m_aborted)
                    {
                        m_autoResetEvent.Set();
                        return;
                    }

                    m_scanningFirstList = false; //reset the variable.
                    m_selectedIndex = 0;
                    //2. scan second half
                    for (short i = 0; i < m_labwareList2.Items.Count; i++)
                    {
                        if (m_aborted)
                        {
                            m_autoResetEvent.Set();
                            return;
                        }

                        result = string.Empty;
                        UpdateLabwareStatus(IN_PROGRESS, false);
                        m_selectedLabwareID = Convert.ToInt32(m_labwareList2.Items[i].Tag);
                        // The offset turns this list's row i into overall position i + 8, which
                        // ScanBarCode converts to DisplayIndex i + 9.
                        result = ScanBarCode(i + LABWARE_LIST);
                        UpdateLabwareStatus(result, true);
                    }

                    if (m_aborted)
                    {
                        m_autoResetEvent.Set();
                        return;
                    }

                    // After failures, gantry Z is homed and the door unlocked before completion; a
                    // clean scan leaves them as they are.
                    if (m_getError)
                    {
                        HomeGantryZ();
                        StaticControl.Instance.UnLockDoor();
                    }

                    // CompleteScanning runs on the UI thread and closes this progress dialog in
                    // its finally block.
                    StaticControl.Instance.ShowProgressDialog();
                    //3. call updater once it finishes
                    colControls[COMPLETED_LABEL].Invoke(new UpdateStatus(CompleteScanning));
                }
                catch (Exception ex)
                {
                    HandleException.Process("VerifyLabware|StartScanning", ex);
                }
            }
        }

        /// <summary>
        /// Used when scanning cannot start. It starts the abort thread and signals at once, because
        /// no scan loop exists to do so.
        /// </summary>
        private void StopScanning()
        {
            Thread thread = new Thread(AbortScanning);
            thread.Start();
            m_autoResetEvent.Set();
        }

        /// <summary>
        /// Reads both tube holder lid barcodes and expects the literal values THA and THB. An empty
        /// read and a wrong value give different messages, and the A lid is checked before the B
        /// lid is read. With hardware bypassed it returns true without reading.
        /// </summary>
        private bool CheckNaOHLid()
        {
            if (AppSetting.IsByPassHardware) return true;

            //Step 1 Check tube holder lid Format
            BarcodeStation tubeHolderItemA = null;
            foreach (var item in CoreIntergration.Instance.CurrentProtocolConfiguration.BarcodeInfo)
            {
                if (item.Location != BarcodeStationEnum.TubeHolderLid_A) continue;

                tubeHolderItemA = item;
                break;
            }

            string result = GetBarcode(tubeHolderItemA, false);
            if (result.Length == 0)
            {
                colControls[SCANNING_LABEL].Invoke((Action)(() =>
                {
                    ShowMessageBox("Unable to scan tube holder lid. Verify lid is correctly positioned and try again.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                }));
                ComponentLock = false;
                return false;
            }
            else if (result != "THA")
            {
                colControls[SCANNING_LABEL].Invoke((Action)(() =>
                {
                    ShowMessageBox("Failed to detect barcode on the tube holder lid. Verify both lids are closed and try again.",
                        MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                }));
                ComponentLock = false;
                return false;
            }

            //Step 2 Check Second tube holder lid Format
            BarcodeStation tubeHolderItemB = null;
            foreach (var item in CoreIntergration.Instance.CurrentProtocolConfiguration.BarcodeInfo)
            {
                if (item.Location != BarcodeStationEnum.TubeHolderLid_B) continue;

                tubeHolderItemB = item;
                break;
            }

            result = GetBarcode(tubeHolderItemB, false);
            if (result.Length == 0)
            {
                colControls[SCANNING_LABEL].Invoke((Action)(() =>
                {
                    ShowMessageBox("Unable to scan tube holder lid. Verify lid is correctly positioned and try again.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                }));
                ComponentLock = false;
                return false;
            }
            else if (result != "THB")
            {
                colControls[SCANNING_LABEL].Invoke((Action)(() =>
                {
                    ShowMessageBox("Failed to detect barcode on the tube holder lid. Verify both lids are closed and try again.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                }));
                ComponentLock = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the UI thread after a full scan, or at once when verification is bypassed. It
        /// publishes m_labwares as the run's LabwareInfos and updates the PCR cycle from them. On
        /// failures it shows View Error, Previous and, unless the instrument is in error, Rescan;
        /// on success it shows Next, Previous and the completed label. Teaching mode, motor
        /// tracking and the progress dialog are reset in finally.
        /// </summary>
        private void CompleteScanning()
        {
            try
            {
                m_processModuleException = false;
                //update UI
                colControls[SCANNING_LABEL].UIVisible = false;
                colControls[BTN_ABORT].UIVisible = false;

                if (CoreIntergration.Instance.RunDataModel.LabwareInfos != null) CoreIntergration.Instance.RunDataModel.LabwareInfos.Clear();
                CoreIntergration.Instance.RunDataModel.LabwareInfos = new List<LabwareInfo>(m_labwares);

                CoreIntergration.Instance.RunDataModel.UpdatePCRCycle();

                StaticControl.Instance.EnableStatusBar();
                if (m_getError)
                {
                    colControls[BTN_VIEW_ERROR].UIVisible = true;
                    colControls[BTN_RESCAN].UIVisible = (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error ? false : true);
                    colControls[BTN_PREVIOUS].UIVisible = true;
                    colControls[COMPLETED_LABEL].UIVisible = false;
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, false));
                }
                else
                {
                    ChangeButtonStatus(true);
                    colControls[BTN_RESCAN].UIVisible = false;
                    colControls[COMPLETED_LABEL].UIVisible = true;

                    if (GetBaitLabware())
                    {
                        RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, false));
                    }
                    else
                    {                        RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware, true));
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("VerifyLabware|CompleteScanning", ex);
            }
            finally
            {
                CoreIntergration.Instance.InstrumentCalibration.TravelPath.TeachingMode = false;
                StaticControl.Instance.SetMotorRotationCountTracking(MotorRotationCountOption.Off, true);
                StaticControl.Instance.CloseProgressDialog();
            }            
        }

        /// <summary>
        /// Reads every item of one row and returns Pass only if all items pass, Fail otherwise, or
        /// empty if aborted midway. The argument is the overall 0-based row position, and adding 1
        /// gives the DisplayIndex: row 0 of the second list, passed as 8, reads the items with
        /// DisplayIndex 9. Each failure writes its reason into the item's Error and clears
        /// IsPassed.
        /// </summary>
        private string ScanBarCode(int displayIndex)
        {
            string result = string.Empty;
            bool isPassedAll = true;
            //displayIndex starts from 1, while list index is from 0.

            ++displayIndex;

            //find Total LabwareInfo item in same Display Index

            var labwareItemsInSameDisplayIndex = GetTotalItemInSameDisplayIndex(displayIndex);
            for (int i = 0; i < labwareItemsInSameDisplayIndex.Count; ++i)
            {
                if (m_aborted) return string.Empty;
                //Set default value of result to empty.                
                result = string.Empty;

                // With hardware bypassed, a simulated barcode from LabwareList.xml is used, with a
                // half-second pause per item.
                if (AppSetting.IsByPassHardware)
                {
                    result = m_labwareList.GetSimulateBarCode(labwareItemsInSameDisplayIndex[i].ID, labwareItemsInSameDisplayIndex[i].Column, labwareItemsInSameDisplayIndex[i].Row);
                    Thread.Sleep(500);
                }
                else
                {
                    result = GetBarcode(labwareItemsInSameDisplayIndex[i].ID, false, labwareItemsInSameDisplayIndex[i].Column, labwareItemsInSameDisplayIndex[i].Row);
                }
                
                // For tip boxes, any non-empty read counts as a failure and an empty read is
                // accepted. SetTipBoxIndex is called either way, and the barcode checks below are
                // skipped.
                if (labwareItemsInSameDisplayIndex[i].ID == (int)DeckStation.TipBox1 || labwareItemsInSameDisplayIndex[i].ID == (int)DeckStation.TipBox2
                    || labwareItemsInSameDisplayIndex[i].ID == (int)DeckStation.TipBox3 || labwareItemsInSameDisplayIndex[i].ID == (int)DeckStation.TipBox4)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        if (isPassedAll)
                            isPassedAll = false;

                        labwareItemsInSameDisplayIndex[i].IsPassed = false;
                        labwareItemsInSameDisplayIndex[i].Error = "Failed to detect tip box.  Verify tip box is loaded and try again.";
                    }

                    labwareItemsInSameDisplayIndex[i].SetTipBoxIndex();
                    continue;
                }

                if (string.IsNullOrEmpty(result))
                {
                    if (isPassedAll)
                        isPassedAll = false;

                    labwareItemsInSameDisplayIndex[i].IsPassed = false;
                    labwareItemsInSameDisplayIndex[i].Error = "Failed to read barcode.";
                    continue;
                }

                if (m_aborted) return string.Empty;
                // A barcode already stored on any item in m_labwares fails as a duplicate.
                if (m_labwares.Any(d => d.BarCode == result))
                {
                    if (isPassedAll)
                        isPassedAll = false;
                    labwareItemsInSameDisplayIndex[i].IsPassed = false;
                    labwareItemsInSameDisplayIndex[i].Error = "Detected duplicate barcodes. Check if labware was loaded twice.";
                    continue;
                }

                // Verification writes its own error text on failure, so only the row result is
                // updated here.
                if (Verification(labwareItemsInSameDisplayIndex[i], result))
                {
                    continue;
                }

                if (isPassedAll)
                    isPassedAll = false;

            }

            return isPassedAll ? PASS : FAIL;
        }

        /// <summary>
        /// Matches a barcode against the labware table. Candidates come from
        /// GetLabwareMatrixByIndex, using the item's column for strip tubes and 0 otherwise. No
        /// candidates means an unknown barcode, and no candidate with the item's deck ID means a
        /// known labware at the wrong place. Each remaining candidate is tried after Reset until
        /// DecodeBarCode passes, and a passing non-custom probe also runs its own Verification. The
        /// return value is IsPassed after the last candidate tried.
        /// </summary>
        private bool Verification(LabwareInfo info, string result)
        {
            List<LabwareMatrix> labwareMatrixList = null;
            if (info.ID == (int)DeckStation.StripTube)
                labwareMatrixList = m_labwareTable.GetLabwareMatrixByIndex(result, info.Column);
            else
                labwareMatrixList = m_labwareTable.GetLabwareMatrixByIndex(result, 0);

            if (labwareMatrixList == null || labwareMatrixList.Count == 0)
            {
                // Caused by a barcode that is not defined in Labwarematrix.
                info.Error = "Detected invalid labware component for the selected protocol. Verify correct protocol was selected and load correct labware.";
                info.IsPassed = false;
                return false;
            }

            List<LabwareMatrix> infos = new List<LabwareMatrix>();
            foreach (var item in labwareMatrixList)
            {
                if (item.ID != info.ID) continue;

                infos.Add(item);
            }

            if (infos == null || infos.Count == 0)
            {
                info.Error = "Detected labware component at an invalid location. Verify loading positions of labware.";
                info.IsPassed = false;
                return false;
            }

            foreach (LabwareMatrix matrix in infos)
            {
                info.Reset();
                info.DecodeBarCode(result, matrix, m_isLabwareTableSupportVersion);
                if (info.IsPassed)
                {
                    if (!info.IsCustomProbe())
                        info.Verification();

                    break;
                }
            }

            return info.IsPassed;
        }
        private void UpdateListBox(UIScrollListBox listBox, string result)
        {
            // Writes the status text and image to row m_selectedIndex. An index outside 0 to 7, or
            // past the list's rows, is ignored, so calls made after the last row do nothing.
            if (m_selectedIndex < 0 || m_selectedIndex >= LABWARE_LIST || listBox.ItemCount <= m_selectedIndex) return;

            listBox.UISuspendLayout = true;
            string imageName = GetImageName(result);
            listBox.Items[m_selectedIndex].SubText1 = result;
            if (!string.IsNullOrEmpty(imageName)) listBox.Items[m_selectedIndex].ItemImage.Path = m_path + imageName;
            else listBox.Items[m_selectedIndex].ItemImage.Path = null;
            listBox.UISuspendLayout = false;
        }

        /// <summary>
        /// Updates the current row of whichever list is being processed, on that list's thread, and
        /// moves to the next row when asked. The pointer stops at LABWARE_LIST: after eight rows it
        /// stays at 8, and further updates are ignored until a caller resets it to 0.
        /// </summary>
        private void UpdateLabwareStatus(string result, bool increament)
        {
            if (m_scanningFirstList)
                this.m_labwareList1.Invoke(new UpdateLabwareList(UpdateListBox), this.m_labwareList1, result);
            else
                this.m_labwareList2.Invoke(new UpdateLabwareList(UpdateListBox), this.m_labwareList2, result);

            if (!increament)
                return;

            if (m_selectedIndex < LABWARE_LIST)
                ++m_selectedIndex;
        }

        /// <summary>
        /// Besides choosing the image, a Fail result sets m_getError; this is how scan failures
        /// reach the page-level error flag.
        /// </summary>
        private string GetImageName(string result)
        {
            if (result == PASS) return PASS_IMAGE_PATH;
            else if (result == FAIL)
            {
                m_getError = true;

                return FAIL_IMAGE_PATH;
            }
            else if (result == IN_PROGRESS) return IN_PROGRESS_IMAGE_PATH;
            else return BLANK_IMAGE_PATH;
        }

        /// <summary>
        /// Filters m_labwares in insertion order; an index with no items gives an empty list.
        /// </summary>
        private List<LabwareInfo> GetTotalItemInSameDisplayIndex(int displayIndex)
        {
            List<LabwareInfo> itemsInSameDisplayIndex = new List<LabwareInfo>();
            foreach (LabwareInfo info in m_labwares)
            {
                if (info.DisplayIndex != displayIndex)
                    continue;

                itemsInSameDisplayIndex.Add(info);
            }

            return itemsInSameDisplayIndex;
        }

        /// <summary>
        /// Returns true as soon as any stored item reports a bait probe.
        /// </summary>
        private bool GetBaitLabware()
        {            
            foreach (LabwareInfo info in CoreIntergration.Instance.RunDataModel.LabwareInfos)
            {
                if (info.IsBaitProbe()) return true;
            }

            return false;
        }

        /// <summary>
        /// The module name becomes the error message only while the row loop is active. The abort
        /// thread still has to be released by a Set.
        /// </summary>
        private void StartAbortScanning(string message)
        {
            m_aborted = true;
            if (!string.IsNullOrEmpty(message) && m_processModuleException) m_errorMessage = string.Format("Error occurred in module {0} when reading barcode.", message);

            Thread thread = new Thread(AbortScanning);
            thread.Start();
        }

        /// <summary>
        /// Moves gantry Z to 0 only when the door is locked, showing a progress dialog during the
        /// move; with hardware bypassed nothing moves. Errors are logged, and the dialog is closed
        /// in finally.
        /// </summary>
        private void HomeGantryZ()
        {
            try
            {
                // There is no need when clicked scan button
                if (AppSetting.IsByPassHardware) return;

                // If door is still unlocked don't home.
                if (StaticControl.Instance.InstrumentDoorStatus == InstrumentDoorStatus.Locked)
                {
                    // need to show progress bar there since Z-home takes about several seconds (10s) and let user think Scan process still working after pressig Abort button.
                    StaticControl.Instance.ShowProgressDialog();
                    CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Z, 0);
                }
            }
            catch (Exception ex)
            {
                CoreIntergration.Instance.LogError(ex, "VerifyLabware.HomeGantryZ");
            }
            finally
            {
                StaticControl.Instance.CloseProgressDialog();
            }
        }
        #endregion

        #region Delegate

        /// <summary>
        /// Signature matches UpdateListBox so it can be marshalled through Invoke with the list and
        /// the result.
        /// </summary>
        private delegate void UpdateLabwareList(UIScrollListBox listBox, string result);
        /// <summary>
        /// Parameterless delegate used to run CompleteScanning through Invoke.
        /// </summary>
        private delegate void UpdateStatus();

        #endregion
    }
}
