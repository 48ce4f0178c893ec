// Stand-in for ComponentPro.Net.Mail.MailClientExceptionStatus (ComponentPro mail client).
namespace ComponentPro.Net.Mail
{
    /// <summary>
    /// What an SmtpException failed on: reaching the server, talking to it, logging in, or the
    /// server's answer (see SmtpException.Response).
    /// </summary>
    public enum MailClientExceptionStatus
    {
        ConnectionFailed,
        CommunicationError,
        AuthenticationFailed,
        ProtocolError
    }
}
