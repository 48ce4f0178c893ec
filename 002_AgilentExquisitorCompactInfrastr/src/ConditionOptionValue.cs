/*
 * Three-state option value: None is the zero default, alongside explicit True and False.
 */
namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public enum ConditionOptionValue
    {
        None = 0,
        True = 1,
        False = 2
    }
}
