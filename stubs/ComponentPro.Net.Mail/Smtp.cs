// Stand-in for ComponentPro.Net.Mail.Smtp (ComponentPro mail client): an SMTP session, sent
// through System.Net.Mail.SmtpClient.
using System;
using System.Net;
using System.Net.Sockets;

namespace ComponentPro.Net.Mail
{
    /// <summary>
    /// SMTP client. Connect checks that the server answers on its port; Send hands the message to
    /// SmtpClient, which holds its own session per message.
    /// </summary>
    public class Smtp : IDisposable
    {
        private const int DEFAULT_PORT = 25;

        private string m_host;
        private int m_port;
        private SecurityMode m_security = SecurityMode.None;
        private NetworkCredential m_credential;
        private bool m_connected;

        public bool IsConnected
        {
            get { return m_connected; }
        }

        public void Connect(string host)
        {
            Connect(host, DEFAULT_PORT, SecurityMode.None);
        }

        public void Connect(string host, SecurityMode security)
        {
            Connect(host, DEFAULT_PORT, security);
        }

        public void Connect(string host, int port)
        {
            Connect(host, port, SecurityMode.None);
        }

        public void Connect(string host, int port, SecurityMode security)
        {
            try
            {
                // The probe connection closes at once, so unlike the library no SMTP session stays
                // open; each Send opens its own.
                using (TcpClient probe = new TcpClient())
                {
                    probe.Connect(host, port);
                }
            }
            catch (SocketException ex)
            {
                throw new SmtpException("Cannot connect to " + host + ":" + port + ": " + ex.Message,
                    MailClientExceptionStatus.ConnectionFailed, null, ex);
            }

            m_host = host;
            m_port = port;
            m_security = security;
            m_connected = true;
        }

        /// <summary>
        /// userName and password are only stored and method is ignored, so nothing reaches the
        /// server here; wrong credentials surface at Send as AuthenticationFailed for reply 530 or
        /// 535, whereas the library logs in at this call.
        /// </summary>
        public void Authenticate(string userName, string password, SmtpAuthenticationMethod method)
        {
            m_credential = new NetworkCredential(userName, password);
        }

        public void Send(MailMessage message)
        {
            if (!m_connected)
                throw new InvalidOperationException("Not connected.");

            using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage())
            using (System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(m_host, m_port))
            {
                foreach (string from in message.From)
                {
                    // SmtpClient takes one sender; further From addresses are shown as reply-to.
                    if (mail.From == null)
                        mail.From = new System.Net.Mail.MailAddress(from);
                    else
                        mail.ReplyToList.Add(from);
                }
                foreach (string to in message.To)
                    mail.To.Add(to);
                mail.Subject = message.Subject;
                mail.Body = message.BodyHtml;
                mail.IsBodyHtml = true;
                foreach (string path in message.Attachments)
                    mail.Attachments.Add(new System.Net.Mail.Attachment(path));

                client.EnableSsl = (m_security == SecurityMode.Explicit);
                if (m_credential != null)
                    client.Credentials = m_credential;

                try
                {
                    client.Send(mail);
                }
                catch (System.Net.Mail.SmtpException ex)
                {
                    int code = (int)ex.StatusCode;
                    MailClientExceptionStatus status = (code == 530 || code == 535)
                        ? MailClientExceptionStatus.AuthenticationFailed
                        : MailClientExceptionStatus.ProtocolError;
                    if (ex.InnerException is System.IO.IOException || ex.InnerException is SocketException)
                        throw new SmtpException(ex.Message, MailClientExceptionStatus.CommunicationError, null, ex);
                    throw new SmtpException(ex.Message, status, new SmtpResponse(code), ex);
                }
            }
        }

        public void Disconnect()
        {
            m_connected = false;
        }

        public void Dispose()
        {
            m_connected = false;
            m_credential = null;
        }
    }
}
