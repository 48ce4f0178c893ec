/*
 * Describes one category's set of protocol files. Assigning Category derives SampleSize,
 * HasQualityControl and Stage from it, including when XmlSerializer sets the attribute during
 * reading. The category constructor then builds Description from those three values and adds six
 * unnamed placeholder files, one per FileType. The parameterless constructor is the one the
 * serializer uses. It starts with an empty file list, and Description is read from XML rather than
 * rebuilt.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    /// <summary>
    /// Protocol file set.
    /// </summary>
    public class PackagedProtocolFileSet
    {
        /// <summary>
        /// Stage texts.
        /// </summary>
        private static readonly string s_completion = "Completion";

        /// <summary>
        /// These texts feed Stage, which SetDescription puts at the end of the description.
        /// </summary>
        private static readonly string s_postPCR = "Post-PCR";
        private static readonly string s_prePCR = "Pre-PCR";
        /// <summary>
        /// Holds the enum's default value until Category is assigned.
        /// </summary>
        private ProtocolCategory m_category = default(ProtocolCategory);

        /// <summary>
        /// ID of file set.
        /// </summary>
        [XmlAttribute]
        public int ID { get; set; }

        /// <summary>
        /// Description of file sets for user info.
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Protocol category for xml.
        /// </summary>
        [XmlAttribute]
        public ProtocolCategory Category
        {
            get
            {
                return m_category;
            }
            set
            {
                // The value is stored first and then passed to the three setters; Description is
                // not rebuilt here, only by the category constructor.
                m_category = value;
                SetSampleSize(m_category);
                SetHasQualityControl(m_category);
                SetStage(m_category);
            }
        }

        /// <summary>
        /// List of packaged file.
        /// </summary>
        [XmlElement("File")]
        public List<PackagedFile> PackagedFiles { get; set; }

        /// <summary>
        /// Sample size.
        /// </summary>
        [XmlIgnore]
        public int SampleSize { get; private set; }

        /// <summary>
        /// Category quality control.
        /// </summary>
        [XmlIgnore]
        public bool HasQualityControl { get; private set; }

        /// <summary>
        /// Stage text.
        /// </summary>
        [XmlIgnore]
        public string Stage { get; private set; }

        /// <summary>
        /// Parameterless.
        /// </summary>
        public PackagedProtocolFileSet()
        {
            // The list starts empty so that deserialized File elements have a list to go into.
            this.PackagedFiles = new List<PackagedFile>();
        }

        /// <summary>
        /// Parameter constructor.
        /// </summary>
        public PackagedProtocolFileSet(ProtocolCategory category)
        {
            // Category must be set before SetDescription, because the description reads the
            // derived values; S8QPre gives "8 Samples With Quality Control Pre-PCR".
            Category = category;
            SetDescription();
            // Each placeholder has a type but no file name, so CheckFileExists skips it until a
            // name is filled in.
            this.PackagedFiles = new List<PackagedFile>()
            {
                new PackagedFile(){Type = FileType.Complete},
                new PackagedFile(){Type = FileType.Configuration},
                new PackagedFile(){Type = FileType.ErrorHandler},
                new PackagedFile(){Type = FileType.Protocol},
                new PackagedFile(){Type = FileType.LiquidClass},
                new PackagedFile(){Type = FileType.ThermalProfile},
            };
        }

        /// <summary>
        /// Set description.
        /// </summary>
        private void SetDescription()
        {
            // For S4Post, with no quality control, the result is "4 Samples Post-PCR".
            if (this.HasQualityControl)
            {
                this.Description = $"{this.SampleSize} Samples With Quality Control {this.Stage}";
            }
            else
            {
                this.Description = $"{this.SampleSize} Samples {this.Stage}";
            }
        }

        /// <summary>
        /// Set stage.
        /// </summary>
        /// <param name="category">Category type.</param>
        private void SetStage(ProtocolCategory category)
        {
            switch (category)
            {
                case ProtocolCategory.S4QC:
                case ProtocolCategory.S4C:
                case ProtocolCategory.S8QC:
                case ProtocolCategory.S8C:
                    // Completion categories, with or without quality control, share the
                    // "Completion" stage.
                    this.Stage = PackagedProtocolFileSet.s_completion;
                    break;
                case ProtocolCategory.S4QPre:
                case ProtocolCategory.S4Pre:
                case ProtocolCategory.S8QPre:
                case ProtocolCategory.S8Pre:
                    this.Stage = PackagedProtocolFileSet.s_prePCR;
                    break;
                case ProtocolCategory.S4QPost:
                case ProtocolCategory.S4Post:
                case ProtocolCategory.S8QPost:
                case ProtocolCategory.S8Post:
                    this.Stage = PackagedProtocolFileSet.s_postPCR;
                    break;
                // Any other category leaves Stage as it was, which is null on a new instance.
                default:
                    break;
            }
        }

        /// <summary>
        /// Set quality control used or not.
        /// </summary>
        /// <param name="category">Category type.</param>
        private void SetHasQualityControl(ProtocolCategory category)
        {
            switch (category)
            {
                case ProtocolCategory.S4QPre:
                case ProtocolCategory.S4QPost:
                case ProtocolCategory.S4QC:
                case ProtocolCategory.S8QPre:
                case ProtocolCategory.S8QPost:
                case ProtocolCategory.S8QC:
                    this.HasQualityControl = true;
                    break;
                // S8C sits here beside None, so it gets the same false result as the default case.
                case ProtocolCategory.S8C:
                case ProtocolCategory.None:
                default:
                    this.HasQualityControl = false;
                    break;
            }
        }

        /// <summary>
        /// Set sample size.
        /// </summary>
        /// <param name="category">Category type.</param>
        private void SetSampleSize(ProtocolCategory category)
        {
            switch (category)
            {
                case ProtocolCategory.S4QPre:
                case ProtocolCategory.S4QPost:
                case ProtocolCategory.S4QC:
                case ProtocolCategory.S4Pre:
                case ProtocolCategory.S4Post:
                case ProtocolCategory.S4C:
                    this.SampleSize = 4;
                    break;
                case ProtocolCategory.S8QPre:
                case ProtocolCategory.S8QPost:
                case ProtocolCategory.S8QC:
                case ProtocolCategory.S8Pre:
                case ProtocolCategory.S8Post:
                case ProtocolCategory.S8C:
                    this.SampleSize = 8;
                    break;
                // Any other category leaves SampleSize unchanged, which is 0 on a new instance,
                // giving "0 Samples" in a description.
                default:
                    break;
            }
        }
    }
}
