using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Program PCR general configuration.
    /// </summary>
    public class PCRGeneralConfig
    {
        #region Properties

        /// <summary>
        /// Gets or sets zone
        /// </summary>
        public ThermalZone Zone { get; set; }

        /// <summary>
        /// Gets or sets max segment
        /// </summary>
        public int MaximumSegment { get; set; }

        /// <summary>
        /// Gets or sets Hot Top Preheat
        /// </summary>
        public HotTopPreheat HotTopPreheat { get; set;}

        /// <summary>
        /// Gets or sets Hot Top Temperature
        /// </summary>
        public int HotTopTemperature { get; set; }

        #endregion
    }
}
