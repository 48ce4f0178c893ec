/*
 * Carries a title, message and image string, each stored as an XML attribute.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public class ConfirmationMessage
    {
        /// <summary>
        /// Explicit attribute names keep the XML format fixed even if these properties are renamed.
        /// </summary>
        [XmlAttribute("Title")]
        public string Title { get; set; }
        [XmlAttribute("Message")]
        public string Message { get; set; }
        [XmlAttribute("Image")]
        public string Image { get; set; }    
    }
}
