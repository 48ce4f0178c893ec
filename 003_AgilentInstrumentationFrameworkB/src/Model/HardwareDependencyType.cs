/*
 * Four hardware conditions numbered 0 to 3, with NONE as the zero default.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    public enum HardwareDependencyType
    {
        NONE = 0,
        DOOR_OPEN = 1,
        DOOR_CLOSE = 2,
        CHILLER_TEMP = 3
    }
}
