/*
 * Holds one auto-teach progress update: the current AutoTeachState, free-text Description, a
 * TeachArea for each of several deck locations, and the IsTeachPointShifted flag. It has no logic
 * or checks, and each property keeps its type's default until set.
 */
namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    public class AutoTeachUpdateData
    {
        public AutoTeachState AutoTeachState
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public TeachArea SelectedDeckTeachArea
        {
            get;
            set;
        }

        public TeachArea StripTubeTeachArea
        {
            get;
            set;
        }

        public TeachArea LiquidWasteTeachArea
        {
            get;
            set;
        }

        public TeachArea TipsWasteWasteTeachArea
        {
            get;
            set;
        }

        public TeachArea TipTouchTeachArea
        {
            get;
            set;
        }

        public bool IsTeachPointShifted
        {
            get;
            set;
        }
    }
}
