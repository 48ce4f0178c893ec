/*
 * Selects initialization mode by value: All is 0, Smart is 1.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum InitializationMode
    {
        All = 0,
        Smart = 1
    }
}
