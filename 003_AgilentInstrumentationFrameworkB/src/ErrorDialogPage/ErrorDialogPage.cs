/*
 * Shows the application's logged errors in a scroll table and, when a debug flag allows, lets the
 * user fetch the full system CAN log. AppBase overrides and event-broker subscriptions keyed by
 * control names drive the page. OnLoad looks up the table and button, and OnDataFromPreviousForm
 * fills the table and closes the progress dialog. The two click handlers either close the dialog
 * or start the log fetch on a separate thread, whose finally block closes the progress dialog and
 * clears ComponentLock.
 */
using System;
using Agilent.Instrumentation.Framework.Core.App;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Bar;

namespace Agilent.Instrumentation.Framework.Bluejay.ErrorDialogPage
{
    /// <summary>
    /// BLUEJAY Error Dialog Page
    /// </summary>

    class ErrorDialogPage : AppBase
    {
        /// <summary>
        /// On Recall From History Overriden Method
        /// </summary>
        /// <param name="args"></param>
        public override void OnRecall_FromHistory(params object[] args)
        {
            base.OnRecall_FromHistory(args);
        }

        /// <summary>
        /// Both fields stay null until OnLoad fetches them from colControls, so InitErrorList needs
        /// OnLoad to have run first.
        /// </summary>
        UIScrollTable errorTable = null;
        UIButton m_btnRetrieveSysCanLog = null;
                
        /// <summary>
        /// On Load Overridden
        /// </summary>
        public override void OnLoad()
        {
            errorTable = (UIScrollTable)this.colControls["ErrorList"];
            m_btnRetrieveSysCanLog = (UIButton)this.colControls["RetrieveSystemCanLogButton"];
            // The button is shown only when DebugMode enables the system CAN log option.
            if (DebugMode.Instance.isEnableErrorDialogSystemCanLog)
                m_btnRetrieveSysCanLog.Visible = true;
            else
                m_btnRetrieveSysCanLog.Visible = false;
            base.OnLoad();
        }

        /// <summary>
        /// On Data From Previous Form Received
        /// </summary>
        /// <param name="objParams"></param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // The table is filled before the progress dialog left open by the previous form is
            // closed.
            InitErrorList();
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);            
        }

        /// <summary>
        /// On Dispose Call
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
        }

        private void InitErrorList()
        {
            string errorString = "";
            // Walks AppError from last to first, so the last entry becomes the table's first row.
            // Each row is the ID, title and description joined by commas.
            for (int errorCount = ErrorLogger.Instance.AppError.Count - 1; errorCount >= 0; errorCount--)
            {
                errorString = ErrorLogger.Instance.AppError[errorCount].ErrorID
                    + "," + ErrorLogger.Instance.AppError[errorCount].ErrorTitle
                    + "," + ErrorLogger.Instance.AppError[errorCount].ErrorDescription;
                errorTable.AddItem(errorString);
            }
        }        

        /// <summary>
        /// Close button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [EventSubscription("ErrorDialogPage.ErrorDialogCloseButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void OK_OnClick(object sender, EventArgs e)
        {
            try
            {
                // ComponentLock is set before the dialog closes with DialogResult.Cancel.
                ComponentLock = true;
                
                this.CloseDialog(DialogResult.Cancel);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error USBFileFolderBrowserDialog.Cancel : " + ex.Message);
            }
        }

        [EventSubscription("ErrorDialogPage.RetrieveSystemCanLogButton.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void RetrieveSystemCan_OnClick(object sender, EventArgs e)
        {
            try
            {
                // ComponentLock is set here and released by StartRetrieveCanLog when the worker
                // finishes.
                ComponentLock = true;
                
                CoreIntergration.Instance.SubscribeForSystemCANLog();
                StaticControl.Instance.ShowProgressDialog("Retrieving SysCan log...");          
                // The fetch runs on a new thread so this handler returns right after Start, while
                // the progress dialog stays up.
                System.Threading.Thread t = new System.Threading.Thread(StartRetrieveCanLog);
                t.Start();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error USBFileFolderBrowserDialog.Cancel : " + ex.Message);
            }
        }

        private void StartRetrieveCanLog()
        {
            try {
             CoreIntergration.Instance.ModuleController.BlueJaySystemModule.RetreiveFullSystemCANLog();
            }
            catch (System.Exception ex)
            {
                // Failures are reported through HandleException; the finally block closes the
                // progress dialog and releases the lock whether or not the fetch succeeded.
                HandleException.Process("ErrorDialogPage.cs - StartRetrieveCanLog : " + ex.Message);
            }
            finally
            {
                StaticControl.Instance.CloseProgressDialog();
                ComponentLock = false;
            }
        }
    }
}
