namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Names the barcode module uses for the set/get kinds of a handshake with the camera and
    /// gantry motor boards.
    /// </summary>
    public static class WaveDevice
    {
        public static class Command
        {
            public const Agilent.Exquisitor.Compact.BlueJay.Command SETVAR = Agilent.Exquisitor.Compact.BlueJay.Command.SETVAR;
            public const Agilent.Exquisitor.Compact.BlueJay.Command GETVAR = Agilent.Exquisitor.Compact.BlueJay.Command.GETVAR;
        }
    }
}
