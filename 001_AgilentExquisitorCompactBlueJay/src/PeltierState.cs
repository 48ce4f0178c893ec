/*
 * Byte enum: Heat is 0 and Cool is 1.
 */
using Agilent.Common.Compact.IO;


namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum PeltierState : byte
    {
        Heat = 0,
        Cool
    }


}
