/*
 * Typed setting categories; ProtocolSetting maps every unmatched Category string to None.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
    public enum SettingCategory
    {
        None,
        LabwareTable,
        ThermalConfig,
        LabwareDictionary
    }
}
