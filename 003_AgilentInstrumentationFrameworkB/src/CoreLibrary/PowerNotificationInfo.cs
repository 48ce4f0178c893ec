namespace Agilent.Instrumentation.Framework.Bluejay.CoreLibrary
{
    /// <summary>    
	/// Class Name:     PowerNotificationInfo
	/// Date:           13 May 2011    
	/// History:        06 Jun 2011 - Initial relase
	/// </summary>
    public static class PowerNotificationInfo
    {
        /// <summary>
        /// Several constants share the value 0x01 (DOOR_CLOSE and POWER_UP), so the meaning of a
        /// byte depends on which field it is read from.
        /// </summary>
        public const byte DOOR_INFO = 0x03;
        public const byte DOOR_OPEN = 0x00;
        public const byte DOOR_CLOSE = 0x01; 
        public const byte POWER_UP = 0x01;
        public const byte POWER_REBOOT = 0x0A;
        public const byte WASTEBIN_DOOR_INFO = 0x04;
                
    }
}
