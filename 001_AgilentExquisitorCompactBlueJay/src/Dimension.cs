/*
 * Axis selector: X, Y and Z are 0 to 2, and All is 3.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum Dimension
    {
        X = 0,
        Y = 1,
        Z = 2,
        All = 3
    }
}
