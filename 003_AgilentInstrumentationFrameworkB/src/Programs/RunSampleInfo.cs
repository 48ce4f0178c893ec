/*
 * Runs the run-information page of run setup, where the user picks an application, then a
 * protocol, then the QC aliquot and enzymatic fragmentation (EF) options, storing each choice in
 * the shared RunDataModel reached through CoreIntergration.Instance. When the page receives data
 * it registers its navigation event if needed and starts a thread that waits out any protocol-file
 * check, then fills the application list on the UI thread. Choosing an application fills the
 * protocol list; choosing a protocol or changing QC starts another thread that loads the protocol,
 * its thermal configuration and its EF condition. Worker threads reach controls only through
 * Invoke on a control. The checked load failures show an error, call HandleErrorLoadingProtocol
 * and clear ComponentLock. Progress is reported by raising RunSetupCurrentStepChanged, and the
 * Next button routes to either pre-PCR cycle configuration or deck setup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.UI.UIComboBox;
using Agilent.Instrumentation.Framework.UI.UIRectangleRadioButton;
using Agilent.Instrumentation.Framework.UI;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.RunSetup;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Event;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager;
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.Programs
{
    /// <summary>
    /// colControls, ShowMessageBox and ComponentLock are not declared here and come through the
    /// AppBase base class.
    /// </summary>
    internal class RunSampleInfo : AppBase
    {
        /// <summary>
        /// These control references are looked up by name once in OnLoad and stay null until then,
        /// so the handlers and worker methods below depend on OnLoad having completed without
        /// error.
        /// </summary>
        private UIComboBox m_applicationComboBox = null;
        private UIComboBox m_protocolComboBox = null;
        private UILayer m_versionValueLabel = null;
        private UIRectangleRadioButton m_radioButtonEFYes = null;
        private UIRectangleRadioButton m_radioButtonEFNo = null;
        private UIRectangleRadioButton m_radioButtonQCYes = null;
        private UIRectangleRadioButton m_radioButtonQCNo = null;
        private UILayer m_QCLayer = null;
        /// <summary>
        /// Besides display, UIVisible on this layer acts as state: NextButton_OnClick and
        /// SearchSettingInProtocol read it to decide whether an EF choice is still required.
        /// </summary>
        private UILayer m_EFLayer;
        private UILayer m_descriptionLabel;

        /// <summary>
        /// Shown for thermal configuration problems and for a structural-variant protocol whose
        /// thermal configuration lacks pre-amplification steps.
        /// </summary>
        const string ERROR_IN_PROTOCOL = "Error in protocol file! Please run protocol update!";
        /// <summary>
        /// A thermal-config setting whose FileName equals this text loads no file, and
        /// LoadThermalConfiguration then leaves RunDataModel.ThermalConfiguration as it already
        /// was.
        /// </summary>
        const string DEFAULT_THERMAL_CONFIGURATION = "Default Thermal Configuration";

        #region Event
        /// <summary>
        /// The publication must be unique across the application, so it is added only while the
        /// delegate is null in OnDataFromPreviousForm and removed again in CleanUp.
        /// </summary>
        [EventPublication("RunSetupNavigation.CurrentStepChanged", HandlerRestriction.ApplicationWideUnique)]
        public event EventHandler RunSetupCurrentStepChanged;
        #endregion

        #region AppBase overidden function 
        /// <summary>
        /// Any failed lookup or cast lands in the catch, which only shows a message box, so the
        /// remaining fields after the failing line stay null.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                base.OnLoad();
                // Set all UI Controls instances for easier reference.
                m_radioButtonQCYes = (UIRectangleRadioButton)colControls["radioButtonQC_Yes"];
                m_radioButtonQCNo = (UIRectangleRadioButton)colControls["radioButtonQC_No"];
                m_applicationComboBox = (UIComboBox)colControls["dropDownListApplication"];
                m_protocolComboBox = (UIComboBox)colControls["dropDownListProtocol"];
                m_versionValueLabel = (UILayer)colControls["VersionValueLabel"];
                m_radioButtonEFYes = (UIRectangleRadioButton)colControls["radioButtonEFYes"];
                m_radioButtonEFNo = (UIRectangleRadioButton)colControls["radioButtonEFNo"];
                m_QCLayer = (UILayer)colControls["QCLayer"];
                m_EFLayer = (UILayer)colControls["EFLayer"];
                m_descriptionLabel = (UILayer)colControls["DescriptionLabel"];

                // Copies the model's current QC and EF values into the radio buttons and sets
                // layer visibility, so a page reopened on an existing session shows its earlier
                // choices.
                UpdateRadioButtonStatus();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error RunSampleInfo.OnLoad : " + ex.Message);
            }
        }

        /// <summary>
        /// Re-adds the publication when the delegate is null, for example after CleanUp cleared it,
        /// then starts the application-list fill, which returns at once because the work runs on
        /// its own thread.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            base.OnDataFromPreviousForm(objParams);

            if (RunSetupCurrentStepChanged == null)
                CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged, HandlerRestriction.ApplicationWideUnique);

            CheckApplicationListOnThread();
        }

        /// <summary>
        /// On return from history, announces the EnterRunInfo step with the flag set to true
        /// without re-running the selection checks.
        /// </summary>
        public override void OnRecall_FromHistory(params object[] args)
        {
            base.OnRecall_FromHistory(args);
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, true));
        }

        /// <summary>
        /// CleanUp runs after the base disposal and removes the broker publication.
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
            CleanUp();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Ignores an empty selection and a reselection of the current application; otherwise it
        /// resets the whole run model, stores the new application, clears version and description,
        /// reports EnterRunInfo with false, and refills the protocol list.
        /// </summary>
        [EventSubscription("RunSampleInfo.dropDownListApplication.SelectedIndexChanged", typeof(Handlers.UserInterface))]
        public void dropDownListApplication_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(m_applicationComboBox.SelectedItem.MainText))
                {
                    // This early return keeps a reselection from calling Reset, which would
                    // discard the protocol and options already chosen.
                    if (CoreIntergration.Instance.RunDataModel.Application == m_applicationComboBox.SelectedItem.MainText)
                        return;

                    // Reset comes before the assignment so that the new application name is not
                    // wiped by it.
                    CoreIntergration.Instance.RunDataModel.Reset();//[20May] Reset old setting 
                    CoreIntergration.Instance.RunDataModel.Application = m_applicationComboBox.SelectedItem.MainText;

                    m_versionValueLabel.MainText = string.Empty;
                    m_descriptionLabel.MainText = string.Empty;

                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, false));

                    // After Reset the buttons and layers are refreshed to match the model's fresh
                    // values.
                    UpdateRadioButtonStatus();
                    // Runs on the UI thread here, and reads the application box's selected item
                    // that was just checked above.
                    PopulateProtocolList();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Error on RunSampleInfo.dropDownListApplication.StateChanged: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Same pattern as the application handler: empty text or the protocol already in the model
        /// returns early, otherwise the model is reset, the protocol stored, and loading moves to a
        /// worker thread.
        /// </summary>
        [EventSubscription("RunSampleInfo.dropDownListProtocol.SelectedIndexChanged", typeof(Handlers.UserInterface))]
        public void dropDownListProtocol_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(m_protocolComboBox.SelectedItem.MainText))
                {
                    string protocolName = m_protocolComboBox.SelectedItem.MainText;

                    if (CoreIntergration.Instance.RunDataModel.ProtocolName == protocolName)
                    {
                        return;
                    }

                    // Resetting first and then setting ProtocolName keeps the new name while
                    // clearing settings tied to the previous protocol.
                    CoreIntergration.Instance.RunDataModel.Reset();//[20May] Reset old setting 
                    CoreIntergration.Instance.RunDataModel.ProtocolName = protocolName;

                    UpdateRadioButtonStatus();
                    // Protocol loading and the thermal configuration read happen off the UI
                    // thread, behind a progress dialog.
                    SettingSearchInThread();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("Error on RunSampleInfo.dropDownListProtocol.StateChanged: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Both Yes and No are wired here, so one user click can raise this twice; the guard lets
        /// through only a state where the buttons disagree with the model.
        /// </summary>
        [EventSubscription("RunSampleInfo.radioButtonQC_Yes.StateChanged", typeof(Handlers.UserInterface))]
        [EventSubscription("RunSampleInfo.radioButtonQC_No.StateChanged", typeof(Handlers.UserInterface))]
        public void RadioButtonQC_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // exit the function if the states are invalid and dont set / trigger anything
                if (CoreIntergration.Instance.RunDataModel.AliquoteSample == m_radioButtonQCYes.UIChecked
                    || !CoreIntergration.Instance.RunDataModel.AliquoteSample == m_radioButtonQCNo.UIChecked)
                {
                    return;
                }

                // The new QC choice invalidates labware, the confirmation message and the EF
                // setting, so all three are cleared below.
                CoreIntergration.Instance.RunDataModel.AliquoteSample = m_radioButtonQCYes.UIChecked;

                if (CoreIntergration.Instance.RunDataModel.LabwareInfos != null)
                {
                    CoreIntergration.Instance.RunDataModel.LabwareInfos.Clear();
                }
                CoreIntergration.Instance.RunDataModel.ConfirmationMessage = string.Empty;
                CoreIntergration.Instance.RunDataModel.ResetEnzymaticFragmentation();//[20May] Reset old setting 

                // Afterwards both buttons agree with the model, so any StateChanged they raise
                // stops at the guard above.
                UpdateRadioButtonStatus();
                // The worker returns at once unless IsProtocolRunCategoryChanged reports a change.
                SettingSearchInThread();
            }
            catch (Exception ex)
            {
                HandleException.Process("Error on RunSampleInfo.RadioButtonQC_StateChanged.StateChanged", ex);
            }
        }

        /// <summary>
        /// Copies whichever EF button is checked into the model; with neither checked the model
        /// keeps its previous value, so NotApplicable remains until the user picks one.
        /// </summary>
        [EventSubscription("RunSampleInfo.radioButtonEFYes.StateChanged", typeof(Handlers.UserInterface))]
        [EventSubscription("RunSampleInfo.radioButtonEFNo.StateChanged", typeof(Handlers.UserInterface))]
        public void RadioButtonEF_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (m_radioButtonEFNo.UIChecked)
                {
                    CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation = EnzymaticFragmentationInfo.No;
                }
                else if (m_radioButtonEFYes.UIChecked)
                {
                    CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation = EnzymaticFragmentationInfo.Yes;
                }
            }
            catch (System.Exception ex)
            {
                HandleException.Process("Error on RunSampleInfo.RadioButtonEF_StateChanged.StateChanged", ex);
            }
        }

        /// <summary>
        /// Validates the selections, then routes: the pre-PCR cycle configuration step when a
        /// pre-PCR operation or post-amplification steps apply, otherwise deck setup.
        /// </summary>
        [EventSubscription("RunSampleInfo.btnNext.Click", typeof(Handlers.UserInterface))]
        public void NextButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // An application alone is not enough; both it and a protocol must be set in the
                // model.
                if (string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.Application) || string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.ProtocolName))
                {
                    ShowMessageBox("No protocol is selected.\nSelect a protocol to proceed.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
                    return;
                }
                else if (m_EFLayer.UIVisible && CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation == EnzymaticFragmentationInfo.NotApplicable)
                {
                    ShowMessageBox("No Enzymatic Fragmentation option is selected. Select an option to proceed.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK);
                    return;
                }

                // Outside Pre_PCROnly mode, pre-PCR configuration is needed for structural-variant
                // protocols (GetPrePCROperation) or when the thermal configuration has at least
                // one post-amplification step. Example: Pre_PCROnly mode always goes to DeckSetup
                // with true, regardless of the thermal configuration.
                if (CoreIntergration.Instance.ControlSettings.ProtocolRunMode != RunMode.Pre_PCROnly &&
                    (CoreIntergration.Instance.RunDataModel.GetPrePCROperation ||
                    (CoreIntergration.Instance.RunDataModel.ThermalConfiguration != null &&
                    CoreIntergration.Instance.RunDataModel.ThermalConfiguration.PostAmplificationCollection != null &&
                    CoreIntergration.Instance.RunDataModel.ThermalConfiguration.PostAmplificationCollection.Count > 0)))
                {
                    // The flag is true only when both SampleType and a non-zero InputAmount are
                    // already set; either missing gives false.
                    if (string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.SampleType) || CoreIntergration.Instance.RunDataModel.InputAmount == 0)
                    {
                        RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.PrePCRCycleConfiguration, false));
                    }
                    else
                    {
                        RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.PrePCRCycleConfiguration, true));
                    }
                }
                else
                {
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.DeckSetup, true));
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("RunSampleInfo.NextButton.Click:", ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Setting the delegate to null after removal lets a later OnDataFromPreviousForm register
        /// the publication again.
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
        /// Builds a list item holding a single LBText whose ActualText is maintext.
        /// </summary>
        private UIScrollListBoxItem GetLBItem(string imagePath, string maintext, string subtext1, string subtext2, string subtext3)
        {
            UIScrollListBoxItem item = new UIScrollListBoxItem();
            item.Texts.Add(new LBText() { ActualText = maintext });
            return item;
        }

        /// <summary>
        /// Marshals the whole update onto the UI thread by calling Invoke on the protocol combobox,
        /// so callers may be on a worker thread.
        /// </summary>
        private void UpdateRadioButtonStatus()
        {
            colControls["dropDownListProtocol"].Invoke((Action)(() =>
            {
                if (CoreIntergration.Instance.RunDataModel.AliquoteSample)
                {
                    m_radioButtonQCYes.UIChecked = true;
                    m_radioButtonQCNo.UIChecked = false;
                }
                else
                {
                    m_radioButtonQCYes.UIChecked = false;
                    m_radioButtonQCNo.UIChecked = true;
                }
                // The QC choice is shown only for protocols whose model reports aliquot support.
                m_QCLayer.UIVisible = CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample;

                // Maps the three EF states; NotApplicable clears both buttons, which
                // NextButton_OnClick treats as no option selected while the EF layer is visible.
                if (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation == EnzymaticFragmentationInfo.Yes)
                {
                    m_radioButtonEFYes.UIChecked = true;
                    m_radioButtonEFNo.UIChecked = false;
                }
                else if (CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation == EnzymaticFragmentationInfo.No)
                {
                    m_radioButtonEFYes.UIChecked = false;
                    m_radioButtonEFNo.UIChecked = true;
                }
                else
                {
                    m_radioButtonEFYes.UIChecked = false;
                    m_radioButtonEFNo.UIChecked = false;
                }

                // Also repositions and shows or hides the EF layer to match the model.
                SetEFVisibility();
            }));
        }
        #endregion

        #region Search Application list
        /// <summary>
        /// A new thread is started on each call, so the caller never blocks on the protocol-file
        /// check or the list fill.
        /// </summary>
        private void CheckApplicationListOnThread()
        {
            Thread thread = new Thread(new ThreadStart(SearchApplicationList));
            thread.Start();
        }

        /// <summary>
        /// Waits until the protocol file manager finishes checking, then fills the application list
        /// on the UI thread and restores the saved selection; the finally block closes the progress
        /// dialog on every exit.
        /// </summary>
        private void SearchApplicationList()
        {
            try
            {
                #region Checking if protocol version updated is in progress

                if (CoreIntergration.Instance.ProtocolFileManager.IsChecking)
                {
                    StaticControl.Instance.ShowProgressDialog("Restoring the default protocol...");
                    // Polls every 500 ms and waits as long as IsChecking stays true;
                    // CloseProgressDialog in finally also runs when no dialog was shown.
                    while (true)
                    {
                        if (CoreIntergration.Instance.ProtocolFileManager.IsChecking)
                        {
                            Thread.Sleep(500);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                #endregion

                // From here on all work runs on the UI thread, because it touches the comboboxes
                // and labels.
                m_applicationComboBox.Invoke((Action)(() =>
                {
                    #region Populate Application List

                    List<string> applicationList = CoreIntergration.Instance.GetApplicationList();
                    if (applicationList != null && applicationList.Count > 0)
                    {
                        // Layout is suspended during the bulk add and resumed at the end, followed
                        // by a Refresh.
                        m_applicationComboBox.UISuspendLayout = true;
                        m_applicationComboBox.Reset();
                        foreach (string node in applicationList)
                        {
                            m_applicationComboBox.Items.Add(GetLBItem(null, node, null, null, null));
                        }

                        #region Set Cursor By Default To The Session Loaded

                        if (m_applicationComboBox.Items.Count > 0)
                        {
                            // No saved application means no selection and cleared version and
                            // description labels.
                            if ((CoreIntergration.Instance.RunDataModel == null) || (String.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.Application)))
                            {
                                m_applicationComboBox.SelectedIndex = -1;
                                m_versionValueLabel.MainText = string.Empty;
                                m_descriptionLabel.MainText = string.Empty;
                            }
                            else
                            {
                                // FindIndex gives -1 when the saved application is missing from
                                // the list, in which case the box has no selection and the
                                // protocol list is not filled. If setting SelectedIndex raises
                                // SelectedIndexChanged, that handler's equality guard returns
                                // without a model reset.
                                int applicationIndex = m_applicationComboBox.Items.FindIndex(p => p.MainText.Equals(CoreIntergration.Instance.RunDataModel.Application));
                                m_applicationComboBox.SelectedIndex = applicationIndex;
                                if (applicationIndex >= 0)
                                    PopulateProtocolList();
                            }
                        }
                        m_applicationComboBox.UISuspendLayout = false;
                        m_applicationComboBox.Refresh();
                        #endregion
                    }
                    else
                    {
                        // An empty or null application list sends the user back through
                        // HandleErrorLoadingProtocol and clears ComponentLock, the same as the
                        // other load failures.
                        ShowMessageBox("No protocol file! Please run protocol update!", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OK, true, true);
                        StaticControl.Instance.HandleErrorLoadingProtocol(); // when no protocol file, show mane control tab
                        ComponentLock = false;
                    }
                    #endregion
                }));
            }
            catch (System.Exception ex)
            {
                HandleException.Process("RunSampleInfo.SearchApplicationList", ex);
            }
            finally
            {
                StaticControl.Instance.CloseProgressDialog();
            }

        }

        /// <summary>
        /// Must run on the UI thread and needs a selected application; a null or empty protocol
        /// list leaves the protocol box unchanged.
        /// </summary>
        private void PopulateProtocolList()
        {
            List<string> protocolList = CoreIntergration.Instance.GetProtocolList(m_applicationComboBox.SelectedItem.MainText);

            if (protocolList != null && protocolList.Count > 0)
            {
                m_protocolComboBox.UISuspendLayout = true;
                m_protocolComboBox.Reset();
                foreach (string node in protocolList)
                {
                    m_protocolComboBox.Items.Add(GetLBItem(null, node, null, null, null));
                }
                #region Set Cursor By Default To The Session Loaded

                if (m_protocolComboBox.Items.Count > 0)
                {
                    if ((CoreIntergration.Instance.RunDataModel == null) || (String.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.ProtocolName)))
                    {
                        m_protocolComboBox.SelectedIndex = -1;
                    }
                    else
                    {
                        // A saved protocol name that is no longer listed gives -1, leaving the box
                        // without a selection.
                        m_protocolComboBox.SelectedIndex = m_protocolComboBox.Items.FindIndex(p => p.MainText.Equals(CoreIntergration.Instance.RunDataModel.ProtocolName));
                    }
                }
                m_protocolComboBox.UISuspendLayout = false;
                m_protocolComboBox.Refresh();
                #endregion
            }
        }
        #endregion

        #region Search Setting In Protocol method
        /// <summary>
        /// Each call starts its own worker thread for SearchSettingInProtocol.
        /// </summary>
        private void SettingSearchInThread()
        {
            Thread thread = new Thread(new ThreadStart(SearchSettingInProtocol));
            thread.Start();
        }

        /// <summary>
        /// Loads the selected protocol, shows its version and description, reads the thermal
        /// configuration, finds the EF condition, and then reports EnterRunInfo with a flag chosen
        /// by the protocol's needs.
        /// </summary>
        private void SearchSettingInProtocol()
        {

            try
            {
                //[18Jan] check protocol selected change from manual or create new session to avoid duplicate
                if (!CoreIntergration.Instance.IsProtocolRunCategoryChanged())
                {
                    return;
                }

                // unlock door so that user can open and start putting labware onto the deck
                StaticControl.Instance.UnLockDoor();
                // The progress dialog is closed both inside each failure Invoke and in the finally
                // block.
                StaticControl.Instance.ShowProgressDialog("Loading Protocol...");

                if (!CoreIntergration.Instance.LoadSelectedProtocol(CoreIntergration.Instance.RunDataModel.ProtocolName))
                {
                    colControls["dropDownListProtocol"].Invoke((Action)(() =>
                    {
                        StaticControl.Instance.CloseProgressDialog();
                        ShowMessageBox("Error loading protocol file! Please run protocol update!", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                        StaticControl.Instance.HandleErrorLoadingProtocol();
                    }));
                    ComponentLock = false;
                    return;
                }

                // The version label is always updated; a description that is empty or equal to
                // "Default Description" is shown as blank.
                colControls["dropDownListProtocol"].Invoke((Action)(() =>
                {
                    m_versionValueLabel.MainText = string.Format("Version {0}", CoreIntergration.Instance.RunDataModel.ProtocolVersion);

                    if (string.IsNullOrEmpty(CoreIntergration.Instance.CurrentProtocolFileInfo.Description) ||
                        CoreIntergration.Instance.CurrentProtocolFileInfo.Description == "Default Description")
                    {
                        m_descriptionLabel.MainText = string.Empty;
                    }
                    else
                    {
                        m_descriptionLabel.MainText = CoreIntergration.Instance.CurrentProtocolFileInfo.Description;
                    }

                    m_QCLayer.UIVisible = CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample;
                    if (m_QCLayer.Parent != null)
                    {
                        m_QCLayer.Parent.Refresh();
                    }
                }));

                // Cleared before the routing below, which sets it back to true only for a
                // structural-variant protocol that has pre-amplification steps.
                CoreIntergration.Instance.RunDataModel.GetPrePCROperation = false;

                // The protocol object is read from the protocol file path returned by GetFileName;
                // null is treated as a load failure like the one above.
                CoreIntergration.Instance.ProtocolHandler.Protocol = ProtocolConfigurationUtility.LoadProtocol(CoreIntergration.Instance.GetFileName(Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.FileType.Protocol));
                if (CoreIntergration.Instance.ProtocolHandler.Protocol == null)
                {
                    colControls["dropDownListProtocol"].Invoke((Action)(() =>
                    {
                        StaticControl.Instance.CloseProgressDialog();
                        ShowMessageBox("Error loading protocol file! Please run protocol update!", MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                        StaticControl.Instance.HandleErrorLoadingProtocol();
                    }));
                    ComponentLock = false;
                    return;
                }

                // LoadThermalConfiguration has already shown its own error and cleared
                // ComponentLock when it returns false.
                if (!LoadThermalConfiguration()) return;

                // May set IsEFVisible, show the EF layer and record a default EF duration, all
                // before the EF-layer check used in the routing below.
                GetEnzymaticFragmentationConditionInvoke();

                DebugLogger.Instance.AddDebug(String.Format("The visiblity of EFLayer = {0}. EF option =  {1}", m_EFLayer.UIVisible,
                                    CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation));

                // Routing: a structural-variant protocol without pre-amplification steps is an
                // error; with them it reports false. Otherwise a visible EF layer with no choice
                // gives false, any post-amplification steps give false, and only the remaining
                // case gives true.
                if (CoreIntergration.Instance.ProtocolHandler.Protocol.PcrOperationType == PcrOperationType.StructuralVariant)
                {
                    if ((CoreIntergration.Instance.RunDataModel.ThermalConfiguration == null)
                        || (CoreIntergration.Instance.RunDataModel.ThermalConfiguration.PreAmplificationCollection == null)
                        || (CoreIntergration.Instance.RunDataModel.ThermalConfiguration.PreAmplificationCollection.Count == 0))
                    {
                        colControls["dropDownListProtocol"].Invoke((Action)(() =>
                        {
                            ShowMessageBox(ERROR_IN_PROTOCOL, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                            StaticControl.Instance.HandleErrorLoadingProtocol();
                            // The error is shown and logged on the UI thread, and ComponentLock is
                            // cleared after the Invoke returns.
                            ErrorLogger.Instance.AddError("8000", "RunSampleInfo:SearchSettingInProtocol", "Pre Amplification Collection is missing in Thermal Configuration file");
                        }));
                        ComponentLock = false;
                        return;
                    }
                    else
                    {
                        CoreIntergration.Instance.RunDataModel.GetPrePCROperation = true;
                        RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, false));
                    }
                }
                else if (m_EFLayer.UIVisible && CoreIntergration.Instance.RunDataModel.EnzymaticFragmentation == EnzymaticFragmentationInfo.NotApplicable)
                {
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, false));
                }
                else if ((CoreIntergration.Instance.RunDataModel.ThermalConfiguration != null &&
                          CoreIntergration.Instance.RunDataModel.ThermalConfiguration.PostAmplificationCollection != null &&
                          CoreIntergration.Instance.RunDataModel.ThermalConfiguration.PostAmplificationCollection.Count > 0))
                {
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, false));
                }
                else
                {
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, true));
                }
            }
            catch (Exception ex)
            {
                // Only the message text is passed on; the finally block still closes the progress
                // dialog.
                HandleException.Process(string.Format("{0}:{1}:{2}", "RunSampleInfo", "SearchSettingInProtocol", ex.Message));
            }
            finally
            {
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Returns false after reporting the error when the thermal-config setting is missing, its
        /// file does not exist, or deserialization fails; returns true when the setting names the
        /// default configuration or the file loads.
        /// </summary>
        private bool LoadThermalConfiguration()
        {
            ThermalConfiguration thermalConfiguration;
            ProtocolSetting protocolSetting = CoreIntergration.Instance.GetSettingCategory(Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager.SettingCategory.ThermalConfig);

            if (protocolSetting == null)
            {
                colControls["dropDownListProtocol"].Invoke((Action)(() =>
                {
                    ShowMessageBox(ERROR_IN_PROTOCOL, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                    StaticControl.Instance.HandleErrorLoadingProtocol();
                    ErrorLogger.Instance.AddError("8000", "RunSampleInfo:LoadThermalConfiguration", "Thermal Configuration is missing in thermalConfiguration");
                }));
                ComponentLock = false;
                return false;
            }
            if (protocolSetting.FileName != DEFAULT_THERMAL_CONFIGURATION)
            {
                // The path joins the selected protocol folder and the file name with "/". Example:
                // folder P and file T.xml give P/T.xml.
                string thermalConfigurationFilePath = string.Format(@"{0}/{1}", CoreIntergration.Instance.SelectedProtocolFolderPath, protocolSetting.FileName);

                if (!System.IO.File.Exists(thermalConfigurationFilePath))
                {
                    colControls["dropDownListProtocol"].Invoke((Action)(() =>
                    {
                        ShowMessageBox(ERROR_IN_PROTOCOL, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                        StaticControl.Instance.HandleErrorLoadingProtocol();
                        ErrorLogger.Instance.AddError("8000", "RunSampleInfo:LoadThermalConfiguration", string.Format("Thermal Configuration file is missing: {0}", thermalConfigurationFilePath));

                    }));
                    ComponentLock = false;
                    return false;
                }

                try
                {
                    // The model is updated only after deserialization succeeds, so a failed read
                    // leaves the previous configuration in place.
                    thermalConfiguration = XMLSerialization.Deserialize<ThermalConfiguration>(thermalConfigurationFilePath);
                    CoreIntergration.Instance.RunDataModel.ThermalConfiguration = thermalConfiguration;
                }
                catch (Exception ex)
                {
                    colControls["dropDownListProtocol"].Invoke((Action)(() =>
                    {
                        ShowMessageBox(ERROR_IN_PROTOCOL, MessageBoxCaption.Error, MessageBoxIcon.Exclamation, ButtonType.OK, true, true);
                        StaticControl.Instance.HandleErrorLoadingProtocol();
                        ErrorLogger.Instance.AddError("8000", "RunSampleInfo:LoadThermalConfiguration", string.Format("Failed to deserialize Thermal Configuration file: {0}", thermalConfigurationFilePath));

                        HandleException.Process(string.Format("RunSampleInfo.LoadThermalConfiguration: {0}", ex.Message));
                    }));
                    ComponentLock = false;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Places the EF layer relative to the QC layer and sets its visibility from the model,
        /// then refreshes the parent so the move is redrawn.
        /// </summary>
        private void SetEFVisibility()
        {
            colControls["dropDownListProtocol"].Invoke((Action)(() =>
            {
                // Without QC support the EF layer takes the QC layer's spot; with it, the EF layer
                // sits 55 pixels lower. Example: QC at (10,100) puts EF at (10,155). When
                // IsEFVisible is false the location is left alone.
                if (!CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample
                    && CoreIntergration.Instance.RunDataModel.IsEFVisible)
                {
                    m_EFLayer.Location = m_QCLayer.Location;
                }
                else if (CoreIntergration.Instance.RunDataModel.IsSupportAliquoteSample
                         && CoreIntergration.Instance.RunDataModel.IsEFVisible)
                {
                    m_EFLayer.Location = new System.Drawing.Point(m_QCLayer.Location.X,
                                                                   m_QCLayer.Location.Y + 55);
                }

                m_EFLayer.UIVisible = CoreIntergration.Instance.RunDataModel.IsEFVisible;
                if (m_EFLayer.Parent != null)
                {
                    m_EFLayer.Parent.Refresh();
                }
            }));
        }

        /// <summary>
        /// Finds the process that the protocol runs when the EF condition is Yes; if found, it
        /// makes the EF option visible and records the first custom thermal duration in that
        /// process as the default EF duration. Each missing piece ends the search quietly.
        /// </summary>
        private void GetEnzymaticFragmentationConditionInvoke()
        {
            try
            {
                if (CoreIntergration.Instance.ProtocolHandler.Protocol.ConditionTable == null
                    || CoreIntergration.Instance.ProtocolHandler.Protocol.ConditionTable.Count == 0)
                {
                    DebugLogger.Instance.AddDebug("No condition table inside Protocol.");
                    return;
                }

                // The lookup entry supplies the condition key (Value) and, through
                // GetConditionValue, the value that stands for Yes.
                Agilent.Instrumentation.Framework.Bluejay.CoreLibrary.ConditionInvoke conditionInvokeLookUp
                    = CoreIntergration.Instance.ConditionInvokeTable.GetConditionInvoke(ConditionInvokeLookUpTable.ConditionInvokeItem.EnzymaticFragmentation.ToString());
                if (conditionInvokeLookUp == null)
                    return;

                string conditionValue = conditionInvokeLookUp.GetConditionValue(EnzymaticFragmentationInfo.Yes.ToString());
                if (string.IsNullOrEmpty(conditionValue))
                    return;

                // The protocol's own ConditionTable must contain that key, otherwise EF is not
                // offered for this protocol.
                if (!CoreIntergration.Instance.ProtocolHandler.Protocol.ConditionTable.Any(d => d.ConditionKey == conditionInvokeLookUp.Value))
                {
                    DebugLogger.Instance.AddDebug(string.Format("No {0} is found in ConditionTable of protocol.", conditionInvokeLookUp.Value));
                    return;
                }

                // Gathers ConditionInvoke operations from every process in MainProgram by exact
                // type, so subclasses are not included.
                List<Operation> conditionInvokeList
                    = CoreIntergration.Instance.ProtocolHandler.Protocol.MainProgram.SelectMany(d => d.Operations.Where(n => n.GetType() == typeof(Agilent.Exquisitor.Compact.Infrastructure.Operations.ConditionInvoke))).ToList();
                if (conditionInvokeList == null || conditionInvokeList.Count == 0)
                {
                    DebugLogger.Instance.AddDebug("No condition invoke process inside Protocol.");
                    return;
                }


                // Zero doubles as "no match", so a matching operation whose ProcessID is 0 is
                // treated as not found.
                int processID = 0;
                foreach (Agilent.Exquisitor.Compact.Infrastructure.Operations.ConditionInvoke conditionInvoke in conditionInvokeList)
                {
                    if (conditionInvoke != null)
                    {
                        // The first operation whose key and value both match decides the process.
                        if (conditionInvoke.ConditionKey == conditionInvokeLookUp.Value &&
                            conditionInvoke.ConditionValue == conditionValue)
                        {
                            processID = conditionInvoke.ProcessID;
                            break;
                        }
                    }
                }
                DebugLogger.Instance.AddDebug(string.Format("processID = {0}", processID));

                if (processID != 0)
                {
                    // SingleOrDefault throws if two processes share the ID, which ends in the
                    // catch below.
                    Agilent.Exquisitor.Compact.Infrastructure.Process process = CoreIntergration.Instance.ProtocolHandler.Protocol.MainProgram.SingleOrDefault(d => d.ID == processID);
                    if (process == null)
                        return;

                    // EF becomes visible only once a real target process is found.
                    CoreIntergration.Instance.RunDataModel.IsEFVisible = true;
                    SetEFVisibility();

                    foreach (Agilent.Exquisitor.Compact.Infrastructure.Operations.Operation op in process.Operations)
                    {
                        // Only exact SetThermalTempWithDuration operations with UseCustomDuration
                        // set are used, and only the first of them.
                        if (op.GetType() != typeof(SetThermalTempWithDuration))
                            continue;

                        SetThermalTempWithDuration opSetThermalTempWithDuration = op as SetThermalTempWithDuration;
                        if (!opSetThermalTempWithDuration.UseCustomDuration)
                            continue;

                        CoreIntergration.Instance.RunDataModel.UpdateDefaultEFDuration(opSetThermalTempWithDuration.Duration, opSetThermalTempWithDuration.ID);
                        DebugLogger.Instance.AddDebug(string.Format("Duration = {0}, ID = {1}", opSetThermalTempWithDuration.Duration, opSetThermalTempWithDuration.ID));
                        break;
                    }

                    // A zero EnzymaticFragmentationID is logged as no custom-duration operation
                    // being found.
                    if(CoreIntergration.Instance.RunDataModel.EnzymaticFragmentationID == 0)
                    {
                        DebugLogger.Instance.AddDebug(string.Format("No Set Thermal Temp with Duration operation with UseCustomDuration == true is found"));
                    }
                }

            }
            catch (Exception ex)
            {
                HandleException.Process("RunSampleInfo.GetEnzymaticFragmentationConditionInvoke", ex);
            }
        }
        #endregion
    }
}
