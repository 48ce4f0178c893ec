using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Agilent.Instrumentation.Framework.Bluejay.BluejaySettings;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>
    /// Users of the instrument: log in and out, the current user and its permissions. The default
    /// accounts (Admin and the service user) come from Settings\DefaultUserInfo.xml beside the
    /// application; the users added on the instrument are kept in UserInfo.xml under the storage
    /// settings folder.
    /// </summary>
    internal class UserManagement
    {
        #region Constants
        private const string USER_INFO_FILE_NAME = "UserInfo.xml";
        private const string DEFAULT_USER_INFO_FILE_NAME = "DefaultUserInfo.xml";
        private const string USERS_ELEMENT = "Users";
        private const string USER_ELEMENT = "User";
        private const string EMAIL_ELEMENT = "Email";
        private const int USERS_PER_PAGE = 5;
        private const string DEFAULT_ADMIN = "Admin";
        private const string INVALID_LOGIN = "Invalid user name or password.";
        private const string DISABLED_USER = "This user account is disabled.";
        #endregion

        #region Fields
        private static UserManagement m_instance = null;
        private static readonly object m_lock = new object();
        private List<UserInfo> m_userList = new List<UserInfo>();
        private List<UserInfo> m_defaultUserList = null;
        private UserInfo m_currentUser = null;
        #endregion

        #region Properties
        public static UserManagement Instance
        {
            get
            {
                lock (m_lock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new UserManagement();
                    }
                    return m_instance;
                }
            }
        }

        /// <summary>
        /// Users added on the instrument, in the order they are listed.
        /// </summary>
        public List<UserInfo> UserList
        {
            get { return m_userList; }
            set { m_userList = value; }
        }

        /// <summary>
        /// The default accounts; null until Initialize has run.
        /// </summary>
        public List<UserInfo> DefaultUserList
        {
            get { return m_defaultUserList; }
        }

        public UserInfo CurrentUser
        {
            get { return m_currentUser; }
        }

        public bool IsLogin
        {
            get { return m_currentUser != null; }
        }

        public string LastLoginUsername { get; set; }

        /// <summary>
        /// The page of the user management list last shown.
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// Name of the default service account.
        /// </summary>
        public string DefaultServiceUserName
        {
            get
            {
                UserInfo service = m_defaultUserList == null ? null : m_defaultUserList.FirstOrDefault(u => u.AccessLevel == AccessLevel.Service);
                return service == null ? string.Empty : service.Username;
            }
        }

        public string UserInfoFilePath
        {
            get { return string.Format("{0}/{1}", PathCollection.StorageSettingFolderPath, USER_INFO_FILE_NAME); }
        }

        public string DefaultUserInfoFilePath
        {
            get { return string.Format("{0}{1}", PathCollection.AppPathSettingsFolderPath, DEFAULT_USER_INFO_FILE_NAME); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the default accounts and the instrument's users.
        /// </summary>
        public void Initialize()
        {
            m_defaultUserList = ReadUserInfo(DefaultUserInfoFilePath);
            m_userList = File.Exists(UserInfoFilePath) ? ReadUserInfo(UserInfoFilePath) : new List<UserInfo>();
        }

        /// <summary>
        /// Logs the user in. Returns an empty string on success, else the text to show.
        /// </summary>
        public string Login(string username, string password)
        {
            if (m_defaultUserList == null)
            {
                Initialize();
            }

            UserInfo user = FindUser(username);
            if (user == null || user.Password != password)
            {
                EventLogger.Instance.AddEvent(username, "2400", "Login", "Login failed");
                return INVALID_LOGIN;
            }

            if (!user.IsActive)
            {
                EventLogger.Instance.AddEvent(username, "2400", "Login", "Login refused: user disabled");
                return DISABLED_USER;
            }

            m_currentUser = user;
            EventLogger.Instance.AddEvent(user.Username, "2400", "Login", string.Empty);
            // Publishes the new user name to the status bar through CoreIntergration.
            CoreIntergration.Instance.User = user.Username;
            return string.Empty;
        }

        public void Logout()
        {
            if (m_currentUser != null)
            {
                EventLogger.Instance.AddEvent(m_currentUser.Username, "2400", "Logout", string.Empty);
            }
            m_currentUser = null;
            CoreIntergration.Instance.User = string.Empty;
        }

        /// <summary>
        /// A permission belongs to the access level of its hundreds (1xx Standard, 2xx Advanced);
        /// a user holds the permissions of its level and of every lower level.
        /// </summary>
        public bool GetPermission(UserPermission permission)
        {
            if (m_currentUser == null)
            {
                return false;
            }
            return (int)m_currentUser.AccessLevel >= ((int)permission / 100) * 100;
        }

        public bool AddUser(string username, string password, AccessLevel accessLevel, List<string> emailList, bool emailAlertOnRun, bool emailAlertOnError)
        {
            if (!string.IsNullOrEmpty(IsValidUserName(username)))
            {
                return false;
            }

            UserInfo user = new UserInfo();
            user.Username = username;
            user.Password = password;
            user.AccessLevel = accessLevel;
            user.EmailList = emailList ?? new List<string>();
            user.EmailAlertOnRun = emailAlertOnRun;
            user.EmailAlertOnError = emailAlertOnError;
            user.IsActive = true;
            m_userList.Add(user);
            return true;
        }

        /// <summary>
        /// Returns an empty string when the name can be given to a new user, else the reason.
        /// </summary>
        public string IsValidUserName(string username)
        {
            if (string.IsNullOrEmpty(username) || username.Trim().Length == 0)
            {
                return "Enter a user name into the User Name field.";
            }
            if (username.IndexOfAny(new char[] { ',', '<', '>', '&', '"', '\\', '/' }) >= 0)
            {
                return "The user name contains an invalid character.";
            }
            if (FindUser(username) != null)
            {
                return "The user name already exists. Enter another user name.";
            }
            return string.Empty;
        }

        /// <summary>
        /// Pattern that splits a user name into its letters and its trailing number, for sorting.
        /// </summary>
        public string GetNumericAlphabetString()
        {
            return @"^(?<Alpha>\D*)(?<Numeric>\d*)";
        }

        /// <summary>
        /// Writes the instrument's users to the storage file.
        /// </summary>
        public void WriteUserInfo()
        {
            try
            {
                string folder = Path.GetDirectoryName(UserInfoFilePath);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                XElement root = new XElement(USERS_ELEMENT);
                foreach (UserInfo user in m_userList)
                {
                    XElement element = new XElement(USER_ELEMENT,
                        new XAttribute("Username", user.Username),
                        new XAttribute("PasswordByte", user.PasswordByte ?? string.Empty),
                        new XAttribute("AccessLevel", user.AccessLevel),
                        new XAttribute("IsActive", user.IsActive),
                        new XAttribute("EmailAlertOnRun", user.EmailAlertOnRun),
                        new XAttribute("EmailAlertOnError", user.EmailAlertOnError));
                    if (user.EmailList != null)
                    {
                        foreach (string email in user.EmailList)
                        {
                            element.Add(new XElement(EMAIL_ELEMENT, email));
                        }
                    }
                    root.Add(element);
                }
                new XDocument(root).Save(UserInfoFilePath);
            }
            catch (Exception ex)
            {
                HandleException.Process("UserManagement.WriteUserInfo", ex);
            }
        }

        /// <summary>
        /// The page of the user management list that shows the user, or -1 when there is none.
        /// The default rows the current user sees come first on page 1.
        /// </summary>
        public int UserAtPageNo(string username)
        {
            int index = m_userList.FindIndex(u => string.Compare(u.Username, username, true) == 0);
            if (index < 0)
            {
                return -1;
            }

            int defaultRows = 0;
            if (m_currentUser != null && m_currentUser.AccessLevel == AccessLevel.Service)
            {
                defaultRows = m_defaultUserList == null ? 0 : m_defaultUserList.Count;
            }
            else if (m_currentUser != null && string.Compare(m_currentUser.Username, DEFAULT_ADMIN, true) == 0)
            {
                defaultRows = 1;
            }

            return (index + defaultRows) / USERS_PER_PAGE + 1;
        }

        /// <summary>
        /// The folders of one export choice. An Advanced user exporting run data gets every user's
        /// folder except the service user's.
        /// </summary>
        public string[] FilterSelectedFolder(string folderPath, string folderName)
        {
            if (m_currentUser != null && m_currentUser.AccessLevel == AccessLevel.Advanced && Directory.Exists(folderPath)
                && string.Compare(Path.GetFileName(folderPath.TrimEnd('/', '\\')), "RunData", true) == 0)
            {
                return Directory.GetDirectories(folderPath)
                    .Where(d => string.Compare(Path.GetFileName(d), DefaultServiceUserName, true) != 0).ToArray();
            }
            return new string[] { folderPath };
        }

        private UserInfo FindUser(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }

            IEnumerable<UserInfo> users = m_defaultUserList == null ? m_userList : m_defaultUserList.Concat(m_userList);
            return users.FirstOrDefault(u => string.Compare(u.Username, username, true) == 0);
        }

        private List<UserInfo> ReadUserInfo(string path)
        {
            List<UserInfo> users = new List<UserInfo>();
            try
            {
                foreach (XElement element in XDocument.Load(path).Root.Elements(USER_ELEMENT))
                {
                    UserInfo user = new UserInfo();
                    user.Username = (string)element.Attribute("Username");
                    user.PasswordByte = (string)element.Attribute("PasswordByte");
                    user.AccessLevel = (AccessLevel)Enum.Parse(typeof(AccessLevel), (string)element.Attribute("AccessLevel"), true);
                    user.IsActive = (bool?)element.Attribute("IsActive") ?? true;
                    user.EmailAlertOnRun = (bool?)element.Attribute("EmailAlertOnRun") ?? false;
                    user.EmailAlertOnError = (bool?)element.Attribute("EmailAlertOnError") ?? false;
                    user.EmailList = element.Elements(EMAIL_ELEMENT).Select(e => e.Value).ToList();
                    users.Add(user);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("UserManagement.ReadUserInfo", ex);
            }
            return users;
        }
        #endregion
    }
}
