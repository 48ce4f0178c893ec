/*
 * Holds two thermal cycler settings that XmlSerializer reads and writes as named elements: a float
 * holding temperature and an int holding timeout.
 */
using System;
using System.Xml.Serialization;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    [Serializable()]
    public class FeatureSettings
    {
        [XmlElement("ThermalCyclerHoldingTemperature")]
        public float ThermalCyclerHoldingTemperature{ get; set; }

        [XmlElement("ThermalCyclerHoldingTimeout")]
        public int ThermalCyclerHoldingTimeout { get; set; }
    }
  }
