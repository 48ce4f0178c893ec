/*
 * Shows the user accounts held by the shared UserManagement singleton in a five-row paged table,
 * and lets the operator page through them and add, edit or disable users. When the page receives
 * data, OnDataFromPreviousForm restores the page saved in UserManagement.Instance.CurrentPage.
 * InitPagination then counts the built-in rows shown for the signed-in user and works out the page
 * total, and PaginationAction fills the table for one page. The navigation handlers change
 * m_currentPage before calling PaginationAction, which reads that field to decide whether to add
 * the built-in rows. Selecting a row decides which of Edit and Disable are enabled, and Disable
 * saves the change through UserManagement and redraws the current page.
 */
using Agilent.Instrumentation.Framework.Bluejay;
using System;
using System.Linq;
using WinForm = System.Windows.Forms;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    /// <summary>
    /// User Management Page
    /// </summary>
    internal class UserManagementPage : AppBase
    {
        #region Constant fields
        /// <summary>
        /// Name of the built-in administrator. It is compared case-insensitively against the
        /// signed-in user, but matched exactly when it is looked up in DefaultUserList.
        /// </summary>
        private const string DEFAULT_ADMIN = "Admin";
        /// <summary>
        /// Status texts written into the third cell of each row and read back by
        /// SelectedIndex_OnChanged to decide which buttons to enable.
        /// </summary>
        const string STATUS_DISABLED = "Disabled";
        const string STATUS_ACTIVE = "Active";
        #endregion
        #region Private fields
        UIScrollTable tbUserList = null;
        /// <summary>
        /// Page numbers are 1-based; m_totalPage stays 1 until InitPagination computes it.
        /// </summary>
        private int m_currentPage = 1;
        private int m_totalPage = 1;
        /// <summary>
        /// Number of built-in account rows put on page 1 ahead of UserList entries: 0 for ordinary
        /// users, 1 for the administrator, 2 for Service level.
        /// </summary>
        private int m_numberOfDefaultUser = 0;
        private int m_selectedIndex;
        /// <summary>
        /// Username from the first cell of the selected row, used by the Edit and Disable handlers.
        /// </summary>
        private string m_currentSelectedUser;
        /// <summary>
        /// Replaced by the lookup result in btnDisableUser_OnClick; the initial instance is not
        /// read.
        /// </summary>
        private UserInfo m_disableUserInfo = new UserInfo();
        /// <summary>
        /// Scratch value for the status cell of the row being built in PaginationAction.
        /// </summary>
        private string m_statusString;
        #endregion

        #region AppBase virtual members
        public override void OnLoad()
        {
            // Every other method uses tbUserList, so the table control must be fetched here before
            // any data arrives.
            tbUserList = (UIScrollTable)colControls["stUserManagementTable"];
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // 讀取上個螢幕最後讀取的Page
            if (UserManagement.Instance.CurrentPage > 0)
            {
                // A stored page of 0 or less keeps the default of page 1.
                m_currentPage = UserManagement.Instance.CurrentPage;
            }
            

            // 初始化分頁資訊
            InitPagination();

            // 顯示最後各是頁面
            PaginationAction(m_currentPage);

            // 關閉Progress Bar
            StaticControl.Instance.CloseProgressDialog();

            base.OnDataFromPreviousForm(objParams);
        }



        public override void OnDispose()
        {

            base.OnDispose();
        }
        #endregion

        #region AppBase private methods
        /// <summary>
        /// Sets m_numberOfDefaultUser and m_totalPage; it must run before PaginationAction, which
        /// depends on both.
        /// </summary>
        private void InitPagination()
        {
            // 是否是預設的Admin
            if (string.Compare(UserManagement.Instance.CurrentUser.Username.ToLower(), DEFAULT_ADMIN.ToLower()) == 0)
            {
                // Name test first, so an administrator account reserves one built-in row whatever
                // its access level.
                m_numberOfDefaultUser = 1;
            }
            // 是否是Access Level Service
            else if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Service)
            {
                // Service level reserves two rows, but PaginationAction adds every entry of
                // DefaultUserList for this user.
                m_numberOfDefaultUser = 2;
            }

            // 總共有幾頁
            m_totalPage = (UserManagement.Instance.UserList.Count + m_numberOfDefaultUser) / 5;
            // Rounds the page count up. For example, 8 users plus 1 built-in row gives 9 rows, and
            // 9 / 5 = 1 with remainder 4, so there are 2 pages.
            if ((UserManagement.Instance.UserList.Count + m_numberOfDefaultUser) % 5 > 0)
            {
                m_totalPage++;
            }

            // With a single page the page controls are left as they are.
            if (m_totalPage > 1)
            {
                colControls["lblPage"].UIVisible = true;
                colControls["txtCurrentPage"].UIVisible = true;
                colControls["lblOfText"].UIVisible = true;
                colControls["lblTotalPage"].UIVisible = true;
                colControls["btnNextPage"].UIVisible = true;
                colControls["btnLastPage"].UIVisible = true;
                colControls["txtCurrentPage"].MainText = m_currentPage.ToString();
                colControls["lblTotalPage"].MainText = m_totalPage.ToString();
            }
        }

        private void PaginationAction(int goToPage)
        {
            // Window of UserList indexes for the page. For example, on page 2 with one built-in
            // row: end = 10 - 1 = 9 and start = 5 - 1 = 4, so indexes 4 to 8 are shown. On page 1
            // the range is 0 up to 5 - 1 = 4.
            int endIndex = 5 * goToPage;
            int startIndex = endIndex - 5;
            // Built-in rows take the first slots of page 1, so fewer UserList entries fit there.
            endIndex -= m_numberOfDefaultUser;

            
            //disable Edit
            EnableEditDisableUser(false, false);

            //Clear the list
            tbUserList.ClearList();

            // The page number is also stored in UserManagement.Instance.CurrentPage so that
            // OnDataFromPreviousForm can reopen this page.
            colControls["txtCurrentPage"].MainText = goToPage.ToString();
            
            //人工儲存
            UserManagement.Instance.CurrentPage = goToPage;

            // 是否顯示四個按鈕
            if (goToPage == 1)
            {
                // First and Previous are hidden on page 1. Next and Last may then be hidden again
                // below when page 1 is also the last page.
                colControls["btnFirstPage"].UIVisible = false;
                colControls["btnPreviousPage"].UIVisible = false;
                colControls["btnNextPage"].UIVisible = true;
                colControls["btnLastPage"].UIVisible = true;
            }
            else if (goToPage > 1)
            {
                colControls["btnFirstPage"].UIVisible = true;
                colControls["btnPreviousPage"].UIVisible = true;
            }

            if (goToPage < m_totalPage)
            {
                colControls["btnNextPage"].UIVisible = true;
                colControls["btnLastPage"].UIVisible = true;
            }
            else if (goToPage == m_totalPage)
            {
                // On the last page Next and Last are hidden, which keeps the increment handlers
                // from going past m_totalPage.
                colControls["btnNextPage"].UIVisible = false;
                colControls["btnLastPage"].UIVisible = false;
            }

            // 是否是第一頁, 是的話，show預設User並且讀取User
            if (m_currentPage == 1)
            {
                // service  
                if (UserManagement.Instance.CurrentUser.AccessLevel == AccessLevel.Service)
                {
                    // The page-1 test above reads m_currentPage, not goToPage, so every caller
                    // sets the field before calling.
                    foreach (var defaultUser in UserManagement.Instance.DefaultUserList)
                    {
                        tbUserList.AddItem(string.Format("{0}{1}{2}{3}{4}", defaultUser.Username, ",", defaultUser.AccessLevel, ",", STATUS_ACTIVE));
                    }
                }
                // Admin                
                else if (UserManagement.Instance.CurrentUser.Username.ToLower() == DEFAULT_ADMIN.ToLower())
                {
                    // Adds one row for the DefaultUserList entry whose name matches exactly.
                    tbUserList.AddItem(string.Format("{0}{1}{2}{3}{4}", UserManagement.Instance.DefaultUserList.SingleOrDefault(d => d.Username == DEFAULT_ADMIN).Username, ",", UserManagement.Instance.DefaultUserList.SingleOrDefault(d => d.Username == DEFAULT_ADMIN).AccessLevel, ",", STATUS_ACTIVE));
                }
            }
            else if (m_currentPage > 1)
            {
                // Later pages start earlier in UserList by the number of built-in rows that took
                // up space on page 1.
                startIndex -= m_numberOfDefaultUser;
            }


            for (; startIndex < endIndex; startIndex++)
            {
                // Stops the last page short when fewer users remain than the window allows.
                if (startIndex < UserManagement.Instance.UserList.Count)
                {
                    if (UserManagement.Instance.UserList[startIndex].IsActive)
                    {
                        m_statusString = STATUS_ACTIVE;
                    }
                    else
                    {
                        m_statusString = STATUS_DISABLED;
                    }

                    // Each row is "name,level,status"; the selection handler reads it back as
                    // three cells.
                    tbUserList.AddItem(string.Format("{0}{1}{2}{3}{4}", UserManagement.Instance.UserList[startIndex].Username, ",", UserManagement.Instance.UserList[startIndex].AccessLevel, ",", m_statusString));
                }
            }
        }

        /// <summary>
        /// 改變按鈕Enable的狀態
        /// </summary>
        /// <param name="uiEditUser_Enable">Edit 按鈕</param>
        /// <param name="uiDisableUser_Enable">Disable 按鈕</param>
        private void EnableEditDisableUser(bool uiEditUser_Enable, bool uiDisableUser_Enable)
        {
            // Called with false by PaginationAction and by invalid page input, so no stale
            // selection can be edited or disabled.
            colControls["btnEditUser"].UIEnabled = uiEditUser_Enable;
            colControls["btnDisableUser"].UIEnabled = uiDisableUser_Enable;
        }
        #endregion

        #region Pagination events
        [EventSubscription("UserManagementPage.btnFirstPage.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnFirstPage_OnClick(object sender, EventArgs e)
        {
            // Resets the field first because PaginationAction reads m_currentPage to decide on
            // built-in rows.
            m_currentPage = 1;
            PaginationAction(m_currentPage);
        }

        [EventSubscription("UserManagementPage.btnPreviousPage.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnPreviousPage_OnClick(object sender, EventArgs e)
        {
            // Previous is hidden on page 1, which keeps this at 1 or above.
            m_currentPage--;
            PaginationAction(m_currentPage);
        }

        [EventSubscription("UserManagementPage.btnNextPage.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnNextPage_OnClick(object sender, EventArgs e)
        {
            // Next is hidden on the last page, which keeps this at m_totalPage or below.
            m_currentPage++;
            PaginationAction(m_currentPage);
        }

        [EventSubscription("UserManagementPage.btnLastPage.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnLastPage_OnClick(object sender, EventArgs e)
        {
            m_currentPage = m_totalPage;
            PaginationAction(m_currentPage);
        }

        [EventSubscription("UserManagementPage.txtCurrentPage.UITextLostFocus", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void currentPage_LostFocus(object sender, EventArgs e)
        {
            // Kept so that out-of-range input can be undone.
            int lastPage = m_currentPage;

            if (colControls["txtCurrentPage"].MainText.Length > 0)
            {
                int parsedPage;
                if (!int.TryParse(colControls["txtCurrentPage"].MainText, out parsedPage))
                {
                    // Non-numeric text becomes 0 and then fails the range check below, as "abc"
                    // would.
                    parsedPage = 0;
                }
                m_currentPage = parsedPage;

                if (m_currentPage > 0 && m_currentPage <= m_totalPage)
                {
                   
                    PaginationAction(m_currentPage);
                }
                else
                {
                    EnableEditDisableUser(false, false);
                    ShowMessageBox("Page number is invalid. Enter page number within available range.", "User Management", WinForm.MessageBoxIcon.Warning, ButtonType.OK, true, true);
                    // ComponentLock is cleared after the message box closes, as in
                    // btnDisableUser_OnClick.
                    ComponentLock = false;
                    m_currentPage = lastPage;
                    colControls["txtCurrentPage"].MainText = m_currentPage.ToString();
                }
            }
            else
            {
                // Empty input is not an error; the box just shows the current page again.
                colControls["txtCurrentPage"].MainText = m_currentPage.ToString();
            }
        }
        #endregion
        #region Events
        [EventSubscription("UserManagementPage.btnCloseUserManagement.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnCloseUserManagement_OnClick(object sender, EventArgs e)
        {
            try
            {
                LoadForm("Settings", false);
            }
            catch (Exception err)
            {
                HandleException.Process("UserManagementPage.cs - btnCloseUserManagement_OnClick : " + err.Message);
            }
        }


        [EventSubscription("UserManagementPage.btnAddUser.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnAddUser_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Opens the shared add/edit form in Add mode and passes the signed-in username.
                LoadForm("AddEditUser", false, new String[] { "Add", UserManagement.Instance.CurrentUser.Username });
            }
            catch (Exception err)
            {
                HandleException.Process("UserManagementPage.cs - btnAddUser_OnClick : " + err.Message); 
            }
        }

        [EventSubscription("UserManagementPage.btnEditUser.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnEditUser_OnClick(object sender, EventArgs e)
        {
            try
            {
                // Passes the name from the last selected row; the Edit button is enabled only
                // after such a selection.
                LoadForm("AddEditUser", false, new String[] { "Edit", m_currentSelectedUser });
            }
            catch (Exception err)
            {
                HandleException.Process("UserManagementPage.cs - btnEditUser_OnClick : " + err.Message);
            }
        }

        [EventSubscription("UserManagementPage.btnDisableUser.Click", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void btnDisableUser_OnClick(object sender, EventArgs e)
        {
            int selectedIndex = -1;

            // Case-insensitive lookup of the selected name in UserList; built-in accounts can't
            // get here because Disable stays off for their rows.
            m_disableUserInfo = UserManagement.Instance.UserList.SingleOrDefault(y => y.Username.ToLower() == m_currentSelectedUser.ToLower());

            try
            {

                // ask if it wants to disable 
                WinForm.DialogResult dResult = ShowMessageBox("Are you sure you want to disable user '" + m_currentSelectedUser + "'?", "Disable User", WinForm.MessageBoxIcon.Warning, ButtonType.YesNo, true, true);
                ComponentLock = false;

                if (dResult == WinForm.DialogResult.Yes)
                {
                    //disable Edit
                    EnableEditDisableUser(false, false);

                    // Marks the looked-up object inactive; IndexOf then finds its slot so that it
                    // can be stored back before saving.
                    m_disableUserInfo.IsActive = false;
                    selectedIndex = UserManagement.Instance.UserList.IndexOf(m_disableUserInfo);

                    if (selectedIndex != -1)
                    {
                        UserManagement.Instance.UserList[selectedIndex] = m_disableUserInfo;
                        // The list is saved, the action is logged with event code 2403 under the
                        // signed-in user, and the page is redrawn so the row shows Disabled.
                        UserManagement.Instance.WriteUserInfo();
                        EventLogger.Instance.AddEvent(UserManagement.Instance.CurrentUser.Username, "2403", "Disable User: '" + m_currentSelectedUser + "'", String.Empty);
                        PaginationAction(m_currentPage);
                    }
                }
            }
            catch (Exception err)
            {

HandleException.Process("UserManagement.cs - btnDisableUser_OnClick : " + err.Message);
            }
        }

        [EventSubscription("UserManagementPage.stUserManagementTable.SelectedIndexChanged", typeof(Agilent.Instrumentation.Framework.EventBroker.Handlers.UserInterface))]
        public void SelectedIndex_OnChanged(object sender, EventArgs e)
        {
            // -1 means no row is selected, and then the buttons keep their state.
            if (tbUserList.SelectedIndex > -1)
            {
                m_selectedIndex = tbUserList.SelectedIndex;

                var selectedItems = tbUserList.Items[m_selectedIndex];
                m_currentSelectedUser = selectedItems[0];

                // Only rows with exactly three cells change the buttons.
                if (selectedItems.Count() == 3)
                {
                    // Service-level rows, disabled accounts and the administrator row can't be
                    // edited or disabled.
                    if (String.Compare(selectedItems[1].Trim().ToLower(), AccessLevel.Service.ToString().Trim().ToLower()) == 0|| String.Compare(selectedItems[2].Trim().ToLower(), STATUS_DISABLED.Trim().ToLower()) == 0 || String.Compare(selectedItems[0].Trim().ToLower(), DEFAULT_ADMIN.ToLower()) == 0)
                    {
                        EnableEditDisableUser(false, false);
                    }
                    else
                    {
                        if (String.Compare(selectedItems[0].Trim().ToLower(), UserManagement.Instance.CurrentUser.Username.Trim().ToLower()) == 0)
                        {
                            // Users may edit their own account but not disable it.
                            EnableEditDisableUser(true, false);
                        }
                        // 其他狀況全部enable
                        else
                        {
                            EnableEditDisableUser(true, true);
                        }

                        
                    }
                }
            } // end SelectedIndex > -1
        }
        #endregion

    }        
}
