using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    #region Class: ThermalConfiguration

    /// <summary>
    /// Class ThermalConfiguration
    /// </summary>
    [XmlRoot(ElementName = "ThermalConfiguration")]
    public class ThermalConfiguration
    {
        /// <summary>
        /// The collections are always null at this point, so both checks always create new lists;
        /// the serializer then adds the loaded elements to these lists.
        /// </summary>
        public ThermalConfiguration()
        {
            if (PreAmplificationCollection == null)
            {
                PreAmplificationCollection = new List<PreAmplification>();
            }

            if (PostAmplificationCollection == null)
            {
                PostAmplificationCollection = new List<PostAmplification>();
            }
        }

        /// <summary>
        /// Gets or sets the PreAmplificationCollection.
        /// </summary>
        [XmlElement("PreAmplification")]
        public List<PreAmplification> PreAmplificationCollection { get; set; }

        /// <summary>
        /// Gets or sets the PostAmplificationCollection.
        /// </summary>
        [XmlElement("PostAmplification")]
        public List<PostAmplification> PostAmplificationCollection { get; set; }
    }

    #endregion

    #region Class: PreAmplification

    /// <summary>
    /// Class PreAmplification
    /// </summary>
    public class PreAmplification
    {
        /// <summary>
        /// sample type
        /// </summary>
        [XmlAttribute]
        public string SampleType { get; set; }

        /// <summary>
        /// description
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the SampleCollection.
        /// </summary>
        [XmlElement("Sample")]
        public List<Sample> SampleCollection { get; set; }
    }

    #endregion

    #region Class: Sample

    /// <summary>
    /// Class Sample
    /// </summary>
    public class Sample
    {
        /// <summary>
        /// input amount
        /// </summary>
        [XmlAttribute]
        public int InputAmount { get; set; }

        /// <summary>
        /// cycles
        /// </summary>
        [XmlAttribute]
        public int Cycles { get; set; }
    }

    #endregion

    #region Class: PostAmplification

    /// <summary>
    /// Class PostAmplification
    /// </summary>
    public class PostAmplification
    {
        /// <summary>
        /// sample type
        /// </summary>
        [XmlAttribute]
        public string SampleType { get; set; }

        /// <summary>
        /// description
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the SampleCollection.
        /// </summary>
        [XmlElement("Sample")]
        public List<PostSample> SampleCollection { get; set; }
    }

    #endregion

    #region Class: PostSample

    /// <summary>
    /// Class PostSample
    /// </summary>
    public class PostSample
    {
        /// <summary>
        /// input amount
        /// </summary>
        [XmlAttribute]
        public int InputAmount { get; set; }

        /// <summary>
        /// cycle offset
        /// </summary>
        [XmlAttribute]
        public int CycleOffset { get; set; }
    }

    #endregion
}
