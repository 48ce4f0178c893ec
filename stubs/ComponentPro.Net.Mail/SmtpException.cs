// Stand-in for ComponentPro.Net.Mail.SmtpException (ComponentPro mail client).
using System;

namespace ComponentPro.Net.Mail
{
    /// <summary>
    /// An SMTP failure; Response is null when the server gave no reply.
    /// </summary>
    public class SmtpException : Exception
    {
        private readonly MailClientExceptionStatus m_status;
        private readonly SmtpResponse m_response;

        public SmtpException(string message, MailClientExceptionStatus status, SmtpResponse response, Exception inner)
            : base(message, inner)
        {
            m_status = status;
            m_response = response;
        }

        public MailClientExceptionStatus Status
        {
            get { return m_status; }
        }

        public SmtpResponse Response
        {
            get { return m_response; }
        }
    }
}
