/*
 * Drives one run-setup step where the user picks a sample type and then an input amount, and turns
 * that pair into a pre-PCR cycle number or a post-PCR cycle offset on the shared run data model.
 * When the form receives data it binds its controls and starts a worker thread. That thread reads
 * the thermal configuration and, through Invoke, fills both combo boxes from the pre- or
 * post-amplification collection, restoring any selection already stored in the model. The model's
 * GetPrePCROperation flag decides which collection every method reads. Changing the sample type
 * refills the amounts and zeroes the stored amount, cycle number and offset, while choosing an
 * amount looks up the matching entry and stores its value. Each change and the Previous and Next
 * buttons raise RunSetupCurrentStepChanged, published through the event broker, so
 * OnDataFromPreviousForm must run before any handler fires.
 */
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

using System;
using System.Threading;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIComboBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// Page hosted by AppBase; its button and list handlers are bound by topic name through
    /// EventSubscription attributes rather than attached to the controls in this class.
    /// </summary>
    class PreCapturePCRCycleConfiguration : AppBase
    {
        /// <summary>
        /// Replaced in Initialize by the model's configuration; a null from the model is stored
        /// here and then reported as a protocol error.
        /// </summary>
        ThermalConfiguration m_thermalConfiguration = new ThermalConfiguration();
        /// <summary>
        /// One user-facing text for every missing or empty part of the thermal configuration; the
        /// error log entries written beside it say which part was missing.
        /// </summary>
        const string ERROR_IN_PROTOCOL = "Error in protocol file! Please run protocol update!";

        /// <summary>
        /// The handlers below raise this without a null check, so they depend on the broker
        /// publication set up in OnDataFromPreviousForm.
        /// </summary>
        public event EventHandler RunSetupCurrentStepChanged;

        UILayer m_prePCRCycleConfigurationTitle;
        UIComboBox m_sampleTypeComboBox;
        UIComboBox m_inputAmoutComboBox;

        public override void OnDataFromPreviousForm(params Object[] objParams)
        {
            base.OnDataFromPreviousForm(objParams);

            // The null test skips registration whenever a handler is already attached to the
            // event, so a repeated call does not register the publication again.
            if(RunSetupCurrentStepChanged == null)
                CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);

            // Controls are looked up by their layout names; a control of another type makes the
            // cast throw here, before the worker thread starts.
            m_prePCRCycleConfigurationTitle = (UILayer)colControls["PrePCRCycleConfigurationTitle"];
            m_sampleTypeComboBox = (UIComboBox)colControls["SampleTypeDropDownList"];
            m_inputAmoutComboBox = (UIComboBox)colControls["InputAmountDropDownList"];

            // The title layer is only ever made visible here; in post-PCR mode it keeps whatever
            // visibility the layout gave it.
            if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
            {
                m_prePCRCycleConfigurationTitle.UIVisible = true;
            }

            // Loading runs on a separate thread so this call returns at once; every control change
            // in Initialize is therefore marshalled back with Invoke.
            Thread UpdateUIThread = new Thread(Initialize);
            UpdateUIThread.Start();
        }

        private void Initialize()
        {
            try
            {
                // The configuration is read again on each call, so the lists reflect the model's
                // current thermal configuration.
                m_thermalConfiguration = CoreIntergration.Instance.RunDataModel.ThermalConfiguration;
                
                if (m_thermalConfiguration != null)
                {
                    // The pre and post branches follow the same steps and differ only in the
                    // collection and item types they read, so an edit to one should be repeated in
                    // the other.
                    if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
                    {
                        if (m_thermalConfiguration.PreAmplificationCollection != null
                            && m_thermalConfiguration.PreAmplificationCollection.Count > 0)
                        {
                            // The sample-type combo box serves as the Invoke target, so the whole
                            // block runs on that control's UI thread.
                            m_sampleTypeComboBox.Invoke(new Action(delegate
                            {
                                // Layout is suspended on both lists while items are rebuilt and
                                // selections set, and is released only after both are filled, each
                                // followed by a Refresh.
                                m_sampleTypeComboBox.UISuspendLayout = true;
                                m_inputAmoutComboBox.UISuspendLayout = true;

                                m_sampleTypeComboBox.Items.Clear();

                                // Items are added in collection order, so a combo box index equals
                                // an index into PreAmplificationCollection; the lookups by
                                // SelectedIndex below and in the sample-type handler depend on
                                // that.
                                foreach (PreAmplification preAmplication in m_thermalConfiguration.PreAmplificationCollection)
                                {
                                    m_sampleTypeComboBox.Items.Add(new UIScrollListBoxItem(null, preAmplication.SampleType));
                                }

                                // An empty SampleType in the model means nothing has been chosen
                                // yet, so the sample list stays unselected and the input-amount
                                // list is not rebuilt.
                                if (string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.SampleType))
                                {
                                    m_sampleTypeComboBox.SelectedIndex = -1;
                                }
                                else
                                {
                                    // Restores the stored choice by an exact, case-sensitive text
                                    // match against the displayed sample type.
                                    UIScrollListBoxItem tempItem = m_sampleTypeComboBox.Items.Find(delegate(UIScrollListBoxItem p)
                                    {
                                        return p.MainText.Equals(CoreIntergration.Instance.RunDataModel.SampleType);
                                    });

                                    m_sampleTypeComboBox.SelectedItem = tempItem;

                                    m_inputAmoutComboBox.Items.Clear();

                                    // The amounts offered are those of the entry at the restored
                                    // item's index, read from the same collection the sample-type
                                    // items came from.
                                    foreach (Sample sample in m_thermalConfiguration.PreAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection)
                                    {
                                        m_inputAmoutComboBox.Items.Add(new UIScrollListBoxItem(null, sample.InputAmount.ToString()));
                                    }

                                    // An InputAmount of 0 is the model's value for no amount
                                    // chosen, the same value the sample-type handler resets it to.
                                    if (CoreIntergration.Instance.RunDataModel.InputAmount == 0)
                                    {
                                        m_inputAmoutComboBox.SelectedIndex = -1;
                                    }
                                    else
                                    {
                                        // Matches by the amount's ToString text, the same text
                                        // used when the items were added; for example, a stored 50
                                        // finds the item showing "50".
                                        tempItem = m_inputAmoutComboBox.Items.Find(delegate(UIScrollListBoxItem p)
                                        {
                                            return p.MainText.Equals(CoreIntergration.Instance.RunDataModel.InputAmount.ToString());
                                        });

                                        m_inputAmoutComboBox.SelectedItem = tempItem;
                                    }
                                }


                                m_sampleTypeComboBox.UISuspendLayout = false;
                                m_sampleTypeComboBox.Refresh();
                                m_inputAmoutComboBox.UISuspendLayout = false;
                                m_inputAmoutComboBox.Refresh();
                            }));

                        }
                        else
                        {
                            // ShowErrorMessage marshals itself to the UI thread, so it can be
                            // called from this worker thread; the error log gets code "8000" with
                            // the missing part.
                            ShowErrorMessage(ERROR_IN_PROTOCOL);
                            ErrorLogger.Instance.AddError(
                                "8000",
                                "PreCapturePCRCycleConfiguration:Initialize",
                                "Pre Amplification Collection are missing in Thermal Configuration file");
                        }
                    }
                    else
                    {
                        // Post mode reads PostAmplificationCollection and PostSample entries; list
                        // building and selection restore follow the pre branch step for step.
                        if (m_thermalConfiguration.PostAmplificationCollection != null
                            && m_thermalConfiguration.PostAmplificationCollection.Count > 0)
                        {
                            m_sampleTypeComboBox.Invoke(new Action(delegate
                            {
                                m_sampleTypeComboBox.UISuspendLayout = true;
                                m_inputAmoutComboBox.UISuspendLayout = true;

                                m_sampleTypeComboBox.Items.Clear();

                                foreach (PostAmplification postAmplification in m_thermalConfiguration.PostAmplificationCollection)
                                {
                                    m_sampleTypeComboBox.Items.Add(new UIScrollListBoxItem(null, postAmplification.SampleType));
                                }

                                if (string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.SampleType))
                                {
                                    m_sampleTypeComboBox.SelectedIndex = -1;
                                }
                                else
                                {
                                    UIScrollListBoxItem tempItem = m_sampleTypeComboBox.Items.Find(delegate(UIScrollListBoxItem p)
                                    {
                                        return p.MainText.Equals(CoreIntergration.Instance.RunDataModel.SampleType);
                                    });

                                    m_sampleTypeComboBox.SelectedItem = tempItem;

                                    m_inputAmoutComboBox.Items.Clear();

                                    // Index alignment between the combo box and
                                    // PostAmplificationCollection holds here too, because the
                                    // items were added in collection order just above.
                                    foreach (PostSample sample in m_thermalConfiguration.PostAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection)
                                    {
                                        m_inputAmoutComboBox.Items.Add(new UIScrollListBoxItem(null, sample.InputAmount.ToString()));
                                    }

                                    if (CoreIntergration.Instance.RunDataModel.InputAmount == 0)
                                    {
                                        m_inputAmoutComboBox.SelectedIndex = -1;
                                    }
                                    else
                                    {
                                        tempItem = m_inputAmoutComboBox.Items.Find(delegate(UIScrollListBoxItem p)
                                        {
                                            return p.MainText.Equals(CoreIntergration.Instance.RunDataModel.InputAmount.ToString());
                                        });

                                        m_inputAmoutComboBox.SelectedItem = tempItem;
                                    }
                                }


                                m_sampleTypeComboBox.UISuspendLayout = false;
                                m_sampleTypeComboBox.Refresh();
                                m_inputAmoutComboBox.UISuspendLayout = false;
                                m_inputAmoutComboBox.Refresh();
                            }));
                        }
                        else
                        {
                            ShowErrorMessage(ERROR_IN_PROTOCOL);
                            ErrorLogger.Instance.AddError(
                                "8000",
                                "PreCapturePCRCycleConfiguration:Initialize",
                                "Post Amplification Collection are missing in Thermal Configuration file");
                        }
                    }
                }
                else
                {
                    // A null configuration from the model is reported the same way as an empty
                    // collection.
                    ShowErrorMessage(ERROR_IN_PROTOCOL);
                    ErrorLogger.Instance.AddError(
                                "8000", 
                                "PreCapturePCRCycleConfiguration:Initialize",
                                "Thermal Configuration file is missing in m_thermalConfiguration");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the load ends here and is passed on only as message text.
                HandleException.Process(string.Format("PreCapturePCRCycleConfiguration.Initialize: {0}", ex.Message));
            }
            finally
            {
                // Runs after success, reported errors and exceptions alike, so the page is
                // unlocked and the progress dialog is closed whatever the load outcome.
                ComponentLock = false;
                StaticControl.Instance.CloseProgressDialog();
            }
        }

        /// <summary>
        /// Shows the protocol error on the UI thread, using the SampleTypeLabel control as the
        /// Invoke target: it closes the progress dialog, shows a modal OK-only box, then calls
        /// HandleErrorLoadingProtocol.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            ((UILabel)colControls["SampleTypeLabel"]).Invoke(new Action(delegate
            {
                StaticControl.Instance.CloseProgressDialog();
                ShowMessageBox(message, MessageBoxCaption.Error, MessageBoxIcon.Warning, ButtonType.OKOnly);
                StaticControl.Instance.HandleErrorLoadingProtocol();
            }));
        }

        private void SetPreCapturePCRCycle()
        {
            // Receives the first entry whose SampleType equals the selected text.
            PreAmplification selectedPreAmplification = null;

            foreach (PreAmplification preAmplication in m_thermalConfiguration.PreAmplificationCollection)
            {
                //get selected Pre Amplification item
                if (preAmplication.SampleType == m_sampleTypeComboBox.SelectedItem.MainText)
                {
                    selectedPreAmplification = preAmplication;
                    break;
                }
            }

            // The selected text is parsed back to an int; for example, "50" becomes 50, and a
            // non-numeric text makes Convert.ToInt32 throw into the calling handler's catch.
            int inputAmount = Convert.ToInt32(m_inputAmoutComboBox.SelectedItem.MainText);

            // Only a sample with exactly that InputAmount updates the model; when none matches,
            // the model keeps its previous InputAmount and cycle number.
            foreach (Sample sample in selectedPreAmplification.SampleCollection)
            {
                if (sample.InputAmount == inputAmount)
                {
                    // populate Pre PCR Cycle
                    CoreIntergration.Instance.RunDataModel.InputAmount = inputAmount;
                    // For example, the entry with InputAmount 50 and Cycles 10 stores 50 as the
                    // amount and 10 as the pre-PCR cycle number.
                    CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber = sample.Cycles;
                    break;
                }
            }
        }

        private void SetPostPCRCycleOffset()
        {
            // Counterpart of SetPreCapturePCRCycle for post mode: it finds the entry by sample
            // type and the sample by input amount in the same way, but stores a cycle offset.
            PostAmplification selectedPostAmplification = null;

            foreach (PostAmplification postAmplification in m_thermalConfiguration.PostAmplificationCollection)
            {
                //get selected Post Amplification item
                if (postAmplification.SampleType == m_sampleTypeComboBox.SelectedItem.MainText)
                {
                    selectedPostAmplification = postAmplification;
                    break;
                }
            }

            int inputAmount = Convert.ToInt32(m_inputAmoutComboBox.SelectedItem.MainText);

            foreach (PostSample sample in selectedPostAmplification.SampleCollection)
            {
                if (sample.InputAmount == inputAmount)
                {
                    // populate PCR Cycle Offset
                    CoreIntergration.Instance.RunDataModel.InputAmount = inputAmount;
                    // The matched sample's CycleOffset becomes the model's PCRCycleOffset.
                    CoreIntergration.Instance.RunDataModel.PCRCycleOffset = sample.CycleOffset;

                    if (CoreIntergration.Instance.RunDataModel.LabwareInfos != null)  // if perpcroperation is false and labwareinfo is not null, which mean pcr cycle offset can be changed
                        CoreIntergration.Instance.RunDataModel.UpdatePCRCycle();

                    // UpdatePCRCycle is called only after the offset is stored, so it runs with
                    // the new value.
                    break;
                }
            }
        }

        [EventSubscription("PreCapturePCRCycleConfiguration.btnPrevious.Click", typeof(UserInterface))]
        public void PreviousStep_OnClick(object sender, EventArgs e)
        {
            try
            {
                // A sample type with an input amount of 0 still counts as incomplete; the flag
                // sent with the step change is true only when both are set.
                if (string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.SampleType) ||
                    CoreIntergration.Instance.RunDataModel.InputAmount == 0)
                {
                    // Both branches return to EnterRunInfo and differ only in the flag, which
                    // carries whether both values were set.
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, false));
                }
                else
                {
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterRunInfo, true));
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("PreCapturePCRCycleConfiguration.btnPrevious.Click: {0}", ex.Message));
            }
        }

        [EventSubscription("PreCapturePCRCycleConfiguration.btnNext.Click", typeof(UserInterface))]
        public void NextButton_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Same completeness test as the Previous handler, but here a failed test blocks
                // navigation with a warning instead of being passed along.
                if (string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.SampleType) ||
                    CoreIntergration.Instance.RunDataModel.InputAmount == 0)
                {
                    ShowMessageBox("No Sample Type or Input Amount(ng) option is selected. Select an option to proceed.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.OKOnly);

                    return;
                }

                // Reached only with a sample type and a non-zero input amount in the model, so
                // this step change is always sent with true.
                RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.DeckSetup, true));
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("PreCapturePCRCycleConfiguration.NextButton.Click: {0}", ex.Message));
            }
        }

        [EventSubscription("PreCapturePCRCycleConfiguration.SampleTypeDropDownList.SelectedIndexChanged", typeof(UserInterface))]
        public void SampleTypeDropDownList_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Only a selection with non-empty text is processed; an empty text leaves the
                // lists and the model untouched.
                if (!string.IsNullOrEmpty(m_sampleTypeComboBox.SelectedItem.MainText))
                {
                    // Selecting the sample type already stored returns before anything is cleared,
                    // so the chosen input amount and cycle values survive a re-selection.
                    if (CoreIntergration.Instance.RunDataModel.SampleType == m_sampleTypeComboBox.SelectedItem.MainText)
                        return;

                    // The input-amount list is rebuilt from the entry at the new SelectedIndex,
                    // which relies on the combo box and the collection sharing one order.
                    m_inputAmoutComboBox.UISuspendLayout = true;
                    m_inputAmoutComboBox.Items.Clear();

                    //get available InputAmount associated with selected SampleType
                    if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
                    {
                        if (m_thermalConfiguration.PreAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection != null
                            && m_thermalConfiguration.PreAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection.Count > 0)
                        {
                            foreach (Sample sample in m_thermalConfiguration.PreAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection)
                            {
                                m_inputAmoutComboBox.Items.Add(new UIScrollListBoxItem(null, sample.InputAmount.ToString()));
                            }
                        }
                        else
                        {
                            // An entry without samples shows the protocol error and unlocks the
                            // page, but execution continues, so the sample type is still stored
                            // and the amount list stays empty.
                            ShowErrorMessage(ERROR_IN_PROTOCOL);
                            ComponentLock = false;
                        }
                    }
                    else
                    {
                        if (m_thermalConfiguration.PostAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection != null
                            && m_thermalConfiguration.PostAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection.Count > 0)
                        {
                            foreach (PostSample sample in m_thermalConfiguration.PostAmplificationCollection[m_sampleTypeComboBox.SelectedIndex].SampleCollection)
                            {
                                m_inputAmoutComboBox.Items.Add(new UIScrollListBoxItem(null, sample.InputAmount.ToString()));
                            }
                        }
                        else
                        {
                            ShowErrorMessage(ERROR_IN_PROTOCOL);
                            ComponentLock = false;
                        }
                    }
                    

                    // The new list starts with nothing selected, so an amount must be chosen again
                    // for the new sample type.
                    m_inputAmoutComboBox.SelectedIndex = -1;
                    m_inputAmoutComboBox.UISuspendLayout = false;

                    // The model is reset together with the lists: the new sample type is stored,
                    // and InputAmount, PrePCRCycleNumber and PCRCycleOffset return to 0 until an
                    // amount is picked.
                    CoreIntergration.Instance.RunDataModel.SampleType = m_sampleTypeComboBox.SelectedItem.MainText;
                    CoreIntergration.Instance.RunDataModel.InputAmount = 0;
                    CoreIntergration.Instance.RunDataModel.PrePCRCycleNumber = 0;
                    CoreIntergration.Instance.RunDataModel.PCRCycleOffset = 0;
                    // Sent with false because the step stays incomplete until an input amount is
                    // chosen.
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.PrePCRCycleConfiguration, false));
                }
            }
            catch (Exception exp)
            {
                HandleException.Process(string.Format("Error on PreCapturePCRCycleConfiguration.SampleTypeDropDownList.StateChanged: {0}", exp.Message));
            }
        }

        [EventSubscription("PreCapturePCRCycleConfiguration.InputAmountDropDownList.SelectedIndexChanged", typeof(UserInterface))]
        public void InputAmountDropDownList_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The selected text is parsed as an int; an amount of 0 is ignored because 0 marks
                // no amount chosen in the model.
                if (Convert.ToInt32(m_inputAmoutComboBox.SelectedItem.MainText) != 0)
                {
                    // Re-selecting the amount already stored returns early, so the cycle lookup
                    // and the step-changed event run only on a real change.
                    if (CoreIntergration.Instance.RunDataModel.InputAmount == Convert.ToInt32(m_inputAmoutComboBox.SelectedItem.MainText))
                        return;

                    //when user choose Input Amout(ng), store both Sample Type and Input Amout(ng) to associate with Pre PCR Cycle
                    if (CoreIntergration.Instance.RunDataModel.GetPrePCROperation)
                    {
                        // The mode decides what the pair maps to: a pre-PCR cycle number here, a
                        // post-PCR cycle offset in the else branch.
                        SetPreCapturePCRCycle();
                    }
                    else
                    {
                        SetPostPCRCycleOffset();
                    }

                    // Sent with true in both modes once an amount has been applied.
                    RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.PrePCRCycleConfiguration, true));
                }
            }
            catch (Exception exp)
            {
                HandleException.Process(string.Format("Error on PreCapturePCRCycleConfiguration.InputAmountDropDownList.StateChanged: {0}", exp.Message));
            }
        }
    }
}
