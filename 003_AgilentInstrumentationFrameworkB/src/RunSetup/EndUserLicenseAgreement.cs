using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.Control;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay.RunSetup
{
    /// <summary>
    /// Displays the end user license agreement.
    /// </summary>
    class EndUserLicenseAgreement : AppBase
    {
        #region Public Methods
        /// <summary>
        /// Runs automatically when the form is loading
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();
        }

        /// <summary>
        /// OnDataFromPreviousForm called by external caller to pass parameters
        /// </summary>
        /// <param name="objParams">A list of parameter(s)</param>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            String eulaPath = String.Empty;
            // A null or empty parameter array leaves the path empty, so the existence check fails
            // and the error handler is called.
            if ((objParams != null) && (objParams.Length > 0))
            {
                // Only the first parameter is used; it must be a string or the cast throws before
                // the file is read.
                eulaPath = (String)objParams[0];
            }
            ReadEulaFile(eulaPath);

            //Close progress dialog from this point onwards. 
            StaticControl.Instance.CloseProgressDialog();

            // The base call is made without the received parameters.
            base.OnDataFromPreviousForm();
        }

        /// <summary>
        /// Disposes the user control
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
        } 
        #endregion Public Methods

        #region Private Methods

        private void ReadEulaFile(String eulaPath)
        {
            try
            {
                // Lock all controls while the file is read
                base.ComponentLock = true;

                // A missing file is reported through the handler rather than thrown, and the text
                // box keeps whatever it held.
                if (File.Exists(eulaPath))
                {
                    using (StreamReader sr = new StreamReader(eulaPath))
                    {
                        // The whole file is read into the text box at once; the using block closes
                        // the reader even if the assignment fails.
                        base.colControls["txtEULA"].MainText = sr.ReadToEnd();
                    }
                }
                else
                {
                    HandleException.Process("Failed to locate " + eulaPath);
                }
            }
            catch (Exception ex)
            {
                // Only the file name is logged, not the full path.
                HandleException.Process(String.Format("Read {0} Exception: {1}", Path.GetFileName(eulaPath), ex.Message));
            }
            finally
            {
                base.ComponentLock = false;
            }

        }

        /// <summary>
        /// This method close parent dialog box
        /// </summary>
        /// <param name="isOK">Indicate whether the dialog result is OK</param>
        private void CloseDialog(Boolean isOK)
        {
            // Accept maps to OK and Decline to Cancel; callers treat only OK as acceptance.
            if (isOK)
                base.CloseDialog(DialogResult.OK);
            else
                base.CloseDialog(DialogResult.Cancel);
        }
        #endregion Private Methods

        #region Event Handlers
        /// <summary>
        /// Event that handles Accept Button Click event
        /// </summary>
        [EventSubscription("EndUserLicenseAgreement.btnAccept.Click", typeof(UserInterface))]
        public void Accept_OnClick(Object sender, EventArgs e)
        {
            try
            {
                CloseDialog(true);
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box instead of going to the common exception
                // handler.
                base.ShowMessageBox("Error SelectFirmwareUpdateFile.Select : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }

        }

        /// <summary>
        /// Event that handles Decline Button Click event
        /// </summary>
        [EventSubscription("EndUserLicenseAgreement.btnDecline.Click", typeof(UserInterface))]
        public void Decline_OnClick(Object sender, EventArgs e)
        {
            try
            {
                CloseDialog(false);
            }
            catch (Exception ex)
            {
                base.ShowMessageBox("Error SelectFirmwareUpdateFile.Cancel : " + ex.Message, MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK);
            }
        }
        #endregion Event Handlers
    }
}
