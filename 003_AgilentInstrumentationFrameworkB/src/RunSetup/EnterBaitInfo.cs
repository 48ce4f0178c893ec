/*
 * Runs the run-setup page where bait (probe) details are shown or entered. When the page receives
 * data, it registers its step-change publication with the event broker. It then fills the fields
 * from the first bait labware in the shared run data model and lets the user edit them only for a
 * custom probe. Next moves straight on for standard baits. For custom baits it first checks the
 * fields, the PCR cycle number and the labware, then writes the capture size and moves to sample
 * entry. The base barcode is held in static fields, so every instance of this page shares it.
 */
using System;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Bar;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// EnterBaitInfo class
    /// </summary>
    internal class EnterBaitInfo : AppBase
    {
        #region Constant
        /// <summary>
        /// post capture
        /// </summary>
        private const string POST_CAPTURE = "Post-Capture";
        #endregion

        #region Variables
        /// <summary>
        /// Every handler below raises this event without a null check, so OnDataFromPreviousForm
        /// must have registered it with the broker before any button, or a recall from history, can
        /// fire.
        /// </summary>
        [EventPublication("RunSetupNavigation.CurrentStepChanged")]
        public event EventHandler RunSetupCurrentStepChanged;
        
        //Widgets Reference
        private UITextBox m_partNumberTextBox;
        private UITextBox m_lotNumberTextBox;
        private UITextBox m_designIDTextBox;
        private UITextBox m_pcrCycleNumberTextBox;
        private UIRectangleRadioButton m_smallRadioButton;
        private UIRectangleRadioButton m_largeRadioButton;
        private UIButton m_captureInfoButton;
        private UILayer m_title;
        private UILayer m_captureSizeLabel;

        /// <summary>
        /// Holds the labware error text from the last VerifyInfo call; it is shown when
        /// verification fails.
        /// </summary>
        private string m_errorMessage;
        /// <summary>
        /// Set only to true, never back to false, so once a custom probe has been seen this
        /// instance keeps treating the bait as custom.
        /// </summary>
        private bool m_isCustomBait;
        /// <summary>
        /// When true, the capture size radios are shown and choosing one becomes mandatory in
        /// NextStep_OnClick.
        /// </summary>
        private bool m_isShowCaptureSize;
        /// <summary>
        /// Static, so it outlives the page instance; it records which labware object m_baseBarCode
        /// was taken from.
        /// </summary>
        private static LabwareInfo m_barCodeLabware;
        private static string m_baseBarCode;
        #endregion

        #region Public UI Event Handlers
        /// <summary>
        /// grab the reference of the UI controls
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();            
            // Each lookup is cast to a fixed control type, so a control with that key but a
            // different type throws InvalidCastException.
            m_partNumberTextBox = (UITextBox)(colControls["txtBoxPartNumber"]);
            m_lotNumberTextBox = (UITextBox)(colControls["txtBoxLotNumber"]);
            m_designIDTextBox = (UITextBox)(colControls["txtBoxDesignID"]);
            m_pcrCycleNumberTextBox = (UITextBox)(colControls["txtBoxPCRCycleNumber"]);

            m_smallRadioButton = (UIRectangleRadioButton)(colControls["radioButtonSmall"]);
            m_largeRadioButton = (UIRectangleRadioButton)(colControls["radioButtonLarge"]);
            m_captureInfoButton = (UIButton)(colControls["btnCaptureInfo"]);
            m_title = (UILayer)(colControls["TitleLbl"]);
            m_captureSizeLabel = (UILayer)(colControls["lblCaptureSize"]);
        }

        /// <summary>
        /// Event handler for the OnDataFromPreviousForm event.
        /// data from previous form
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm();

            //This is required for inter-App publication
            if (RunSetupCurrentStepChanged == null)
                CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);

            // Only the first labware that reports IsBaitProbe is used, because of the break below.
            // If there is none, the fields and capture size group are left as they are, but the
            // progress dialog is still closed.
            foreach (LabwareInfo labwareInfo in CoreIntergration.Instance.RunDataModel.LabwareInfos)
            {
                if (labwareInfo.IsBaitProbe())
                {
                    m_partNumberTextBox.MainText = labwareInfo.PartNumber;
                    m_lotNumberTextBox.MainText = labwareInfo.LotNumber;
                    m_designIDTextBox.MainText = labwareInfo.DesignID;

                    if (labwareInfo.IsCustomProbe())
                    {
                        m_isCustomBait = true;
                    }

                    // Standard baits always show the stored cycle number. Custom baits show it
                    // only when it is non-zero. For example, a custom bait with OriPCRCycleNumber
                    // 0 leaves the box unfilled, so the mandatory-field check stops Next until the
                    // user types one.
                    if (!m_isCustomBait || CoreIntergration.Instance.RunDataModel.OriPCRCycleNumber != 0)
                    {
                        m_pcrCycleNumberTextBox.MainText = CoreIntergration.Instance.RunDataModel.OriPCRCycleNumber.ToString();
                    }
                    
                    m_title.MainText = string.Format("{0} information:", labwareInfo.Name);

                    // Standard bait fields are read-only; only custom probes may be edited.
                    m_partNumberTextBox.UIEnabled = m_isCustomBait;
                    m_lotNumberTextBox.UIEnabled = m_isCustomBait;
                    m_designIDTextBox.UIEnabled = m_isCustomBait;
                    m_pcrCycleNumberTextBox.UIEnabled = m_isCustomBait;
 
                    m_isShowCaptureSize = labwareInfo.IsShowCaptureSize();
                    // The group is visible when the labware asks for capture size, but the radios
                    // can be changed only for custom baits. For example, a standard bait with
                    // capture size shows the radios disabled and hides the info button.
                    SetCaptureSizeInfo(m_isShowCaptureSize, m_isShowCaptureSize && m_isCustomBait);
                    break;
                }
            }

            StaticControl.Instance.CloseProgressDialog();
        }

        /// <summary>
        /// Method handles recall from history
        /// </summary>
        /// <param name="args">Parameters to be passed from history</param>
        public override void OnRecall_FromHistory(params object[] args)
        {
            // Recall re-announces this page as the current step rather than moving on.
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterBaitInfo, true));
        }

        /// <summary>
        /// dispose
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
            // CleanUp runs after the base dispose and removes the broker publication registered in
            // OnDataFromPreviousForm.
            CleanUp();
        }

        #region nextStep_OnClick
        /// <summary>
        /// nextStep_OnClick
        /// Perform pcr cycle number validation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterBaitInfo.btnNext.Click", typeof(UserInterface))]
        public void NextStep_OnClick(object sender, EventArgs e)
        {
            // Standard baits skip all checks and leave the data model unchanged.
            if (!m_isCustomBait)
            {
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterSampleInfo, true));
            }
            else if (string.IsNullOrEmpty(m_partNumberTextBox.Text) || string.IsNullOrEmpty(m_designIDTextBox.Text)
                  || string.IsNullOrEmpty(m_lotNumberTextBox.Text) || string.IsNullOrEmpty(m_pcrCycleNumberTextBox.Text)
                  || m_isShowCaptureSize && !m_smallRadioButton.UIChecked && !m_largeRadioButton.UIChecked)
            {
                // Reached for a custom bait when any text field is empty. It is also reached when
                // the capture size is shown and neither radio is checked; because && binds tighter
                // than ||, the radio test counts only when m_isShowCaptureSize is true.
                ShowMessageBox("All fields are mandatory. Complete all fields and try again.",
                    MessageBoxCaption.Warning, MessageBoxIcon.Warning, Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
            }
            else
            {
                // validate pcr cycle number
                int pcrCyclenumber;
                // Rejects text that is not an integer, such as "12a", and values outside the int
                // range; the page stays put.
                if (!int.TryParse(m_pcrCycleNumberTextBox.Text, out pcrCyclenumber))
                {
                    ShowMessageBox("Enter a valid PCR cycle number and try again.",
                        MessageBoxCaption.Warning, MessageBoxIcon.Warning, Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
                    return;
                }
                // The model returns an error message for an invalid cycle, and an empty or null
                // string when the cycle is accepted.
                string validateResult = CoreIntergration.Instance.RunDataModel.ValidatePCRCycle(pcrCyclenumber, POST_CAPTURE);

                if (!string.IsNullOrEmpty(validateResult))
                {
                    ShowMessageBox(validateResult, MessageBoxCaption.Warning, MessageBoxIcon.Warning,
                        Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
                }
                else if (VerifyInfo())
                {
                    // Runs only after VerifyInfo has passed, which has already copied the cycle
                    // number onto the custom labware.
                    CoreIntergration.Instance.RunDataModel.UpdatePCRCycle();

                    if (m_isShowCaptureSize)
                    {
                        // The mandatory check guarantees one radio is checked here, so an
                        // unchecked Large means Small was chosen.
                        CoreIntergration.Instance.RunDataModel.CaptureSize = m_largeRadioButton.UIChecked ? CaptureSizeInfo.Large : CaptureSizeInfo.Small;
                        Core.Logger.DebugLogger.Instance.AddDebug(UserManagement.Instance.CurrentUser.Username, "Configure Capture Size", "Capture Size Info", CoreIntergration.Instance.RunDataModel.CaptureSize.ToString());
                    }
                    
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterSampleInfo, true));
                }
                else
                {
                    // Falls back to a generic message when the labware left no error text,
                    // including when no custom probe was found.
                    if (!string.IsNullOrEmpty(m_errorMessage))
                        ShowMessageBox(m_errorMessage, MessageBoxCaption.Warning, MessageBoxIcon.Warning, Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
                    else
                        ShowMessageBox("Labware verification is failed.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
                }
            }
        }
        #endregion

        #region PreviousStep_OnClick
        /// <summary>
        /// PreviousStep_OnClick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterBaitInfo.btnPrevious.Click", typeof(UserInterface))]
        public void PreviousStep_OnClick(object sender, EventArgs e)
        {
            // Unlike the forward moves, this raises the step change with false.
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware_Running, false));
        }
        #endregion

        #region CaptureInfo_OnClick
        /// <summary>
        /// CaptureInfo_OnClick
        /// Load Capture Size Info Dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterBaitInfo.btnCaptureInfo.Click", typeof(UserInterface))]
        public void CaptureInfo_OnClick(object sender, EventArgs e)
        {
            //Load Capture Size Info Dialog
            PostCaptureSelectionGuide captureInfo = CoreIntergration.Instance.LoadPostCaptureSelectionGuide(true);
            // A null guide means loading failed, so an error box is shown instead of the dialog.
            if (captureInfo != null)
            {
                LoadDialog("CaptureSizeInfoDialog", captureInfo);
            }
            else
            {
                ShowMessageBox("Failed to load the Capture Size information.", MessageBoxCaption.Error, MessageBoxIcon.Error, Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
            }
        }
        #endregion
        #endregion

        #region UI Methods
        /// <summary>
        /// CleanUp
        /// </summary>
        private void CleanUp()
        {
            // Clearing the event after removal lets a later OnDataFromPreviousForm on the same
            // instance register it again, since registration happens only when the event is null.
            if (RunSetupCurrentStepChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
                RunSetupCurrentStepChanged = null;
            }
        }
        
        /// <summary>
        /// Verify Information
        /// </summary>
        /// <returns></returns>
        private bool VerifyInfo()
        {
            // Writes the screen values into the first custom probe and returns its verification
            // result. Returns false when the model holds no custom probe.
            foreach (LabwareInfo labwareInfo in CoreIntergration.Instance.RunDataModel.LabwareInfos)
            {
                if (!labwareInfo.IsCustomProbe()) continue;
                
                //handle user texts based on screen
                labwareInfo.PartNumber = m_partNumberTextBox.Text;
                labwareInfo.LotNumber = m_lotNumberTextBox.Text;
                labwareInfo.DesignID = m_designIDTextBox.Text;
                // Cannot fail on format here, because NextStep_OnClick parsed the same text with
                // int.TryParse before calling.
                labwareInfo.PCRCycle = Convert.ToInt32(m_pcrCycleNumberTextBox.Text);
                // The typed fields are appended to the original barcode, not replacing it. The
                // original is kept, also when the page is opened again, so repeated Next presses
                // rebuild the same barcode. For example, "AB" with part "1", lot "2", design "3",
                // cycle "10" becomes "AB12310".
                if (!ReferenceEquals(m_barCodeLabware, labwareInfo))
                {
                    // The check is by object reference, so a different labware instance resets the
                    // base even when its contents match.
                    m_barCodeLabware = labwareInfo;
                    m_baseBarCode = labwareInfo.BarCode;
                }
                labwareInfo.BarCode = string.Format("{0}{1}{2}{3}{4}", m_baseBarCode, 
                    m_partNumberTextBox.Text, m_lotNumberTextBox.Text, m_designIDTextBox.Text, m_pcrCycleNumberTextBox.Text);
 
                // Verification sets the Error and IsPassed values that are read on the next lines.
                labwareInfo.Verification();
                m_errorMessage = labwareInfo.Error;

                return labwareInfo.IsPassed;
            }
            return false;
        }

        /// <summary>
        /// Method to set the enabled state of the Capture Size Group.
        /// </summary>
        /// <param name="isVisible">Set to true to display the Capture size section</param>
        /// <param name="isEnabled">Set to true to enable this section</param>
        private void SetCaptureSizeInfo(bool isVisible, bool isEnabled)
        {
            // Paired with the ResumeLayout calls below so that the visibility, enabled and checked
            // changes are applied together.
            m_largeRadioButton.SuspendLayout();
            m_smallRadioButton.SuspendLayout();

            m_largeRadioButton.UIVisible = isVisible;
            m_largeRadioButton.UIEnabled = isEnabled;
            m_smallRadioButton.UIVisible = isVisible;
            m_smallRadioButton.UIEnabled = isEnabled;

            if (isVisible)
            {
                // Preselects the choice already stored in the model. With no stored choice, both
                // radios are cleared, so a visible group forces the user to pick one before Next.
                if (CoreIntergration.Instance.RunDataModel.CaptureSize == CaptureSizeInfo.Small)
                {
                    m_smallRadioButton.UIChecked = true;
                }
                else if (CoreIntergration.Instance.RunDataModel.CaptureSize == CaptureSizeInfo.Large)
                {
                    m_largeRadioButton.UIChecked = true;
                }
                else
                {
                    m_smallRadioButton.UIChecked = false;
                    m_largeRadioButton.UIChecked = false;
                }
            }

            m_largeRadioButton.ResumeLayout();
            m_smallRadioButton.ResumeLayout();

            // The label follows visibility, while the info button follows the enabled state and so
            // appears only for custom baits.
            m_captureSizeLabel.UIVisible = isVisible;
            m_captureInfoButton.UIVisible = isEnabled;
        }
        #endregion
    }
}
