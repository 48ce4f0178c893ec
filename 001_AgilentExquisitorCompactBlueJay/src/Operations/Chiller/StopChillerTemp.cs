using Agilent.Exquisitor.Compact.BlueJay.Modules;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.BlueJay.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Chiller
{
    /// <summary>
    /// Operation to stop the chiller temperature.
    /// </summary>
    public class StopChillerTemp : TemperatureOperation
    {
        #region Constructor
        /// <summary>
        /// Default constructor - set default name and chiller module
        /// </summary>
        public StopChillerTemp()
            : base()
        {
            // The display name and target module are fixed here; the inherited Temperature value
            // is not read by this class.
            m_name = "Stop Chiller Temp";
            Module = "CHILLER_1";
        }
        #endregion constructor
    }
}
