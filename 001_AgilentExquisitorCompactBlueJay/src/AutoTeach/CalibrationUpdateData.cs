/*
 * Holds one calibration progress report: two free-text strings and a pass flag, all settable and
 * unchecked.
 */
namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    public class CalibrationUpdateData
    {
        public string CurrentState
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public bool IsCurrentProgressPass
        {
            get;
            set;
        }
    }
}
