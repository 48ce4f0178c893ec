/*
 * Holds the outgoing mail server settings as a serializable object whose public properties map to
 * named XML elements, so XmlSerializer reads and writes it by those element names. The port is
 * kept as text, and GetSMTPPort turns it into a number when it is needed.
 */
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    [System.Serializable]
    public class EmailSettings
    {
        private string smtp;
        private string smtpport;
        private string emailaddress;
        private string username;
        private string password;
        private bool usessl;

        [XmlElement("SMTP")]
        public string SMTP
        {
            get { return smtp; }
            set { smtp = value; }
        }

        [XmlElement("SMTPPort")]
        public string SMTPPort
        {
            get { return smtpport; }
            set { smtpport = value; }
        }

        [XmlElement("EmailAddress")]
        public string EmailAddress
        {
            get { return emailaddress; }
            set { emailaddress = value; }
        }

        [XmlElement("Username")]
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        [XmlElement("Password")]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        [XmlElement("UseSSL")]
        public bool UseSSL
        {
            get { return usessl; }
            set { usessl = value; }
        }

        /// <summary>
        /// Returns the port as an int, or -1 when the text is not a valid 32-bit number. For
        /// example, "587" gives 587, "abc" or "99999999999" give -1, and a null port gives 0.
        /// </summary>
        public int GetSMTPPort()
        {
            try
            {
                return System.Convert.ToInt32(SMTPPort);
            }
            catch (System.Exception)
            {

                return -1;
            }
        }
    }
}
