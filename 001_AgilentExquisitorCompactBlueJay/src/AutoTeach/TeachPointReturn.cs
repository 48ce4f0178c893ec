/*
 * Holds a teach-point result: a Result flag and three double coordinate pairs, Xc/Yc, X1/Y1 and
 * X2/Y2.
 */
namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    public class TeachPointReturn
    {
        /// <summary>
        /// The backing fields are public too, so writing m_Xc or Xc changes the same value. Before
        /// any write, Result is false and every coordinate is 0.
        /// </summary>
        public bool m_Result;
        public double m_Xc;
        public double m_Yc;
        public double m_X1;
        public double m_Y1;
        public double m_X2;
        public double m_Y2;

        public bool Result
        {
            get { return m_Result; }
            set { m_Result = value; }
        }

        public double Xc
        {
            get { return m_Xc; }
            set { m_Xc = value; }
        }

        public double Yc
        {
            get { return m_Yc; }
            set { m_Yc = value; }
        }

        public double X1
        {
            get { return m_X1; }
            set { m_X1 = value; }
        }

        public double Y1
        {
            get { return m_Y1; }
            set { m_Y1 = value; }
        }

        public double X2
        {
            get { return m_X2; }
            set { m_X2 = value; }
        }

        public double Y2
        {
            get { return m_Y2; }
            set { m_Y2 = value; }
        }
    }
}
