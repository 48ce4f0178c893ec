/*
 * Describes a stop step for the thermal cycler; it adds no fields to TemperatureOperation beyond
 * its name and module.
 */
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.ThermalCycler
{
    /// <summary>
    /// Stop thermal temperature operation
    /// </summary>
    public class StopThermalTemp : TemperatureOperation
    {
        public StopThermalTemp()
        {
            m_name = "Stop Thermal Temp";
            Module = ModuleName.THERMAL_CYCLER;
        }
    }
}
