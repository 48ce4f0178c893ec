/*
 * Drives a run-setup confirmation page. Each time it is reached from the previous form, it fills
 * its labels from the shared run data model, arranges and shows the aliquote-sample QC, enzymatic
 * fragmentation and post-capture PCR sections, and chooses between a Next path to a second summary
 * step and a Run path. Buttons reach the handlers through event-broker subscriptions, and
 * navigation goes out as a step-changed publication that is registered on entry and removed in
 * CleanUp on dispose. The Run handler checks the PCR cycle count and fragmentation time, applies
 * pre-run settings and asks for confirmation. It then starts a worker thread that locks the door,
 * writes logs and switches back to the UI thread to load the run page, while a flag blocks a
 * second start.
 */
#region Using
using System;
using System.Linq;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Settings;
#endregion



namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// Page controller whose controls are looked up by name in colControls; all state besides the
    /// cached controls lives in the shared run data model.
    /// </summary>
    internal class ConfirmSetup : AppBase
    {
        #region Constant
        /// <summary>
        /// Shown in the cycle-number label instead of a number when labware verification is
        /// bypassed and no PCR cycle count is set yet.
        /// </summary>
        const string DEFAULT_STRING = "Default";
        /// <summary>
        /// Control keys: OnLoad looks up each one in colControls and casts the result to the type
        /// of the matching field.
        /// </summary>
        const string TXTBOX_CYCLE_NUMBER = "txtBoxCycleNumber";
        const string LABEL_CYCLER_NYMBER_VALUE = "LabelCycleNumVal";
        const string BUTTON_EDIT_CYCLE_NUMBER = "btnEditCycleNumber";
        const string BUTTON_NEXT = "btnNext";
        const string BTN_RUN = "btnRun";
        const string TXTBOX_EF_TIME = "txtBoxEFTime";
        const string LABEL_EF_VAL = "LabelEFVal";
        const string BUTTON_EDIT_EF_TIME = "btnEditEFTime";
        const string LAYER_QC = "QCLayer";
        const string LAYER_EF = "EFLayer";
        const string LAYER_POST_CAPTURE_PCR = "PostCapturePCRLayer";
        const string EF_INFO_BUTTON = "EFInfoButton";
        const string POST_PCR_INFO_BUTTON = "PostPCRInfoButton";
        /// <summary>
        /// Stage label passed to ValidatePCRCycle along with the typed cycle count.
        /// </summary>
        const string POST_CAPTURE = "Post-Capture";
        #endregion

        #region Variables
        private UITextBox m_cycleNumberTextBox = null;
        private UILayer m_cycleNumberValueLabel = null;
        private UIButton m_cycleNumberEditButton = null;
        private UIButton m_nextButton = null;
        private UIButton m_runButton = null;
        private UITextBox m_EFTimeTextBox = null;
        private UILayer m_EFValueLabel = null;
        private UIButton m_EFEditButton = null;
        private UILayer m_QCLayer = null;
        private UILayer m_EFLayer = null;
        private UILayer m_postCapturePCRLayer = null;
        private UIButton m_EFInfoButton = null;
        private UIButton m_postPCRInfoButton = null;

        /// <summary>
        /// Set true when Run is clicked; every path that does not end on the run page sets it back
        /// to false, so clicks made while a start is pending return at once.
        /// </summary>
        private bool m_isStartRunProtocol;
        #endregion

        #region Events Definitions
        /// <summary>
        /// Current Step Changed Event
        /// </summary>
        [EventPublication("RunSetupNavigation.CurrentStepChanged")]
        public event EventHandler RunSetupCurrentStepChanged;
        #endregion

        /// <summary>
        /// Caches the named controls in fields before the base load runs, so the handlers and
        /// Initialize can use them directly.
        /// </summary>
        public override void OnLoad()
        {
            #region Controls
            m_cycleNumberTextBox = (UITextBox)this.colControls[TXTBOX_CYCLE_NUMBER];
            m_cycleNumberValueLabel = (UILayer)this.colControls[LABEL_CYCLER_NYMBER_VALUE];
            m_cycleNumberEditButton = (UIButton)this.colControls[BUTTON_EDIT_CYCLE_NUMBER];
            m_nextButton = (UIButton)this.colControls[BUTTON_NEXT];
            m_runButton = (UIButton)this.colControls[BTN_RUN];
            m_EFTimeTextBox = (UITextBox)this.colControls[TXTBOX_EF_TIME];
            m_EFValueLabel = (UILayer)this.colControls[LABEL_EF_VAL];
            m_EFEditButton = (UIButton)this.colControls[BUTTON_EDIT_EF_TIME];
            m_QCLayer = (UILayer)this.colControls[LAYER_QC];
            m_EFLayer = (UILayer)this.colControls[LAYER_EF];
            m_postCapturePCRLayer = (UILayer)this.colControls[LAYER_POST_CAPTURE_PCR];
            m_EFInfoButton = (UIButton)this.colControls[EF_INFO_BUTTON];
            m_postPCRInfoButton = (UIButton)this.colControls[POST_PCR_INFO_BUTTON];
            #endregion

            base.OnLoad();
        }

        #region App Methods
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Closes any progress dialog left open by the previous step before the page is
            // refreshed.
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm();

            // Rebuilds all displayed values from the run data model on every entry, so edits made
            // on earlier steps show up here.
            Initialize();

            // Adds the publication only while the event has no handlers; CleanUp sets the event
            // back to null, so a later entry registers it again.
            if (RunSetupCurrentStepChanged == null) CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
        }

        public override void OnDispose()
        {
            base.OnDispose();
            CleanUp();
        }

        public override void OnRecall_FromHistory(params object[] args)
        {
            // Returning through history republishes this step as current; the event must already
            // be wired by OnDataFromPreviousForm.
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.ConfirmSetup, true));
        }

        public override void OnLeavePage()
        {
            // Stores the typed cycle count when leaving the page unless pre-PCR operation is set,
            // the box is empty or it reads "0". Text that is not a valid number is not stored.
            if(!CoreIntergration.Instance.RunDataModel.GetPrePCROperation && (m_cycleNumberTextBox.MainText.Length > 0) && (m_cycleNumberTextBox.MainText != "0"))
            {
                // With a non-numeric entry such as "abc", TryParse fails and the stored cycle
                // count is left unchanged.
                int cycleNumber;
                if (int.TryParse(m_cycleNumberTextBox.MainText, out cycleNumber))
                    CoreIntergration.Instance.RunDataModel.PCRCycleNumber = cycleNumber;
            }
            else if (AppSetting.IsByPassLabwareVerification && m_cycleNumberTextBox.MainText.Length == 0)
            {
                // Reached when pre-PCR operation is set, the box is empty or it reads "0". Only
                // the bypass case with an empty box stores the default; for example, bypass on
                // with an empty box stores DefaultPCRValue, while "0" stores nothing.
                CoreIntergration.Instance.RunDataModel.PCRCycleNumber = CoreIntergration.Instance.RunDataModel.DefaultPCRValue;
            }

            // Checks the fragmentation time with no message box and ignores the result, so leaving
            // the page is never blocked by an invalid time.
            CheckOnEnzymaticFragmentation(false);

            base.OnLeavePage();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Removes the step-changed publication from the broker and clears the event; the null
        /// check makes repeated calls harmless.
        /// </summary>
        private void CleanUp()
        {
            if (RunSetupCurrentStepChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
                RunSetupCurrentStepChanged = null;
            }
        }

        /// <summary>
        /// Fills the summary from the run data model and sets which sections, buttons and title are
        /// visible, then writes a debug line with the key run values.
        /// </summary>
        private void Initialize()
        {
            //Setup Protocol name and version
            ((UILayer)this.colControls["LabelProtocolValue"]).MainText = CoreIntergration.Instance.RunDataModel.GetDisplayedProtocolName();
            ((UILayer)this.colControls["LabelProtocolVersionValue"]).MainText = String.Format("Version {0}", CoreIntergration.Instance.RunDataModel.ProtocolVersion);

            // The QC row is shown only when aliquote samples are supported; otherwise its slot is
            // reused by the rows below.
            if (CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample)
            {
                ((UILayer)this.colControls["LabelAliquoteSampleQCVal"]).MainText = CoreIntergration.Instance.RunDataModel.AliquoteSample ? "Yes" : "No";
                m_QCLayer.UIVisible = true;
            }

            #region Enzymatic Fragmentation
            // Fragmentation applies, so its row is shown.
            if (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation != EnzymaticFragmentationInfo.NotApplicable)
            {
                // Without the QC row, both rows shift up one slot. The post-capture row takes the
                // fragmentation slot before the fragmentation row moves, so it does not read the
                // already-changed location.
                if (!CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample)
                {
                    m_postCapturePCRLayer.Location = m_EFLayer.Location;
                    m_EFLayer.Location = m_QCLayer.Location;
                }
                m_EFLayer.UIVisible = true;
                m_EFValueLabel.MainText = CoreIntergration.Instance.RunDataModel.GetEnzymaticFragmentationDisplayString();
                // The editable time and its edit button are set up only when fragmentation is Yes
                // and an ID greater than zero is stored.
                if (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation == EnzymaticFragmentationInfo.Yes)
                {
                    if (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentationID > 0)
                    {
                        // The stored duration is shown divided by 60; for example, 900 is shown as
                        // 15.
                        m_EFTimeTextBox.MainText = (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentationDuration / 60).ToString();
                        m_EFEditButton.UIVisible = true;

                    }
                }
            }
            else
            {
                // No fragmentation row: the post-capture row takes the first free slot, either the
                // QC slot or the fragmentation slot when QC is shown.
                if (!CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample)
                {
                    m_postCapturePCRLayer.Location = m_QCLayer.Location;
                }
                else
                {
                    m_postCapturePCRLayer.Location = m_EFLayer.Location;
                }
            }
            #endregion

            #region Post PCR Cycle Number
            // In bypass mode the cycle box shows its watermark, and a cycle count of 0 is shown as
            // "Default" with the box left as it is.
            if (AppSetting.IsByPassLabwareVerification)
                m_cycleNumberTextBox.SetWatermark(true);
            if (AppSetting.IsByPassLabwareVerification && CoreIntergration.Instance.RunDataModel.PCRCycleNumber == 0)
            {
                m_cycleNumberValueLabel.MainText = DEFAULT_STRING;
            }
            else
            {
                m_cycleNumberValueLabel.MainText = CoreIntergration.Instance.RunDataModel.PCRCycleNumber.ToString();
                m_cycleNumberTextBox.MainText = CoreIntergration.Instance.RunDataModel.PCRCycleNumber.ToString();
            }
            #endregion

            // When a sample type and a non-zero input amount are set, this page becomes the first
            // of two summaries: Next is shown and the PCR row and Run are hidden. Otherwise the
            // run starts from here.
            if (!String.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.SampleType) && CoreIntergration.Instance.RunDataModel.InputAmount != 0)
            {
                this.colControls["Title"].MainText = "Run Setup Summary 1";
                m_nextButton.UIVisible = true;
                m_postCapturePCRLayer.UIVisible = false;
                m_runButton.UIVisible = false;
            }
            else
            {
                this.colControls["Title"].MainText = "Run Setup Summary";
                m_nextButton.UIVisible = false;
                m_postCapturePCRLayer.UIVisible = true;
                m_runButton.UIVisible = true;

                // Cycle editing is hidden for users without the edit permission and for
                // pre-PCR-only runs; the placeholder control takes the place of the edit button.
                if (!UserManagement.Instance.GetPermission(UserPermission.EditPCRCycleNumber) ||
                    CoreIntergration.Instance.RunDataModel.RunMode == RunMode.Pre_PCROnly)
                {
                    m_cycleNumberEditButton.UIVisible = false;
                    this.colControls["DisableEditCycleNumber"].UIVisible = true;
                }
                else
                {
                    m_cycleNumberEditButton.UIVisible = true;
                    m_postPCRInfoButton.UIVisible = true;
                }
            }
            // Builds a single line with the run name, category, cycle count and fragmentation
            // setting for the debug log.
            String strRunInfo = String.Format("Run name: {0}, "
                                           + "RunCategory: {1}, "
                                           + "PostPCRCycle: {2}, "
                                           + "EnzymaticFragmentation: {3}",
                                       CoreIntergration.Instance.RunDataModel.ExperimentName,
                                       CoreIntergration.Instance.CurrentProtocolRunCategory.ToString(),
                                       CoreIntergration.Instance.RunDataModel.PCRCycleNumber.ToString(),
                                       CoreIntergration.Instance.RunDataModel.GetEnzymaticFragmentationDisplayString());

            DebugLogger.Instance.AddDebug("ConfirmSetup", "Initialize", strRunInfo);
        }

        /// <summary>
        /// Runs on the worker thread started by btnRun_OnClick; any failure clears the start flag
        /// so Run can be pressed again.
        /// </summary>
        private void InitiateRun()
        {
            try
            {
                // If the door cannot be locked, the run is abandoned quietly and the flag is
                // cleared.
                if (!StaticControl.Instance.LockDoor())
                {
                    m_isStartRunProtocol = false;
                    return;
                }

                #region To update the preferences and last run file for this selected protocol.
                // A failure to record the last-run protocol is logged but does not stop the run.
                try
                {
                    CoreIntergration.Instance.ProtocolFileManager.ProtocolDetails.
                        UpdateLastRunProtocol(CoreIntergration.Instance.RunDataModel.ProtocolName);
                }
                catch (Exception ex)
                {
                    HandleException.Process("ConfirmSetup.InitiateRun", ex);
                }
                #endregion

                // The audit-trail confirmation entry is written only when a confirmation message
                // exists.
                if (!String.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.ConfirmationMessage))
                    CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(String.Format("Setup is confirmed: {0}", CoreIntergration.Instance.RunDataModel.ConfirmationMessage));

                CoreIntergration.Instance.RunDataModel.WritePostPCRLog();
                CoreIntergration.Instance.RunDataModel.WriteEnzymaticFragmentationLog();

                // Invoke moves the UI work onto the button's thread, because this method runs off
                // the UI thread.
                m_runButton.Invoke(new Action(() =>
                {
                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);
                    this.SlideContainer("PopupPanel", false);
                    this.LoadForm("RunPage");
                }));
            }
            catch (Exception ex)
            {
                m_isStartRunProtocol = false;
                HandleException.Process("ConfirmSetup.InitiateRun", ex);
            }
        }

        /// <summary>
        /// Check the value of the enzymatic fragmentation time.
        /// </summary>
        /// <param name="showMessage">
        /// Determine whether to show the message box during result is not ok.
        /// </param>
        private bool CheckOnEnzymaticFragmentation(Boolean showMessage)
        {
            // Enzymatic Fragmentation Time
            var enzymaticFragmentationTimeLogInfoString = CoreIntergration.Instance.RunDataModel.ValidatEFDurationRange(m_EFTimeTextBox.MainText.Trim());
            // An empty or null result from ValidatEFDurationRange means the time is accepted; any
            // other text is the error to show, and false is returned.
            if (!String.IsNullOrEmpty(enzymaticFragmentationTimeLogInfoString))
            {
                if (showMessage)
                    ShowMessageBox(enzymaticFragmentationTimeLogInfoString, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                return false;
            }
            return true;
        }
        #endregion

        #region Event Handlers: UI

        /// <summary>
        /// Publishes a step change back to sample entry, with no validation.
        /// </summary>
        [EventSubscription("ConfirmSetup.btnPrevious.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnPrevious_OnClick(object sender, EventArgs e)
        {
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterSampleInfo, true));
        }

        [EventSubscription("ConfirmSetup.btnNext.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnNext_OnClick(object sender, EventArgs e)
        {
            // Moving to the second summary is blocked while the fragmentation time is invalid, and
            // the message box is shown.
            if (!CheckOnEnzymaticFragmentation(true))
                return;

            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.ConfirmSetup_2, true));
        }

        [EventSubscription("ConfirmSetup.btnEditCycleNumber.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnEditCycleNumber_OnClick(object sender, EventArgs e)
        {
            // Swaps the read-only cycle label for the editable box; OnLeavePage and Run read the
            // box text.
            m_cycleNumberTextBox.UIVisible = true;
            m_cycleNumberValueLabel.UIVisible = false;
            m_cycleNumberEditButton.UIVisible = false;
        }

        [EventSubscription("ConfirmSetup.btnEditEFTime.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnEditEFDuration_OnClick(object sender, EventArgs e)
        {
            // Swaps the fragmentation label for the editable time box that
            // CheckOnEnzymaticFragmentation reads.
            m_EFValueLabel.UIVisible = false;
            m_EFEditButton.UIVisible = false;
            m_EFTimeTextBox.UIVisible = true;
        }

        [EventSubscription("ConfirmSetup.btnRun.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnRun_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Ignores a click while an earlier start is still pending.
                if (m_isStartRunProtocol)
                    return;

                m_isStartRunProtocol = true;

                // Runs only when the instrument reports the RunSetup status; any other status
                // shows a warning and unlocks the component.
                if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.RunSetup)
                {
                    #region Validate Inputs
                    var userInputPCR = m_cycleNumberTextBox.MainText.Trim();
                    // An empty cycle box is rejected unless labware verification is bypassed. In
                    // bypass mode the empty box is skipped and the stored count is kept.
                    if (!AppSetting.IsByPassLabwareVerification && String.IsNullOrEmpty(userInputPCR))
                    {
                        ShowMessageBox("Please enter the Post-Capture PCR Cycles.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        m_isStartRunProtocol = false;
                        return;
                    }

                    if (!String.IsNullOrEmpty(userInputPCR))
                    {
                        // int.Parse throws on text that is not a number; the outer catch handles
                        // it and clears the start flag.
                        int pcrCycleNumber = int.Parse(userInputPCR);
                        var postCaptureLogInfoString = CoreIntergration.Instance.RunDataModel.ValidatePCRCycle(pcrCycleNumber, POST_CAPTURE);
                        if (!String.IsNullOrEmpty(postCaptureLogInfoString))
                        {
                            ShowMessageBox(postCaptureLogInfoString, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                            m_isStartRunProtocol = false;
                            return;
                        }
                        // The count is stored only after ValidatePCRCycle returns an empty
                        // message.
                        CoreIntergration.Instance.RunDataModel.PCRCycleNumber = pcrCycleNumber;
                    }

                    if (!CheckOnEnzymaticFragmentation(true))
                    {
                        m_isStartRunProtocol = false;
                        return;
                    }
                    #endregion

                    // Pre-run settings are applied before the confirmation prompt, so a failure is
                    // reported before the user is asked to confirm.
                    if (!CoreIntergration.Instance.RunProtocolPreSettings())
                    {
                        ShowMessageBox("Error on pre-run settings.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
                        m_isStartRunProtocol = false;
                        return;
                    }

                    if (ShowMessageBox("Are you sure you want to start the protocol run?", MessageBoxCaption.Question, MessageBoxIcon.Question, ButtonType.YesNo) == DialogResult.Yes)
                    {
                        // InitiateRun runs on a new thread, which leaves the UI thread free while
                        // the door lock is attempted.
                        System.Threading.ThreadStart ts = new System.Threading.ThreadStart(() =>
                        {
                            InitiateRun();
                        });
                        System.Threading.Thread t = new System.Threading.Thread(ts);
                        t.Start();
                    }
                    else
                    {
                        // Declining the prompt clears the flag so Run works again.
                        m_isStartRunProtocol = false;
                    }
                }
                else
                {
                    // The true arguments passed to ShowMessageBox are kept as they stand;
                    // afterwards the component lock and the start flag are both released.
                    ShowMessageBox("An instrument error is preventing the protocol from running. Power off the instrument for 10 seconds then turn the power back on. If the problem persists, contact Technical Support.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK, true, true);
                    this.ComponentLock = false;
                    m_isStartRunProtocol = false;
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and the flag is cleared so another attempt is
                // possible.
                HandleException.Process("ConfirmSetup.btnRun_OnClick", ex);
                m_isStartRunProtocol = false;
            }
        }

        [EventSubscription("ConfirmSetup.EFInfoButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void EFInfoButton_OnClick(object sender, EventArgs e)
        {
            // Opens the fragmentation information dialog; no data is passed.
            this.LoadDialog("EnzymaticFragmentationInfoDialog");
        }

        [EventSubscription("ConfirmSetup.PostPCRInfoButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void PostPCRInfoButton_OnClick(object sender, EventArgs e)
        {
            // Load post-capture guide.
            var postCaptureSelectionGuide = CoreIntergration.Instance.LoadPostCaptureSelectionGuide(false);

            // The guide dialog opens only when the selection guide loads; a null result shows an
            // error box instead.
            if (postCaptureSelectionGuide != null)
            {
                this.LoadDialog("PostCapturePCRCyclesInfoDialog", postCaptureSelectionGuide);
            }
            else
            {
                ShowMessageBox("Failed to load the Post-Capture PCR Cycles information.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }
        }
        #endregion
    }
}
