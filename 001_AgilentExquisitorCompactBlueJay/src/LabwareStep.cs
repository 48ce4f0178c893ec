/*
 * Models deck-setup instructions read by XmlSerializer: a DeckSetupSteps root holding Step
 * elements, each with text, a labware ID, position data, images and nested sub-steps. Step and
 * Image implement INotifyPropertyChanged so bound views can follow edits, but only some properties
 * raise the event through each class's private RaisePropertyChanged. The plain auto-properties
 * change without any notification. Both classes are also marked [Serializable].
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Columns List class
    /// </summary>
    [Serializable]
    public class ColumnsList
    {
        /// <summary>
        /// column strings
        /// </summary>
        [XmlAttribute("Columns")]
        public string Columns { get; set; }
    }

    [Serializable]
    [XmlRoot(ElementName = "DeckSetupSteps")]
    public class DeckSetupSteps
    {
        /// <summary>
        /// Starts with an empty list, so a root with no Step elements loads as an empty list rather
        /// than null.
        /// </summary>
        public DeckSetupSteps()
        {
            this.StepList = new List<Step>();
        }

        /// <summary>
        /// [XmlElement] on a list puts each Step directly under the root with no wrapper element,
        /// unlike the wrapped Images and SubSteps arrays.
        /// </summary>
        [XmlElement("Step")]
        public List<Step> StepList { get; set; }
    }

    /// <summary>
    /// Steps class
    /// </summary>
    [Serializable]
    public class Step : INotifyPropertyChanged
    {
        /// <summary>
        /// StepIndex and LabwareID start at 0, and the other fields stay null until set. So
        /// ImagesList is null when the XML has no Images element.
        /// </summary>
        private uint m_stepIndex = 0;
        private string m_title;
        private string m_description;
        private List<Image> m_imagesList;
        private string m_hardwareDependencyType;
        private int m_labwareID = 0;

        /// <summary>
        /// Propperty changed event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// images list 
        /// </summary>
        [XmlArray("Images")]
        [XmlArrayItem("Image")]
        public List<Image> ImagesList
        {
            get { return this.m_imagesList; }
            // Raises the event on every assignment, even of the same list. Adding or removing
            // items inside the list raises nothing, because List<T> does not notify.
            set
            {
                m_imagesList = value;
                RaisePropertyChanged("ImagesList");
            }
        }

        /// <summary>
        /// List of substeps
        /// </summary>
        [XmlArray("SubSteps")]
        [XmlArrayItem("SubStep")]
        public List<Step> SubStepList { get; set; }

        /// <summary>
        /// step index
        /// </summary>
        [XmlAttribute("index")]
        public uint StepIndex
        {
            get { return this.m_stepIndex; }
            // Notifies on every set without comparing with the old value, so writing the same
            // index twice raises two events.
            set
            {
                this.m_stepIndex = value;
                RaisePropertyChanged("StepIndex");
            }
        }

        /// <summary>
        /// description
        /// </summary>
        [XmlAttribute("description")]
        public string Description
        {
            get
            {
                return this.m_description;
            }

            set
            {
                // String == compares contents, so assigning an equal string, or null over null,
                // returns early with no event. Title uses the same guard.
                if (m_description == value)
                {
                    return;
                }
                this.m_description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// LabwareID
        /// </summary>
        [XmlAttribute("LabwareID")]
        public int LabwareID
        {
            get { return this.m_labwareID; }
            // Like StepIndex, this raises the event on every assignment, even when the ID is
            // unchanged.
            set
            {
                m_labwareID = value;
                RaisePropertyChanged("LabwareID");
            }
        }

        /// <summary>
        /// Row 
        /// </summary>
        [XmlAttribute("Row")]
        public string Row { get; set; }

        /// <summary>
        /// Column
        /// </summary>
        [XmlAttribute("Column")]
        public int Column { get; set; }

        /// <summary>
        /// Written as a ColumnsLists wrapper of ColumnsList elements, each holding one Columns
        /// string attribute. Replacing this list raises no PropertyChanged.
        /// </summary>
        [XmlArray("ColumnsLists")]
        [XmlArrayItem("ColumnsList")]
        public List<ColumnsList> ColumnsLists { get; set; }

        /// <summary>
        /// visible
        /// </summary>
        [XmlAttribute("Visible")]
        public bool Visible { get; set; }

        /// <summary>
        /// hardware dependecy type
        /// </summary>
        [XmlAttribute("HardwareDependencyType")]
        public string HardwareDependencyType 
        {
            get
            {
                return this.m_hardwareDependencyType;
            }

            // Raises the event on every set. The value is free text and is not checked against any
            // list of types.
            set
            {
                this.m_hardwareDependencyType = value;
                RaisePropertyChanged("HardwareDependencyType");
            }
        }

        /// <summary>
        /// Title
        /// </summary>
        [XmlAttribute("Title")]
        public string Title
        {
            get
            {
                return this.m_title;
            }
            set
            {
                if (m_title == value)
                {
                    return;
                }
                this.m_title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Supported Device Type
        /// </summary>
        [XmlAttribute("SupportedDeviceType")]
        public string SupportedDeviceType { get; set; }

        /// <summary>
        /// Raise Property Changed
        /// </summary>
        /// <param name="propertyName"></param>
        private void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached; when handlers exist, the sender is always
            // this step.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

    /// <summary>
    /// Image class
    /// </summary>
    [Serializable]
    public class Image : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for ImagePath, whose XML attribute is named fileName rather than
        /// ImagePath.
        /// </summary>
        private string m_imagePath;
        /// <summary>
        /// property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// image index
        /// </summary>
        [XmlAttribute("index")]
        public string ImageIndex { get; set; }

        /// <summary>
        /// image folder
        /// </summary>
        [XmlIgnore]
        public string ImageFolder { get; set; }

        /// <summary>
        /// image path
        /// </summary>
        [XmlAttribute("fileName")]
        public string ImagePath
        {
            get
            {
                return this.m_imagePath;
            }
            // ImagePath is the only Image property that notifies; ImageIndex, Width, Height and
            // ImageFolder change silently. ImageFolder is marked XmlIgnore, so it is never read
            // from or written to XML.
            set
            {
                m_imagePath = value;
                this.RaisePropertyChanged("ImagePath");
            }
        }

        /// <summary>
        /// width
        /// </summary>
        [XmlAttribute("Width")]
        public int Width { get; set; }

        /// <summary>
        /// height
        /// </summary>
        [XmlAttribute("Height")]
        public int Height { get; set; }

        /// <summary>
        /// raise property changedp
        /// </summary>
        /// <param name="propertyName"></param>
        private void RaisePropertyChanged(string propertyName)
        {
            // Raise the PropertyChanged event
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
