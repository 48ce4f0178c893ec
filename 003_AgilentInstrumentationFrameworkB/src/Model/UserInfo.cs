/*
 * Holds one user account: name, password, email alert flags, active flag, email list and access
 * level. The password is kept in two forms, plain text in m_password and a Base64 string of its
 * UTF-16 bytes in m_passwordByte. Setting Password refreshes the Base64 form. Reading Password
 * rebuilds the plain text from PasswordByte when only the Base64 form is present. Dispose empties
 * and drops the email list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    internal class UserInfo
    {
        private string m_username;
        private string m_password;
        private bool m_emailAlertOnRun;
        private bool m_emailAlertOnError;
        private bool m_isActive;
        private List<string> m_emailList;
        private AccessLevel m_accessLevel;
        /// <summary>
        /// Base64 text of the password's UTF-16 (Encoding.Unicode) bytes; kept in step with
        /// m_password by the Password setter.
        /// </summary>
        private string m_passwordByte;

        public string Username
        {
            get
            {
                return m_username;
            }
            set
            {
                m_username = value;
            }
        }

        public string Password
        {
            get
            {
                // When the plain password is null or empty, it is decoded back from PasswordByte:
                // Base64 to bytes, then bytes read as UTF-16, so "YQBiAA==" gives "ab". If
                // PasswordByte is null here, Convert.FromBase64String throws
                // ArgumentNullException.
                if (string.IsNullOrEmpty(m_password))
                    m_password = new string(Encoding.Unicode.GetChars(Convert.FromBase64String(m_passwordByte)));

                
                return m_password;

            }
            set
            {
                m_password = value;
                // Encodes as UTF-16 then Base64, e.g. "ab" becomes bytes 61 00 62 00 and then
                // "YQBiAA==", the exact reverse of the getter's decoding.
                m_passwordByte = Convert.ToBase64String(Encoding.Unicode.GetBytes(m_password));
            }
        }

        public bool EmailAlertOnRun
        {
            get
            {
                return m_emailAlertOnRun;
            }
            set
            {
                m_emailAlertOnRun = value;
            }
        }

        public bool EmailAlertOnError
        {
            get
            {
                return m_emailAlertOnError;
            }
            set
            {
                m_emailAlertOnError = value;
            }
        }

        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                m_isActive = value;
            }
        }

        public List<string> EmailList
        {
            get
            {
                return m_emailList;
            }
            set
            {
                m_emailList = value;
            }
        }

        public AccessLevel AccessLevel
        {
            get
            {
                return m_accessLevel;
            }
            set
            {
                m_accessLevel = value;
            }
        }

        public string PasswordByte
        {
            get
            {
                return m_passwordByte;

            }
            set
            {
                m_passwordByte = value;
            }
        }

        public void Dispose()
        {
            // The null check makes a second call do nothing, since the first call sets EmailList
            // to null.
            if (EmailList != null)
            {
                EmailList.Clear();
                EmailList = null;
            }
        }

        private byte[] ConverToByteArray(string message)
        {
            // Copies the raw char memory, two bytes per char in the machine's native byte order,
            // so "ab" yields a 4-byte array.
            byte[] bytes = new byte[message.Length * sizeof(char)];
            System.Buffer.BlockCopy(message.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        private string ConvertToString(byte[] bytes)
        {
            // Reverses ConverToByteArray: the char count is half the byte count, so 4 bytes give a
            // 2-char string.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
