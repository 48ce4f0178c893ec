/*
 * Holds the auto-teach options: whether to run auto-verify on IHC, an auto-teach error flag and a
 * find-Z-offset duration. It saves them to, or loads them from, one XML file whose path comes from
 * BluejaySettings. Serialize writes the current instance, while Deserializer reads the file into a
 * new instance that the caller must use in place of the old one. ResetDefaultSettings only changes
 * memory, so Serialize must be called to keep the defaults.
 */
using System.Xml.Serialization;
using System.IO;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Bluejay.AutoTeaching
{
    public class AutoTeachSettings
    {
        /// <summary>
        /// The path is read once, when the instance is built. As a private field, XmlSerializer
        /// leaves it out of the XML, because it writes only public members.
        /// </summary>
        private string AUTO_TEACH_SETTINGS_XML_PATH = BluejaySettings.PathCollection.AutoTeachSettingsXmlFullPath;

		bool isRunAutoVerifyOnIHC;
        bool isAutoTeachError;
        int findZOffsetDuration;

        [XmlElement("RunAutoVerifyOnIHC")]
        public bool RunAutoVerifyOnIHC
        {
            get { return isRunAutoVerifyOnIHC; }
            set { isRunAutoVerifyOnIHC = value; }
        }

        [XmlElement("IsAutoTeachError")]
        public bool IsAutoTeachError
        {
            get { return isAutoTeachError; }
            set { isAutoTeachError = value; }
        }

        [XmlElement("FindZOffsetDuration")]
        public int FindZOffsetDuration
        {
            get { return findZOffsetDuration; }
            set { findZOffsetDuration = value; }
        }

        public void Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AutoTeachSettings));
            //Check file attribute
            FileInfo myFile = new FileInfo(AUTO_TEACH_SETTINGS_XML_PATH);
            // The read-only flag is cleared first so that StreamWriter can overwrite the file. The
            // Exists check lets the first save create the file.
            if (myFile.Exists && (myFile.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                myFile.Attributes = myFile.Attributes & ~FileAttributes.ReadOnly;
            }
            using (TextWriter writer = new StreamWriter(AUTO_TEACH_SETTINGS_XML_PATH))
            {
                serializer.Serialize(writer, this);
            }
        }

        public AutoTeachSettings Deserializer()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AutoTeachSettings));
            object obj = null;
            //Check file attribute
            FileInfo myFile = new FileInfo(AUTO_TEACH_SETTINGS_XML_PATH);
            if ((myFile.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                myFile.Attributes = myFile.Attributes & ~FileAttributes.ReadOnly;
            }
            using (TextReader reader = new StreamReader(AUTO_TEACH_SETTINGS_XML_PATH))
            {
                obj = serializer.Deserialize(reader);
            }
            // The result is a separate object, and the fields of this instance stay unchanged.
            return (AutoTeachSettings)obj;
        }

        public void ResetDefaultSettings()
        {
            this.IsAutoTeachError = false;
            this.RunAutoVerifyOnIHC = true;
            this.FindZOffsetDuration = 300;
        }
    }
}
