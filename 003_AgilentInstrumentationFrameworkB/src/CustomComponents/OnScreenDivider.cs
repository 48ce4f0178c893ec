using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>
    /// Creates a divider control filled with a single color
    /// </summary>
    public class OnScreenDivider : UserControl
    {
        /// <summary>
        /// This is a public field, not a property, so changing it does not repaint the control;
        /// call Invalidate after setting it.
        /// </summary>
        public Color fillColor = SystemColors.Control;
        #region Windows Forms Designer generated code

        /// <summary>
        /// Initializes the required designer component array
        /// </summary>
        private IContainer components = null;
        public OnScreenDivider()
        {
            // This call is required by Windows.Forms Component & Control Designer support.
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clears the whole clip area to fillColor before base painting, so Paint handlers draw
            // on top of the fill.
            e.Graphics.Clear(fillColor);
            base.OnPaint(e);
        }


        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        }

        /// <summary> 
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
