/*
 * Carries two double-valued custom distances, one for Volcano and one for NonVolcano, which
 * XmlSerializer writes under the element names given.
 */
using System;
using System.Xml.Serialization;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    [Serializable()]
    public class HotTopLidSettings
    {
        [XmlElement("CustomDistanceForVolcanoInMM")]
        public double CustomDistanceForVolcanoInMM { get; set; }

        [XmlElement("CustomDistanceForNonVolcanoInMM")]
        public double CustomDistanceForNonVolcanoInMM { get; set; }
    }
  }
