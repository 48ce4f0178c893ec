/*
 * Validates email addresses with a regular expression and sends a MailMessage over SMTP through
 * the ComponentPro client, turning each outcome into an EmailServiceStatus. SendEmail rejects a
 * missing server, recipient or sender. It then calls TrySendEmail up to three times, pausing five
 * seconds after each failed attempt, and disposes the message once the loop ends. TrySendEmail
 * resolves the host through DNS, connects, authenticates only when credentials are given, converts
 * the message with ToMessage and sends it, closing and disposing its Smtp client in every case.
 * The class has no instance fields, so the shared Instance carries nothing between calls.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Threading;
using Smtp = ComponentPro.Net.Mail.Smtp;
namespace Agilent.Instrumentation.Framework.Core.Email
{
    /// <summary>
    /// Result of SendEmail; only Success means Send completed without an exception, and SendEmail's
    /// first three checks return NoOutGoingMailServer, NoRecipientEmail or NoSenderEmail without
    /// touching the network.
    /// </summary>
    public enum EmailServiceStatus
    {
        OutgoingMailServerNotFound,
        UsernameAndPasswordNotFound,
        InvalidUsernameOrPassword,
        NoOutGoingMailServer,
        NoSenderEmail,
        NoRecipientEmail,
        CannotSendEmail,
        CannotConnectServer,
        Success
    }

    public class EmailService
    {
        #region definition

        // Email Pattern
        private const string VALID_EMAIL_PATTERN = @"^(?("")(""" +
                                                  @".+?(?<!\\)""@)|" +
                                                  @"(([0-9a-z]((\.(?!\.))" +
                                                  @"|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                                                  @"(?(\[)" + @"(\[(\d{1,3}\.){3}\d{1,3}\])|" +
                                                  @"(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
        /// <summary>
        /// HTML footer offered to callers; it reaches a message only if the caller puts it into
        /// BodyHtml, because ToMessage copies the body unchanged.
        /// </summary>
        public const string DO_NOT_REPLY_TEXT = "<br><br><i>This is an auto-generated email, please do not reply to it.</i></br></br>";
        // Retry Counter
        private const int MAX_RETRY = 3;

        #endregion

        #region Singleton

        private static EmailService s_instance;
        public static EmailService Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new EmailService();
                return s_instance;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Matches case-insensitively against VALID_EMAIL_PATTERN. The part before @ is either
        /// quoted, or starts and ends with a letter or digit with no two dots in a row. The part
        /// after @ is either a bracketed four-number IPv4 literal or dot-separated labels. A null
        /// argument makes Regex.IsMatch throw, which is logged and reported as false.
        /// </summary>
        public bool IsValidEmail(string email)
        {
            try
            {
                return Regex.IsMatch(email, VALID_EMAIL_PATTERN, RegexOptions.IgnoreCase);
            }
            catch (Exception e)
            {
                HandleException.Process("IsValidEmail", e);
                return false;
            }
        }

        /// <summary>
        /// Send email based on email model and retry counter
        /// if fail, retry max 3 times
        /// This service is thread unsafe.
        /// </summary>
        /// <param name="server">email server</param>
        /// <param name="port">email port</param>
        /// <param name="username">email username</param>
        /// <param name="password">email password</param>
        /// <param name="msg">email message</param>
        /// <param name="useSSL">use explicit SSL</param>
        /// <returns>status of sending the email</returns>
        public EmailServiceStatus SendEmail(string server, int port, string username, string password, MailMessage msg, bool useSSL)
        {
            // Counts failed attempts only, so on success the logged value is the number of earlier
            // failures, e.g. fail, fail, succeed logs 2.
            int retryCounter = 0;
            // The checks run in this order, so a message with both an empty To list and an empty
            // From list returns NoRecipientEmail; these early returns leave msg undisposed.
            if (server.Length == 0)
                return EmailServiceStatus.NoOutGoingMailServer;
            if (msg.To.Count == 0)
                return EmailServiceStatus.NoRecipientEmail;
            if (msg.From.Count == 0)
                return EmailServiceStatus.NoSenderEmail;

            // Always overwritten because the loop runs at least once; after three failures it
            // holds the status of the third attempt, which may differ from the first two.
            EmailServiceStatus retval = EmailServiceStatus.Success;

            while (retryCounter < MAX_RETRY)
            {
                // try to send first
                retval = TrySendEmail(server, port, username, password, msg, useSSL);
                
                if (retval != EmailServiceStatus.Success)
                {
                    // The five-second sleep follows every failure, including the third, so three
                    // failures block the calling thread for about fifteen seconds plus the time
                    // the attempts take.
                    retryCounter += 1;
                    DebugLogger.Instance.AddDebug("EmailService", "SendEMail", string.Format("Cannot send email. Retry counter: {0} ", retryCounter));
                    // then sleep some time for SMTP have some break
                    System.Threading.Thread.Sleep(5000);
                }
                else
                {
                    DebugLogger.Instance.AddDebug("EmailService", "SendEMail", string.Format("Sent email successfully at retry counter: {0} ", retryCounter));
                    break;
                }
            }

            // Disposal happens here whatever retval is, so a message that reached the retry loop
            // should not be reused by the caller.
            if (msg != null)
            {
                msg.Dispose();
            }

            return retval;
        }

        /// <summary>
        /// Try to send the email once.
        /// </summary>
        /// <returns>Success if send email successfully.</returns>
        private EmailServiceStatus TrySendEmail(string server, int port, string username, string password, MailMessage msg, bool useSSL)
        {
            // check HostName
            try
            {
                // Resolving the trimmed name first makes an unknown host fail before any SMTP
                // work: an empty address list gives CannotConnectServer, while a lookup exception
                // gives CannotSendEmail.
                var serverIp = Dns.GetHostEntry(server.Trim());
                if (serverIp.AddressList != null && serverIp.AddressList.Length > 0)
                {
                    server = server.Trim();
                }
                else
                {
                    HandleException.Process("TrySendEmail:GetHostEntry", "Cannot find IP based on HostName");
                    return EmailServiceStatus.CannotConnectServer;
                }
            }
            catch (Exception e)
            {
                HandleException.Process("TrySendEmail:GetHostEntry", e);
                return EmailServiceStatus.CannotSendEmail;
            }

            // Created outside the try so the finally block always has a client to disconnect and
            // dispose, whichever return path is taken.
            Smtp theSmtp = new Smtp();

            try
            {
                // connect To email
                if (port < 0)
                {
                    // A negative port lets the client use its default port; zero or any positive
                    // value is passed through as given. useSSL selects explicit security, which
                    // upgrades the plain connection rather than opening an encrypted one.
                    if (useSSL)
                        theSmtp.Connect(server, ComponentPro.Net.SecurityMode.Explicit);
                    else
                        theSmtp.Connect(server);
                }
                else
                {
                    if (useSSL)
                        theSmtp.Connect(server, port, ComponentPro.Net.SecurityMode.Explicit);
                    else
                        theSmtp.Connect(server, port);
                }

                // authenticate client
                if (username != null && password != null && username.Length > 0 && password.Length > 0)
                    theSmtp.Authenticate(username, password,
                                         ComponentPro.Net.Mail.SmtpAuthenticationMethod.NotSpecified);

                //Converting from Model to ComponentPro.Net.Mail.MailMessage
                var theMessage = ToMessage(msg);
                // ToMessage returns null only after logging a conversion exception, and that is
                // reported as CannotSendEmail.
                if (theMessage != null)
                    theSmtp.Send(theMessage);
                else{
                    return EmailServiceStatus.CannotSendEmail;
                }

                return EmailServiceStatus.Success;
            }
            catch (ComponentPro.Net.Mail.SmtpException smtpEx)
            {
                // When the server sent a reply, its code decides: 530 (authentication required)
                // maps to UsernameAndPasswordNotFound, 535 (credentials rejected) maps to
                // InvalidUsernameOrPassword, and any other code maps to CannotSendEmail.
                HandleException.Process("TrySendEmail", smtpEx);
                HandleException.Process("TrySendEmail", smtpEx.Status);
                if (smtpEx != null && smtpEx.Response != null)
                {

                    HandleException.Process("TrySendEmail:Exception Response code:", smtpEx.Response.Code);

                    if (smtpEx.Response.Code == 530)
                        return EmailServiceStatus.UsernameAndPasswordNotFound;

                    if (smtpEx.Response.Code == 535)
                        return EmailServiceStatus.InvalidUsernameOrPassword;

                    return EmailServiceStatus.CannotSendEmail;

                }
                else
                {
                    // Without a server reply the client's status decides, e.g. ConnectionFailed
                    // gives OutgoingMailServerNotFound and any status not listed gives
                    // CannotSendEmail.
                    if (smtpEx.Status == ComponentPro.Net.Mail.MailClientExceptionStatus.CommunicationError)
                        return EmailServiceStatus.CannotConnectServer;
                    if (smtpEx.Status == ComponentPro.Net.Mail.MailClientExceptionStatus.AuthenticationFailed)
                        return EmailServiceStatus.UsernameAndPasswordNotFound;
                    if (smtpEx.Status == ComponentPro.Net.Mail.MailClientExceptionStatus.ConnectionFailed)
                        return EmailServiceStatus.OutgoingMailServerNotFound;
                    return EmailServiceStatus.CannotSendEmail;
                }
            }

            catch (Exception e)
            {
                HandleException.Process("TrySendEmail", e);
                return EmailServiceStatus.CannotSendEmail;
            }
            finally
            {
                // Runs after every return in the try and the catches, including Success, so each
                // attempt opens and closes its own connection; Disconnect is called only while the
                // client is still connected.
                if (theSmtp != null)
                {
                    if (theSmtp.IsConnected)
                        theSmtp.Disconnect();
                    theSmtp.Dispose();
                    theSmtp = null;
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Convert send mail model (Email.MailMessage) to other mail format (ComponentPro.Net.Mail.MailMessage)
        /// </summary>
        /// <param name="msg">model as send mail model format.</param>
        /// <returns>output mail message as ComponentPro.Net.Mail.MailMessage instance.</returns>
        private ComponentPro.Net.Mail.MailMessage ToMessage(MailMessage msg)
        {
            // Copies senders, recipients, subject, HTML body and attachment entries into a
            // ComponentPro message and skips null or empty collections. Any exception is logged
            // and turned into null.
            try
            {
                ComponentPro.Net.Mail.MailMessage theMessage = new ComponentPro.Net.Mail.MailMessage();
                // from
                if (msg.From != null && msg.From.Count > 0)
                {
                    foreach (string sFrom in msg.From)
                        theMessage.From.Add(sFrom);
                }
                // to
                if (msg.To != null && msg.To.Count > 0)
                {
                    foreach (string sTo in msg.To)
                        theMessage.To.Add(sTo);
                }
                // subject
                theMessage.Subject = msg.Subject;
                // body
                theMessage.BodyHtml = msg.BodyHtml;
                // attachments
                if (msg.Attachments != null && msg.Attachments.Count > 0)
                {
                    foreach (string sAttachment in msg.Attachments)
                        theMessage.Attachments.Add(sAttachment);
                }
                return theMessage;
            }
            catch (Exception e)
            {
                HandleException.Process("ToMessage", e);
                return null;
            }
        }
        #endregion


        #endregion
    }
}
