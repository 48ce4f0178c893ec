/*
 * Shows the run-time errors passed in by a previous form and turns the operator's Retry or Abort
 * choice into answers for the threads waiting on them. OnDataFromPreviousForm takes the list, and
 * PopulateErrorTable builds one table row per entry through GetErrorText, so a row index is also
 * an ErrorList index. PerformUserResponse may store the error in the error library, writes audit
 * entries, sets the retry or abort answer and signals the entry's AutoResetEvent. An abort also
 * stops the run-time info thread and aborts the module's protocol. OnDispose signals every
 * remaining entry and drops the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Agilent.Instrumentation.Framework.Core;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.RunPage;
using Agilent.Instrumentation.Framework.Core.Logger;

using App = Agilent.Instrumentation.Framework.Core.App;
using Exceptions = Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Bluejay.SubPanel
{
    internal class ErrorDialog : App.AppBase
    {
        /// <summary>
        /// Shown as the action text, and used as the stored name, for errors flagged as undefined.
        /// </summary>
        private const string UNKNOWN_ERROR = "UNKNOWN ERROR";
        /// <summary>
        /// Action labels written to the audit trail for the operator's choice in
        /// PerformUserResponse.
        /// </summary>
        private const string ACTION_RETRY = "Retry";
        private const string ACTION_ABORT = "Abort";
        /// <summary>
        /// Action label used when GetErrorText logs an error as it is added to the table.
        /// </summary>
        private const string ADD_TO_ERROR_TABLE = "Add to error table";
        /// <summary>
        /// Joins the codes, actions and messages of several ErrorData entries inside one table
        /// field.
        /// </summary>
        private const string SEPARATOR = "/";

        #region Properties

        /// <summary>
        /// Entries shown in the table, in row order; ResetErrorList sets it to null when the dialog
        /// is disposed.
        /// </summary>
        public List<RunTimeErrorInfo> ErrorList
        {
            get { return m_errorList; }
            set
            {
                if (m_errorList != value)
                {
                    m_errorList = value;
                }
            }
        }

        #endregion

        #region Public Overrides

        public override void OnLoad()
        {
            try
            {
                // Controls are looked up by name, so these keys must match the names defined for
                // this panel; a missing or mistyped control throws and is reported by the catch
                // below.
                m_errorLibraryCheckBox = (UI.UICheckBox.UICheckBox)colControls["ErrorLibraryCheckBox"];
                m_errorTable = (UI.UIScrollTable.UIScrollTable)colControls["ErrorTable"];
                m_retryButton = (UI.UIButton.UIButton)colControls["RetryButton"];

                //events
                m_errorTable.SelectedIndexChanged += new EventHandler(ErrorTable_SelectedIndexChanged);

                //call the base
                base.OnLoad();
            }
            catch (Exception ex)
            {
                // Failures are reported rather than rethrown, so a load error leaves the dialog
                // open with whatever controls were already assigned.
                Exceptions.HandleException.Process("Error ErrorDialog.cs - OnLoad: " + ex.Message);
            }
        }

        /// <summary>
        /// Receives the error list each time the dialog is opened with data; the library checkbox
        /// is unchecked again first, so an earlier choice is never carried over to new errors.
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            try
            {
                //Close progress dialog.
                Bar.StaticControl.Instance.CloseProgressDialog();

                //init
                m_errorLibraryCheckBox.UIChecked = false;

                // With null parameters the previous list and table stay as they are; with an empty
                // array the index below throws and the catch reports it.
                if (objParams != null)
                {
                    // The first parameter must be a List of RunTimeErrorInfo; this replaces the
                    // reference without signalling entries of any earlier list.
                    ErrorList = (List<RunTimeErrorInfo>)objParams[0];

                    //populate
                    PopulateErrorTable();
                }

                //call the base
                base.OnDataFromPreviousForm(objParams);
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - OnDataFromPreviousForm: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the visibility flag is passed to the base; the extra parameters are not forwarded.
        /// </summary>
        public override void OnContainerVisible(bool Visible, params object[] objParams)
        {
            //call the base
            base.OnContainerVisible(Visible);
        }

        /// <summary>
        /// The list is reset before the table is cleared so every thread still waiting on an entry
        /// is released before the dialog lets go of it. Removing a freshly created EventHandler
        /// works because delegates with the same target and method compare equal.
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                //reset error item list
                ResetErrorList();

                //clear table
                m_errorTable.ClearList();

                //events
                m_errorTable.SelectedIndexChanged -= new EventHandler(ErrorTable_SelectedIndexChanged);

                //call the base
                base.OnDispose();
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - OnDispose: " + ex.Message);
            }
        }

        #endregion

        #region Helper(s)

        /// <summary>
        /// Builds one table row as six comma-separated fields: process, operation, error codes,
        /// actions, module and messages. For example, two defined entries with codes E1 and E2,
        /// names Home and Seal, and texts t1 and t2 give "P,O,E1/E2,Home/Seal,M,t1/t2". Each call
        /// also writes the same fields to the audit trail and event log. A null argument gives an
        /// empty string, and so does any exception, after it is reported.
        /// </summary>
        private string GetErrorText(ErrorDelegatedEventArgs error)
        {
            string errorString = string.Empty;
            string proccessname = string.Empty;
            string operationname = string.Empty;
            string modulename = string.Empty;
            int count = 0;

            StringBuilder sbErrors = new StringBuilder();
            StringBuilder sbActions = new StringBuilder();
            StringBuilder sbMessages = new StringBuilder();

            try
            {
                // A null argument skips the audit log and falls through to the empty result.
                if (error != null)
                {
                    proccessname = error.ProcessName;
                    operationname = error.OperationName;
                    modulename = error.ModuleName;

                    // Entries in ErrorData take precedence; the exception alone is used only when
                    // there are no entries.
                    if (error.ErrorData != null && error.ErrorData.Count > 0)
                    {
                        foreach (ErrorHandlingData item in error.ErrorData)
                        {
                            // The separator goes into all three builders together so the Nth code,
                            // action and message stay in the same slash-separated position.
                            if (count > 0)
                            {
                                sbErrors.Append(SEPARATOR);
                                sbActions.Append(SEPARATOR);
                                sbMessages.Append(SEPARATOR);
                            }

                            if (item != null)
                            {
                                // An undefined entry shows its code with the unknown-error action
                                // and the exception message in place of its own texts; without an
                                // exception it is formatted like a defined entry.
                                if (item.IsUndefinedError && error.Exception != null)
                                {
                                    sbErrors.Append(item.UniqueErrorCode);
                                    sbActions.Append(UNKNOWN_ERROR);
                                    if (!string.IsNullOrEmpty(error.Exception.Message.ToString()))
                                    {
                                        sbMessages.Append(error.Exception.Message.ToString());   
                                    }
                                    count++;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(item.UniqueErrorCode))
                                    {
                                        sbErrors.Append(item.UniqueErrorCode);
                                    }

                                    if (!string.IsNullOrEmpty(item.Name))
                                    {
                                        sbActions.Append(item.Name);
                                    }

                                    // The end-user text and possible cause are joined with a
                                    // semicolon, for example "Lid open;Latch worn"; if only one of
                                    // them is set, that one is used alone.
                                    if (!string.IsNullOrEmpty(item.EndUserErrorText) && !string.IsNullOrEmpty(item.PossibleCause))
                                    {
                                        sbMessages.AppendFormat("{0};{1}", item.EndUserErrorText, item.PossibleCause);
                                    }
                                    else if (!string.IsNullOrEmpty(item.EndUserErrorText))
                                    {
                                        sbMessages.Append(item.EndUserErrorText);
                                    }
                                    else if (!string.IsNullOrEmpty(item.PossibleCause))
                                    {
                                        sbMessages.Append(item.PossibleCause);
                                    }
                                    count++;
                                }
                            }
                        }
                    }
                    else if (error.Exception != null)
                    {
                        // With no ErrorData entries there is no code to show, so fixed placeholder
                        // text fills the code and action fields.
                        sbErrors.Append("UNDEFINED ERROR CODE");
                        sbActions.Append(UNKNOWN_ERROR);
                        if (!string.IsNullOrEmpty(error.Exception.Message.ToString()))
                        {
                            sbMessages.Append(error.Exception.Message.ToString());
                        }
                    }

                    //error dialog
                    errorString = string.Format("{0},{1},{2},{3},{4},{5}", proccessname, operationname, sbErrors.ToString(), sbActions.ToString(), modulename, sbMessages.ToString());

                    //audit trail/event log
                    CoreIntergration.Instance.AddErrorToAuditTrailLog(proccessname, operationname, sbErrors.ToString(), sbActions.ToString(), modulename, sbMessages.ToString(), ADD_TO_ERROR_TABLE);

                    // The commas inside each field are not escaped, so text containing a comma
                    // would shift the columns of the row.
                    return errorString;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - GetErrorText: " + ex.Message);
                // An empty result makes PopulateErrorTable add a row of empty fields instead.
                return string.Empty;
            }
        }

        /// <summary>
        /// Table rows are appended in ErrorList order, with a row of empty fields for an empty
        /// result, so row index matches list index; the handlers below index ErrorList by row.
        /// </summary>
        private void PopulateErrorTable()
        {
            try
            {
                string item = string.Empty;

                // An empty or null list leaves the table untouched, including any rows from
                // before.
                if (ErrorList != null && ErrorList.Count > 0)
                {
                    //clear existing table
                    ClearErrorTable();

                    foreach (RunTimeErrorInfo info in ErrorList)
                    {
                        // Each call here also writes an audit entry, so every populate logs every
                        // listed error again.
                        item = GetErrorText(info.ErrorDelegatedEventArgs);

                        if (item != string.Empty)
                        {
                            m_errorTable.AddItem(item);
                        }
                        else
                        {
                            m_errorTable.AddItem(",,,,,");
                        }
                    }

                    // Selecting the first row gives Retry and Abort a row to act on without the
                    // operator picking one.
                    if (m_errorTable != null && m_errorTable.Items.Count > 0)
                    {
                        //select first item 
                        m_errorTable.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - PopulateErrorTable: " + ex.Message);
            }
        }

        /// <summary>
        /// Clearing is skipped when the table has no rows.
        /// </summary>
        private void ClearErrorTable()
        {
            try
            {
                if (m_errorTable != null && m_errorTable.Items.Count > 0)
                {
                    m_errorTable.ClearList();
                }
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - ClearErrorTable: " + ex.Message);
            }
        }

        /// <summary>
        /// Setting each event before dropping it releases any thread still blocked on that error,
        /// so closing the dialog never leaves one waiting; entries answered by Abort stay in the
        /// list and are signalled again here.
        /// </summary>
        private void ResetErrorList()
        {
            try
            {
                if (ErrorList != null && ErrorList.Count > 0)
                {
                    foreach (RunTimeErrorInfo info in ErrorList)
                    {
                        //let waiting item go and wait exit because of viewing or responding
                        info.AutoResetEvent.Set();

                        //clear reference(s)
                        info.AutoResetEvent = null;
                        // References are dropped so the entries hold neither the event nor the
                        // error arguments after the reset.
                        info.ErrorDelegatedEventArgs = null;
                    }

                    //clear
                    ErrorList.Clear();
                }

                //clear
                ErrorList = null;
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - ResetErrorList: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the operator's choice to the selected row. For each ErrorData entry it
        /// optionally stores the error in the error library, writes an audit entry with the Retry
        /// or Abort label and, on abort, adds it to the error panel. Retry removes the row and
        /// closes the dialog only when no rows remain; Abort closes it at once. Then the answer is
        /// set on the error arguments and the waiting thread is released; an abort also stops the
        /// run-time info thread and aborts the protocol for the error's module.
        /// </summary>
        private void PerformUserResponse(bool retry)
        {
            try
            {
                ErrorHandlingData errorToStore = null;
                string log = string.Empty;

                //get selected item
                int tableIndex = m_errorTable.SelectedIndex;
                // With no row selected nothing is stored, logged or released.
                if (tableIndex > -1)
                {
                    // Works because ErrorList and the table rows share indices; errInfo is read
                    // before any removal so it stays usable after the row is gone.
                    RunTimeErrorInfo errInfo = ErrorList[tableIndex];

                    // When these checks fail, nothing is stored or logged for the entry, but the
                    // row is still removed or the dialog closed and the thread released below.
                    if (errInfo != null && errInfo.ErrorDelegatedEventArgs != null && errInfo.ErrorDelegatedEventArgs.ErrorData != null)
                    {
                        foreach (ErrorHandlingData item in errInfo.ErrorDelegatedEventArgs.ErrorData)
                        {
                            //these rules (adding into error library) are only applicable to defined errors
                            if (item != null && !item.IsUndefinedError)
                            {
                                //1. Check if user has selected to add the error into error library.
                                if (m_errorLibraryCheckBox.UIChecked)
                                {
                                    //add into library
                                    errorToStore = new ErrorHandlingData();
                                    // The stored copy keeps the code, name, module and end-user
                                    // text, but its possible cause and action value are emptied
                                    // and its type is marked as added by the user.
                                    errorToStore.ErrorCode = item.ErrorCode;
                                    errorToStore.Name = item.Name;
                                    errorToStore.ModuleName = errInfo.ErrorDelegatedEventArgs.ModuleName;
                                    errorToStore.EndUserErrorText = item.EndUserErrorText;
                                    // Retry is stored with level ABOVE and Abort as StopProtocol
                                    // with level CURRENT; the two properties are chosen from the
                                    // same flag so they always match.
                                    errorToStore.ActionType = retry ? Exquisitor.Compact.Infrastructure.ErrorAction.Retry : Exquisitor.Compact.Infrastructure.ErrorAction.StopProtocol;
                                    errorToStore.ActionLevel = retry ? Exquisitor.Compact.Infrastructure.ErrorActionLevel.ABOVE : Exquisitor.Compact.Infrastructure.ErrorActionLevel.CURRENT;
                                    errorToStore.ActionValue = string.Empty;
                                    errorToStore.PossibleCause = string.Empty;
                                    errorToStore.IsUndefinedError = false;
                                    errorToStore.ErrorType = Exquisitor.Compact.Infrastructure.ErrorType.ADD_BY_USER;

                                    //add
                                    CoreIntergration.Instance.ErrorLibrary.AddErrorHandlingData(errorToStore);

                                    // Records in the audit trail what was added to the library and
                                    // with which action.
                                    log = string.Format("Added \"{0}\" into error library with action {1}.", errorToStore.EndUserErrorText, errorToStore.ActionType.ToString());

                                    CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(log);
                                }

                                //6. Add to audit trail and event log
                                CoreIntergration.Instance.AddErrorToAuditTrailLog(errInfo.ErrorDelegatedEventArgs.ProcessName, errInfo.ErrorDelegatedEventArgs.OperationName, item.UniqueErrorCode, item.Name, errInfo.ErrorDelegatedEventArgs.ModuleName, item.EndUserErrorText, retry ? ACTION_RETRY : ACTION_ABORT);

                                //7. Add error into error panel.
                                if (!retry)
                                {
                                    // Only aborted errors reach the error panel, with a message of
                                    // the form process:operation:text.
                                    ErrorLogger.Instance.AddError(item.UniqueErrorCode, errInfo.ErrorDelegatedEventArgs.ModuleName, string.Format("{0}:{1}:{2}", errInfo.ErrorDelegatedEventArgs.ProcessName, errInfo.ErrorDelegatedEventArgs.OperationName, item.EndUserErrorText), LogType.Error);
                                }
                            }
                            else if (item != null && item.IsUndefinedError)
                            {
                                // Undefined entries have no end-user text of their own, so the
                                // exception message takes its place here and below, or an empty
                                // string without an exception.
                                string exceptionMessage = errInfo.ErrorDelegatedEventArgs.Exception != null ? errInfo.ErrorDelegatedEventArgs.Exception.Message : string.Empty;
                                //1. Check if user has selected to add the error into error library.
                                if (m_errorLibraryCheckBox.UIChecked)
                                {
                                    //add into library
                                    errorToStore = new ErrorHandlingData();
                                    errorToStore.ErrorCode = item.ErrorCode;
                                    // Undefined errors are stored under the fixed unknown-error
                                    // name and keep their undefined flag.
                                    errorToStore.Name = UNKNOWN_ERROR;
                                    errorToStore.ModuleName = errInfo.ErrorDelegatedEventArgs.ModuleName;
                                    errorToStore.EndUserErrorText = exceptionMessage;
                                    errorToStore.ActionType = retry ? Exquisitor.Compact.Infrastructure.ErrorAction.Retry : Exquisitor.Compact.Infrastructure.ErrorAction.StopProtocol;
                                    errorToStore.ActionLevel = retry ? Exquisitor.Compact.Infrastructure.ErrorActionLevel.ABOVE : Exquisitor.Compact.Infrastructure.ErrorActionLevel.CURRENT;
                                    errorToStore.ActionValue = string.Empty;
                                    errorToStore.PossibleCause = string.Empty;
                                    errorToStore.IsUndefinedError = true;
                                    errorToStore.ErrorType = Exquisitor.Compact.Infrastructure.ErrorType.ADD_BY_USER;

                                    //add
                                    CoreIntergration.Instance.ErrorLibrary.AddErrorHandlingData(errorToStore);

                                    log = string.Format("Added \"{0}\" into error library with action {1}.", errorToStore.EndUserErrorText, errorToStore.ActionType.ToString());

                                    CoreIntergration.Instance.RunDataModel.WriteLogToAuditTrail(log);
                                }

                                //6. Add to audit trail and event log
                                CoreIntergration.Instance.AddErrorToAuditTrailLog(errInfo.ErrorDelegatedEventArgs.ProcessName, errInfo.ErrorDelegatedEventArgs.OperationName, item.UniqueErrorCode, UNKNOWN_ERROR, errInfo.ErrorDelegatedEventArgs.ModuleName, exceptionMessage, retry ? ACTION_RETRY : ACTION_ABORT);

                                //7. Add error into error panel.
                                if (!retry)
                                {
                                    // Same panel entry as for defined errors, with the exception
                                    // message as the text.
                                    ErrorLogger.Instance.AddError(item.UniqueErrorCode, errInfo.ErrorDelegatedEventArgs.ModuleName, string.Format("{0}:{1}:{2}", errInfo.ErrorDelegatedEventArgs.ProcessName, errInfo.ErrorDelegatedEventArgs.OperationName, exceptionMessage), LogType.Error);
                                }
                            }
                        }
                    }

                    //remove from list/table
                    if (retry)
                    {
                        //action is retry
                        //remove from list and table
                        ErrorList.RemoveAt(tableIndex);
                        // The list entry and the selected row are removed at the same index so
                        // later rows keep matching list positions.
                        m_errorTable.RemoveSelectedItem();
                    }

                    //5. If user has checked the retry/abort, 
                    if (!retry || m_errorTable.Items.Count == 0)
                    {
                        //close error dialog box
                        ShowContainer("RunTimeErrorPanel", false);

                        //re-enable run-page
                        Bar.StaticControl.Instance.IsErrorPanelVisible = false;
                    }

                    //8. Set the responses
                    errInfo.ErrorDelegatedEventArgs.IsRetry = retry ? Exquisitor.Compact.Infrastructure.RetryManager.RetryAction.Retry : Exquisitor.Compact.Infrastructure.RetryManager.RetryAction.Abort;

                    //wake up waiting thread (let it go)
                    errInfo.AutoResetEvent.Set();

                    //10. If user selects ABORT, do this:
                    if (!retry)
                    {
                        //10a. If abort then stop run-time information thread
                        CoreIntergration.Instance.StopPCRRunTimeInfoThread();

                        //open wait dialog
                        if (!Bar.StaticControl.Instance.isProgressDialogON)
                        {
                            // The wait dialog is opened only when none is showing, so repeated
                            // aborts do not stack dialogs.
                            Bar.StaticControl.Instance.ShowProgressDialog("Aborting protocol...");
                        }

                        //10b. Abort the protocol
                        CoreIntergration.Instance.ProtocolHandler.AbortProtocol(errInfo.ErrorDelegatedEventArgs.ModuleName, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - PerformUserResponse: " + ex.Message);
            }
        }
        
        #endregion

        #region Event Subscription(s)

        /// <summary>
        /// Wired to the Retry button by the event-broker topic name, not by a direct event
        /// subscription.
        /// </summary>
        [EventBroker.EventSubscription("ErrorDialog.RetryButton.Click", typeof(EventBroker.Handlers.UserInterface))]
        public void Retry_OnClick(object sender, EventArgs e)
        {
            try
            {
                PerformUserResponse(true);
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - Retry_OnClick: " + ex.Message);
            }
        }

        /// <summary>
        /// Wired to the Abort button by topic name; Abort stays available even for undefined
        /// errors.
        /// </summary>
        [EventBroker.EventSubscription("ErrorDialog.AbortButton.Click", typeof(EventBroker.Handlers.UserInterface))]
        public void Abort_OnClick(object sender, EventArgs e)
        {
            try
            {
                PerformUserResponse(false);
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - Abort_OnClick: " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps the Retry button in step with the selected row: any undefined entry in its
        /// ErrorData disables Retry, so such errors can only be aborted.
        /// </summary>
        private void ErrorTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A value of -1 means no row is selected, so the button keeps its previous state.
                if (m_errorTable.SelectedIndex > -1)
                {
                    // Relies on the row index matching the ErrorList index.
                    RunTimeErrorInfo errInfo = ErrorList[m_errorTable.SelectedIndex];

                    if (errInfo != null && errInfo.ErrorDelegatedEventArgs != null && errInfo.ErrorDelegatedEventArgs.ErrorData != null)
                    {
                        List<ErrorHandlingData> errorList = errInfo.ErrorDelegatedEventArgs.ErrorData;
                        // One undefined entry is enough; for example, a row with one defined and
                        // one undefined entry still disables Retry.
                        if (errorList.Any(error => error.IsUndefinedError))
                        {
                            //disable if not already
                            if (m_retryButton.UIEnabled)
                            {
                                // The enabled state is written only when it changes.
                                m_retryButton.UIEnabled = false;
                            }
                        }
                        else
                        {
                            //reenable if not already
                            if (!m_retryButton.UIEnabled)
                            {
                                // The button is enabled again when a row with only defined errors
                                // is selected after one that disabled it.
                                m_retryButton.UIEnabled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.HandleException.Process("Error ErrorDialog.cs - ErrorTable_SelectedIndexChanged: " + ex.Message);
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Assigned in OnLoad from the panel's controls; all three are used after that without null
        /// checks.
        /// </summary>
        private UI.UICheckBox.UICheckBox m_errorLibraryCheckBox = null;
        private UI.UIScrollTable.UIScrollTable m_errorTable = null;
        private UI.UIButton.UIButton m_retryButton = null;

        /// <summary>
        /// Backing field for ErrorList; null until data arrives and again after ResetErrorList.
        /// </summary>
        private List<RunTimeErrorInfo> m_errorList = null;

        #endregion
    }
}
