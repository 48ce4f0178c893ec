using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Stored form of the error library (Settings/ErrorLibrary.xml).
    /// </summary>
    public class ErrorList
    {
        public ErrorList()
        {
            ErrorDataList = new List<ErrorHandlingData>();
        }

        [XmlElement("ErrorHandlingData")]
        public List<ErrorHandlingData> ErrorDataList { get; set; }
    }
}
