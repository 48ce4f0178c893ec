/*
 * Draws a scrolling °C line chart on a PictureBox. Callers run InitPlotter once the control has
 * its size, then push GraphPoint samples through UpdatePoint. UpdatePoint stores each sample in a
 * fixed 360-slot buffer, drops the oldest sixth when the buffer is full, and asks SetYMinMax to
 * widen or snap the Y range. When the scale changes or the buffer scrolls, the whole control
 * repaints: background, grid, labels and points. An ordinary append invalidates only the plot
 * rectangle, and m_DrawGraph tells OnPaintBackground not to erase. DrawPoint redraws every stored
 * sample on each paint and joins consecutive samples with colored lines.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Microsoft.WindowsCE.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    public class GraphingCtrl : PictureBox
    {
        // Const and constructor.
        private const int MAX_POINT_STORAGE = 360;
        /// <summary>
        /// Grid positions: the top and bottom edges plus ten interior lines, spaced m_GridGap
        /// apart.
        /// </summary>
        private const int GRID_LINE = 12;
        /// <summary>
        /// Default upper Y bound; SetYMinMax falls back to the 0..110 range whenever the data span
        /// reaches 52.
        /// </summary>
        private const float YMAX_VALUE = 110.0f;
        private const float YMIN_VALUE = 0.0f;
        /// <summary>
        /// The X axis spans 360 sample slots, one per storage index, so m_PointGap is the plot
        /// width divided by 360.
        /// </summary>
        private const float XMAX_VALUE = 360.0f;
        // Graph point shift length when stroage is full.
        private const int GRAPH_POINT_SHIFT = MAX_POINT_STORAGE / 6;
        /// <summary>
        /// The line pens below use three times this width.
        /// </summary>
        private const float LINE_WIDTH = 1.0f;
        /// <summary>
        /// Headroom added above the max and below the min before the range is snapped; a sample
        /// that comes within 3 of either bound also triggers a rescale.
        /// </summary>
        private const float GRAPH_SCALE_MINMAX_MARGIN = 3.0f;

        /// <summary>
        /// Plot rectangle in pixels, set by InitMembers from the control size at that moment and
        /// not recomputed until InitPlotter runs again.
        /// </summary>
        private int PLOTTER_TOP;
        private int PLOTTER_BOTTOM;
        private int PLOTTER_LEFT;
        private int PLOTTER_RIGHT;

        public GraphingCtrl()
        {
            InitializeComponent();
        }

        // Members
        private GraphPoint[] m_Values;
        /// <summary>
        /// Next free slot in m_Values, and also the count of stored samples; it runs 0..360 and
        /// drops to 300 when a full buffer is shifted.
        /// </summary>
        private int m_CurrentFillIndex;

        /// <summary>
        /// Pixel distance between horizontal grid lines (plot height / 11).
        /// </summary>
        private float m_GridGap;
        /// <summary>
        /// Horizontal pixels per storage index.
        /// </summary>
        private float m_PointGap;
        /// <summary>
        /// Pixels per Y unit, recomputed whenever SetYMinMax changes the range.
        /// </summary>
        private float m_PointScale;

        /// <summary>
        /// Current Y range shown on the axis; DrawPoint maps m_YMinCurrent onto PLOTTER_BOTTOM and
        /// m_YMaxCurrent onto PLOTTER_TOP.
        /// </summary>
        private float m_YMaxCurrent;
        private float m_YMinCurrent;
        // Current max/min value's shift counter index.
        private int m_LocationYMin;
        /// <summary>
        /// These locations shift down with the buffer, so UpdatePoint can tell when the sample that
        /// set a bound has scrolled off and the range must be rebuilt.
        /// </summary>
        private int m_LocationYMax;

        /// <summary>
        /// Set by InitMembers so the first UpdatePoint can collapse the range to an inverted pair,
        /// letting an ordinary first sample set both bounds.
        /// </summary>
        private bool m_FirstUpdateAfterInit;
        /// <summary>
        /// m_DrawBackground forces the grid and labels to repaint. m_DrawGraph marks a points-only
        /// repaint, during which OnPaintBackground leaves the previous image in place; DrawPoint
        /// clears it after each paint.
        /// </summary>
        private bool m_DrawBackground;
        private bool m_DrawGraph;

        /// <summary>
        /// Marker brushes, one per series: index 0 for point1 or avgPoint, and 1..5 for
        /// point2..point6.
        /// </summary>
        private SolidBrush[] m_GraphColor = new SolidBrush[] 
        { 
            new SolidBrush(Color.FromArgb(75, 0, 130)),
            new SolidBrush(Color.FromArgb(0,128,255)),
            new SolidBrush(Color.FromArgb(248, 48, 48)),
            new SolidBrush(Color.FromArgb(199, 21, 133)),

            new SolidBrush(Color.FromArgb(48,252,0)),
            new SolidBrush(Color.FromArgb(255, 215, 0))
        };

        /// <summary>
        /// Line pens for the same series, indexed like m_GraphColor.
        /// </summary>
        private Pen[] m_LineColor = new Pen[] 
        { 
            new Pen(Color.FromArgb(75, 0, 130), LINE_WIDTH*3), 
            new Pen(Color.FromArgb(0,128,255), LINE_WIDTH*3),
            new Pen(Color.FromArgb(248, 48, 48), LINE_WIDTH*3),
            new Pen(Color.FromArgb(199, 21, 133), LINE_WIDTH*3),

            new Pen(Color.FromArgb(48,252,0), LINE_WIDTH*3),
            new Pen(Color.FromArgb(255, 215, 0), LINE_WIDTH*3),
        };

        private System.ComponentModel.IContainer components = null;

        // Methods.
        public void InitPlotter()
        {
            // Must run before UpdatePoint, which writes into the m_Values array allocated here,
            // and after the control has its final size.
            InitMembers();
        }

        public void UpdatePoint(GraphPoint value)
        {
            // bRefractYMinMax means the range was rebuilt from stored data, and bRefreshVisualy
            // means the buffer was shifted; either one forces a full repaint.
            bool bRefractYMinMax = false;
            bool bRefreshVisualy = false;

            // Reset Y value scale.
            if (m_FirstUpdateAfterInit)
            {
                // The inverted range (max 0, min 110) makes SetYMinMax move both bounds for a
                // first sample between -3 and 113.
                m_YMaxCurrent = 0.0f;
                m_YMinCurrent = YMAX_VALUE;

                m_FirstUpdateAfterInit = false;
            }
            // If storages' positions are full, move the newer storages to the low indexs
            // and get enough space from the high indexs.
            // Also reset Y value max and min current value.
            if (!(m_CurrentFillIndex < MAX_POINT_STORAGE))
            {
                // Indicate this updated.
                bRefreshVisualy = true;

                // A fresh array, so slots 300..359 hold default GraphPoint values (plotAllPoint
                // false, all zeros) until they are overwritten.
                GraphPoint[] tGraphPoints = new GraphPoint[MAX_POINT_STORAGE];
                // Old entries from index 60 (GRAPH_POINT_SHIFT) onward, 300 in all, move to
                // 0..299. Writing then resumes at 300, and everything from that slot on starts
                // empty.
                Array.Copy(m_Values, GRAPH_POINT_SHIFT, tGraphPoints, 0, MAX_POINT_STORAGE-GRAPH_POINT_SHIFT);
                m_Values = tGraphPoints;
                m_CurrentFillIndex = MAX_POINT_STORAGE-GRAPH_POINT_SHIFT;
                // Because storage index is changing, move the Min Max
                // location memory as well.
                m_LocationYMin -= GRAPH_POINT_SHIFT;
                m_LocationYMax -= GRAPH_POINT_SHIFT;

                // If the sample that set either bound was among the 60 dropped, the range goes
                // back to the inverted pair and is rebuilt by running SetYMinMax over the 300 kept
                // samples.
                if (m_LocationYMax < 0 || m_LocationYMin < 0)
                {
                    m_YMaxCurrent = 0.0f;
                    m_YMinCurrent = YMAX_VALUE;
                    bRefractYMinMax = true;

                    for (int i=0;i<m_CurrentFillIndex;i++)
                    {
                        SetYMinMax(m_Values[i]);
                    }                    
                }
            }
            // The sample is measured before it is stored; SetYMinMax records m_CurrentFillIndex as
            // the bound's location, which is the slot this sample is about to fill.
            bool bScaleChanged = SetYMinMax(value);
            // Add the point at the end of position.
            m_Values[m_CurrentFillIndex] = value;
            m_CurrentFillIndex++;
            // Needs full refresh.
            if (bScaleChanged || bRefractYMinMax || bRefreshVisualy)
            {
                // Repaints the whole control: background, grid, labels and every point.
                this.Invalidate();
            }
            else
            {
                // Points-only repaint of the plot area. m_DrawGraph stops OnPaintBackground from
                // erasing, so the redrawn points land on the existing grid.
                m_DrawGraph = true;
                Invalidate(new Rectangle(PLOTTER_LEFT, PLOTTER_TOP, PLOTTER_RIGHT - PLOTTER_LEFT, PLOTTER_BOTTOM- PLOTTER_TOP));
            }
        }

        /// <summary>
        /// Takes the sample's extremes: all six series, or avgPoint alone. When a value comes
        /// within 3 of a bound, that bound moves out with a 3-unit margin; the range is then
        /// snapped to one of three fixed spans and m_PointScale is recomputed. Returns true
        /// whenever a bound moved, even if snapping leaves the range as it was.
        /// </summary>
        private bool SetYMinMax(GraphPoint value)
        {
            bool bfreplot = false;
            float max, min;

            if (value.plotAllPoint)
            {
                max = value.point1;
                min = value.point1;

                if (value.point2 > max) max = value.point2;
                if (value.point3 > max) max = value.point3;
                if (value.point4 > max) max = value.point4;
                if (value.point5 > max) max = value.point5;
                if (value.point6 > max) max = value.point6;

                if (value.point2 < min) min = value.point2;
                if (value.point3 < min) min = value.point3;
                if (value.point4 < min) min = value.point4;
                if (value.point5 < min) min = value.point5;
                if (value.point6 < min) min = value.point6;
            }
            else
            {
                min = value.avgPoint;
                max = value.avgPoint;
            }

            // Below GRAPH_SCALE_MINMAX_MARGIN of the max.
            if (max > (m_YMaxCurrent - GRAPH_SCALE_MINMAX_MARGIN))
            {
                // Example: with the bound at 33 and a sample of 31, 31 > 30, so the bound becomes
                // the formatted value of 34.
                m_YMaxCurrent = StringFormatter.FormatTemperature(max + GRAPH_SCALE_MINMAX_MARGIN);
                m_LocationYMax = m_CurrentFillIndex;

                bfreplot = true;
            }
            // Above GRAPH_SCALE_MINMAX_MARGIN of the min.
            if (min < (m_YMinCurrent + GRAPH_SCALE_MINMAX_MARGIN))
            {
                m_YMinCurrent = StringFormatter.FormatTemperature(min - GRAPH_SCALE_MINMAX_MARGIN);
                m_LocationYMin = m_CurrentFillIndex;

                bfreplot = true;
            }
            // If max/min value changes, we recalc the Y value scale.
            if (bfreplot)
            {
                // Y axis scale
                if (Math.Abs(m_YMaxCurrent - m_YMinCurrent) >= 52.0f)
                {
                    // A span of 52 or more shows the full default range 0..110.
                    m_YMinCurrent = 0.0f;
                    m_YMaxCurrent = YMAX_VALUE;
                }
                else
                {
                    // For a span of 8 up to 52, the min is rounded to a whole number, cut down to
                    // a multiple of 5, and given a fixed span of 55. Example: min 23.4 → 23 → 20,
                    // giving 20..75.
                    if (Math.Abs(m_YMaxCurrent - m_YMinCurrent) >= 8.0f)
                    {
                        double Min_Temp = Math.Round(m_YMinCurrent, 0);
                        int Temp = (int)((int)Min_Temp / 5);
                        m_YMinCurrent = Temp * 5;
                        m_YMaxCurrent = m_YMinCurrent + 55;
                    }
                    else
                    {
                        // For a span under 8, the min is floored and given a fixed span of 11.
                        // Example: min 22.6 → 22..33.
                        double Min_Temp = Math.Floor(m_YMinCurrent);
                        m_YMinCurrent = (int)Min_Temp;
                        m_YMaxCurrent = (int)Min_Temp + 11;
                    }
                }
                // Example: a plot height of 210 px and a span of 55 give about 3.82 px per unit.
                m_PointScale = (PLOTTER_BOTTOM - PLOTTER_TOP) / (m_YMaxCurrent - m_YMinCurrent);
            }
            return bfreplot;
        }

        private void InitMembers()
        {
            // Plot area: a 10 px margin at top and bottom, a 40 px left gutter for the Y labels,
            // and flush with the right edge.
            PLOTTER_TOP = 10;
            PLOTTER_BOTTOM = this.Height - PLOTTER_TOP;
            PLOTTER_LEFT = 40;
            PLOTTER_RIGHT = this.Width;

            m_Values = new GraphPoint[MAX_POINT_STORAGE];
            m_CurrentFillIndex = 0;

            // Example: Height 230 puts the plot at 10..220, so the grid gap is 210/11 ≈ 19.1 px.
            m_GridGap = (float)(PLOTTER_BOTTOM-PLOTTER_TOP) / (float)11; // 12 lines grid. 
            m_PointGap = (float)(PLOTTER_RIGHT - PLOTTER_LEFT) / (float) XMAX_VALUE;
            // Scale for the initial 0..110 range, used until the first UpdatePoint rescales.
            m_PointScale = (PLOTTER_BOTTOM-PLOTTER_TOP) / YMAX_VALUE;

            m_FirstUpdateAfterInit = true;

            m_YMaxCurrent = YMAX_VALUE;
            m_YMinCurrent = 0.0f;

            // The first paint after init draws the grid and labels.
            m_DrawBackground = true;
            m_DrawGraph = false;
        }


        /// <summary>
        /// One plotted sample: a single avgPoint, or six series values point1..point6, chosen by
        /// plotAllPoint. The buffer may mix both kinds, and DrawPoint connects them.
        /// </summary>
        public struct GraphPoint
        {
            public bool plotAllPoint;   // true : point1 ~ point6 will be used.
                                        // false: point avgPoint will be used.

            public float avgPoint;
            
            public float point1;
            public float point2;           
            public float point3;
            public float point4;
            public float point5;
            public float point6;
        }

        public override void Refresh()
        {
            // Makes OnPaintBackground redraw the grid and labels even if a points-only repaint is
            // pending.
            m_DrawBackground = true;
            base.Refresh();
        }

        // override OnPaintBackground and OnPaint
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Skipped only for a points-only repaint (m_DrawGraph set and no forced background),
            // so earlier pixels are not erased.
            if (m_DrawBackground || !m_DrawGraph)
            {
                base.OnPaintBackground(e);
                DrawGrid(e.Graphics);
                DrawLabel(e.Graphics);

                m_DrawBackground = false;
            }
            
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Nothing is drawn at design time; at run time every stored sample is redrawn on each
            // paint.
            if (this.Site != null && this.Site.DesignMode)
            {
                // Don't draw anything here.
            }
            else
            {
                this.DrawPoint(pe.Graphics);
            }
        }
        
        // draw method
        private void DrawLabel(Graphics g)
        {
            // Each label sits right-aligned 2 px left of the plot and is centred vertically on its
            // grid line. The top label shows m_YMaxCurrent as is; the others go through
            // StringFormatter.FormatTemperature.
            try
            {
                using (SolidBrush br = new SolidBrush(Color.Black))
                {
                    using (Font font = new Font("Verdana", 8.5f, FontStyle.Regular))
                    {
                        // Draw Y Legends
                        float i;

                        i = m_YMaxCurrent;
                        SizeF size = g.MeasureString(String.Format("{0}°C", i), font);
                        float x, y = PLOTTER_TOP - size.Height / 2;
                        x = PLOTTER_LEFT - size.Width - 2;
                        
                        g.DrawString(String.Format("{0}°C", i), font, br, x, y);

                        size = g.MeasureString(String.Format("{0}°C", StringFormatter.FormatTemperature(m_YMinCurrent)), font);
                        y = PLOTTER_BOTTOM - size.Height / 2;
                        x = PLOTTER_LEFT - size.Width - 2;
                        
                        g.DrawString(String.Format("{0}°C", StringFormatter.FormatTemperature(m_YMinCurrent)), font, br, x, y);

                        // The ten interior labels step down by span/11 from the max, matching
                        // DrawGrid's lines. Example for range 20..75: 70, 65, … 25.
                        for (int j = 1; j <= 10; j++)
                        {
                            i = i - (m_YMaxCurrent - m_YMinCurrent) / 11;                            
                            size = g.MeasureString(String.Format("{0}°C", StringFormatter.FormatTemperature( i)), font);
                            y = PLOTTER_TOP + j * m_GridGap - size.Height / 2;
                            x = PLOTTER_LEFT  - size.Width - 2;

                            g.DrawString(String.Format("{0}°C", StringFormatter.FormatTemperature(i)), font, br, x, y);
                        }
                        font.Dispose();
                        br.Dispose();
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                // Out of memory, or an unsupported GDI operation, abandons the remaining labels
                // for this paint; the method then waits for pending finalizers before returning.
                GC.WaitForPendingFinalizers();
            }
            catch (NotSupportedException)
            {
                GC.WaitForPendingFinalizers();
            }
        }

        private void DrawPoint(Graphics g)
        {
            // Pixel positions of the previous sample: ptts[0].X is its x, shared by all series,
            // and ptts[0..5].Y hold each series' y.
            Point[] ptts = new Point[6]; //prevPoint
            try
            {
                if (m_Values != null && m_Values.Length > 0)
                {
                    for (int i = 0; i < m_CurrentFillIndex; i++)
                    {
                        float pttY;
                        float pttX;

                        if (m_Values[i].plotAllPoint == false)
                        {
                            // The value maps upward from PLOTTER_BOTTOM by m_PointScale per unit
                            // above m_YMinCurrent. X is the slot index times m_PointGap, 1 px
                            // inside the plot.
                            pttY = PLOTTER_BOTTOM - (m_Values[i].avgPoint - m_YMinCurrent) * m_PointScale;
                            pttX = PLOTTER_LEFT + i * m_PointGap + 1;

                            // A 3×3 marker centred on the point.
                            g.FillRectangle(m_GraphColor[0], (int)pttX - 1, (int)pttY - 1, 3, 3);

                            if (i != 0)
                            {
                                // After an average sample a single line is drawn; after a
                                // six-series sample, the average point is joined to each of the
                                // six previous points.
                                if (m_Values[i - 1].plotAllPoint == false)
                                {
                                    g.DrawLine(m_LineColor[0], (int)pttX, (int)pttY, ptts[0].X, ptts[0].Y);
                                }
                                else
                                {
                                    g.DrawLine(m_LineColor[0], (int)pttX, (int)pttY, ptts[0].X, ptts[0].Y);
                                    g.DrawLine(m_LineColor[1], (int)pttX, (int)pttY, ptts[0].X, ptts[1].Y);
                                    g.DrawLine(m_LineColor[2], (int)pttX, (int)pttY, ptts[0].X, ptts[2].Y);
                                    g.DrawLine(m_LineColor[3], (int)pttX, (int)pttY, ptts[0].X, ptts[3].Y);

                                    g.DrawLine(m_LineColor[4], (int)pttX, (int)pttY, ptts[0].X, ptts[4].Y);
                                    g.DrawLine(m_LineColor[5], (int)pttX, (int)pttY, ptts[0].X, ptts[5].Y);
                                }
                            }

                            // This position becomes the previous point for the next sample.
                            ptts[0].X = (int)pttX;
                            ptts[0].Y = (int)pttY;
                        }
                        else
                        {
                            float pttY2, pttY3, pttY4, pttY5, pttY6;
                            pttY = PLOTTER_BOTTOM - (m_Values[i].point1 - m_YMinCurrent) * m_PointScale;
                            pttY2 = PLOTTER_BOTTOM - (m_Values[i].point2 - m_YMinCurrent) * m_PointScale;
                            pttY3 = PLOTTER_BOTTOM - (m_Values[i].point3 - m_YMinCurrent) * m_PointScale;
                            pttY4 = PLOTTER_BOTTOM - (m_Values[i].point4 - m_YMinCurrent) * m_PointScale;
                            pttY5 = PLOTTER_BOTTOM - (m_Values[i].point5 - m_YMinCurrent) * m_PointScale;
                            pttY6 = PLOTTER_BOTTOM - (m_Values[i].point6 - m_YMinCurrent) * m_PointScale;
                            pttX = PLOTTER_LEFT + i * m_PointGap + 1;

                            g.FillRectangle(m_GraphColor[0], (int)pttX - 1, (int)pttY - 1, 3, 3);

                            g.FillRectangle(m_GraphColor[1], (int)pttX - 1, (int)pttY2 - 1, 3, 3);
                            g.FillRectangle(m_GraphColor[2], (int)pttX - 1, (int)pttY3 - 1, 3, 3);
                            g.FillRectangle(m_GraphColor[3], (int)pttX - 1, (int)pttY4 - 1, 3, 3);

                            g.FillRectangle(m_GraphColor[4], (int)pttX - 1, (int)pttY5 - 1, 3, 3);
                            g.FillRectangle(m_GraphColor[5], (int)pttX - 1, (int)pttY6 - 1, 3, 3);

                            if (i != 0)
                            {
                                // After an average sample, all six series fan out from that single
                                // previous point; otherwise each series joins its own previous
                                // point.
                                if (m_Values[i - 1].plotAllPoint == false)
                                {
                                    g.DrawLine(m_LineColor[0], (int)pttX, (int)pttY, ptts[0].X, ptts[0].Y);

                                    g.DrawLine(m_LineColor[1], (int)pttX, (int)pttY2, ptts[0].X, ptts[0].Y);
                                    g.DrawLine(m_LineColor[2], (int)pttX, (int)pttY3, ptts[0].X, ptts[0].Y);
                                    g.DrawLine(m_LineColor[3], (int)pttX, (int)pttY4, ptts[0].X, ptts[0].Y);

                                    g.DrawLine(m_LineColor[4], (int)pttX, (int)pttY5, ptts[0].X, ptts[0].Y);
                                    g.DrawLine(m_LineColor[5], (int)pttX, (int)pttY6, ptts[0].X, ptts[0].Y);
                                }
                                else
                                {
                                    g.DrawLine(m_LineColor[0], (int)pttX, (int)pttY, ptts[0].X, ptts[0].Y);
                                    g.DrawLine(m_LineColor[1], (int)pttX, (int)pttY2, ptts[0].X, ptts[1].Y);
                                    g.DrawLine(m_LineColor[2], (int)pttX, (int)pttY3, ptts[0].X, ptts[2].Y);
                                    g.DrawLine(m_LineColor[3], (int)pttX, (int)pttY4, ptts[0].X, ptts[3].Y);

                                    g.DrawLine(m_LineColor[4], (int)pttX, (int)pttY5, ptts[0].X, ptts[4].Y);
                                    g.DrawLine(m_LineColor[5], (int)pttX, (int)pttY6, ptts[0].X, ptts[5].Y);
                                }
                            }

                            ptts[0].X = (int)pttX;
                            ptts[0].Y = (int)pttY;

                            ptts[1].Y = (int)pttY2;
                            ptts[2].Y = (int)pttY3;
                            ptts[3].Y = (int)pttY4;
                            ptts[4].Y = (int)pttY5;
                            ptts[5].Y = (int)pttY6;
                        }
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                GC.WaitForPendingFinalizers();
            }
            catch (NotSupportedException)
            {
                GC.WaitForPendingFinalizers();
            }

            // The points-only mode ends after every paint, so the next full invalidation repaints
            // the background.
            m_DrawGraph = false;
        }

        private void DrawGrid( Graphics g)
        {
            // Frame: the left axis, top and bottom lines, and ten interior lines; no line is drawn
            // at the right edge.
            Pen p = new Pen(Color.Gray);
            g.DrawLine(p, PLOTTER_LEFT, PLOTTER_TOP, PLOTTER_LEFT, PLOTTER_BOTTOM);
            g.DrawLine(p, PLOTTER_LEFT, PLOTTER_TOP, PLOTTER_RIGHT, PLOTTER_TOP);
            g.DrawLine(p, PLOTTER_LEFT, PLOTTER_BOTTOM, PLOTTER_RIGHT, PLOTTER_BOTTOM);

            for (int i = 1; i <= 10; i++)
            {
                g.DrawLine(p, PLOTTER_LEFT, (int)(PLOTTER_TOP + i * m_GridGap), PLOTTER_RIGHT, (int)(PLOTTER_TOP + i * m_GridGap));
            }

        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.BackColor = Color.White;
        }
    }

}
