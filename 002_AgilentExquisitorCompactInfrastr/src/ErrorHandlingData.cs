using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// One entry of the error library: how an error code or text of a module is handled.
    /// </summary>
    public class ErrorHandlingData
    {
        /// <summary>
        /// Error code; for firmware errors and warnings it is the one-based bit index.
        /// </summary>
        [XmlAttribute]
        public int ErrorCode { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ErrorText { get; set; }

        [XmlAttribute]
        public string EndUserErrorText { get; set; }

        [XmlAttribute]
        public string UniqueErrorCode { get; set; }

        /// <summary>
        /// Names of the modules the entry applies to, separated by commas.
        /// </summary>
        [XmlAttribute]
        public string ModuleName { get; set; }

        /// <summary>
        /// The module names of ModuleName, one per item.
        /// </summary>
        [XmlIgnore]
        public List<string> ExactModuleName
        {
            get
            {
                if (string.IsNullOrEmpty(ModuleName))
                {
                    return new List<string>();
                }
                return ModuleName.Split(',').Select(n => n.Trim()).ToList();
            }
        }

        /// <summary>
        /// Module that raised the error when the entry was looked up.
        /// </summary>
        [XmlIgnore]
        public string OriginModuleName { get; set; }

        [XmlAttribute]
        public ErrorAction ActionType { get; set; }

        [XmlAttribute]
        public ErrorActionLevel ActionLevel { get; set; }

        [XmlAttribute]
        public string ActionValue { get; set; }

        [XmlAttribute]
        public ErrorType ErrorType { get; set; }

        [XmlAttribute]
        public string PossibleCause { get; set; }

        [XmlAttribute]
        public bool IsUndefinedError { get; set; }
    }
}
