/*
 * Holds three pattern-match results from tip calibration: the overall match, TipMid and TipEnd.
 * Each result is an int score plus an X and a Y pixel position.
 */
namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// A class used to store the result of calibrating tip
    /// </summary>
    public class CalibrateTipReturn
    {
        public int PatternMatchScore { get; set; }
        public int PatternMatchXpix { get; set; }
        public int PatternMatchYpix { get; set; }

        public int PatternMatchTipMidScore { get; set; }
        public int PatternMatchTipMidXpix { get; set; }
        public int PatternMatchTipMidYpix { get; set; }

        public int PatternMatchTipEndScore { get; set; }
        public int PatternMatchTipEndXpix { get; set; }
        public int PatternMatchTipEndYpix { get; set; }

        /// <summary>
        /// Sets all nine values to zero, the same as int's default, so a fresh instance looks the
        /// same as a real match scoring 0 at pixel (0, 0).
        /// </summary>
        public CalibrateTipReturn()
        {
            this.PatternMatchScore = 0;
            this.PatternMatchXpix = 0;
            this.PatternMatchYpix = 0;

            this.PatternMatchTipMidScore = 0;
            this.PatternMatchTipMidXpix = 0;
            this.PatternMatchTipMidYpix = 0;

            this.PatternMatchTipEndScore = 0;
            this.PatternMatchTipEndXpix = 0;
            this.PatternMatchTipEndYpix = 0;
        }
    }
}
