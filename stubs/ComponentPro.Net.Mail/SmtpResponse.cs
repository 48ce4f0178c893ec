// Stand-in for ComponentPro.Net.Mail.SmtpResponse (ComponentPro mail client): the server's reply.
namespace ComponentPro.Net.Mail
{
    /// <summary>
    /// The SMTP reply that made a command fail, for example 530 (authentication required) or 535
    /// (credentials rejected).
    /// </summary>
    public class SmtpResponse
    {
        private readonly int m_code;

        public SmtpResponse(int code)
        {
            m_code = code;
        }

        public int Code
        {
            get { return m_code; }
        }
    }
}
