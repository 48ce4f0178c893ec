namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Camera Job
    /// </summary>
    public enum CameraJob
    {
        /// <summary>
        /// Camera jobs 1 to 6 are run jobs. Calibration jobs start at 0xA1.
        /// </summary>
        HSM = 1,
        ThermalCycler,
        TipBox,
        TubeHolder,
        ReagentPlate,
        IntegratedBeadsAndBuffer,
        CalibrationPlate = 0xA1,
        CalibrationTip = 0xA2, //Manual Teach
        CalibrationPlate_Short = 0xA3, //Auto Teach, teachpoint use short cable
        CalibrationPlate_MatchTip = 0xA4 //Auto Cable Length Check, teachpoint length must equal to tips
    }
}
