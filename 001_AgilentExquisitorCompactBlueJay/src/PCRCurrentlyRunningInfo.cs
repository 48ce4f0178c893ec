using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Run PCR currently running information.
    /// </summary>
    public class PCRCurrentlyRunningInfo
    {
        #region Properties

        /// <summary>
        /// Gets or sets segment number
        /// </summary>
        public int SegmentNumber { get; set; }

        /// <summary>
        /// Gets or sets plateau number
        /// </summary>
        public int PlateauNumber { get; set; }

        /// <summary>
        /// Gets or sets zone
        /// </summary>
        public ThermalZone Zone { get; set; }

        /// <summary>
        /// Gets or sets cycle number
        /// </summary>
        public int CycleNumber { get; set; }

        /// <summary>
        /// Gets or sets temperature
        /// </summary>
        public double Temperature { get; set; }

        /// <summary>
        /// Gets or sets thermal cycler status
        /// </summary>
        public ThermalCyclerStatus ThermalCyclerStatus { get; set; }

        /// <summary>
        /// Gets or sets ramp status
        /// </summary>
        public RampStatus RampStatus { get; set; }

        #endregion
    }
}
