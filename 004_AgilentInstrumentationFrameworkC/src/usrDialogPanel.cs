/*
 * Three lightweight WinForms controls. usrDialogPanel frames a dialog with a 4-pixel black border
 * and hosts a title layer and, unless it is built title-only, a button layer below it; both layers
 * are resized whenever the panel resizes. Built without arguments, it paints neither the border
 * nor the background. usrPanel slides a panel on or off screen in 25-pixel steps according to its
 * container's entrance type, pumping messages with Application.DoEvents after each step, or simply
 * toggles Visible for the Appear type. usrPic is a PictureBox whose paint overrides are empty, so
 * it draws nothing itself.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIImagingFactory;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;

namespace Agilent.Instrumentation.Framework.Core
{
    #region usrDialogPanel
    internal class usrDialogPanel : System.Windows.Forms.Control
    {
        private string strTitle;
        public Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.UITitleLayer TitleLayer;
        public Agilent.Instrumentation.Framework.Core.UI.UIButtonLayer.UIButtonLayer ButtonLayer;
        /// <summary>
        /// Makes OnResize stretch the title layer over the whole parent instead of keeping a
        /// 30-pixel strip.
        /// </summary>
        private bool _titleOnly = false;
        /// <summary>
        /// Set only by the parameterless constructor; then OnPaint and OnPaintBackground do nothing
        /// and no layers exist.
        /// </summary>
        private bool NoTitleBar = false;

        public usrDialogPanel()
        {
            this.NoTitleBar = true;
        }

        public usrDialogPanel(string Title)
        {
            this.BackColor = Color.White;
            strTitle = Title;

            // Sizes here use the panel's width at construction, before any size is assigned;
            // OnResize recomputes both layers once the panel is sized.
            TitleLayer = new Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.UITitleLayer(strTitle, "", new Size(this.Width - 6, 30));
            TitleLayer.Location = new Point(3, 3);
            TitleLayer.Parent = this;
            TitleLayer.SendToBack();

            // Placed below the title strip, which starts at y 3 and is 30 high, so it ends at 33;
            // the button layer starts at 36.
            ButtonLayer = new Agilent.Instrumentation.Framework.Core.UI.UIButtonLayer.UIButtonLayer("", "", new Size(this.Width - 6, 80), base.Height);
            ButtonLayer.Location = new Point(4, 36);
            ButtonLayer.Parent = this;
        }

        public usrDialogPanel(string Message, Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.UITitleLayerProperties prop)
        {
            this.BackColor = Color.White;
            _titleOnly = true;
            strTitle = Message;
            // Size and position come from the supplied properties until OnResize stretches the
            // layer over the parent.
            TitleLayer = new Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.UITitleLayer(strTitle, "", prop);
            TitleLayer.Parent = this;
            TitleLayer.BringToFront();
        }

        public usrDialogPanel(string Message, bool TitleOnly)
        {
            this.BackColor = Color.White;
            if (TitleOnly)
            {
                _titleOnly = true;
                strTitle = Message;
                // A title-only layer is 62 pixels high and one pixel wider than the panel, brought
                // to the front.
                TitleLayer = new Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.UITitleLayer(strTitle, "", new Size(this.Width + 1, 62));
                TitleLayer.Parent = this;
                TitleLayer.BringToFront();
            }
            else
            {
                strTitle = Message;
                // Same layout as the title constructor, except that the title layer keeps its
                // default location.
                TitleLayer = new Agilent.Instrumentation.Framework.Core.UI.UITitleLayer.UITitleLayer(strTitle, "", new Size(this.Width - 6, 30));
                TitleLayer.Parent = this;
                TitleLayer.SendToBack();

                ButtonLayer = new Agilent.Instrumentation.Framework.Core.UI.UIButtonLayer.UIButtonLayer("", "", new Size(this.Width - 6, 80), base.Height);
                ButtonLayer.Location = new Point(4, 36);
                ButtonLayer.Parent = this;
            }
        }

        protected override void OnResize(System.EventArgs e)
        {
            if (TitleLayer != null)
            {
                if (_titleOnly)
                {
                    // Uses the parent's size, so a title-only panel must have a parent by the time
                    // it is resized; otherwise this line throws.
                    TitleLayer.Size = new Size(this.Parent.Width + 1, this.Parent.Height);
                }
                else
                {
                    TitleLayer.Size = new Size(this.Width - 6, 30);
                }
            }
            if (ButtonLayer != null)
            {
                // A height of Height - 40 with its top at 36 leaves 4 pixels at the bottom: a
                // 300-pixel panel gives a 260-pixel button layer spanning y 36 to 296.
                ButtonLayer.Size = new Size(this.Width - 6, this.Height - 40);
                ButtonLayer.Location = new Point(4, 36);
            }
            base.OnResize(e);
        }
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (!NoTitleBar)
            {
                // The border is drawn first and base.OnPaint runs after it, so the Paint event
                // handlers draw on top.
                e.Graphics.DrawRectangle(new Pen(Brushes.Black, 4), new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
                base.OnPaint(e);
            }
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            // The background is erased only when there is a title bar and ControlBitMap.DrawActual
            // is set; otherwise whatever is already on screen stays under the panel.
            if (!NoTitleBar && ControlBitMap.DrawActual)
            {
                base.OnPaintBackground(e);
            }
        }

        public void RepaintTitle()
        {
            if (TitleLayer != null)
                TitleLayer.Refresh();
            if (ButtonLayer != null)
                ButtonLayer.Refresh();
        }
        /// <summary>
        /// Disposes and clears each layer's cached background image before refreshing, so neither
        /// layer can reuse an old bitmap on this refresh.
        /// </summary>
        public void RepaintTitle(bool ClearBkImage)
        {
            if (TitleLayer != null)
            {
                if (TitleLayer.BackgroundImage != null)
                {
                    TitleLayer.BackgroundImage.Dispose();
                    TitleLayer.BackgroundImage = null;
                }
            }
            if (ButtonLayer != null)
            {
                if (ButtonLayer.BackgroundImage != null)
                {
                    ButtonLayer.BackgroundImage.Dispose();
                    ButtonLayer.BackgroundImage = null;
                }
            }
            if (TitleLayer != null)
                TitleLayer.Refresh();
            if (ButtonLayer != null)
                ButtonLayer.Refresh();

        }

        protected override void Dispose(bool disposing)
        {
            if (TitleLayer != null)
            {
                // The plain call reaches the Dispose declared by the layer type, while the cast
                // call reaches Component.Dispose; the two differ when the layer declares its own
                // Dispose, as UIVirtualScrollBar does.
                TitleLayer.Dispose();
                ((System.ComponentModel.Component)TitleLayer).Dispose();
            }

            if (ButtonLayer != null)
            {
                ButtonLayer.Dispose();
                ((System.ComponentModel.Component)ButtonLayer).Dispose();
            }


            base.Dispose(disposing);
        }



    }
    #endregion
}

namespace Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer
{
    #region usrPanel : System.Windows.Forms.Panel
    internal class usrPanel : System.Windows.Forms.Panel
    {
        /// <summary>
        /// Must come from the ContainerBase constructor before UIVisible is set while DrawActual is
        /// true; the parameterless constructor leaves it null, and ShowPanel and HidePanel would
        /// then throw.
        /// </summary>
        private Agilent.Instrumentation.Framework.Core.Container.ContainerBase prop;

        private bool m_UIVisible = false;

        public bool UIVisible
        {
            get { return m_UIVisible; }
            set
            {

                // Without DrawActual the value is only recorded; neither position nor visibility
                // changes.
                if (ControlBitMap.DrawActual)
                {
                    if (value)
                        ShowPanel();
                    else
                        HidePanel();
                }
                m_UIVisible = value;
            }

        }

        public usrPanel()
            : base()
        {
            this.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
        }

        public usrPanel(Agilent.Instrumentation.Framework.Core.Container.ContainerBase containerProp)
            : base()
        {
            this.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            prop = containerProp;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        /// <summary>
        /// Slides from the current position towards the primary screen edge for the entrance side.
        /// Each step of 25 can overshoot, so every branch snaps to the exact target after its loop:
        /// Left -310 moves through -285 … -10 to 15, then snaps to 0. The sliding branches never
        /// change Visible.
        /// </summary>
        private void ShowPanel()
        {
            int pos_x = 0;
            int pos_y = 0;
            switch (prop.ContainerEntranceType)
            {
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Left:
                    pos_x = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left;
                    while (base.Left < pos_x)
                    {
                        base.Left += 25;
                        // DoEvents lets the form repaint between steps so the movement is seen; it
                        // also processes any other queued input while the loop runs.
                        Application.DoEvents();
                    }
                    base.Left = pos_x;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Right:
                    // The target is the screen's right edge minus the container width, so the
                    // panel's right edge lands on the screen edge.
                    pos_x = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Right - prop.Width;
                    while (base.Location.X > pos_x)
                    {
                        base.Left -= 25;
                        Application.DoEvents();
                    }
                    base.Left = pos_x;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Top:
                    pos_y = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Top;
                    while (base.Location.Y < pos_y)
                    {
                        base.Top += 25;
                        Application.DoEvents();
                    }
                    base.Top = pos_y;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Bottom:
                    pos_y = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom - prop.Height;
                    while (base.Location.Y > pos_y)
                    {
                        base.Top -= 25;
                        Application.DoEvents();
                    }
                    base.Top = pos_y;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Appear:
                default:
                    base.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Mirrors ShowPanel, sliding back towards the container's configured X or Y and snapping
        /// to it, or hiding the panel for Appear and unknown types.
        /// </summary>
        private void HidePanel()
        {
            int pos_x = 0;
            int pos_y = 0;
            switch (prop.ContainerEntranceType)
            {
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Left:
                    pos_x = prop.X;
                    while (base.Location.X > pos_x)
                    {
                        base.Left -= 25;
                        Application.DoEvents();
                    }
                    base.Left = pos_x;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Right:
                    pos_x = prop.X;
                    while (base.Location.X < pos_x)
                    {
                        base.Left += 25;
                        Application.DoEvents();
                    }
                    base.Left = pos_x;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Top:
                    pos_y = prop.Y;
                    while (base.Location.Y > pos_y)
                    {
                        base.Top -= 25;
                        Application.DoEvents();
                    }
                    base.Top = pos_y;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Bottom:
                    pos_y = prop.Y;
                    while (base.Location.Y < pos_y)
                    {
                        base.Top += 25;
                        Application.DoEvents();
                    }
                    base.Top = pos_y;
                    Application.DoEvents();
                    break;
                case Agilent.Instrumentation.Framework.Core.Container.EntranceType.Appear:
                default:
                    base.Visible = false;
                    break;
            }
        }
    }

    #endregion
}

namespace Agilent.Instrumentation.Framework.Core
{
    internal class usrPic : System.Windows.Forms.PictureBox
    {
        public bool _blnDrawn = false;
        public usrPic()
        {
        }
        /// <summary>
        /// Both overrides are empty, so neither the assigned image nor the background is painted by
        /// this control.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
        }

    }
}
