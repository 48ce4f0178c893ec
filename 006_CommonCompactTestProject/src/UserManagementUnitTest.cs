using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.UI.UIScrollTable;

namespace CommonCompactTestProject
{
    /// <summary>
    /// User management as the Admin does it: Add New User and Edit User (AddEditUser), then Disable
    /// on the User Management page, in the program's window. The instrument's users are kept under a
    /// temporary storage root.
    /// </summary>
    [TestClass]
    public class UserManagementUnitTest
    {
        private string m_previousRoot;

        [TestInitialize]
        public void Setup()
        {
            ProgramWindow.Open();
            m_previousRoot = AppSetting.AppRootFolder;
            AppSetting.AppRootFolder = Path.Combine(Path.GetTempPath(), "UserManagementUnitTest");
            if (Directory.Exists(AppSetting.AppRootFolder))
            {
                Directory.Delete(AppSetting.AppRootFolder, true);
            }
            CoreIntergration.Instance.OnUserChanged = delegate { };
            UserManagement.Instance.Initialize();
            UserManagement.Instance.CurrentPage = 0;
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));
        }

        [TestCleanup]
        public void Cleanup()
        {
            UserManagement.Instance.Logout();
            AppSetting.AppRootFolder = m_previousRoot;
            UserManagement.Instance.Initialize();
            ProgramWindow.Close();
        }

        private static void AddEdit(string action, string user, string password)
        {
            SmoothListbox page = ProgramWindow.Show("MainPanel", "AddEditUser", action, user);
            if (action == "Add")
            {
                page.CurrentLoadedControls["txtUserName"].MainText = user;
            }
            page.CurrentLoadedControls["txtPassword"].MainText = password;
            page.CurrentLoadedControls["txtConfirmPassword"].MainText = password;
            ProgramWindow.Click(page, "btnOKAddEditUser");
        }

        /// <summary>
        /// An added user logs in with its password and, once edited, with the new one only; the
        /// user management page lists it, and after Disable (confirmed) its login is refused, also
        /// after the users are read again from storage.
        /// </summary>
        [TestMethod]
        public void TestAddEditDisableUser()
        {
            AddEdit("Add", "operator7", "pw1");
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("operator7", "pw1"));
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));

            AddEdit("Edit", "operator7", "pw2");
            Assert.AreNotEqual(string.Empty, UserManagement.Instance.Login("operator7", "pw1"));
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("operator7", "pw2"));
            Assert.AreEqual(string.Empty, UserManagement.Instance.Login("Admin", "admin"));

            // The OK of the add and edit screen led back to the user management page.
            SmoothListbox list = ProgramWindow.Page("MainPanel");
            Assert.AreEqual("UserManagementPage", list.FormName);
            UIScrollTable table = (UIScrollTable)list.CurrentLoadedControls["stUserManagementTable"];
            int row = 0;
            while (table.Items[row][0] != "operator7")
            {
                row++;
            }
            table.SelectedIndex = row;
            List<string> messages = new List<string>();
            ProgramWindow.Answer("Yes", messages);
            ProgramWindow.Click(list, "btnDisableUser");

            CollectionAssert.AreEqual(new string[] { "Are you sure you want to disable user 'operator7'?" }, messages);
            Assert.AreEqual("Disabled", table.Items[row][2]);
            Assert.AreEqual("This user account is disabled.", UserManagement.Instance.Login("operator7", "pw2"));
            UserManagement.Instance.Initialize();
            Assert.AreEqual("This user account is disabled.", UserManagement.Instance.Login("operator7", "pw2"));
        }
    }
}
