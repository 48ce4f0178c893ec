/*
 * Provides the form for adding a user account or editing an existing one. OnDataFromPreviousForm
 * reads the requested action and user name and sets up the controls. For an edit it finds the
 * matching UserInfo and pre-fills the fields. OK_OnClick reads the text boxes into shared fields,
 * checks them with ValidateUserFields, then UpdateUserDatabase adds or changes the record, saves
 * the list and writes an audit event. OnActionEnd then opens the next form, which depends on the
 * current user's access level. The m_ui* fields are filled by OK_OnClick before validation runs,
 * so ValidateUserFields depends on that order.
 */
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIRadioButton;
using Agilent.Instrumentation.Framework.UI.UITextBox;
using System;
using System.Linq;
using System.Text.RegularExpressions;




namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// Class to add and edit user
    /// </summary>
    /// <seealso cref="Agilent.Instrumentation.Framework.Core.App.AppBase" />
    internal class AddEditUser : AppBase
    {
        #region MemberVariables

        /// <summary>
        /// Action tokens passed in by the calling form; every branch compares against ADD_ACTION
        /// only, so any other value is handled as an edit.
        /// </summary>
        private const string ADD_ACTION = "Add";
        private const string EDIT_ACTION = "Edit";
        /// <summary>
        /// Once the user list holds this many entries, the add form disables all of its inputs.
        /// </summary>
        private const int MAXIMUM_USER_SIZE = 10000;
        private string m_actionAddEditUser = string.Empty;
        private string m_getUserName = string.Empty;
        /// <summary>
        /// Record being edited; on the edit path it is replaced by the lookup in
        /// OnDataFromPreviousForm, which can set it to null.
        /// </summary>
        private UserInfo m_editUserInfo = new UserInfo();

        /// <summary>
        /// Copies of the text box contents, filled by OK_OnClick so ValidateUserFields can check
        /// them without reading the controls.
        /// </summary>
        private string m_uiUserName = string.Empty;
        private string m_uiPassword = string.Empty;
        private string m_uiConfirmPassword = string.Empty;
        /// <summary>
        /// Regex pattern supplied by UserManagement, whose named groups "Alpha" and "Numeric" are
        /// used to sort the user list after an add.
        /// </summary>
        private string m_numAlpha = UserManagement.Instance.GetNumericAlphabetString();

        #endregion

        #region Events Override
        /// <summary>
        /// Prepares the form for adding a new user or editing an existing one
        /// </summary>
        public override void OnDataFromPreviousForm(params object[] objParams)
        {

            // The caller passes the action in element 0 and the user name in element 1; fewer than
            // two parameters, or a null element, throws here.
            m_actionAddEditUser = objParams[0].ToString();
            m_getUserName = objParams[1].ToString();
            this.colControls["lblErrorMessage"].MainText = string.Empty;

            if (string.Compare(m_actionAddEditUser, ADD_ACTION) == 0)
            {
                this.colControls["AddEditUser"].MainText = "Add New User";

                // For example, with 10,000 existing users the limit is reached, so the message is
                // shown and every input plus the OK button is disabled.
                if (UserManagement.Instance.UserList.Count() >= MAXIMUM_USER_SIZE)
                {
                    this.colControls["lblErrorMessage"].MainText = "No more users can be added to the system. The maximum of 10,000 user accounts has been reached.";
                    this.colControls["txtUserName"].UIEnabled = false;
                    this.colControls["radioButtonStandard"].UIEnabled = false;
                    this.colControls["radioButtonAdvanced"].UIEnabled = false;
                    this.colControls["txtPassword"].UIEnabled = false;
                    this.colControls["txtConfirmPassword"].UIEnabled = false;
                    this.colControls["btnOKAddEditUser"].UIEnabled = false;
                }
            }
            else
            {
                this.colControls["AddEditUser"].MainText = "Edit User";
                // The user name cannot be changed on edit, so the text box is shown read-only with
                // the current name.
                this.colControls["txtUserName"].UIEnabled = false;
                this.colControls["txtUserName"].MainText = m_getUserName;

                // The match ignores case; SingleOrDefault returns null when no user matches and
                // throws if more than one matches.
                this.m_editUserInfo = UserManagement.Instance.UserList.SingleOrDefault(y => y.Username.ToLower() == this.m_getUserName.ToLower()); // Get a existing user for editing purpose.

                if (this.m_editUserInfo != null)
                {
                    LoadEditUserInfo();
                }
            }

            // The progress dialog is closed on both paths before the base handler runs.
            StaticControl.Instance.CloseProgressDialog();
            base.OnDataFromPreviousForm(objParams);
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public override void OnDispose()
        {
            base.OnDispose();
        }
        #endregion

        #region General Methods

        /// <summary>
        /// Returns the first problem found as a user-facing message, or an empty string when the
        /// input is valid. The user name is only checked when adding, and any non-empty result from
        /// IsValidUserName counts as an error. Password checks follow in a fixed order: empty
        /// password, then empty confirmation, then mismatch. The mismatch check is case-sensitive.
        /// </summary>
        private string ValidateUserFields()
        {
            string ValidationMsg = string.Empty;

            //----------------------
            // Validate username
            //----------------------
            if (string.Compare(m_actionAddEditUser, ADD_ACTION) == 0)
            {
                ValidationMsg = UserManagement.Instance.IsValidUserName(m_uiUserName);

                if (ValidationMsg.Length > 0)
                {
                    return ValidationMsg;
                }
            }

            //----------------------
            // Validate password
            //----------------------
            if (m_uiPassword.Length == 0)
            {
                return "Enter a password into the Password field.";
            }
            else if (m_uiConfirmPassword.Length == 0)
            {
                return "Enter the password into the Confirm Password field.";
            }
            else if (string.Compare(m_uiPassword, m_uiConfirmPassword) != 0)
            {
                return "Passwords do not match. Verify entries in both fields and try again.";
            }
            return string.Empty;
        }

        private bool UpdateUserDatabase()
        {
            // Both buttons stay disabled while the update runs. They are turned back on after a
            // failed add and after an edit, but not after a successful add.
            this.colControls["btnOKAddEditUser"].UIEnabled = false;
            this.colControls["btnCancelAddEditUser"].UIEnabled = false;

            string OldUsernameAndPermission = string.Empty;
            string NewUsernameAndPermission = string.Empty;
            string OldPassword = string.Empty;
            string NewPassword = string.Empty;
            AccessLevel SelectedPermission = AccessLevel.Standard;

            //--------------------
            // Get and Set Values
            //--------------------
            m_uiUserName = this.colControls["txtUserName"].MainText.Trim();
            // The user name is read again here: trimmed, but not lower-cased as OK_OnClick does.
            // This value is the one stored.
            m_uiPassword = this.colControls["txtPassword"].MainText;

            int UserIndex = -1;

            // Standard is chosen when its radio button is checked; any other state gives Advanced.
            SelectedPermission = this.colControls["radioButtonStandard"].UIChecked ? AccessLevel.Standard : AccessLevel.Advanced;

            //-----------------------
            // Add / Edit User
            //-----------------------
            if (string.Compare(m_actionAddEditUser, ADD_ACTION) == 0)
            {
                //========================
                // Update User Database
                //========================
                if (UserManagement.Instance.AddUser(m_uiUserName, m_uiPassword, SelectedPermission, null, false, false))
                {
                    // Sorting by alphabetical by default.
                    UserManagement.Instance.UserList = UserManagement.Instance.UserList.OrderBy(x => Regex.Match(x.Username, m_numAlpha).Groups["Alpha"].Value).ThenBy(x => Regex.Match(x.Username, m_numAlpha).Groups["Numeric"].Value.PadLeft(20, '*')).ToList();

                    // Once AddUser succeeds, the list is re-sorted by the regex "Alpha" group and
                    // then by the "Numeric" group. That group is left-padded with '*' to 20
                    // characters, so "5" and "12" are compared as equal-length strings rather than
                    // by their first digit. The sorted list is then persisted and an event is
                    // logged under the acting user's name.
                    UserManagement.Instance.WriteUserInfo();
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "2401", string.Format("Add New User: Added new user '{0}'.", m_uiUserName), string.Empty);
                    return true;
                }
                else
                {
                    // AddUser returned false: the error is shown, the buttons are re-enabled and
                    // false is returned, so OK_OnClick stays on this form.
                    this.colControls["lblErrorMessage"].MainText = "Failed to add new user.";
                    this.colControls["btnOKAddEditUser"].UIEnabled = true;
                    this.colControls["btnCancelAddEditUser"].UIEnabled = true;
                    return false;
                }
            }
            else
            {
                // Position of the edited record in the list; -1 means it was not found. In that
                // case nothing is written or logged, but the method still returns true.
                UserIndex = UserManagement.Instance.UserList.IndexOf(this.m_editUserInfo);

                //===========================
                // Old User Update Details
                //===========================
                OldPassword = this.m_editUserInfo.Password; 
                // The old summary and password are captured before the record's properties are
                // overwritten below; otherwise the log would show the new values twice.
                OldUsernameAndPermission = string.Format("{0} : {1} : Status - {2}", this.m_editUserInfo.Username, this.m_editUserInfo.AccessLevel, this.m_editUserInfo.IsActive);

                //===========================
                // New User Update Details
                //===========================
                this.m_editUserInfo.Username = m_uiUserName;

                this.m_editUserInfo.Password = m_uiPassword;

                this.m_editUserInfo.AccessLevel = SelectedPermission; 

                // Produces only a changed/unchanged note, so the audit text never contains either
                // password.
                NewPassword = string.Compare(OldPassword, this.m_editUserInfo.Password) == 0 ? "Password Unchange" : "Password Changed";
                NewUsernameAndPermission = string.Format("{0} : {1} : Status - {2}", this.m_editUserInfo.Username, this.m_editUserInfo.AccessLevel, this.m_editUserInfo.IsActive);

                //===========================
                // Update User Database
                //===========================
                if (UserIndex != -1)
                {
                    // The updated record is written back to its slot, the whole list is persisted
                    // and the old and new summaries are logged.
                    UserManagement.Instance.UserList[UserIndex] = this.m_editUserInfo;
                    UserManagement.Instance.WriteUserInfo();
                    EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "2402", string.Format("Edit User: OLD: {0} | NEW: {1}: {2} |", OldUsernameAndPermission, NewUsernameAndPermission, NewPassword), string.Empty);
                }

                this.colControls["btnOKAddEditUser"].UIEnabled = true;
                this.colControls["btnCancelAddEditUser"].UIEnabled = true;
                return true;
            }
        }

        /// <summary>
        /// Check on end condition for Add/Edit User popup form
        /// </summary>
        private void OnActionEnd()
        {
            // Check if current user is Standard / Advance for Loading Action End Form
            if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Standard)
            {
                // Standard users return to the Settings form; any other access level returns to
                // the user management page.
                LoadForm("Settings", false);
            }
            else
            {
                LoadForm("UserManagementPage", false);
            }
        }

        /// <summary>
        /// Check Radio Buttons
        /// </summary>
        private void CheckRadioButtons(bool rdBtnStandard, bool rdBtnAdvanced)
        {
            this.colControls["radioButtonStandard"].UIChecked = rdBtnStandard;
            this.colControls["radioButtonAdvanced"].UIChecked = rdBtnAdvanced;
        }

        /// <summary>
        /// Pre-fills the radio buttons and both password boxes for an edit. When the edited name
        /// exactly matches the current user's name (a case-sensitive comparison, unlike the lookup
        /// in OnDataFromPreviousForm), the values come from CurrentUser. A Standard user editing
        /// their own account also has both radio buttons locked on Standard.
        /// </summary>
        private void LoadEditUserInfo()
        {
            // Check if m_getUserName Owner
            if (string.Compare(m_getUserName, UserManagement.Instance.CurrentUser.Username) == 0)
            {
                if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Standard)
                {
                    CheckRadioButtons(true, false);
                    this.colControls["radioButtonStandard"].UIEnabled = false;
                    this.colControls["radioButtonAdvanced"].UIEnabled = false;
                }
                else
                {
                    CheckRadioButtons(false, true);
                }

                this.colControls["txtPassword"].MainText = UserManagement.Instance.CurrentUser.Password;
                this.colControls["txtConfirmPassword"].MainText = UserManagement.Instance.CurrentUser.Password;
            }
            else
            {
                // Editing another account: the radio buttons and passwords reflect the stored
                // record, and the radio buttons stay enabled.
                if (this.m_editUserInfo.AccessLevel == AccessLevel.Standard)
                {
                    CheckRadioButtons(true, false);

                }
                else
                {
                    CheckRadioButtons(false, true);
                }
                this.colControls["txtPassword"].MainText = this.m_editUserInfo.Password;
                this.colControls["txtConfirmPassword"].MainText = this.m_editUserInfo.Password;
            }
        }

        #endregion

        #region Event Subscription

        /// <summary>
        /// Event Handler for Cancel Button
        /// </summary>
        [EventSubscription("AddEditUser.btnCancelAddEditUser.Click", typeof(UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                OnActionEnd();
            }
            catch (Exception ex)
            {
                // Any exception while navigating is reported with the current action in the
                // message instead of being passed on.
                HandleException.Process(string.Format("{0}{1}{2}{3}", "AddEditUser.cs - ", this.m_actionAddEditUser, " User : ", ex.Message));
            }

        }

        /// <summary>
        /// Event Handler for OK Button
        /// </summary>
        [EventSubscription("AddEditUser.btnOKAddEditUser.Click", typeof(UserInterface))]
        public void OK_OnClick(object sender, EventArgs e)
        {
            // The name is trimmed and lower-cased before validation, so IsValidUserName sees the
            // normalised form.
            m_uiUserName = this.colControls["txtUserName"].MainText.Trim().ToLower();
            m_uiPassword = this.colControls["txtPassword"].MainText;
            m_uiConfirmPassword = this.colControls["txtConfirmPassword"].MainText;
            string ValidationMsg = string.Empty;

            try
            {
                // The combined message appears only when all three fields are empty; otherwise
                // ValidateUserFields reports the first missing or wrong field.
                if (m_uiUserName.Length == 0 && m_uiPassword.Length == 0 && m_uiConfirmPassword.Length == 0)
                {
                    ValidationMsg = "Complete all fields.";
                    this.colControls["lblErrorMessage"].MainText = ValidationMsg;
                }
                else
                {
                    // Validate user fields
                    ValidationMsg = ValidateUserFields();

                    if (ValidationMsg.Length == 0)
                    {
                        // The form is only left after a successful update; a failed add keeps the
                        // form open with its error message shown.
                        if (UpdateUserDatabase())
                        {
                            OnActionEnd();
                        }
                    }
                    else
                    {
                        this.colControls["lblErrorMessage"].MainText = ValidationMsg;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process(string.Format("{0}{1}{2}{3}", "AddEditUser.cs - ", this.m_actionAddEditUser, " User : ", ex.Message));
            }

        }

        #endregion
    }
}
