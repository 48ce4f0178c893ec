/*
 * Holds the parts of an email as plain mutable data: recipient and sender address lists, a
 * subject, an HTML body and a list of attachment strings.
 */
using System.Collections.Generic;

namespace Agilent.Instrumentation.Framework.Core.Email
{
    public class MailMessage
    {
        private List<string> _to;
        public List<string> To
        {
            get { return _to; }
            set { _to = value; }
        }

        private List<string> _from;
        public List<string> From
        {
            get { return _from; }
            set { _from = value; }
        }

        private string _subject;
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        private string _bodyHtml;
        public string BodyHtml
        {
            get { return _bodyHtml; }
            set { _bodyHtml = value; }
        }

        private List<string> _attachments;

        public List<string> Attachments
        {
            get { return _attachments; }
            set { _attachments = value; }
        }

        /// <summary>
        /// Starts all three lists empty so callers can add at once; Subject and BodyHtml stay null
        /// until set.
        /// </summary>
        public MailMessage()
        {
            To = new List<string>();
            From = new List<string>();
            Attachments = new List<string>();
        }

        /// <summary>
        /// The null checks let repeat calls pass, but afterwards all three lists are null. Clear
        /// also empties any list a caller handed in through a setter, since the property holds that
        /// same list.
        /// </summary>
        public void Dispose()
        {
            if (To != null)
            {
                To.Clear();
                To = null;
            }
            if (From != null)
            {
                From.Clear();
                From = null;
            }
            if (Attachments != null)
            {
                Attachments.Clear();
                Attachments = null;
            }
        }
    }
}
