namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// CAN IDs and tuning registers of the brushless motors that pipette: the pipettor W motor,
    /// the gantry Z motor that carries it, and the gantry UI board (tips detection, waste bin door
    /// sensor, UV light).
    /// </summary>
    public static class BlueJayFirmwareConstants
    {
        #region Device IDs (ModuleName.ModuleDictionary)
        public const byte PipettorBrushlessMotorLeft = 0x26;
        public const byte PipettorMotor = 0x26;
        public const byte GantryBrushlessMotorZ = 0x07;
        public const byte TipsDetectionAndWasteBinDoorSensor = 0x06;
        public const byte UvBrushlessMotorLeft = 0x06;
        /// <summary>
        /// Destination of the broadcast that starts a synchronised W/Z move.
        /// </summary>
        public const byte GantrySpiInterfaceMsp = 0x1F;
        #endregion

        /// <summary>
        /// Data ID of the broadcast that starts the synchronised W/Z move prepared with
        /// PipetteCommandID.SynchronizeMove.
        /// </summary>
        public const byte GantryBroadcastStartDynamicTipsMovement = 0x8F;

        /// <summary>
        /// Motor state read, the same data ID as CommunicationConstants.GetMotorState.
        /// </summary>
        public const byte GetMotorState = 0x1B;

        #region Gantry Z tuning
        public const byte AccelerationIntoWell = 0x85;
        public const byte AccelerationOutOfWell = 0x86;
        public const byte AccelerationThreshold = 0x87;
        public const byte ConstantVelocityExeTimeMs = 0x88;
        public const byte ConstantVelocityMoveThreshold = 0x89;
        public const byte MotorCurrentLimit = 0x8A;
        #endregion

        #region Pipettor W tuning
        public const byte AccelerationW = 0x8B;
        public const byte ConstantVelocityW = 0x8C;
        public const byte EmptyTipsVelocity = 0x8D;
        public const byte MotorWResolution = 0x8E;
        public const byte MotorMaxLimit = 0x90;
        public const byte PipettorRawStep = 0x91;
        #endregion

        /// <summary>
        /// UV light minimum PWM duty cycle, on the gantry UI board.
        /// </summary>
        public const byte MinDutyCycle = 0x93;
    }
}
