using Agilent.Common.Compact.IO;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Values are implicit, 0 to 4, so inserting a member renumbers every member after it.
    /// </summary>
    public enum THSGetState
    {
        INITIALIZING,
        //System initializing read eeprom and required parameters.
        READY,
        //System ready to start broadcasting...
        BROADCASTING,
        //System broadcast high pulse
        RESETTING,
        //System broadcast low pulse
        ERROR
        //Kevin System Error      

    }


}
