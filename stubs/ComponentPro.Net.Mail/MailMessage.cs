// Stand-in for ComponentPro.Net.Mail.MailMessage (ComponentPro mail client): an HTML message.
using System.Collections.Generic;

namespace ComponentPro.Net.Mail
{
    /// <summary>
    /// A message: sender and recipient addresses, subject, HTML body and the paths of the files
    /// to attach.
    /// </summary>
    public class MailMessage
    {
        private readonly List<string> m_from = new List<string>();
        private readonly List<string> m_to = new List<string>();
        private readonly List<string> m_attachments = new List<string>();

        public List<string> From
        {
            get { return m_from; }
        }

        public List<string> To
        {
            get { return m_to; }
        }

        public string Subject { get; set; }

        public string BodyHtml { get; set; }

        public List<string> Attachments
        {
            get { return m_attachments; }
        }
    }
}
