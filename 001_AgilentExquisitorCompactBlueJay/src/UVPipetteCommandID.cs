namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Commands of the gantry UI board that drives the UV light.
    /// </summary>
    public enum UVPipetteCommandID : byte
    {
        SetPWMConfig = 0x45
    }
}
