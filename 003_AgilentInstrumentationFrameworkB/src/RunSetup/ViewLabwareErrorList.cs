/*
 * Lists every labware entry of the current run that failed verification, each as a row with its
 * error text as a child row beneath it. The screen also lets the user rescan, go back, or change
 * whether expiration date errors are bypassed. OnDataFromPreviousForm binds the named controls and
 * registers the navigation publication if it is not yet registered. It then rebuilds the error
 * list from the run data model and refreshes the table on the control's thread. The button
 * handlers and OnRecall_FromHistory navigate by raising RunSetupCurrentStepChanged with a target
 * step. OnDispose removes that publication and releases the list.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;

using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Model;

using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;

using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
#endregion Using Directives


namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    internal class ViewLabwareErrorList : AppBase
    {
        #region Private Member Variables

        private List<ItemEntry> resultList = new List<ItemEntry>();
        /// <summary>
        /// Stays null until OnDataFromPreviousForm binds it to the "checkBoxByPassExpiration"
        /// control, which the state-changed handler reads.
        /// </summary>
        private UICheckBox m_byPassExpirationDateCheckBox = null;
        /// <summary>
        /// Holds only the labware that did not pass; it is replaced on every entry to the screen
        /// and set to null by CleanUp.
        /// </summary>
        private List<LabwareInfo> m_errorList;
        private UIScrollTable m_errorTable;

        #endregion

        #region Events

        /// <summary>
        /// The topic string here must match the one passed to AddPublication and RemovePublication,
        /// or registration and removal would address a different publication.
        /// </summary>
        [EventPublication("RunSetupNavigation.CurrentStepChanged", HandlerRestriction.Master)]
        public event EventHandler RunSetupCurrentStepChanged;

        #endregion End Of Events

        #region Public Methods
        /// <summary>
        /// Rescan is hidden only while the instrument status is Error, and this is set before the
        /// base load runs.
        /// </summary>
        public override void OnLoad()
        {
            // Hide Rescan button in error state
            if (StaticControl.Instance.InstrumentStatus == InstrumentStatus.Error)
                colControls["btnRescan"].UIVisible = false;

            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm();
            m_errorTable = (UIScrollTable) colControls["ErrorListTable"];
            m_byPassExpirationDateCheckBox = (UICheckBox)colControls["checkBoxByPassExpiration"];

            // The checkbox is shown and loaded from the run model only when the device is not IVD
            // and the user has the change-bypass permission. If either check fails, its checked
            // state and visibility are left untouched.
            if (CoreIntergration.Instance.InstrumentDeviceVersion != CoreIntergration.DeviceVersion.IVD && UserManagement.Instance.GetPermission(UserPermission.ChangeReagentExpirationErrorBypassSetting))
            {
                m_byPassExpirationDateCheckBox.UIChecked = CoreIntergration.Instance.RunDataModel.IsByPassExpirationDate;
                m_byPassExpirationDateCheckBox.UIVisible = true;
            }


            // Registration happens only while the event has no handlers, so returning to this
            // screen does not add the publication a second time.
            if (null == RunSetupCurrentStepChanged)
            {
                CEventBroker.getInstance().AddPublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged, HandlerRestriction.Master);
            }

            // A fresh list is built and the table emptied on every entry so errors from an earlier
            // pass are not shown twice.
            m_errorList = new List<LabwareInfo>();
            m_errorTable.ClearList();
            InitializeErrorList();
            // Invoke runs the refresh on the thread that owns the table control.
            colControls["ErrorListTable"].Invoke(new Action(() =>
            {
                m_errorTable.Refresh();

            }));
        }

        public override void OnRecall_FromHistory(params object[] args)
        {
            // Navigating back to this screen from history re-announces ViewLabwareErrorList as the
            // current step, with the flag set to true.
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.ViewLabwareErrorList, true));
        }

        public override void OnDispose()
        {
            base.OnDispose();
            // CleanUp runs after the base disposal and also unregisters the publication added in
            // OnDataFromPreviousForm.
            CleanUp();
        }

        #endregion End of Public Methods

        #region Private Methods


        /// <summary>
        /// Handle the rescan button click event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        [EventSubscription("ViewLabwareErrorList.btnRescan.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void Rescan_OnClick(object sender, EventArgs e)
        {
            // The run data is reset before navigating, and the step change is raised with false.
            // The Previous button targets the same step but passes true and does not reset.
            CoreIntergration.Instance.RunDataModel.ResetForRescan();

            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware_Running, false));
        }

        /// <summary>
        /// To Handel Previous Button Click
        /// </summary>
        /// <param name="sender"> Instance of the sender </param>
        /// <param name="e"> This contains the clicked button </param>
        [EventSubscription("ViewLabwareErrorList.btnPrevious.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void PreviousStep_OnClick(object sender, EventArgs e)
        {
            RunSetupCurrentStepChanged(this, new SetupNavigationCurrentStepChangedEvent(RunSetupStep.VerifyLabware_Running, true));
        }

        [EventSubscription(
            "ViewLabwareErrorList.checkBoxByPassExpiration.StateChanged",
            typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void CheckBoxByPassExpiration_StateChanged(object sender, EventArgs e)
        {
            try
            {
                CoreIntergration.Instance.RunDataModel.IsByPassExpirationDate = m_byPassExpirationDateCheckBox.UIChecked;
                // The old value is derived by negating the new one; for example, checking the box
                // logs "Old Value: False, New Value: True".
                string strMessage = string.Format("View Error List: {0}: Old Value: {1}, New Value: {2}",
                    m_byPassExpirationDateCheckBox.MainText, !m_byPassExpirationDateCheckBox.UIChecked,
                    m_byPassExpirationDateCheckBox.UIChecked);
                // log result to audittrail 
                CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(strMessage);
                DebugLogger.Instance.AddDebug("ViewLabwareErrorList", "CheckBoxByPassExpiration_StateChanged", strMessage);
            }
            catch (Exception ex)
            {
                // A failure while saving or logging is reported through HandleException instead of
                // propagating out of the UI event.
                HandleException.Process("Error on ViewLabwareErrorList.CheckBoxByPassExpiration.StateChanged: " + ex.Message);
            }
        }

        private void CleanUp()
        {
            if (RunSetupCurrentStepChanged != null)
            {
                CEventBroker.getInstance().RemovePublication("RunSetupNavigation.CurrentStepChanged", this, ref RunSetupCurrentStepChanged);
                // Setting the event to null makes a repeated CleanUp skip the removal.
                RunSetupCurrentStepChanged = null;
            }

            if (null != m_errorList)
            {
                m_errorList.Clear();
                m_errorList = null;
            }
        }

        private void InitializeErrorList()
        {
            foreach (LabwareInfo inputData in CoreIntergration.Instance.RunDataModel.LabwareInfos)
            {
                // Labware whose IsPassed is true is left out, so the table shows failures only.
                if (inputData.IsPassed)
                    continue;
                else
                    m_errorList.Add(inputData);            
            }

            // With no failures, the table stays empty because it was already cleared before this
            // call.
            if (m_errorList.Count < 1)
                return;

            foreach (LabwareInfo errorLabwareInfo in m_errorList)
            {
                // Each failed labware becomes a parent row named after it, holding exactly one
                // child row with its Error text. Two failed labware therefore give two parent rows
                // with one child each.
                List<ItemEntry> tblEntries = new List<ItemEntry>();

                ItemEntry errordetailitem = new ItemEntry();
                errordetailitem.ItemName = errorLabwareInfo.Error;
                tblEntries.Add(errordetailitem);

                ItemEntry tblEntry = new ItemEntry()
                {
                    ItemName = errorLabwareInfo.Name,
                    ItemChild = tblEntries
                };

                m_errorTable.AddItem(tblEntry, 0);
            }
        }

        /// <summary>
        /// Checks whether any labware of the run is a bait probe
        /// </summary>
        /// <returns> True if a bait probe labware is found, otherwise false</returns>
        private bool GetBaitLabware()
        {
            foreach (LabwareInfo Lab in CoreIntergration.Instance.RunDataModel.LabwareInfos)
            {
                // The loop stops at the first bait probe found, and an empty labware collection
                // returns false.
                if (!Lab.IsBaitProbe())
                    continue;
                return true;
            }
            return false;
        }


        #endregion End of Private Methods
    }
}
