/*
 * A full-screen overlay that shows a dialog panel on top of a picture of the main application.
 * Setting Parent takes a snapshot of the main form, which OnPaint draws in place of a normal
 * background. Redraw or Redraw2 then centers the usrDialogPanel and runs Event_MyLoadMain, which
 * lays out the list box and optional OK button, replaces the drawn image with a darkened or plain
 * copy of the snapshot, and repaints. OnClose frees the button and images and puts the plain
 * snapshot back. Parent must be set before either Redraw runs, because Event_MyLoadMain copies
 * that snapshot.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.Settings;

namespace Agilent.Instrumentation.Framework.Core
{
    internal class usrDialog : UserControl,UI.IControlBackground
    {

        #region " Events Declaration "
        public delegate void delLoadMain();

        /// <summary>
        /// Raised by Dim; DimBackground in this class subscribes to the same topic name.
        /// </summary>
        [EventPublicationAttribute("Thread_Dim")]
        public event System.EventHandler Thread_Dim;
        /// <summary>
        /// Published under the topic Thread_LoadDialog, which the Thread_LoadDialog method below
        /// subscribes to.
        /// </summary>
        [EventPublicationAttribute("Thread_LoadDialog")]
        public event System.EventHandler Thread_Load;

        /// <summary>
        /// Bound to Event_MyLoadMain by every constructor; thr_LoadMain invokes it on the UI
        /// thread, and OnClose sets it to null so a late invoke does nothing.
        /// </summary>
        public delLoadMain myLoadMain;
        #endregion

        #region " Declaration "
        private System.Threading.Thread thrDim = null;
        private System.Threading.Thread thrLoadMain = null;
        private System.Threading.Thread thrAdjustImage = null;
        private System.Drawing.Bitmap Bk0, Bk1, Bk2;
        private Image Iimage, Iimage0, Iimage1, Iimage2, Iimage3;

        private bool DrawBackground = false;
        private Bitmap Bk3 = null;
        private Bitmap bkOriginal = null; // for actual bkOriginal
        private Bitmap bkOriginalToDraw = null; // for snapshotting
        private bool isFinishFadeProcess = false;

        private string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder;
        private string[] mFade_ImageList = new string[] { "Fade0.png", "Fade1.png", "Fade2.png", "Fade3.png" };

        private CoreForm.ControlType _previousControlType;
        private string strPreviousActiveContainer;
        private usrDialogPanel PanelDialog = null;

        #endregion

        #region " New / Deconstructor "

        #region "Normal Dialog"
        /// <summary>
        /// Message-only dialog with no darkening and no button. The designer panel pnlDialog is
        /// hidden, so the usrDialogPanel returned by getPanel is the one shown.
        /// </summary>
        public usrDialog(DialogType _dialogType, string Message)
        {
            _blnDarkenBackground = false;
            this._ButtonType = ButtonType.None;
            this._DialogType = _dialogType;
            InitializeComponent();
            myLoadMain = new delLoadMain(Event_MyLoadMain);
            
            PanelDialog = new usrDialogPanel(Message, true);
            PanelDialog.Parent = this;
            pnlDialog.Visible = false;
        }
        #endregion

        #region "Normal Dialog"
        /// <summary>
        /// Title-only dialog; with ButtonType.None, Event_MyLoadMain adds no OK button and gives
        /// the list only 50 pixels less than the panel height.
        /// </summary>
        public usrDialog(DialogType _dialogType, string Title, bool DarkenBackground)
        {
            _blnDarkenBackground = DarkenBackground;
            this._ButtonType = ButtonType.None;
            this._DialogType = _dialogType;
            InitializeComponent();
            myLoadMain = new delLoadMain(Event_MyLoadMain);
            
            PanelDialog = new usrDialogPanel(Title);
            PanelDialog.Parent = this;
            pnlDialog.Visible = false;
            if (this._DialogType == DialogType.Normal) blnDialogShow = false;
        }
        #endregion
        public usrDialog(DialogType _dialogType, string Title, ButtonType _buttonType, bool DarkenBackground)
        {
            _blnDarkenBackground = DarkenBackground;
            this._DialogType = _dialogType;
            this._ButtonType = _buttonType;
            InitializeComponent();
            myLoadMain = new delLoadMain(Event_MyLoadMain);
            PanelDialog = new usrDialogPanel(Title);
            PanelDialog.Parent = this;
            pnlDialog.Visible = false;
            if (this._DialogType == DialogType.Normal) 
                this.blnDialogShow = false;
            // The list box starts off-screen at (-100,-100). Event_MyLoadMain later finds it by
            // its exact type, sizes it and moves it to (0,50).
            if (this._DialogType == DialogType.MessageBox)
            {
                SmoothListbox lstBox = new SmoothListbox(Agilent.Instrumentation.Framework.Core.UI.UIMainLayer.ScrollType.None);
                Label lab = new Label();
                lab.Text = "Test Test Test";
                lab.TextAlign = ContentAlignment.MiddleCenter;
                lab.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
                lstBox.AddItem(lab);
                lstBox.Location = new System.Drawing.Point(-100, -100);
                lstBox.Parent = this.PanelDialog;
            }
        }
        /// <summary>
        /// Same as the title and button constructor, except that the message box label shows
        /// Message.
        /// </summary>
        public usrDialog(DialogType _dialogType, string Message, string Title, ButtonType _buttonType, bool DarkenBackground)
        {
            _blnDarkenBackground = DarkenBackground;
            this._DialogType = _dialogType;
            this._ButtonType = _buttonType;
            InitializeComponent();
            myLoadMain = new delLoadMain(Event_MyLoadMain);
            PanelDialog = new usrDialogPanel(Title);
            PanelDialog.Parent = this;
            pnlDialog.Visible = false;
            if (this._DialogType == DialogType.Normal) this.blnDialogShow = false;
            if (this._DialogType == DialogType.MessageBox)
            {
                SmoothListbox lstBox = new SmoothListbox(Agilent.Instrumentation.Framework.Core.UI.UIMainLayer.ScrollType.None);
                Label lab = new Label();
                lab.Text = Message;
                lab.TextAlign = ContentAlignment.MiddleCenter;
                lab.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
                lstBox.AddItem(lab);
                lstBox.Location = new System.Drawing.Point(-100, -100);
                lstBox.Parent = this.PanelDialog;
            }
        }

        #endregion

        #region "Properties"
        private bool _centerScreen = true;
        public bool DialogCenterScreen
        {
            get { return _centerScreen; }
            set { _centerScreen = value; }
        }
      
        private DialogType _DialogType = DialogType.Normal;
        public Agilent.Instrumentation.Framework.Core.Forms.DialogType CurrentDialogType
        {
            get { return _DialogType; }
        }

        private ButtonType _ButtonType = ButtonType.None;

        private bool _blnDarkenBackground = true; 

        #region IControlBackground Members
        private System.Drawing.Image internalBackgroundImage = null;
        public System.Drawing.Image BackgroundImage
        {
            get
            {
                return internalBackgroundImage;
            }
            set
            {

                internalBackgroundImage = value;
            }
        }

        #endregion

        string _currentLoadedName;
        public string CurrentLoadedName
        {
            get { return _currentLoadedName; }
            set { _currentLoadedName = value; }
        }

        #endregion

        #region "Overrides"
        /// <summary>
        /// Left empty so no default background erase runs; OnPaint covers the control with the
        /// snapshot bitmap instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        /// <summary>
        /// Set by Redraw so its layout runs at most once per dialog; Redraw2 does not check it.
        /// </summary>
        private bool blnDialogShow = false;

        protected override void OnPaint(PaintEventArgs e)
        {
            if (bkOriginal != null)
            {
                e.Graphics.DrawImage(bkOriginal, 0, 0);
            }
        }

        /// <summary>
        /// Runs when the control is added to a parent. Any earlier bitmaps are freed before a new
        /// snapshot of the main application is taken, so re-parenting does not keep old images
        /// alive.
        /// </summary>
        private void usrDialog_ParentChanged(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                DrawBackground = false;
                
                if (bkOriginal != null) bkOriginal.Dispose();
                if (bkOriginalToDraw != null) bkOriginalToDraw.Dispose();

                // snapshot entire parent's background
                try
                {
                    bkOriginalToDraw = ControlBitMap.GetSnapshot(Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.getMainApp());
                }
                catch (OutOfMemoryException oex)
                {
                    // On an OutOfMemoryException this waits for pending finalizers to release
                    // image memory and retries once; a second failure is not caught here.
                    System.GC.WaitForPendingFinalizers();
                    bkOriginalToDraw = ControlBitMap.GetSnapshot(Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.getMainApp());
                }

                // Both fields now refer to the same bitmap. Event_MyLoadMain later gives
                // bkOriginal its own copy, while bkOriginalToDraw stays the unmodified source.
                bkOriginal = bkOriginalToDraw;
                BackgroundImage = bkOriginal;
                // draw it
                Invalidate();
            }
        }
        
        /// <summary>
        /// Synchronous path: centers and shows the panel, then runs Event_MyLoadMain on the calling
        /// thread. The blnDialogShow check turns second calls into no-ops.
        /// </summary>
        public void Redraw()
        {
            if (blnDialogShow)  return;
            blnDialogShow = true;
            
            // ControlBitMap.DrawActual stays false while the panel is placed; Event_MyLoadMain
            // sets it back to true before the final repaint.
            ControlBitMap.DrawActual = false;
            Application.DoEvents();
            // On a 1024x768 screen with a 400x300 panel, the panel goes to (312,234).
            if (_centerScreen)
            {
                // reset usrDialog position here.
                getPanel().Location = new System.Drawing.Point(
                    (Screen.PrimaryScreen.Bounds.Width - getPanel().Width) / 2,
                    (Screen.PrimaryScreen.Bounds.Height - getPanel().Height) / 2);
            }
            
            getPanel().Visible = true;
            
            Event_MyLoadMain();
        }

        /// <summary>
        /// Asynchronous path: places and shows the panel at once, then lets a worker thread trigger
        /// Event_MyLoadMain after a delay, so the UI keeps painting meanwhile.
        /// </summary>
        public void Redraw2()
        {
            if (_centerScreen)
            {
                // reset usrDialog position here.
                getPanel().Location = new System.Drawing.Point(
                    (Screen.PrimaryScreen.Bounds.Width - getPanel().Width) / 2,
                    (Screen.PrimaryScreen.Bounds.Height - getPanel().Height) / 2);
            }
            getPanel().Visible = true;
            ControlBitMap.DrawActual = false;
            Application.DoEvents();

            // The thread only sleeps and then marshals back through Invoke, so all control work
            // still happens on the UI thread.
            thrLoadMain = new System.Threading.Thread(new System.Threading.ThreadStart(thr_LoadMain));
            thrLoadMain.Start();
        }
        /// <summary>
        /// Waits 10 ms, then raises Thread_Dim with this control as sender and null event args.
        /// </summary>
        private void Dim()
        {
            System.Threading.Thread.Sleep(10);
            Thread_Dim(this, null);
        }
        private void thr_LoadMain()
        {
            System.Threading.Thread.Sleep(50);
            // The delegate is copied to a local first, so OnClose clearing myLoadMain between the
            // null check and Invoke cannot cause a null call.
            delLoadMain load = myLoadMain;
            if (load != null) this.Invoke(load);
            thrLoadMain = null;
        }

        /// <summary>
        /// Shows PerformanceMonitoring.Taken in a message box and then marks the fade as finished;
        /// any exception is swallowed.
        /// </summary>
        private void thr_AdjustImage()
        {
            try
            {
                System.Windows.Forms.MessageBox.Show("Elapsed : " + PerformanceMonitoring.Taken.ToString() + "ms");
                this.isFinishFadeProcess = true;
            }
            catch (Exception ex)
            {
                string str = "";
            }
        }
        /// <summary>
        /// Lays out the dialog's contents and then swaps in the final background. It needs
        /// bkOriginalToDraw from usrDialog_ParentChanged, since it copies that bitmap near its end.
        /// </summary>
        public void Event_MyLoadMain()
        {
            switch (_DialogType)
            {
                case DialogType.Normal:
                    CoreForm.CoreForm.FinalizePaint();
                    break;
                case DialogType.ListView:
                    break;
                case DialogType.MessageBox:
                    break;
            }
            Application.DoEvents();

            #region "IMPORTANT!"
            switch (_DialogType)
            {
                case DialogType.Normal:
                case DialogType.MessageBox:
                    foreach (System.Windows.Forms.Control c in getPanel().Controls)
                    {
                        // Compares full type names, so only an exact SmoothListbox matches, not a
                        // subclass; only the first match is laid out.
                        if (typeof(SmoothListbox).FullName == c.GetType().FullName)
                        {
                            SmoothListbox _sList = (SmoothListbox)c;
                            switch (_ButtonType)
                            {
                                case ButtonType.None:
                                    // With no button, a 400x300 panel gives a 400x250 list at y
                                    // 50, which fills the panel below a 50-pixel title strip.
                                    _sList.Size = new Size(getPanel().Width, getPanel().Height - 50);
                                    break;
                                default:
                                    // With a button, the list loses another 50 pixels (400x200 for
                                    // a 300-high panel), leaving room for the 40-high button
                                    // placed 45 pixels above the panel's bottom.
                                    _sList.Size = new Size(getPanel().Width, getPanel().Height - 100);
                                    
                                    btn = new Button();
                                    btn.Parent = getPanel();
                                    btn.Size = new Size(120, 40);
                                    btn.Text = "OK";
                                    // Centers the button: for a 400-wide panel, x = 200 - 60 = 140
                                    // and y = 300 - 45 = 255.
                                    btn.Location = new System.Drawing.Point(getPanel().Width / 2 - btn.Width / 2, getPanel().Height - 45);
                                    btn.Click += new EventHandler(btn_Click);
                                    btn.BringToFront();
                                    break;
                            }
                            
                            
                            _sList.Location = new System.Drawing.Point(0, 50);
                            _sList.BringToFront();
                            _sList.BorderStyle = BorderStyle.FixedSingle;
                            break;
                        }
                    }
                    break;
                case DialogType.ListView:
                    foreach (System.Windows.Forms.Control c in getPanel().Controls)
                    {
                        // ListView dialogs hold a wrapper control whose type name contains
                        // "UIListBox". Both the wrapper and its inner list are resized, and the
                        // inner list sits at (0,0) inside the wrapper.
                        if (c.GetType().FullName.IndexOf("UIListBox") != -1)
                        {
                            System.Windows.Forms.Control ctl = c;
                            // Assumes the wrapper's first child is the SmoothListbox; the cast
                            // throws if it is not.
                            SmoothListbox _sList = (SmoothListbox)c.Controls[0];
                            switch (_ButtonType)
                            {
                                case ButtonType.None:
                                    ctl.Size = new Size(getPanel().Width, getPanel().Height - 50);
                                    _sList.Size = new Size(getPanel().Width, getPanel().Height - 50);
                                    break;
                                default:
                                    ctl.Size = new Size(getPanel().Width, getPanel().Height - 100);
                                    _sList.Size = new Size(getPanel().Width, getPanel().Height - 100);

                                    btn = new Button();
                                    btn.Parent = getPanel();
                                    btn.Size = new Size(120, 40);
                                    btn.Text = "OK";
                                    btn.Location = new System.Drawing.Point(getPanel().Width / 2 - btn.Width / 2, getPanel().Height - 45);
                                    btn.Click += new EventHandler(btn_Click);
                                    btn.BringToFront();
                                    break;
                            }

                            ctl.Location = new System.Drawing.Point(0, 50);
                            ctl.BringToFront();
                            _sList.Location = new System.Drawing.Point(0, 0);
                            _sList.BorderStyle = BorderStyle.FixedSingle;
                            break;
                        }
                    }
                    break;
            }
            #endregion
            ControlBitMap.DrawActual = true;
            PanelDialog.RepaintTitle();
            getPanel().Visible = true;

            Application.DoEvents();
            // The darkened or plain copy replaces bkOriginal, so OnPaint now draws the dialog
            // background. The untouched bkOriginalToDraw is what OnClose restores.
            if (_blnDarkenBackground)
            {
                // Passes a fresh Bitmap copy to ControlBitMap.Darken with the value 40, so the
                // source snapshot is not altered.
                bkOriginal = ControlBitMap.Darken(new Bitmap(bkOriginalToDraw), 40);
            }
            else
                bkOriginal = new Bitmap(bkOriginalToDraw);
            BackgroundImage = bkOriginal;
            PanelDialog.RepaintTitle(true);
            Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// The OK button closes the dialog through CoreForm.CloseDialog with DialogResult.OK.
        /// </summary>
        void btn_Click(object sender, EventArgs e)
        {
            Agilent.Instrumentation.Framework.Core.CoreForm.CoreForm.CloseDialog(DialogResult.OK);
        }


        /// <summary>
        /// Moves pic down in doubling steps (2, 4, 8 and so on) until the total reaches the panel's
        /// height plus top. With height 100 and top 0, the steps 2, 4, 8, 16 and 32 give 62; the
        /// next step of 64 would overshoot, so only 64 - (126 - 100) = 38 is applied, for exactly
        /// 100.
        /// </summary>
        private void ExpandPanel()
        {
            int j = 0;
            double minus = 1;
            for (int i = 0; i < getPanel().Height; i++)
            {
                
                minus = minus * 2;
                j = j + Convert.ToInt32(Math.Round(minus));
                if (j < (getPanel().Height + getPanel().Top))
                {
                    ScrollItems(0, Convert.ToInt32(Math.Round(minus)));
                }
                else
                {
                    // The last step is cut down to what is left of the panel height, so the final
                    // move does not overshoot.
                    int k = Convert.ToInt32(Math.Round(minus)) - (j - getPanel().Height);
                    ScrollItems(0, k);
                    break;
                }
                Application.DoEvents();
            }
            Application.DoEvents();
        }
        /// <summary>
        /// Same doubling scroll as ExpandPanel, but the loop is bounded by the primary screen
        /// height instead of the panel height.
        /// </summary>
        public void ScrollNextPage()
        {
            int j = 0;
            double minus = 1;
            for (int i = 0; i < Screen.PrimaryScreen.Bounds.Height; i++)
            {

                minus = minus * 2;
                j = j + Convert.ToInt32(Math.Round(minus));
                if (j < (getPanel().Height + getPanel().Top))
                {
                    ScrollItems(0, Convert.ToInt32(Math.Round(minus)));
                }
                else
                {
                    int k = Convert.ToInt32(Math.Round(minus)) - (j - getPanel().Height);
                    ScrollItems(0, k);
                    break;
                }
                Application.DoEvents();
            }
            Application.DoEvents();
        }

        /// <summary>
        /// backNext 1 moves pic up; any other value moves it down. An offset of 0 returns without
        /// touching the control.
        /// </summary>
        private void ScrollItems(int backNext, int offset)
        {
            if (offset == 0) return;
            if (backNext == 1) // back
                pic.Top -= offset;
            else
                pic.Top += offset;
        }
        
        private Panel pnlDialog;
        private System.Windows.Forms.Control c;
        private usrPic pic;

        /// <summary>
        /// Handler for the Thread_LoadDialog topic. It gives the first exact SmoothListbox the
        /// panel height minus 40 at y 40, shows the panel and repaints, and swallows any exception.
        /// </summary>
        [EventSubscriptionAttribute("Thread_LoadDialog", typeof(UserInterface))]
        public void Thread_LoadDialog(Object sender, EventArgs e)
        {
            try
            {
                foreach (System.Windows.Forms.Control c in getPanel().Controls)
                {
                    if (typeof(SmoothListbox).FullName == c.GetType().FullName)
                    {
                        SmoothListbox _sList = (SmoothListbox)c;
                        _sList.Size = new Size(getPanel().Width, getPanel().Height - 40);
                        _sList.Location = new System.Drawing.Point(0, 40);
                        break;
                    }
                }
                getPanel().Visible = true;
                Application.DoEvents();
                Invalidate();
                Application.DoEvents();
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// Handler for the Thread_Dim topic. It clears bkOriginal, so OnPaint draws nothing from
        /// it, then steps Iimage through the four fade images, invalidating and pumping messages
        /// after each one.
        /// </summary>
        [EventSubscriptionAttribute("Thread_Dim", typeof(UserInterface))]
        public void DimBackground(object sender, EventArgs e)
        {
            bkOriginal = null;
            Iimage = this.Iimage0;
            Invalidate();
            Application.DoEvents();

            Iimage = this.Iimage1;
            Invalidate();
            Application.DoEvents();

            Iimage = this.Iimage2;
            Invalidate();
            Application.DoEvents();

            Iimage = this.Iimage3;
            Invalidate();
            Application.DoEvents();
        }

        /// <summary>
        /// Returns the usrDialogPanel created in the constructor, not the hidden designer panel
        /// pnlDialog.
        /// </summary>
        public System.Windows.Forms.Control getPanel()
        {
            return PanelDialog;
        }

        /// <summary>
        /// Undoes the height cut made by Event_MyLoadMain (50 without a button, 100 with one) and
        /// moves the list to (0,0). Each call adds the height again, so it should run once per
        /// layout.
        /// </summary>
        public void ResetSize()
        {
            switch (_DialogType)
            {
                case DialogType.Normal:
                case DialogType.MessageBox:
                    foreach (System.Windows.Forms.Control c in getPanel().Controls)
                    {
                        if (typeof(SmoothListbox).FullName == c.GetType().FullName)
                        {
                            SmoothListbox _sList = (SmoothListbox)c;
                            switch (_ButtonType)
                            {
                                case ButtonType.None:
                                    _sList.Size = new Size(_sList.Width, _sList.Height + 50);
                                    break;
                                default:
                                    _sList.Size = new Size(_sList.Width, _sList.Height + 100);
                                    break;
                            }
                            
                            _sList.Location = new System.Drawing.Point(0, 0);
                            _sList.BringToFront();
                            break;
                        }
                    }
                    break;
                case DialogType.ListView:
                    foreach (System.Windows.Forms.Control c in getPanel().Controls)
                    {
                        if (c.GetType().FullName.IndexOf("UIListBox") != -1)
                        {
                            System.Windows.Forms.Control ctl = c;
                            SmoothListbox _sList = (SmoothListbox)c.Controls[0];
                            switch (_ButtonType)
                            {
                                case ButtonType.None:
                                    ctl.Size = new Size(ctl.Width, ctl.Height + 50);
                                    _sList.Size = new Size(_sList.Width, _sList.Height + 50);
                                    break;
                                default:
                                    ctl.Size = new Size(ctl.Width, ctl.Height + 100);
                                    _sList.Size = new Size(_sList.Width, _sList.Height + 100);
                                    break;
                            }
                            
                            ctl.Location = new System.Drawing.Point(0, 0);
                            ctl.BringToFront();
                            _sList.Location = new System.Drawing.Point(0, 0);
                            break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Tears the dialog down: unhooks and frees the OK button, frees the Bk bitmaps and child
        /// controls, and repaints with the undarkened snapshot. Any exception is swallowed.
        /// </summary>
        public void OnClose()
        {
            try
            {
                if (btn != null)
                {
                    btn.Click -= btn_Click;
                    btn.Dispose();
                    btn = null;
                }

                if (Bk0 != null) Bk0.Dispose();
                if (Bk1 != null) Bk1.Dispose();
                if (Bk2 != null) Bk2.Dispose();
                if (Bk3 != null) Bk3.Dispose();
                System.GC.Collect();
                Controls.Clear();

                // bkOriginal is pointed back at the plain snapshot before the darkened copy held
                // in BackgroundImage is freed, so the Refresh below has a valid bitmap to draw.
                bkOriginal = this.bkOriginalToDraw;
                if (BackgroundImage != null) BackgroundImage.Dispose();
                BackgroundImage = null;
                // Clearing the delegate stops a pending Redraw2 thread from running
                // Event_MyLoadMain after close.
                myLoadMain = null; ;
                Refresh();
            }
            catch (Exception Ex)
            {
            }
        }
        #endregion
        private Button btn = null;
        #region "System Code"

        /// <summary>
        /// Frees the bitmap that OnPaint draws before the base disposal, so the image does not wait
        /// for the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (bkOriginal != null)
            {
                bkOriginal.Dispose();
                bkOriginal = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.pnlDialog = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // pnlDialog
            // 
            this.pnlDialog.Location = new System.Drawing.Point(45, 31);
            this.pnlDialog.Name = "pnlDialog";
            this.pnlDialog.Size = new System.Drawing.Size(45, 59);
            this.pnlDialog.TabIndex = 1;
            // 
            // usrDialog
            // 
            this.Controls.Add(this.pnlDialog);
            this.Name = "usrDialog";
            this.Size = new System.Drawing.Size(331, 255);
            this.ParentChanged += new System.EventHandler(this.usrDialog_ParentChanged);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
