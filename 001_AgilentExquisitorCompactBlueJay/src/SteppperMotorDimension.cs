/*
 * X is 0 and Z is 1; later members continue implicitly from LID_MOTOR at 2 to SealPosition at 8.
 */
namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum SteppperMotorDimension
    {
        X = 0,
        Z = 1,
        // Members the application (003) uses.
        LID_MOTOR,
        LIFTER_MOTOR,
        TRIAD_MOTOR,
        ColdTophat,
        Heatsink,
        LidPosition,
        SealPosition
    }
}
