/*
 * A dialog that asks how to export the teaching log. Each of its three button handlers, bound by
 * event-broker subscription names, stores the choice in LogOption and closes the dialog. The two
 * export buttons close with OK and the close button with Cancel. OnLoad fetches the close button
 * from the control collection before the base load runs. OnDataFromPreviousForm closes any
 * progress dialog before passing the data on.
 */
using System;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UIButton;



using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.Enums;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    class ExportTeachingLog : AppBase
    {
        private UIButton m_btnClose = null;
        private const string BUTTON_CLOSE = "btnClose";
        /// <summary>
        /// Starts as Cancel, the enum's zero value, until a button handler sets it.
        /// </summary>
        private ExportTeachingLogOption m_logOption;

        public ExportTeachingLogOption LogOption
        {
            get { return m_logOption; }
            set { m_logOption = value; }
        }

        public override void OnLoad()
        {
            try
            {
                // If this lookup or cast throws, base.OnLoad is skipped and the error is only
                // reported.
                m_btnClose = (UIButton)colControls[BUTTON_CLOSE];
                base.OnLoad();
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}:{1}", "ExportTeachingLog.cs - OnLoad", ex.Message));
            }
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Closed first so that the progress dialog from the previous step does not stay above
            // this one.
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        #region Events

        [EventSubscription("ExportTeachingLog.btnExportUSB.Click", typeof(UserInterface))]
        public void ExportUSB_OnClick(object sender, EventArgs e)
        {
            try
            {
                LogOption = ExportTeachingLogOption.ExportToUSB;
                // Both export buttons close with OK, so only LogOption tells USB from email.
                CloseDialog(System.Windows.Forms.DialogResult.OK);
            }
            catch (Exception ex)
            {
                HandleException.Process("ExportTeachingLog.cs - ExportUSB_OnClick", ex);
            }
        }     

        [EventSubscription("ExportTeachingLog.btnSendEmail.Click", typeof(Handlers.UserInterface))]
        public void SendEmail_OnClick(object sender, EventArgs e)
        {
            try
            {
                LogOption = ExportTeachingLogOption.ExportToEmail;
                CloseDialog(System.Windows.Forms.DialogResult.OK);
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}: {1}", "ExportTeachingLog.cs - SendEmail_OnClick()", ex.Message));
            }
        }

        [EventSubscriptionAttribute("ExportTeachingLog.btnClose.Click", typeof(Handlers.UserInterface))]
        public void Close_OnClick(object sender, EventArgs e)
        {
            try
            {
                LogOption = ExportTeachingLogOption.Cancel;
                // Sets Cancel explicitly so a choice stored earlier is not left in LogOption.
                CloseDialog(System.Windows.Forms.DialogResult.Cancel);
            }
            catch (Exception ex) 
            {
                HandleException.Process("ExportTeachingLog.btnClose.Click", ex);
            }
        }

        #endregion
    }
}
