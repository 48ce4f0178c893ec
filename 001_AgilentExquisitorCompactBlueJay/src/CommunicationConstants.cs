namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN IDs and data IDs of the heater shaker magnet boards. The motor commands are the
    /// common motor command set, also used by the gantry axes (GantryXYZModule) and, under the
    /// MOVEXYZ_* names, by the thermal cycler lid axes.
    /// </summary>
    public static class CommunicationConstants
    {
        #region Device IDs (ModuleName.ModuleDictionary)
        public const byte HeaterVirtualDeviceID = 0x0D;
        public const byte ShakerVirtualDeviceID = 0x0E;
        /// <summary>
        /// Magnet Z.
        /// </summary>
        public const byte MagnetVirtualDeviceID = 0x0F;
        /// <summary>
        /// Magnet X.
        /// </summary>
        public const byte MagnetSingleActionVirtualDeviceID = 0x2F;
        #endregion

        #region Motor commands
        public const byte GotoAbsolutePosition = 0x09;
        public const byte GotoAbsolutePositionMilimeter = 0x0A;
        public const byte GotoAbsolutePositionWithDirection = 0x0B;
        public const byte GotoPositionMark = 0x0C;
        public const byte GotoPositionZero = 0x0D;
        public const byte MoveNumberOfSteps = 0x0E;
        public const byte MoveNumberOfStepsWithDirection = 0x0F;
        public const byte Homing = 0x10;
        public const byte Stop = 0x12;
        public const byte MagnetStop = 0x14;
        public const byte RunAtSpeed = 0x16;
        public const byte RunAndStopAfterSpecifiedTiming = 0x17;
        public const byte StepClockWithDirection = 0x18;
        public const byte ResetRelativePosition = 0x19;
        public const byte Commutation = 0x1A;
        public const byte GetMotorState = 0x1B;
        public const byte BLDMEncoderCounter = 0x1C;
        public const byte MotorPower = 0x1D;
        public const byte SystemReset = 0x1E;
        #endregion

        #region Heater commands
        public const byte GeneralConfig = 0x21;
        public const byte PlateauCycleNumber = 0x22;
        public const byte PlateauTemperatureDuration = 0x23;
        public const byte InstructionStart = 0x24;
        public const byte CurrentlyRunningInfo = 0x26;
        public const byte PeltierInfo = 0x27;
        public const byte HeaterStatus = 0x2A;
        public const byte PeltierPwmPower = 0x2B;
        public const byte InstructionStartNoCompletion = 0x2C;
        #endregion

        #region Limits
        /// <summary>
        /// Largest run speed a magnet accepts (20 bits).
        /// </summary>
        public const int HSMMaximumSpeed = 0x000FFFFF;

        /// <summary>
        /// Largest step count of one move: the payload carries 3 bytes of steps.
        /// </summary>
        public const int HSMMaximumSteps = 0x00FFFFFF;

        /// <summary>
        /// Number of CAN log entries read from a board after a firmware error.
        /// </summary>
        public const int HeaterExecutionLogLength = 20;
        public const int ShakerExecutionLogLength = 20;
        #endregion
    }
}
