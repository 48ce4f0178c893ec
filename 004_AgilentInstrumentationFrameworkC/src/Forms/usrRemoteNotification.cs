/*
 * A full-width, 480-pixel-tall notification panel that sits mostly above the top edge of its
 * parent, leaving only a thin strip with a status message visible. The constructors choose the
 * message, colour, hidden height and whether the panel can slide, and add a Stop Remoting button
 * when remoting. Mouse down, move and up drive the slide. A 100 ms timer clears renderLockFlag to
 * throttle moves, ScrollItems shifts and clamps Top, and mouse up snaps the panel fully open or
 * closed and sets CoreForm.TemporalyRelease to match.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using Agilent.Instrumentation.Framework.Core.Remote.RemoteController;

namespace Agilent.Instrumentation.Framework.Core.Forms
{
    using Control = System.Windows.Forms.Control;
    internal class usrRemoteNotification : Control
    {
        private String strMsg= string.Empty;
        private bool isMouseDown = false;
        /// <summary>
        /// Set when a move has been applied and cleared by each timer tick, so at most one slide
        /// step is applied per 100 ms however many move events arrive.
        /// </summary>
        private bool renderLockFlag = false;
        /// <summary>
        /// Client coordinates of the last left-button press; every move measures its offset from
        /// this point.
        /// </summary>
        private Point ptCurrent;
        /// <summary>
        /// False only for the plain remote-query banner, which stays fixed: OnMouseMove never
        /// scrolls it and OnMouseUp returns at once.
        /// </summary>
        private bool CanSlide = false;
        private Control m_objControl = null;
        
        /// <summary>
        /// Number of pixel rows hidden above the parent when closed; the message and a dividing
        /// line are drawn just below this row so they land in the visible strip. With 430 the strip
        /// is 480 - 430 = 50 rows, with 450 it is 30.
        /// </summary>
        private int TopLocation = 430;

        public Control AssociatedControl
        {
            get { return m_objControl; }
        }

        private Timer tmr = null;

        private Button btnEndRemoting = null;

        /// <summary>
        /// Remoting takes precedence over ComponentLock; an empty Message selects the default text
        /// for the lock and query banners and is ignored when remoting.
        /// </summary>
        public usrRemoteNotification(bool Remoting,bool ComponentLock,Control obj,String Message)
        {            
            m_objControl = obj;
            this.Size = new Size(Screen.PrimaryScreen.Bounds.Width, 480);
            
            if (Remoting)
            {
                CanSlide = true;
                TopLocation = 430;
                strMsg = "Remoting Another Instrument. IP Address: " + RemoteControllerLoader.IsRemotingName;
                BackColor = Color.DarkGray;
            }       
            else
            {
                if (ComponentLock)
                {
                    CanSlide = true;
                    TopLocation = 430;
                    if (Message == string.Empty)
                    {
                        strMsg = "Web Control Enabled. Screen Locked.";
                    }
                    else
                        strMsg = Message;
                    BackColor = Color.Black;
                }
                else
                {
                    CanSlide = false;
                    TopLocation = 450;
                    if (Message == string.Empty)
                    {
                        strMsg = "Remote Queries Enabled.";
                    }
                    else
                        strMsg = Message;
                    
                    BackColor = Color.DarkGray;
                }
            }
            // A negative Top hides the first TopLocation rows, e.g. y = -430 leaves rows 430 to
            // 479 on screen.
            this.Location = new Point(0, TopLocation * (-1) );

            if (Remoting)
            {

                btnEndRemoting = new Button();
                // At y 150 the button lies in the hidden part, so it only becomes reachable after
                // the panel has been slid open.
                btnEndRemoting.Location = new Point(600, 150);
                btnEndRemoting.Size = new Size(100, 100);
                btnEndRemoting.Text = "Stop Remoting";    
                btnEndRemoting.Parent = this;
                btnEndRemoting.BringToFront();

                btnEndRemoting.Click += new EventHandler(btnEndRemoting_Click);
            }

            // The timer runs for the control's whole life and only unlocks the move throttle;
            // Dispose stops and releases it.
            tmr = new Timer();
            tmr.Interval = 100;
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Enabled = true;
        }
        /// <summary>
        /// Variant without a caller message: both cases slide and hide 430 rows, differing only in
        /// text, colour and the remoting button.
        /// </summary>
        public usrRemoteNotification(bool Remoting)
        {            
            this.Size = new Size(Screen.PrimaryScreen.Bounds.Width, 480);

            CanSlide = true;

            if (Remoting)
            {
                TopLocation = 430;
                strMsg = "Remoting Another Instrument. IP Address: " + RemoteControllerLoader.IsRemotingName;
                BackColor = Color.DarkGray;
            }
            else
            {
                TopLocation = 430;
                strMsg = "Remote Control Enabled. Screen Locked.";
                BackColor = Color.Black;
            }
            this.Location = new Point(0, TopLocation * (-1));

            if (Remoting)
            {

                btnEndRemoting = new Button();
                btnEndRemoting.Location = new Point(600, 150);
                btnEndRemoting.Size = new Size(100, 100);
                btnEndRemoting.Text = "Stop Remoting";
                btnEndRemoting.Parent = this;
                btnEndRemoting.BringToFront();

                btnEndRemoting.Click += new EventHandler(btnEndRemoting_Click);
            }

            tmr = new Timer();
            tmr.Interval = 100;
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Enabled = true;
        }

        void btnEndRemoting_Click(object sender, EventArgs e)
        {
            // Clears the remoting-form flag on the controller registered under the current
            // remoting name.
            RemoteControllerLoader.RemoteController[RemoteControllerLoader.IsRemotingName].SetAsRemotingForm = false;
        }

        /// <summary>
        /// Unhooks and disposes the optional button, then stops and disposes the timer before the
        /// base control; both constructors create tmr, so it is present here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (btnEndRemoting != null)
            {
                btnEndRemoting.Click -= new EventHandler(btnEndRemoting_Click);
                btnEndRemoting.Dispose();
            }
            btnEndRemoting = null;

            tmr.Enabled = false;
            tmr.Tick -= new EventHandler(tmr_Tick);            
            tmr.Dispose();
            tmr = null;
            base.Dispose(disposing);
        }
         
    
        void tmr_Tick(object sender, EventArgs e)
        {
            renderLockFlag = false;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The text box starts two rows below the hidden area, so the message shows in the
            // visible strip whatever TopLocation is.
            e.Graphics.DrawString(strMsg, new Font("Tahoma", 14, FontStyle.Bold), new SolidBrush(Color.White), new RectangleF(10, TopLocation + 2, ClientSize.Width - 2, ClientSize.Height - TopLocation + 2));
            e.Graphics.DrawLine(new Pen(Color.White), 0,Height - 1 , Width, Height - 1);
            // One line marks the bottom edge and this one the upper boundary of the closed strip,
            // which stays in view once the panel is open.
            e.Graphics.DrawLine(new Pen(Color.White), 0, TopLocation+1, Width, TopLocation+1);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // isMouseDown is set for any button, but ptCurrent only changes for the left one, so a
            // drag with another button measures from the last left press.
            isMouseDown = true;
            if (e.Button == MouseButtons.Left)
            {
                ptCurrent = new Point(e.X, e.Y);
                
            }
            base.OnMouseDown(e);
        }
        
        protected override void OnMouseMove(MouseEventArgs e)
        {            
            if (isMouseDown && CanSlide)
            {                
                if (!renderLockFlag)
                {
                    renderLockFlag = true;
                    int Offset;
                    Point ptNew = new Point(e.X,e.Y);
                    // A positive offset means the pointer moved down from the press point, so the
                    // panel is being pulled open.
                    Offset = ptNew.Y - ptCurrent.Y;
                    if (Offset > 0)
                    {
                        
                        UPDirection = false;
                    }
                    else
                    {

                        UPDirection = true;
                    }
                    ScrollItems(Offset);
                }
            }
            base.OnMouseMove(e);
        }
        /// <summary>
        /// Direction of the last applied move; OnMouseUp reads it to choose between snapping open
        /// and closed.
        /// </summary>
        private bool UPDirection = false;
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!CanSlide) return;
            isMouseDown = false;
            if (!UPDirection)
            {
                // After a downward drag the panel opens only past -200: Top -150 snaps to 0, Top
                // -300 snaps back to -430. A final upward move always closes.
                if (this.Top > -200)
                {
                    this.Top = 0;
                    // The flag is true exactly while the panel is snapped open and is reset
                    // whenever it closes.
                    Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.TemporalyRelease = true;                    
                }
                else
                {
                    this.Top = TopLocation * (-1);
                    Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.TemporalyRelease = false;
                }
            }
            else
            {
                this.Top = TopLocation * (-1); 
                Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.TemporalyRelease = false;
            }
            // Processes pending messages so the snapped position is painted before the event
            // finishes.
            Application.DoEvents();                        
            base.OnMouseUp(e);
        }
        private void ScrollItems(int offset)
        {
            // A zero offset moves nothing and skips the layout suspension.
            if (offset == 0) return;
            this.SuspendLayout();
            if (this.Height > 0)
            {
                if (offset >= 0)
                {
                    // Downward steps stop at Top = 0, the fully open position.
                    if (this.Top + offset < 0)
                        this.Top += offset;
                    else
                        this.Top = 0;
                }
                else
                {
                    // Upward steps keep at least 30 rows on screen: with Height 480 the lowest Top
                    // is 30 - 480 = -450, so a panel closed at -430 can still be nudged 20 rows
                    // higher.
                    if (this.Bottom + offset >= 30)
                        this.Top += offset;
                    else
                        this.Top = 30 - this.Height;
                }
            }
            this.ResumeLayout(true);
            // Pumps messages so each step is drawn immediately during the drag.
            Application.DoEvents();
        }

    }
}
