/*
 * Draws a bar chart of ColumnNum columns. Each column is labelled with rotated text giving its
 * number and a °C value. Painting starts once both LeftValue and RightValue have been set, in
 * either order, while the column count is positive, or when ColumnNum is set while the two values
 * differ; Clear stops it. Each paint recomputes the layout in AdjustSize. For exactly 12 or 24
 * columns whose ends are at least 2 apart, the straight-line profile is replaced by one shaped by
 * a fixed reference table. Value exposes the same per-column numbers.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
	public class HistogramControl : System.Windows.Forms.UserControl
    {
        #region Const / Members
        const int curDPI = 96;
        /// <summary>
        /// Column counts that have a gradient reference table: 12 columns use STEP_REF_96, and 24
        /// use STEP_REF_384.
        /// </summary>
        const int STEP_SIZE_96   = 12;
        const int STEP_SIZE_384  = 24;

        /// <summary>
        /// Smallest end-to-end difference for which the gradient table is applied.
        /// </summary>
        const float MinDiff = 2.0f;

        private float m_LeftValue;
        private float m_RightValue;
        
        private float[] m_TempValue;
        /// <summary>
        /// Height step in pixels between neighbouring bars in linear mode.
        /// </summary>
        private int m_Diff;
        private int m_ColumnNum;
        private SolidBrush m_BarBrush;
        private Color m_BarColor = Color.Blue;
        private SolidBrush m_TextBrush = new SolidBrush(Color.Black);
        private Pen m_BarPen = new Pen(Color.Black);
        /// <summary>
        /// Layout set by AdjustSize on every paint: the column-number row at 10% of the height, the
        /// bar baseline at 80%, and the tallest bar at 70%.
        /// </summary>
        private int m_BarWidth;
        private int m_LocationHistogram;
        private int m_LocationTemperature;
        private int m_HistogramHeight;

        private Font m_RotatedFont;
        private StringFormat m_TextFormat;
        /// <summary>
        /// Signed per-column step of the temperature label, (Right − Left)/(columns − 1).
        /// </summary>
        private float m_TempDiff;

        /// <summary>
        /// The paint flag, plus the two "value set" flags that CheckLeftRightValue waits for.
        /// </summary>
        private bool m_Paint = false;
        private bool m_UpdateLeftValue = false;
        private bool m_UpdateRightValue = false;

        /// <summary>
        /// Per-column positions on a 0..11 scale; CalGradient turns each entry into Left + (Right −
        /// Left)/11 × entry.
        /// </summary>
        readonly float[] STEP_REF_96 = new float[] { 0.22f,0.50f,1.45f,2.79f,3.85f,4.92f,6.05f,7.00f,8.15f,9.39f,10.65f,10.97f };
        readonly float[] STEP_REF_384 = new float[] { 0.33f, 0.46f, 0.67f, 1.08f, 1.43f, 2.05f, 2.57f, 3.13f, 3.62f, 4.18f, 4.7f, 5.21f,
                                        5.83f, 6.33f, 6.83f, 7.4f, 7.92f, 8.4f, 8.9f, 9.45f, 9.9f, 10.27f, 10.52f, 10.815f };

        /// <summary>
        /// Filled by GetCalGradient for 12 or 24 columns, and sized for the larger table.
        /// </summary>
        private float[] m_GradientValue = new float[24];
        /// <summary>
        /// True when the last paint used gradient values; Value reads it.
        /// </summary>
        private bool m_UseGradient = false;
        #endregion
        
        public HistogramControl()
		{
			
			InitializeComponent();
			
			m_BarBrush = new SolidBrush( m_BarColor );
			// Rotated 90 degrees so the labels run vertically inside narrow columns.
			m_RotatedFont = CreateRotatedFont("Tahoma", 90);
			m_TextFormat = new StringFormat(StringFormatFlags.NoWrap
				| StringFormatFlags.NoClip);

						
		}
        #region Properties.

        public float LeftValue
		{
			get{
				
				return m_LeftValue;
			} 
			set{
				// Only setting both properties, in either order, starts painting; setting one
				// alone just records its flag.
				m_LeftValue = value;
                m_UpdateLeftValue = true;
                CheckLeftRightValue();

			}
		}

		public float RightValue
		{
			get{
				return m_RightValue;

			}set{
				m_RightValue = value;
                m_UpdateRightValue = true;
                CheckLeftRightValue();
			}
		}
		
		public int ColumnNum
		{
			get{

				return m_ColumnNum;

			}set{
                // Setting the column count repaints when the ends differ; with equal ends,
                // painting waits for a later Left/Right pair.
                m_ColumnNum = value;
				if(m_ColumnNum > 0)
				{
                    if(m_LeftValue == m_RightValue)
                    {

                    }
                    else
                    {
                        m_Paint = true;
                        Invalidate();
                    }
				}
			}
		}

		/// <summary>
		/// Returns column i's value: the gradient entry if the last paint used the table, otherwise
		/// a straight line from the smaller end upward in steps of difference/(columns − 1).
		/// Example: ends 60 and 95 with 8 columns give Value(2) = 60 + 5 × 2 = 70.
		/// </summary>
		public float Value(int i)
		{
            if (m_UseGradient)
            {
                return m_GradientValue[i];
            }
            else
            {
                float leftValue;
                float rightValue;
                float fDiff;
                int index;

                if (m_LeftValue > m_RightValue)
                {
                    leftValue = m_LeftValue;
                    rightValue = m_RightValue;
                    fDiff = m_LeftValue - m_RightValue;
                    index = i;
                }
                else
                {
                    leftValue = m_RightValue;
                    rightValue = m_LeftValue;
                    fDiff = m_RightValue - m_LeftValue;
                    index = m_ColumnNum - 1 - i;
                }

                return rightValue + fDiff / (m_ColumnNum - 1) * i;
            }
		}
		#endregion


        #region Public Methodes.
        public void Clear()
		{
            // The next paint falls back to the plain base paint, leaving the control blank until
            // painting starts again.
            m_Paint = false;
            Invalidate();
            
        }

        #endregion
        
        #region Protected Methodes.

        protected override void OnResize(EventArgs e)
        {
            // The bar layout depends on Width and Height, so any resize repaints.
            Invalidate();

            base.OnResize(e);
            
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_Paint == false)
            {
                base.OnPaint(e);
                return;
            }

            // Draws nothing for a negative column count or a negative temperature.
            if (AdjustSize() == false) return;

            // Decided on every paint, so Value reflects the most recent paint.
            m_UseGradient = GetCalGradient();            
 
            Graphics g = e.Graphics;            
            
			int x =0, y =0;
            int TempTextX = 0;
            float TempValue = 0.0f;
            string Data;

            float minTemp = m_LeftValue < m_RightValue ? m_LeftValue : m_RightValue;
            float diffTemp = m_LeftValue < m_RightValue ? m_RightValue - m_LeftValue : m_LeftValue - m_RightValue;
           
			for(int i = 0; i < m_ColumnNum; i++)
			{
				x = i*m_BarWidth;
                TempTextX = i * m_BarWidth;

                if (m_UseGradient)
                {
                    // Gradient bars scale by where the value sits between the ends: a value at the
                    // lower end would get 0, and one at the higher end the full m_HistogramHeight.
                    y = (int)(((m_GradientValue[i] - minTemp) / diffTemp) * m_HistogramHeight);
                }
               
                else
                {
                    // Linear bars grow by m_Diff per column toward the higher end. Example: Height
                    // 200 and 8 columns give m_Diff = 140/7 = 20, so the heights run 0, 20, …,
                    // 140.
                    if (m_LeftValue > m_RightValue)
                    {
                        y = ((m_ColumnNum - i - 1) * m_Diff);
                    }
                    else if (m_LeftValue == m_RightValue)
                    {
                        // Equal ends give flat bars: no bars at all when both are 0, otherwise
                        // half height.
                        if (m_LeftValue == 0.0f)
                        {
                            y = 0;
                        }
                        else
                        {
                            y = m_HistogramHeight / 2; // Middle.
                        }
                    }
                    else
                    {
                        y = i * m_Diff;
                    }
                }
				
				// Bars stand on m_LocationTemperature and grow upward by y.
				Rectangle rc = new Rectangle( x, m_LocationTemperature - y, m_BarWidth, y );
				g.FillRectangle(m_BarBrush, rc);
				g.DrawRectangle( m_BarPen, rc);
				g.DrawString((i+1).ToString(), m_RotatedFont, m_TextBrush, TempTextX, m_LocationHistogram,m_TextFormat);

                if (m_UseGradient)
                {
                    TempValue = m_GradientValue[i];
                }
                else
                {
                    // The label step is signed, so in linear mode the labels run from LeftValue at
                    // column 0 to RightValue at the last column.
                    TempValue = m_LeftValue + i * m_TempDiff;
                }                

                Data = string.Format("{0:0.0} °C", TempValue);
				// The temperature text is anchored at y = Height.
				g.DrawString( Data, m_RotatedFont, m_TextBrush, TempTextX ,  this.Height, m_TextFormat);
						
            }

            // e.Graphics belongs to the caller and is not disposed here.

            base.OnPaint(e);
        }

        #endregion

        #region Private Methodes.
        
        private void CheckLeftRightValue()
        {
            // Both values must be set before a repaint starts; the flags are then cleared, so the
            // next pair has to be set again.
            if (m_UpdateLeftValue && m_UpdateRightValue)
            {
                if (m_ColumnNum > 0)
                {
                    Invalidate();
                    m_Paint = true;
                }

                m_UpdateRightValue = false;
                m_UpdateLeftValue = false;
            }
        }

        private bool AdjustSize()
        {
            if (m_ColumnNum < 0 || m_LeftValue < 0.0f || m_RightValue < 0.0f) return false;

            m_TempValue = new float[m_ColumnNum];

            if (m_LeftValue == m_RightValue || m_ColumnNum == 1)
            {
                m_TempDiff = 0;
            }
            else
            {
                // Example: Left 60, Right 95 and 8 columns give a step of 5.
                m_TempDiff = (m_RightValue - m_LeftValue) / (m_ColumnNum - 1);
            }

            m_LocationHistogram = (int)(Height * 0.1);
            m_LocationTemperature = (int)(Height * 0.8);
            m_HistogramHeight = (int)(Height * 0.7);

            // Integer division, so any leftover pixels at the right stay unpainted.
            m_BarWidth = this.Width / m_ColumnNum;
            // A single column gets a step of 0.
            m_Diff = m_ColumnNum > 1 ? m_HistogramHeight / (m_ColumnNum - 1) : 0;

            return true;
        }

		private Font CreateRotatedFont(string fontname, 
			int angleInDegrees)
		{
			LogFont log;
	
			Graphics g = this.CreateGraphics();
			log = new LogFont();

			// DPI depended.
			log.Height = -10;
								
			// LOGFONT escapement is in tenths of a degree, so 90 becomes 900, and the orientation
			// matches so each glyph turns with the line. The negative height set above asks for a
			// character height of 10 logical units.
			log.Escapement = angleInDegrees * 10;
			log.Orientation = log.Escapement;
			log.FaceName = fontname;
			log.Weight = LogFontWeight.DontCare;
       
			g.Dispose();
        
			// Set the rotated font.
			return Font.FromLogFont(log);
		}

        /// <summary>
        /// Maps table entry i to A + (B − A)/11 × entry; any other max leaves the entry at 0 and
        /// returns A. Example for 12 columns with A 60 and B 95: entry 0.22 gives 60.7, and entry
        /// 10.97 gives about 94.9.
        /// </summary>
        private float CalGradient(float A, float B, int i, int max)
        {
            float RetTemp;
            float degree = 0;
            
            if(max == STEP_SIZE_96)
            {
                degree = STEP_REF_96[i];
            }
            else if(max == STEP_SIZE_384)
            {
                degree = STEP_REF_384[i];
            }
            
            RetTemp =  A + (B - A) / 11 * degree;

            return RetTemp;            
        }

        /// <summary>
        /// Set m_UseGradient true. when temperatures are incremental.
        /// </summary>
        /// <returns>true : Set m_UseGradient true.</returns>
        private bool GetCalGradient()
        {
            float diff = 0.0f;
            int MaxStep = 0;

            if (m_ColumnNum == STEP_SIZE_96)
            {
                MaxStep = STEP_SIZE_96;
            }
            else if (m_ColumnNum == STEP_SIZE_384)
            {
                MaxStep = STEP_SIZE_384;
            }
            else
            {
                return false; // No gradient reference for this column count.
            }
            if (m_LeftValue > m_RightValue) diff = m_LeftValue - m_RightValue;
            else if (m_LeftValue < m_RightValue) diff = m_RightValue - m_LeftValue;
            else return false; // Same temperature on both sides.

            // Example: ends of 60 and 61.5 differ by 1.5, so the bars stay linear.
            if (diff < MinDiff) return false; // Below the minimum gradient difference.

            for (int index = 0; index < MaxStep; index++)
            {
                m_GradientValue[index] = CalGradient(m_LeftValue, m_RightValue, index, MaxStep);
            }

            return true;
        }

		/// <summary>
		/// Releases the brushes, pen, rotated font and string format created in the field
		/// initialisers and the constructor.
		/// </summary>
		private void DisposeObject()
		{
			if(m_TextBrush != null)
			{
				m_TextBrush.Dispose();
			}
			if(m_BarBrush != null)
			{
				m_BarBrush.Dispose();
			}
			if(m_BarPen != null)
			{
				m_BarPen.Dispose();
			}
			if(m_RotatedFont != null)
			{
				m_RotatedFont.Dispose();
			}
			if(m_TextFormat != null)
			{
				m_TextFormat.Dispose();
			}
		}

		protected override void Dispose( bool disposing ) 
        {
			// Runs whether or not disposing is true.
			DisposeObject();

            if( disposing )
            {
                if(components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#endregion
		#region Windows Form Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;


        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;            
		}
		#endregion

    }
}
