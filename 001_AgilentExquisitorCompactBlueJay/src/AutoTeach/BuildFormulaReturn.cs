/*
 * Carries the outcome of building calibration formulas: a Result flag plus float coefficients in
 * three groups, unprefixed, Small_ and Outer_Small_. The names line up one for one with
 * CalibrationPlate's properties once its Default_ prefix is dropped. The constructor zeroes every
 * coefficient and sets Result false, so an instance that is never filled in reads as a failure
 * with all-zero values.
 */
namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    public class BuildFormulaReturn
    {
        /// <summary>
        /// Starts false. The coefficients carry no success signal of their own, because zero is
        /// both their starting value and a valid float, so this flag is the only way to tell a
        /// filled instance from an empty one.
        /// </summary>
        public bool Result
        {
            get;
            set;
        }

        public float m__m_Y_c_Y
        {
            get;
            set;
        }

        public float c__m_Y_c_Y
        {
            get;
            set;
        }

        /// <summary>
        /// Only the unprefixed group has three terms (A, B and C) for this Yphy_c_Y suffix; the
        /// Small_ and Outer_Small_ groups have just m and c.
        /// </summary>
        public float A__Yphy_c_Y
        {
            get;
            set;
        }

        public float B__Yphy_c_Y
        {
            get;
            set;
        }

        public float C__Yphy_c_Y
        {
            get;
            set;
        }

        public float m__m_X_c_X
        {
            get;
            set;
        }

        public float c__m_X_c_X
        {
            get;
            set;
        }

        public float m__Xphy_Xpix
        {
            get;
            set;
        }

        public float c__Xphy_Xpix
        {
            get;
            set;
        }

        public float m_Y_0
        {
            get;
            set;
        }

        public float c_Y_0
        {
            get;
            set;
        }


        /// <summary>
        /// The Small_ group has the same ten coefficient names as the Outer_Small_ group, plus the
        /// four pixel bounds below.
        /// </summary>
        public float Small_m__m_Y_c_Y
        {
            get;
            set;
        }

        public float Small_c__m_Y_c_Y
        {
            get;
            set;
        }

        public float Small_m__Yphy_c_Y
        {
            get;
            set;
        }

        public float Small_c__Yphy_c_Y
        {
            get;
            set;
        }

        public float Small_m__m_X_c_X
        {
            get;
            set;
        }

        public float Small_c__m_X_c_X
        {
            get;
            set;
        }

        public float Small_m__Xphy_Xpix
        {
            get;
            set;
        }

        public float Small_c__Xphy_Xpix
        {
            get;
            set;
        }

        public float Small_m_Y_0
        {
            get;
            set;
        }

        public float Small_c_Y_0
        {
            get;
            set;
        }

        /// <summary>
        /// Pixel bounds exist only in the Small_ group, and the unprefixed and Outer_Small_ groups
        /// have no counterpart. Nothing here checks that a Min stays below its Max.
        /// </summary>
        public float Small_MinXpix
        {
            get;
            set;
        }

        public float Small_MinYpix
        {
            get;
            set;
        }

        public float Small_MaxXpix
        {
            get;
            set;
        }

        public float Small_MaxYpix
        {
            get;
            set;
        }

        public float Outer_Small_m__m_Y_c_Y
        {
            get;
            set;
        }

        public float Outer_Small_c__m_Y_c_Y
        {
            get;
            set;
        }

        public float Outer_Small_m__Yphy_c_Y
        {
            get;
            set;
        }

        public float Outer_Small_c__Yphy_c_Y
        {
            get;
            set;
        }

        public float Outer_Small_m__m_X_c_X
        {
            get;
            set;
        }

        public float Outer_Small_c__m_X_c_X
        {
            get;
            set;
        }

        public float Outer_Small_m__Xphy_Xpix
        {
            get;
            set;
        }

        public float Outer_Small_c__Xphy_Xpix
        {
            get;
            set;
        }

        public float Outer_Small_m_Y_0
        {
            get;
            set;
        }

        public float Outer_Small_c_Y_0
        {
            get;
            set;
        }

        /// <summary>
        /// The explicit assignments repeat the defaults that float and bool already get, so a
        /// property added without a line here still starts at 0.0F.
        /// </summary>
        public BuildFormulaReturn()
        {
            this.Result = false;
            m__m_Y_c_Y = 0.0F;
            c__m_Y_c_Y = 0.0F;
            A__Yphy_c_Y = 0.0F;
            B__Yphy_c_Y = 0.0F;
            C__Yphy_c_Y = 0.0F;

            m__m_X_c_X = 0.0F;
            c__m_X_c_X = 0.0F;
            m__Xphy_Xpix = 0.0F;
            c__Xphy_Xpix = 0.0F;

            m_Y_0 = 0.0F;
            c_Y_0 = 0.0F;

            Small_m__m_Y_c_Y = 0.0F;
            Small_c__m_Y_c_Y = 0.0F;
            Small_m__Yphy_c_Y = 0.0F;
            Small_c__Yphy_c_Y = 0.0F;

            Small_m__m_X_c_X = 0.0F;
            Small_c__m_X_c_X = 0.0F;
            Small_m__Xphy_Xpix = 0.0F;
            Small_c__Xphy_Xpix = 0.0F;

            Small_m_Y_0 = 0.0F;
            Small_c_Y_0 = 0.0F;

            Small_MinXpix = 0.0F;
            Small_MinYpix = 0.0F;
            Small_MaxXpix = 0.0F;
            Small_MaxYpix = 0.0F;

            Outer_Small_m__m_Y_c_Y = 0.0F;
            Outer_Small_c__m_Y_c_Y = 0.0F;
            Outer_Small_m__Yphy_c_Y = 0.0F;
            Outer_Small_c__Yphy_c_Y = 0.0F;

            Outer_Small_m__m_X_c_X = 0.0F;
            Outer_Small_c__m_X_c_X = 0.0F;
            Outer_Small_m__Xphy_Xpix = 0.0F;
            Outer_Small_c__Xphy_Xpix = 0.0F;

            Outer_Small_m_Y_0 = 0.0F;
            Outer_Small_c_Y_0 = 0.0F;
        }
    }
}
