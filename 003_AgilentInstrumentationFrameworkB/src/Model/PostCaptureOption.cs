/*
 * One post-capture choice read from XML attributes: its PCR cycle count, design size text and
 * capture size value.
 */
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public class PostCaptureOption
    {
        [XmlAttribute]
        public int PCRCycles { get; set; }

        [XmlAttribute]
        public string DesignSize { get; set; }

        [XmlAttribute]
        public CaptureSizeInfo CaptureSize { get; set; }
    }
}
