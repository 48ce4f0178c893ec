/*
 * Holds the object model that XmlSerializer maps to and from a deck-setup XML document.
 * DeckSetupSteps is the root and holds Step elements. Each Step carries attributes, images, column
 * lists and nested SubSteps of the same type, so steps can be nested to any depth.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    [Serializable]
    [XmlRoot("DeckSetupSteps")]
    public class DeckSetupSteps
    {
        /// <summary>
        /// No wrapper element is used, so each Step element sits directly under DeckSetupSteps.
        /// </summary>
        [XmlElement("Step")]
        public List<Step> StepList { get; set; }

        public DeckSetupSteps()
        {
            // Starts with an empty list so callers can add steps without a null check.
            StepList = new List<Step>();
        }
    }

    [Serializable]
    public class Step
    {
        /// <summary>
        /// Serialized as an Images element wrapping one Image element per entry.
        /// </summary>
        [XmlArray("Images")]
        [XmlArrayItem("Image")]
        public List<Image> ImagesList { get; set; }

        /// <summary>
        /// Recursive: each sub-step is a full Step with its own SubSteps.
        /// </summary>
        [XmlArray("SubSteps")]
        [XmlArrayItem("SubStep")]
        public List<Step> SubStepList { get; set; }

        [XmlAttribute("index")]
        public string StepIndex { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// Integer attributes that do not parse as integers make deserialization fail.
        /// </summary>
        [XmlAttribute("LabwareID")]
        public int LabwareID { get; set; }

        [XmlAttribute("Row")]
        public string Row { get; set; }

        [XmlAttribute("Column")]
        public int Column { get; set; }

        [XmlArray("ColumnsLists")]
        [XmlArrayItem("ColumnsList")]
        public List<ColumnsList> ColumnsLists { get; set; }

        [XmlAttribute("Visible")]
        public bool Visible { get; set; }

        [XmlAttribute("HardwareDependencyType")]
        public string HardwareDependencyType { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        [XmlAttribute("SupportedDeviceType")]
        public string SupportedDeviceType { get; set; }

        
    }

    [Serializable]
    public class ColumnsList
    {
        [XmlAttribute("Columns")]
        public string Columns { get; set; }
    }

    [Serializable]
    public class Image
    {
        [XmlAttribute("index")]
        public string ImageIndex { get; set; }

        /// <summary>
        /// The property name differs from the XML name: it maps to the fileName attribute.
        /// </summary>
        [XmlAttribute("fileName")]
        public string ImagePath { get; set; }

        [XmlAttribute("Width")]
        public int Width { get; set; }

        [XmlAttribute("Height")]
        public int Height { get; set; }

    }
}
