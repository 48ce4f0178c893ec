using System;
using System.Collections.Generic;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.UI.UILayer;
using Agilent.Instrumentation.Framework.UI.UISoftKeyboard;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.UIControlBase;


namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// EnterSampleInfo class
    /// </summary>
    internal class EnterSampleInfo : AppBase
    {
        #region Variables
        [EventPublication("RunSetupNavigation.CurrentStepChanged")]
        public event EventHandler RunSetupCurrentStepChanged;
        private UITextBox m_textBox = null;
        private UIScrollListBox m_sampleListBox = null;
        private UILayer m_sampleIdImage = null;
        private int m_selectedIndex = -1;
        private int m_sampleSize;
        #endregion

        #region Public UI Event Handlers
        /// <summary>
        /// Event Handler for the OnLoad event.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();
        }

        /// <summary>
        /// Event Handler for the OnDataFromPreviousForm event.
        /// grab the reference of the UI controls
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // The progress dialog opened by the previous step is closed first, so it does not stay
            // up while the list is built.
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm();

            m_textBox = (UITextBox)(colControls["txtBoxSampleID"]);
            m_sampleIdImage = (UILayer)(colControls["sampleIDImage"]);
            m_sampleListBox = (UIScrollListBox)(colControls["samplesScrollListBox"]);

            // Must be read before InitializeSampleList, because GetSampleId leaves every slot at
            // or beyond this size empty.
            m_sampleSize = CoreIntergration.Instance.RunDataModel.SampleSize;

            InitializeSampleList();

            // Only 8 selects the eight-sample image; any other size shows the four-sample image.
            if(m_sampleSize == 8)
                m_sampleIdImage.ImagePath = string.Format("{0}{1}/{2}", PathCollection.CurrentAppPath, PathCollection.ImagePath,
                    "SampleID_8_BlueBackground.png");
            else
                m_sampleIdImage.ImagePath = string.Format("{0}{1}/{2}", PathCollection.CurrentAppPath, PathCollection.ImagePath,
                    "SampleID_4_BlueBackground.png");

            //This is required for inter-App publication
            if (RunSetupCurrentStepChanged == null)
                CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
        }

        /// <summary>
        /// Event Handler for the OnDispose event.
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
            CleanUp();
        }

        /// <summary>
        /// Method handles recall from history
        /// </summary>
        /// <param name="args">Parameters to be passed from history</param>
        public override void OnRecall_FromHistory(params object[] args)
        {
            base.OnRecall_FromHistory(args);

            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.EnterSampleInfo, true));
        }

        #region PreviousStep_OnClick
        /// <summary>
        /// Event Handler for the previousStep button Onclick event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterSampleInfo.btnPrevious.Click", typeof(UserInterface))]
        public void PreviousStep_OnClick(object sender, EventArgs e)
        {
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware_Running, true));
        }
        #endregion

        #region NextStep_OnClick
        /// <summary>
        /// Event Handler for the Next button Onclick event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterSampleInfo.btnNext.Click", typeof(UserInterface))]
        public void NextStep_OnClick(object sender, EventArgs e)
        {
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.ConfirmSetup, false));
        }
        #endregion

        #region ImportSampleInfo_OnClick
        /// <summary>
        /// Event Handler for the Import Sample info button Onclick event.
        /// display the import sample info controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterSampleInfo.btnImportSampleID.Click", typeof(UserInterface))]
        public void ImportSampleInfo_OnClick(object sender, EventArgs e)
        {
            // Sample IDs are entered and imported on this screen, so dialog failures are reported
            // to the user rather than thrown.
            object results = "";

            try
            {
                DialogResult _retVal = LoadDialog("ImportSampleInfo", ref results, m_sampleSize);
                // On Cancel the list and model stay unchanged. Otherwise results holds the dialog
                // instance, which is disposed here once its IDs are read.
                if (_retVal == DialogResult.Cancel) return;
                ImportSampleInfo importSampleInfo = (ImportSampleInfo)results;
                UpdateImportSampleID(importSampleInfo.SampleIDList, importSampleInfo.GetImportOption);
                importSampleInfo.OnDispose();
                importSampleInfo = null;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error loading Sample Info dialog: " + ex.Message);
            }
        }
        #endregion

        #region ChangeBtn_OnClick
        /// <summary>
        /// Event Handler for the Change button Onclick event.
        /// save the sample id
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterSampleInfo.btnChange.Click", typeof(UserInterface))]
        public void ChangeBtn_OnClick(object sender, EventArgs e)
        {
            UpdateSampleID();
        }
        #endregion

        #region SampleList_SelectedIndexChanged
        /// <summary>
        /// Event Handler for the Sample List box selection change event.
        /// Display the selected item name in text box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("EnterSampleInfo.samplesScrollListBox.SelectedIndexChanged", typeof(UserInterface))]
        public void SampleList_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_sampleListBox.UISuspendLayout = true;
            m_selectedIndex = m_sampleListBox.SelectedIndex;
            m_sampleListBox.UISuspendLayout = false;
            m_sampleListBox.Refresh();
            
            // An empty item is an unused slot beyond the sample size, so the text box is disabled
            // to stop an ID being typed into it.
            string sampleName = m_sampleListBox.Items[m_selectedIndex].MainText;
            m_textBox.Enabled = string.IsNullOrEmpty(sampleName) ? false : true;
            m_textBox.Text = sampleName;
        }
        #endregion

        #region Keyboard_KeyPressed
        /// <summary>
        /// Event Handler for the KeyPressed event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("DefaultKeyboard.PanelKeyboard.KeyPressed", typeof(UserInterface))]
        public void Keyboard_KeyPressed(object sender, EventArgs e)
        {
            KeyBoardEventArgs keyBoardEventArgs = (KeyBoardEventArgs)e;
            // Only the keyboard's NEXT key commits the edit; all other keys just edit the text
            // box.
            if (keyBoardEventArgs.KeyboardKeyPress != "{NEXT}") return;

            UpdateSampleID();
        }
        #endregion
        #endregion

        #region UI Methods
        /// <summary>
        /// Method to update the sample id and compare the new sample id with existing.
        /// </summary>
        private void UpdateSampleID()
        {
            string newText = m_textBox.Text;
            
            //if user text is empty, show error dialog and reset it back to the original text
            if (string.IsNullOrEmpty(newText))
            {
                ShowMessageBox("Empty Sample ID is not allowed.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
                // A rejected edit puts back the selected slot's stored ID so the box never shows a
                // value that the list does not hold.
                m_textBox.Text = m_sampleListBox.Items[m_selectedIndex].MainText;
                return;
            }

            //perform loop to check duplicated sample ID
            for (int index = 0; index < m_sampleListBox.Items.Count; index++)
            {
                // The slot being edited is skipped, so keeping an ID equal to its own current
                // value does not count as a duplicate.
                if (index == m_selectedIndex) continue;

                if (m_sampleListBox.Items[index].MainText == newText)
                {
                    ShowMessageBox("Duplicate Sample ID is not allowed.", MessageBoxCaption.Warning, MessageBoxIcon.Warning, Agilent.Instrumentation.Framework.Core.Forms.ButtonType.OK);
                    m_textBox.Text = m_sampleListBox.Items[m_selectedIndex].MainText;
                    return;
                }
            }
            
            //if new text is the same as the original text
            if (newText == m_sampleListBox.Items[m_selectedIndex].MainText) { return; }
            
            //update the list box
            m_sampleListBox.UISuspendLayout = true;
            m_sampleListBox.Items[m_selectedIndex].MainText = newText;
            m_sampleListBox.UISuspendLayout = false;
            m_sampleListBox.Refresh();

            // Changed only after the empty and duplicate checks and the no-change test, so the
            // audit trail records real changes only.
            UpdateDataModel(m_selectedIndex, newText, "Enter Sample Info");
        }

        /// <summary>
        /// Method to initialize the list box items.
        /// </summary>
        private void InitializeSampleList()
        {
            m_sampleListBox.UISuspendLayout = true;

            string sampleId = string.Empty;
            UIScrollListBoxItem uiScrollListBoxItem = null;

            // Always builds 8 rows; slots at or above the sample size get empty IDs and stay blank
            // in the list.
            for (int index = 0; index < 8; index++)
            {
                sampleId = GetSampleId(index);
                uiScrollListBoxItem = new UIScrollListBoxItem(null, sampleId, null, null, null);
                uiScrollListBoxItem.Tag = "Sample";

                m_sampleListBox.AddItem(uiScrollListBoxItem);
                // An empty audit text makes this a silent sync of the model during setup, with no
                // audit-trail entry.
                UpdateDataModel(index, sampleId, string.Empty);
            }

            //Select the first one
            m_sampleListBox.SelectedIndex = 0;
            m_sampleListBox.UISuspendLayout = false;

            m_sampleListBox.Refresh();
        }

        /// <summary>
        /// Method to return the sample id if it exists, else it will return the user name with the date.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetSampleId(int index)
        {
            string usernameMax3Char = CoreIntergration.Instance.User;
            if (usernameMax3Char.Length > 3)
                usernameMax3Char = usernameMax3Char.Substring(0, 3);

            // The prefix is up to three user characters, the date as yyMMdd, and the run number.
            // For example, user "alice" on run 5 gives "ali" + date + "5".
            string prefix = string.Format("{0}{1}{2}", usernameMax3Char, DateTime.Now.ToString("yyMMdd"), CoreIntergration.Instance.RunNumber);
            string sampleId;

            if (index >= m_sampleSize) return string.Empty;
            
            // A missing or empty slot gets a generated ID and is appended to Samples. This assumes
            // the count equals index at that point; otherwise the new ID lands in a later position
            // than the slot.
            if (CoreIntergration.Instance.RunDataModel.Samples.Count <= index || string.IsNullOrEmpty(CoreIntergration.Instance.RunDataModel.Samples[index]))
            {
                sampleId = CheckForDuplicateID(prefix, index);
                CoreIntergration.Instance.RunDataModel.Samples.Add(sampleId);

                return sampleId;
            }

            // An existing non-empty ID is kept, so re-entering the step does not regenerate IDs.
            return CoreIntergration.Instance.RunDataModel.Samples[index];
        }

        /// <summary>
        /// Logic to check for duplicate id based on the list box items.
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private string CheckForDuplicateID(string sample, int index)
        {
            string newSampleName = string.Empty;

            do
            {
                // The suffix starts at index + 1 and increases until no sample has the name. For
                // example, slot 0 with prefix "P" tries "P1", then "P2" if "P1" exists.
                index += 1;
                newSampleName = sample + index;

            } while (CoreIntergration.Instance.RunDataModel.Samples.Contains(newSampleName));

            return newSampleName;
        }

        /// <summary>
        /// Method to update the sample id while using import tools.
        /// </summary>
        /// <param name="importSampleList"></param>
        /// <param name="importOption"></param>
        private void UpdateImportSampleID(List<string> importSampleList, string importOption)
        {
            m_sampleListBox.UISuspendLayout = true;
            string message = string.Format("Import Sample ID from {0}", importOption);
            for (int i = 0; i < CoreIntergration.Instance.RunDataModel.SampleSize; i++)
            {
                // Imports stop at whichever is shorter, the sample size or the imported list;
                // remaining slots keep their current IDs.
                if (i >= importSampleList.Count) break;
 
                m_sampleListBox.Items[i].MainText = importSampleList[i];
                UpdateDataModel(i, importSampleList[i], message);
            }
            
            m_sampleListBox.UISuspendLayout = false;
            m_sampleListBox.Refresh();

            //To make sure the sample ID with Selected Index equals to new value
            m_textBox.MainText = m_sampleListBox.Items[m_selectedIndex].MainText;
        }

        /// <summary>
        /// Method to update the data model with the newly selected ID.
        /// </summary>
        /// <param name="selectedIndex"></param>
        /// <param name="newSampleId"></param>
        /// <param name="audilTrailLog"></param>
        private void UpdateDataModel(int selectedIndex, string newSampleId, string audilTrailLog)
        {
            // A slot one past the end is appended first so the indexed read and write below stay
            // in range. Any larger index is not handled here.
            if (selectedIndex == CoreIntergration.Instance.RunDataModel.Samples.Count)
            {
                CoreIntergration.Instance.RunDataModel.Samples.Add(newSampleId);
            }

            if (!string.IsNullOrEmpty(audilTrailLog))
            {
                // The old value is read before the write below, so the audit entry keeps the
                // before-and-after pair. Slot numbers in the message are 1-based.
                string logMsg = string.Format("{0}: Sample ID {1}: Old Value: {2}, New Value: {3}", 
                    audilTrailLog, selectedIndex + 1, CoreIntergration.Instance.RunDataModel.Samples[selectedIndex], newSampleId);

                CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(logMsg);
            }

            CoreIntergration.Instance.RunDataModel.Samples[selectedIndex] = newSampleId;
        }

        /// <summary>
        /// CleanUp
        /// </summary>
        private void CleanUp()
        {
            if (RunSetupCurrentStepChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
            }
        }
        #endregion
    }
}
