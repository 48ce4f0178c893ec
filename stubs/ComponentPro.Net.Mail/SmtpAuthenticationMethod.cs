// Stand-in for ComponentPro.Net.Mail.SmtpAuthenticationMethod (ComponentPro mail client).
namespace ComponentPro.Net.Mail
{
    /// <summary>
    /// NotSpecified lets client and server agree on the method.
    /// </summary>
    public enum SmtpAuthenticationMethod
    {
        NotSpecified
    }
}
