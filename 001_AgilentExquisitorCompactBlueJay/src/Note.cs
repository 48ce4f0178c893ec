/*
 * Stores notes as a list serialized under a Note root, with each entry carrying an integer ID and
 * arbitrary content.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    [XmlRoot("Note")]
    public class Note : List<NoteInfo>
    {
    }
    public class NoteInfo
    {
        /// <summary>
        /// XmlSerializer uses this constructor, so an entry read without an ID attribute keeps -1.
        /// </summary>
        public NoteInfo()
        {
            ID = -1;
        }

        public NoteInfo(int id, object content)
        {
            ID = id;
            Content = content;
        }

        [XmlAttribute]
        public int ID { get; set; }

        [XmlElement]
        public object Content { get; set; }
    }
}
