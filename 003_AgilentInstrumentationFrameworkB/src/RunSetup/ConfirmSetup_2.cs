/*
 * Shows the last run-setup confirmation page and starts the run from it. Each time the previous
 * form passes data, it fills the sample type, input amount and the pre- and post-capture PCR cycle
 * counts from the shared run data model. Users with permission can switch each count between a
 * read-only label and an editable textbox, one at a time. On Run, the entered counts are validated
 * and written back to the model, the user is asked to confirm, and InitiateRun starts the run on a
 * worker thread. The navigation event is published through the event broker in
 * OnDataFromPreviousForm and removed in OnDispose. m_isStartRunProtocol blocks repeated Run clicks
 * until a failure or cancel clears it.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;

using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UIPictureBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UITextBox;

using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;

using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using static Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.CoreIntergration;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// One wizard page. Its navigation event must be published by OnDataFromPreviousForm before the
    /// Previous button or a history recall can raise it.
    /// </summary>
    internal class ConfirmSetup_2 : AppBase
    {
        #region constants

        #region field name

        /// <summary>
        /// Keys into colControls that identify this page's controls. The pre- and post-capture sets
        /// mirror each other: a layer, a textbox, an edit button and a value label.
        /// </summary>
        private const string PRE_CAPTURE_PCR_LAYER = "PreCapturePCRLayer";
        private const string POST_CAPTURE_PCR_LAYER = "PostCapturePCRLayer";

        private const string PRE_PCR_CYCLE_TEXTBOX = "txtBoxPrePCR";
        private const string POST_PCR_CYCLE_TEXTBOX = "txtBoxPostPCR";
        
        private const string PRE_PCR_CYCLE_EDIT_BUTTON = "btnEditPrePCR";
        private const string POST_PCR_CYCLE_EDIT_BUTTON = "btnEditPostPCR";

        private const string PRE_PCR_CYCLE_VALUE_LABEL = "PrePCRCyclesValueLabel";
        private const string POST_PCR_CYCLE_VALUE_LABEL = "PostPCRCyclesValueLabel";

        private const string SAMPLE_TYPE_VALUE_LABEL = "SampleTypeValueLabel";
        private const string INPUT_AMOUNT_VALUE_LABEL = "InputAmountValueLabel";
        private const string POST_PCR_CYCLE_LABEL = "PostPCRCyclesLabel";

        /// <summary>
        /// Shown in the post-capture label instead of a number when labware verification is
        /// bypassed and no count is set.
        /// </summary>
        private const string DEFAULT_STRING = "Default";

        /// <summary>
        /// Controls made visible in place of the edit buttons when the user lacks the
        /// EditPCRCycleNumber permission.
        /// </summary>
        private const string DISABLE_EDIT_POST_PCR = "DisableEditPostPCR";
        private const string DISABLE_EDIT_PRE_PCR = "DisableEditPrePCR";

        /// <summary>
        /// Stage names passed to ValidatePCRCycle along with the count being checked.
        /// </summary>
        private const string PRE_CAPTURE = "Pre-Capture";
        private const string POST_CAPTURE = "Post-Capture";

        private const string POST_PCR_INFO_BUTTON = "PostPCRInfoButton";

        #endregion

        #region Event name
        /// <summary>
        /// CleanUp sets this back to null after removing the publication, so the next
        /// OnDataFromPreviousForm publishes it again.
        /// </summary>
        public event EventHandler RunSetupCurrentStepChanged;
        #endregion

        #endregion

        #region members
        
        /// <summary>
        /// Set at the start of btnRun_OnClick and cleared on each cancel or failure path. It stays
        /// true once the worker thread is started and InitiateRun succeeds, so further Run clicks
        /// are ignored.
        /// </summary>
        private bool m_isStartRunProtocol = false;

        #endregion

        #region constructor

        public ConfirmSetup_2()
        {
        }

        #endregion

        #region public functions

        public override void OnLoad()
        {
            base.OnLoad();
        }

        /// <summary>
        /// Repopulates the controls from the model on every arrival. The publication is added only
        /// while the delegate is null, so repeated arrivals do not publish twice.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm();

            //Initialize Values
            Initialize();

            //Add publication of the navigation event
            if (RunSetupCurrentStepChanged == null)
                CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged, HandlerRestriction.None);
        }

        /// <summary>
        /// Removes the navigation publication after the base disposal.
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
            CleanUp();
        }

        public override void OnRecall_FromHistory(params object[] args)
        {
            // Tells the wizard that this page is the current step again when it is recalled from
            // history.
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.ConfirmSetup_2, true));
        }

        public override void OnLeavePage()
        {
            // An empty or "0" textbox leaves the model's pre-capture count unchanged. Text that
            // is not a valid number is not stored.
            int cycleNumber;
            if (this.colControls[PRE_PCR_CYCLE_TEXTBOX].MainText.Length > 0 && this.colControls[PRE_PCR_CYCLE_TEXTBOX].MainText != "0")
            {
                if (int.TryParse(this.colControls[PRE_PCR_CYCLE_TEXTBOX].MainText, out cycleNumber))
                    CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber = cycleNumber;
            }

            // Post-capture follows the pre-capture rule, plus one extra case: with the bypass on,
            // an empty box resets the model to DefaultPCRValue. For example, "" gives
            // DefaultPCRValue, "0" leaves the model as it was, and "14" stores 14.
            if (this.colControls[POST_PCR_CYCLE_TEXTBOX].MainText.Length > 0 && this.colControls[POST_PCR_CYCLE_TEXTBOX].MainText != "0")
            {
                if (int.TryParse(this.colControls[POST_PCR_CYCLE_TEXTBOX].MainText, out cycleNumber))
                    CoreIntergration.Instance.RunDataModel.PCRCycleNumber = cycleNumber;
            }
            else if (AppSetting.IsByPassLabwareVerification && this.colControls[POST_PCR_CYCLE_TEXTBOX].MainText.Length == 0)
            {
                CoreIntergration.Instance.RunDataModel.PCRCycleNumber = CoreIntergration.Instance.RunDataModel.DefaultPCRValue;
            }
            
            // The base call runs only after the model holds the textbox values.
            base.OnLeavePage();
        }
        #endregion

        #region private functions

        /// <summary>
        /// Safe to call more than once, because the null check skips removal after the first call.
        /// </summary>
        private void CleanUp()
        {
            // Remove publication of the navigation event
            if (null != RunSetupCurrentStepChanged)
            {
                CEventBroker.getInstance().RemovePublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
                RunSetupCurrentStepChanged = null;
            }
        }

        /// <summary>
        /// Copies model values into the labels and textboxes and sets which edit controls are
        /// visible. Edit-mode switching is left to the edit button handlers.
        /// </summary>
        private void Initialize()
        {
            ((UILayer)this.colControls[SAMPLE_TYPE_VALUE_LABEL]).MainText = CoreIntergration.Instance.RunDataModel.SampleType.ToString();
            ((UILayer)this.colControls[INPUT_AMOUNT_VALUE_LABEL]).MainText = CoreIntergration.Instance.RunDataModel.InputAmount.ToString();
            
            // Without a pre-PCR operation, the pre-capture layer is not made visible here. The
            // post-capture layer is moved to its position so no gap is left.
            if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
            {
                ((UILayer)this.colControls[PRE_CAPTURE_PCR_LAYER]).UIVisible = true;
                ((UILayer)this.colControls[PRE_PCR_CYCLE_VALUE_LABEL]).MainText = CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber.ToString();
                ((UITextBox)this.colControls[PRE_PCR_CYCLE_TEXTBOX]).MainText = CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber.ToString();
            }
            else
            {
                ((UILayer)this.colControls[POST_CAPTURE_PCR_LAYER]).Location = ((UILayer)this.colControls[PRE_CAPTURE_PCR_LAYER]).Location;
            }

            ((UILayer)this.colControls[POST_CAPTURE_PCR_LAYER]).UIVisible = true;

            // With the bypass on, the post-capture textbox shows a watermark, which lets an empty
            // entry stand for the default count.
            if (AppSetting.IsByPassLabwareVerification)
                ((UITextBox)this.colControls[POST_PCR_CYCLE_TEXTBOX]).SetWatermark(true);

            // A model count of 0 under the bypass shows "Default" and leaves the textbox text
            // unchanged. Otherwise both controls show the number, e.g. 12 in the label and the
            // box.
            if (AppSetting.IsByPassLabwareVerification && CoreIntergration.Instance.RunDataModel.PCRCycleNumber == 0)
            {
                ((UILayer)this.colControls[POST_PCR_CYCLE_VALUE_LABEL]).MainText = DEFAULT_STRING;
            }
            else
            {
                ((UILayer)this.colControls[POST_PCR_CYCLE_VALUE_LABEL]).MainText = CoreIntergration.Instance.RunDataModel.PCRCycleNumber.ToString();
                ((UITextBox)this.colControls[POST_PCR_CYCLE_TEXTBOX]).MainText = CoreIntergration.Instance.RunDataModel.PCRCycleNumber.ToString();
            }

            //Initialize edit function based on the user permission
            if (!UserManagement.Instance.GetPermission(UserPermission.EditPCRCycleNumber))
            {
                // Without permission, only the disable overlays are shown. The pre-capture overlay
                // appears only when that section is in use.
                this.colControls[DISABLE_EDIT_POST_PCR].UIVisible = true;
                if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
                {
                    this.colControls[DISABLE_EDIT_PRE_PCR].UIVisible = true;
                }
            }
            else
            {
                // With permission, the edit and info buttons appear. The pre-capture edit button
                // is shown only when a pre-PCR operation exists.
                this.colControls[POST_PCR_CYCLE_EDIT_BUTTON].UIVisible = true;
                this.colControls[POST_PCR_INFO_BUTTON].UIVisible = true;
                if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
                {
                    this.colControls[PRE_PCR_CYCLE_EDIT_BUTTON].UIVisible = true;
                }
            }

        }

        /// <summary>
        /// Runs on the worker thread started by btnRun_OnClick. It locks the door, logs the setup,
        /// then uses Invoke on a page control to do the UI work on that control's thread. A failed
        /// door lock or any exception clears m_isStartRunProtocol so Run can be pressed again.
        /// </summary>
        private void InitiateRun()
        {
            try
            {
                if (!StaticControl.Instance.LockDoor())
                {
                    m_isStartRunProtocol = false; 
                    return;
                }

                //Update last run protocol
                try
                {
                    // A failure here is only reported, and the run continues without the last-run
                    // protocol being updated.
                    CoreIntergration.Instance.ProtocolFileManager.ProtocolDetails.UpdateLastRunProtocol(CoreIntergration.Instance.RunDataModel.ProtocolName);
                }
                catch (Exception ex)
                {
                    HandleException.Process("ConfirmSetup2.InitiateRun", ex);
                }

                //Log to audit trail
                if (!String.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.ConfirmationMessage))
                    CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(String.Format("Setup is confirmed: {0}", CoreIntergration.Instance.RunDataModel.ConfirmationMessage));
                
                // The pre-PCR, post-PCR and fragmentation logs are written from values already
                // stored in the model by btnRun_OnClick.
                CoreIntergration.Instance.RunDataModel.WritePrePCRLog();
                CoreIntergration.Instance.RunDataModel.WritePostPCRLog();
                CoreIntergration.Instance.RunDataModel.WriteEnzymaticFragmentationLog();
                CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(String.Format("The selection of Sample Type is {0} and Input Amount(ng) is {1}", 
                    CoreIntergration.Instance.RunDataModel.SampleType, 
                    CoreIntergration.Instance.RunDataModel.InputAmount.ToString()));

                ((Control)this.colControls[POST_PCR_CYCLE_LABEL]).Invoke((Action)delegate
                {
                    //Hide system progress dialog
                    StaticControl.Instance.SetSetupProgressIndicatorVisibility(false, false);

                    // The popup panel is closed before RunPage is loaded, and the progress
                    // indicator is hidden just before, all on the UI thread.
                    this.SlideContainer("PopupPanel", false);
                    this.LoadForm("RunPage");
                });
            }
            catch (Exception ex)
            {
                // Success never resets the flag; only this catch and the door-lock failure do.
                m_isStartRunProtocol = false;
                HandleException.Process("ConfirmSetup_2.InitiateRun", ex);
            }
        }

        #region UI event

        #region ExitSetup Button

        /// <summary>
        /// Moves the wizard back to the ConfirmSetup step.
        /// </summary>
        [EventSubscription("ConfirmSetup_2.btnPrevious.Click", typeof(UserInterface))]
        public void btnPrevious_OnClick(object sender, EventArgs e)
        {
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.ConfirmSetup, true));
        }

        #endregion ExitSetup Button

        #region Edit Button

        /// <summary>
        /// Puts the pre-capture count into edit mode and returns the post-capture count to display
        /// mode, so only one count is editable at a time. The post label takes the post textbox
        /// text, or "Default" when the box is empty under the bypass.
        /// </summary>
        [EventSubscription("ConfirmSetup_2.btnEditPrePCR.Click", typeof(UserInterface))]
        public void btnEditPrePCR_OnClick(object sender, EventArgs e)
        {
            if (AppSetting.IsByPassLabwareVerification && this.colControls[POST_PCR_CYCLE_TEXTBOX].MainText == string.Empty)
                this.colControls[POST_PCR_CYCLE_VALUE_LABEL].MainText = DEFAULT_STRING;
            else
                this.colControls[POST_PCR_CYCLE_VALUE_LABEL].MainText = this.colControls[POST_PCR_CYCLE_TEXTBOX].MainText;

            this.colControls[POST_PCR_CYCLE_VALUE_LABEL].UIVisible = true;
            this.colControls[POST_PCR_CYCLE_TEXTBOX].UIVisible = false;
            this.colControls[POST_PCR_CYCLE_EDIT_BUTTON].UIVisible = true;
            this.colControls[PRE_PCR_CYCLE_TEXTBOX].UIVisible = true;
            this.colControls[PRE_PCR_CYCLE_VALUE_LABEL].UIVisible = false;
            this.colControls[PRE_PCR_CYCLE_EDIT_BUTTON].UIVisible = false;
        }
        
        [EventSubscription("ConfirmSetup_2.btnEditPostPCR.Click", typeof(UserInterface))]
        public void btnEditPostPCR_OnClick(object sender, EventArgs e)
        {
            // Pre-capture controls are switched back to display mode only when the pre-PCR section
            // is in use.
            if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
            {
                if (AppSetting.IsByPassLabwareVerification && this.colControls[PRE_PCR_CYCLE_TEXTBOX].MainText == string.Empty)
                    this.colControls[PRE_PCR_CYCLE_VALUE_LABEL].MainText = DEFAULT_STRING;
                else
                    this.colControls[PRE_PCR_CYCLE_VALUE_LABEL].MainText = this.colControls[PRE_PCR_CYCLE_TEXTBOX].MainText;
            
                // Hides the pre-capture textbox and shows its label and edit button again, after
                // the label was given the textbox text above.
                this.colControls[PRE_PCR_CYCLE_TEXTBOX].UIVisible = false;
                this.colControls[PRE_PCR_CYCLE_VALUE_LABEL].UIVisible = true;
                this.colControls[PRE_PCR_CYCLE_EDIT_BUTTON].UIVisible = true;
            }

            // Shows the post-capture textbox in place of its label and hides its edit button while
            // editing.
            this.colControls[POST_PCR_CYCLE_VALUE_LABEL].UIVisible = false;
            this.colControls[POST_PCR_CYCLE_TEXTBOX].UIVisible = true;
            this.colControls[POST_PCR_CYCLE_EDIT_BUTTON].UIVisible = false;
        }
        
        #endregion Edit Button

        #region Run (Start Run) Button
        /// <summary>
        /// Event handler for Run button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("ConfirmSetup_2.btnRun.Click", typeof(UserInterface))]
        public void btnRun_OnClick(object sender, EventArgs e)
        {
            // Ignores clicks while a previous click is still being validated or a run is starting.
            if (m_isStartRunProtocol)
                return;

            m_isStartRunProtocol = true;

            try
            {
                // Counts are checked and the run started only in RunSetup status. Any other status
                // shows the instrument-error warning below.
                if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.RunSetup)
                {
                    if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
                    {
                        string prePCR = ((UITextBox)this.colControls[PRE_PCR_CYCLE_TEXTBOX]).MainText.Trim();
                        // An empty count is refused unless the bypass is on. With the bypass on,
                        // the model keeps its current value.
                        if (!AppSetting.IsByPassLabwareVerification && string.IsNullOrEmpty(prePCR))
                        {
                            this.ShowMessageBox("Please enter the Pre-Capture PCR cycle number", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                            m_isStartRunProtocol = false;
                            return;
                        }
                        
                        if (!String.IsNullOrEmpty(prePCR))
                        {
                            // Text such as "12a" makes int.Parse throw. The outer catch reports it
                            // and clears the flag.
                            int prePCRValue = int.Parse(prePCR);
                            //Validate PCR cycle value
                            string validation = CoreIntergration.Instance.RunDataModel.ValidatePCRCycle(prePCRValue, PRE_CAPTURE);
                            // An empty or null result means the count passed; any other text is
                            // shown to the user.
                            if (!string.IsNullOrEmpty(validation))
                            {
                                this.ShowMessageBox(validation, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                                m_isStartRunProtocol = false;
                                return;
                            }

                            // This is stored before the post-capture count is checked. A later
                            // post-capture failure leaves the new pre-capture value in the model.
                            CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber = prePCRValue;
                        }
                    }

                    string postPCR = ((UITextBox)this.colControls[POST_PCR_CYCLE_TEXTBOX]).MainText.Trim();
                    if (!AppSetting.IsByPassLabwareVerification && string.IsNullOrEmpty(postPCR))
                    {
                        this.ShowMessageBox("Please enter the Post-Capture PCR cycle number", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                        m_isStartRunProtocol = false;
                        return;
                    }
                    
                    if (!String.IsNullOrEmpty(postPCR))
                    {
                        // Like int.Parse above, this throws on non-numeric text, which is handled
                        // by the outer catch.
                        int postPCRValue = Convert.ToInt32(postPCR);
                        //Validate PCR cycle value
                        string validation = CoreIntergration.Instance.RunDataModel.ValidatePCRCycle(postPCRValue, POST_CAPTURE);
                        if (!string.IsNullOrEmpty(validation))
                        {
                            this.ShowMessageBox(validation, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                            m_isStartRunProtocol = false;
                            return;
                        }

                        CoreIntergration.Instance.RunDataModel.PCRCycleNumber = postPCRValue;
                    }

                    // Runs only after both counts are stored, so the pre-run settings see the
                    // values just entered.
                    if (!CoreIntergration.Instance.RunProtocolPreSettings())
                    {
                        this.ShowMessageBox("Error on pre-run settings.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.Ok);
                        m_isStartRunProtocol = false;
                        return;
                    }

                    // A Yes answer hands the run to a worker thread and keeps the flag set. A No
                    // answer clears the flag.
                    if (this.ShowMessageBox("Are you sure you want to start the protocol run?", MessageBoxCaption.Question, MessageBoxIcon.Question, ButtonType.Yes_No) == DialogResult.Yes)
                    {
                        ThreadStart start = delegate { InitiateRun(); };
                        Thread thread = new Thread(start);
                        thread.Start();
                    }
                    else
                    {
                        m_isStartRunProtocol = false; 
                    }
                }
                else
                {
                    this.ShowMessageBox("An instrument error is preventing the protocol from running. Power off the instrument for 10 seconds then turn the power back on. If the problem persists, contact Technical Support.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.Ok, true, true);
                    // Clears ComponentLock as well as the start flag so the page stays usable
                    // after the warning.
                    this.ComponentLock = false;
                    m_isStartRunProtocol = false;
                }
            }
            catch (Exception ex)
            {
                // Also catches parse errors from the cycle textboxes.
                HandleException.Process("ConfirmSetup_2.btnRun_Onclick", ex);
                m_isStartRunProtocol = false;
            }
        }

        #endregion Run (Start Run) Button

        #region Post Capture PCR Cycle Number Information Button
        
        /// <summary>
        /// Opens the information dialog using the post-capture selection guide loaded from the
        /// core. A null result shows a warning instead.
        /// </summary>
        [EventSubscription("ConfirmSetup_2.PostPCRInfoButton.Click", typeof(UserInterface))]
        public void PostPCRInfoButton_OnClick(object sender, EventArgs e)
        {
            PostCaptureSelectionGuide guide = CoreIntergration.Instance.LoadPostCaptureSelectionGuide(false);
            if (guide != null)
            {
                this.LoadDialog("PostCapturePCRCyclesInfoDialog", guide);
            }
            else
            {
                this.ShowMessageBox("Failed to load the Post-Capture PCR Cycles information.", MessageBoxCaption.Error, MessageBoxIcon.Warning, ButtonType.Ok);
            }
        }

        #endregion

        #endregion UI event

        #endregion private functions
    }
}
