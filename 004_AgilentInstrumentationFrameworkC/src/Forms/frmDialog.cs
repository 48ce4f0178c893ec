/*
 * Builds and shows a borderless dialog form hosted in a usrDialogPanel. It can be a message box
 * with an optional icon, a word-wrapped label and a row of buttons, or a normal or list-view
 * dialog whose content the panel already holds. The constructor fixes the whole layout: it derives
 * pixel sizes from the primary screen width, creates the buttons and icon by reflection from a UI
 * assembly next to this one, then sizes the label and form around the measured message. Loading
 * runs in two steps through Invoke: OnLoadForm places the buttons, icon and label in the panel,
 * then OnDrawActual repaints, shows the label and clears the shared CoreForm.LockBaseComponent
 * flag. Button clicks report their result through CoreForm.CloseDialog, and closing the form
 * unhooks and disposes every created control.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Agilent.Instrumentation.Framework.Core.Container;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.CoreForm;
using Agilent.Instrumentation.Framework.Core.Exceptions;

namespace Agilent.Instrumentation.Framework.Core.Forms
{
    using Control = System.Windows.Forms.Control;
    /// <summary>
    /// A form with no border or control box whose client area is covered by PanelDialog. Its own
    /// paint overrides draw nothing, so everything visible comes from the panel and its children.
    /// </summary>
    public class frmDialog : Form
    {
        /// <summary>
        /// Minimum label height in pixels. It is also the icon's width and height, and the label
        /// height above which InitSize switches to its wrapping path.
        /// </summary>
        private const int LB_HEIGHT_MIN = 48;
        /// <summary>
        /// Starting form widths picked by GetMinWidth. With 134 px buttons and a 10 px gap, two
        /// buttons span 278 px and fit in 346, while three span 422 px and need 486.
        /// </summary>
        private const int WIDTH_1_BUTTON = 346;

        private const int WIDTH_2_BUTTON = 346;
        private const int WIDTH_3_BUTTON = 486;
        /// <summary>
        /// Width bounds for message boxes. A message that overflows widens the form to 646 px, and
        /// trimming spare label width never takes the form below 346 px.
        /// </summary>
        private const int WIDTH_MSGBOX_MAX = 646;
        private const int WIDTH_MSGBOX_MIN = 346;
        /// <summary>
        /// Horizontal extent of the area the dialog is centred in and may be dragged within;
        /// HEIGHT_MAX plays the same role vertically.
        /// </summary>
        private const int WIDTH_MAX = 1024;

        private string _currentLoadedName;
        #region Private Control
        /// <summary>
        /// The panel that fills the form; OnResize keeps it at the form's size. Its TitleLayer
        /// receives drag events, and its ButtonLayer receives a message box's label, icon and
        /// buttons.
        /// </summary>
        private usrDialogPanel PanelDialog = null;

        /// <summary>
        /// Message-box buttons created by reflection in InitButton. All seven are created for every
        /// message dialog, but AddButton parents only those the ButtonType needs, and DisposeButton
        /// releases all of them.
        /// </summary>
        private Control btnOK = null;
        private Control btnAbort = null;
        private Control btnRetry = null;
        private Control btnIgnore = null;
        private Control btnCancel = null;
        private Control btnYes = null;
        private Control btnNo = null;
        /// <summary>
        /// The icon control, created by InitIcon only when a message dialog is given a non-empty
        /// icon name.
        /// </summary>
        private Control imageIcon = null;
        private Label lbl = null;

        /// <summary>
        /// Delegates wrapping OnLoadForm and OnDrawActual so the load and draw steps can run
        /// through Control.Invoke on the thread that owns the form.
        /// </summary>
        private delegate void delLoadForm();
        private delLoadForm myLoadForm;
        private delegate void delDrawActual();
        private delDrawActual myDrawActual;
        #endregion

        #region Private parameter

        /// <summary>
        /// Decides which layout branch the constructor and OnLoadForm take; defaults to Normal.
        /// </summary>
        private DialogType _DialogType = DialogType.Normal;
        /// <summary>
        /// The panel that holds all dialog content; OnLoadForm searches its child controls for list
        /// boxes.
        /// </summary>
        public Control DialogPanel
        {
            get { return PanelDialog; }
        }
        public Label CurrentLabel
        {
            get { return lbl; }
        }
        public DialogType CurrentDialogType
        {
            get { return _DialogType; }
        }
        private ButtonType _ButtonType = ButtonType.None;
        public ButtonType CurrentButtonType
        {
            get { return _ButtonType; }
        }
        public string CurrentLoadedName
        {
            get { return _currentLoadedName; }
            set { _currentLoadedName = value; }
        }
        /// <summary>
        /// Message text. InitSize may rewrite it by inserting line breaks into words too wide for
        /// the label, before assigning it to lbl.Text.
        /// </summary>
        private string strText = string.Empty;
        /// <summary>
        /// When false, no titled panel is built, and OnLoadForm parents no buttons or icon for a
        /// message dialog.
        /// </summary>
        private bool _ShowTitleBar = true;
        #region Constant Size

        /// <summary>
        /// Sizes depend on an exact primary screen width of 1280 px. Any other width, larger or
        /// smaller, gets the smaller font and buttons (14 pt, 134 by 55 px). Field initializers run
        /// before the constructor body, so InitConstantSize can already use BTN_HEIGHT.
        /// </summary>
        private int FONT_SIZE = Screen.PrimaryScreen.Bounds.Width == 1280 ? 18 : 14;
        private int BTN_HEIGHT = Screen.PrimaryScreen.Bounds.Width == 1280 ? 70 : 55;

        private int BTN_WIDTH = Screen.PrimaryScreen.Bounds.Width == 1280 ? 150 : 134;

        /// <summary>
        /// Layout values filled in by InitConstantSize. They stay zero until the constructor calls
        /// it, so no sizing may happen before that call.
        /// </summary>
        private int HEIGHT_MIN = 0;
        private int HEIGHT_MSG_MIN = 0;
        private int HEIGHT_NON_MSG = 0;
        private int HEIGHT_HEADER = 0;
        private int HEIGHT_MAX = 0;

        private int GAP_MSG_BUTTON = 0;
        private int GAP_PANEL = 0;
        private int GAP_CONTROL = 0;
        private int GAP_BUTTON = 0;

        private int OFFSET_HEADER = 0;
        private int OFFSET_BODY_HEIGHT = 0;

        /// <summary>
        /// Icon position inside the button layer; the message text starts to its right, at
        /// MSG_LOCATION_X.
        /// </summary>
        private int ICON_LOCATION_X = 10;
        private int ICON_LOCATION_Y = 10;
        private int ICON_SIZE = 48;

        private int MSG_LOCATION_X = 0;
        private int MSG_LOCATION_Y = 10;

        #endregion

        /// <summary>
        /// Y position of the button row inside the button layer. It is computed at the end of
        /// InitSize from the label's final bottom edge and read by the Add*Button methods.
        /// </summary>
        private int btnLocation;
        /// <summary>
        /// Set only when a message dialog gets a non-empty icon name. InitSize uses it to place the
        /// label right of the icon, and OnLoadForm uses it to parent the icon.
        /// </summary>
        private bool GotIcon = false;
        /// <summary>
        /// Value written to CoreForm.LockBaseComponent after a button click. True keeps the shared
        /// lock set, so later clicks are ignored until OnDrawActual clears it.
        /// </summary>
        private bool _buttonLock = false;

        //Init variable for move Title Bar and Position
        private bool m_MouseDown = false;
        /// <summary>
        /// Press point within the title layer, saved on mouse down and subtracted on mouse up to
        /// get the drag distance.
        /// </summary>
        private int m_MouseX = 0;
        private int m_MouseY = 0;
        #endregion

        /// <summary>
        /// Name recorded as the container's CurrentLoadedForm in OnLoadForm: "DialogBox" for
        /// message dialogs, the title for every other type.
        /// </summary>
        private string mFormName = "";

        /// <summary>
        /// The order of steps matters. InitConstantSize must run before any sizing, the panel must
        /// exist before InitSize reads its button layer, and InitLabel must run before InitSize,
        /// which sizes lbl.
        /// </summary>
        public frmDialog(string Message, string Title, string IconImage, bool ShowTitleBar, DialogType dialogType, ButtonType buttonType, bool buttonLock)
        {
            InitializeComponent();

            InitConstantSize();

            // Temporary size only; InitSize later replaces both Width and Height.
            ClientSize = new Size(198, 126);

            strText = Message;

            myLoadForm = new delLoadForm(this.OnLoadForm);

            myDrawActual = new delDrawActual(this.OnDrawActual);

            _DialogType = dialogType;
            _ButtonType = buttonType;
            _ShowTitleBar = ShowTitleBar;
            _buttonLock = buttonLock;
            //Title Bar Panel selection
            if (ShowTitleBar)
            {
                // Only a titled panel gets drag handlers, so a dialog without a title bar cannot
                // be moved with the mouse.
                PanelDialog = new usrDialogPanel(Title);
                PanelDialog.TitleLayer.MouseUp += new MouseEventHandler(Title_OnMouseUp);
                PanelDialog.TitleLayer.MouseDown += new MouseEventHandler(Title_OnMouseDown);
            }
            else PanelDialog = new usrDialogPanel();

            PanelDialog.Name = "DefaultInternalDialogContainer"; //container always "DefaultInternalDialogContainer" for this frmDialog
            PanelDialog.Parent = this;
            PanelDialog.BringToFront();

            // Building layout
            if (_DialogType == DialogType.Message)
            {
                // Only an exactly empty string skips the icon; any other value, null included, is
                // passed to CreatePicture.
                if (IconImage != string.Empty)
                {
                    GotIcon = true;
                    InitIcon(IconImage);    //For MessageBox Icon
                }
                // Buttons are created for every message dialog whatever the ButtonType; which ones
                // appear is decided later in OnLoadForm.
                InitButton();
                mFormName = "DialogBox";
            }
            else
            {
                // Non-message dialogs get no icon or buttons here, but InitSize still sizes a
                // label for them from the message text.
                mFormName = Title;
            }
            InitLabel();    //For MessageBox or UserDialog Label
            InitSize();     //Set correct formsize ,label size & location
        }

        /// <summary>
        /// Sets Width directly. ButtonType.None and any other unlisted value fall through to the
        /// one-button width of 346 px.
        /// </summary>
        private void GetMinWidth(ButtonType button)
        {
            switch (button)
            {
                case ButtonType.OKCancel:
                case ButtonType.YesNo:
                    Width = WIDTH_2_BUTTON;
                    break;
                case ButtonType.YesNoCancel:
                    Width = WIDTH_3_BUTTON;
                    break;
                case ButtonType.OK:
                default:
                    Width = WIDTH_1_BUTTON;
                    break;
            }
        }
        #region Public Method
        /// <summary>
        /// Response the dialog result and request to set container invisible
        /// </summary>
        /// <param name="dialogResult"></param>
        public void DialogResponse(DialogResult dialogResult)
        {
            // Hides the shared container, found under the fixed name given to PanelDialog in the
            // constructor, then sets DialogResult; on a form shown with ShowDialog, setting
            // DialogResult also ends the modal loop.
            ContainerLoader.Container["DefaultInternalDialogContainer"].Visible = false;
            DialogResult = dialogResult;

        }
        #endregion

        /// <summary>
        /// Loads the UI assembly from the file next to the executing assembly and builds the first
        /// class named UIButton through its ten-argument constructor, with the given caption and a
        /// 134 by 55 px size that InitButton then overrides. Any failure to load, find or construct
        /// gives null.
        /// </summary>
        private Control CreateButton(string Image, string Text)
        {
            try
            {
                string dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                System.Reflection.AssemblyName myAssemblyName = new System.Reflection.AssemblyName();
                myAssemblyName.CodeBase = dir + "/Agilent.Instrumentation.Framework.UI.dll";
                System.Reflection.Assembly myObjectAssembly = System.Reflection.Assembly.Load(myAssemblyName);
                Type[] types = myObjectAssembly.GetTypes();
                foreach (Type type in types)
                {
                    if (type.IsClass == true)
                    {
                        if (type.Name == "UIButton")
                        {
                            // The lookup matches the exact parameter list. If no such constructor
                            // exists, GetConstructor yields null and the Invoke call throws, which
                            // the catch turns into a null result.
                            System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(int), typeof(int), typeof(int), typeof(int), typeof(Color), typeof(string), typeof(int), typeof(Color), typeof(Color), typeof(Color) });
                            object[] ctorArgs = { 134, 55, 10, 1, Color.Black, Text, 14, Color.Black, Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255) };
                            Control NewInstance = (Control)ctor.Invoke(ctorArgs);

                            return NewInstance;
                        }
                    }
                }
                // Reached when the assembly holds no class with that name.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Uses the same loading scheme as CreateButton, but looks for a class named UIPictureBox
        /// and passes the image name to its single-string constructor. Any failure gives null.
        /// </summary>
        private Control CreatePicture(string Image)
        {
            try
            {
                string dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                System.Reflection.AssemblyName myAssemblyName = new System.Reflection.AssemblyName();
                myAssemblyName.CodeBase = dir + "/Agilent.Instrumentation.Framework.UI.dll";
                System.Reflection.Assembly myObjectAssembly = System.Reflection.Assembly.Load(myAssemblyName);
                Type[] types = myObjectAssembly.GetTypes();
                foreach (Type type in types)
                {
                    if (type.IsClass == true)
                    {
                        if (type.Name == "UIPictureBox")
                        {
                            System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(string) });
                            object[] ctorArgs = { Image };
                            Control NewInstance = (Control)ctor.Invoke(ctorArgs);
                            return NewInstance;
                        }
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #region Private Method

        /// <summary>
        /// Derives the layout values. For example, on a 1280 px wide screen the header is 50 and
        /// the maximum height 700, so OFFSET_BODY_HEIGHT = 3*3+50 = 59. On any other width they are
        /// 30 and 600, giving 39.
        /// </summary>
        private void InitConstantSize()
        {
            HEIGHT_MSG_MIN = LB_HEIGHT_MIN;
            HEIGHT_HEADER = Screen.PrimaryScreen.Bounds.Width == 1280 ? 50 : 30;
            HEIGHT_MAX = Screen.PrimaryScreen.Bounds.Width == 1280 ? 700 : 600;

            GAP_MSG_BUTTON = 10;
            GAP_PANEL = 3;
            GAP_CONTROL = 10;
            GAP_BUTTON = 10;

            OFFSET_HEADER = GAP_PANEL * 2;
            OFFSET_BODY_HEIGHT = GAP_PANEL * 3 + HEIGHT_HEADER;
            // With 1280 px: HEIGHT_MIN = 70+48+59 = 177 and HEIGHT_NON_MSG = 30+70+59 = 159.
            // Otherwise: 55+48+39 = 142 and 30+55+39 = 124. HEIGHT_NON_MSG is the form height not
            // taken by the message label.
            HEIGHT_MIN = BTN_HEIGHT + HEIGHT_MSG_MIN + OFFSET_BODY_HEIGHT;
            HEIGHT_NON_MSG = GAP_CONTROL * 3 + BTN_HEIGHT + OFFSET_BODY_HEIGHT;

            ICON_LOCATION_X = 10;
            ICON_LOCATION_Y = 10;
            ICON_SIZE = LB_HEIGHT_MIN;

            // 10 + 48 + 10 = 68, so the text starts 10 px right of the icon.
            MSG_LOCATION_X = ICON_LOCATION_X + ICON_SIZE + GAP_CONTROL;
            MSG_LOCATION_Y = 10;
        }
        /// <summary>
        /// Initial the form size depend on button type, message and its length
        /// </summary>
        private void InitSize()
        {
            // Works in stages. It starts from the button-based minimum size, measures the message,
            // wraps and widens it if it overflows, then trims or extends the label width and caps
            // the height. Last, it centres the form and makes room for the button row below the
            // label.
            int widthmore = 0;
            Height = HEIGHT_MIN;

            GetMinWidth(_ButtonType);

            int msgLocationX;

            if (GotIcon == false)
            {
                // Without an icon, on a 346 px form the label sits at (10,10) and is 346-(6+20) =
                // 320 px wide; with an icon it sits at (68,10) and is 346-(68+26) = 252 px wide.
                lbl.Location = new Point(ICON_LOCATION_X, MSG_LOCATION_Y);
                lbl.Size = new Size(Width - (GAP_PANEL * 2 + GAP_CONTROL * 2), HEIGHT_MSG_MIN);
                msgLocationX = ICON_LOCATION_X;
            }
            else
            {
                lbl.Location = new Point(MSG_LOCATION_X, MSG_LOCATION_Y);
                lbl.Size = new Size(Width - (MSG_LOCATION_X + GAP_PANEL * 2 + GAP_CONTROL * 2), HEIGHT_MSG_MIN);
                msgLocationX = MSG_LOCATION_X;
            }

            // Measures the whole message against the label's current client rectangle; the result
            // drives every later sizing decision.
            Size mesLabelSize = Win32.MeasureString(lbl, strText, lbl.ClientRectangle);

            // Overflow means the text is taller than the 48 px minimum or wider than the label.
            // The label then gets the largest allowed size, for example 700-159 = 541 px high and
            // 646-10-10 = 626 px wide without an icon on a 1280 px screen, and the form becomes
            // 646 px wide.
            if (mesLabelSize.Height > LB_HEIGHT_MIN || mesLabelSize.Width > lbl.Width)
            {
                lbl.Height = HEIGHT_MAX - HEIGHT_NON_MSG;
                lbl.Width = WIDTH_MSGBOX_MAX - msgLocationX - GAP_CONTROL;
                Width = WIDTH_MSGBOX_MAX;

                // Dealing with willbe can't show words

                char[] cs = { ' ', '\n', '\r' };
                // Splits the text on spaces and line breaks so that each word can be checked on
                // its own against the widened label.
                List<string> s_temp = new List<string>(strText.Split(cs));
                Size sizeReplace = new Size();

                foreach (string s in s_temp.ToArray())
                {
                    sizeReplace = Win32.MeasureString(lbl, s, lbl.ClientRectangle);
                    // Only a single word wider than the whole label is rewritten; shorter words
                    // are left for the label's normal wrapping.
                    if (sizeReplace.Width > lbl.Width)
                    {
                        string replaceWord = "";
                        Rectangle r = lbl.ClientRectangle;
                        // Measures against a rectangle 10 px narrower than the label, so the
                        // broken pieces keep a small margin.
                        r.Width -= 10;

                        foreach (char ss in s)
                        {
                            replaceWord += ss;
                            sizeReplace = Win32.MeasureString(lbl, replaceWord, r);
                            // Once the text built so far is wider than the rectangle, a line break
                            // goes in before the character just added, which moves that character
                            // to the next line.
                            if (sizeReplace.Width > r.Width)
                            {
                                replaceWord = replaceWord.Insert(replaceWord.Length - 1, Environment.NewLine);
                            }
                        }
                        // Replace changes every occurrence of the word in the message, so a
                        // repeated long word is broken the same way everywhere.
                        strText = strText.Replace(s, replaceWord);
                    }
                }

                mesLabelSize = Win32.MeasureString(lbl, strText, lbl.ClientRectangle);
                // Re-measures the rewritten message, then adds the height of the last measurement
                // taken in the loop as extra vertical room.
                mesLabelSize.Height += sizeReplace.Height;

                // A short result keeps the 48 px minimum label and the current form height.
                // Otherwise the form height becomes label height plus HEIGHT_NON_MSG, which the
                // cap further down may reduce.
                if (mesLabelSize.Height < HEIGHT_MSG_MIN)
                {
                    lbl.Height = HEIGHT_MSG_MIN;
                }
                else
                {
                    lbl.Height = mesLabelSize.Height;
                    Height = lbl.Height + HEIGHT_NON_MSG;
                }
            }

            // Text wider than the 646 px form, counting its left offset and a 10 px margin, pins
            // the label to the maximum width. Otherwise the label is resized to 110% of the
            // measured width, or to exactly the measured width when it fills the form exactly.
            if (mesLabelSize.Width + msgLocationX + GAP_CONTROL > WIDTH_MSGBOX_MAX)
            {
                lbl.Width = WIDTH_MSGBOX_MAX - msgLocationX - GAP_CONTROL;
                Width = WIDTH_MSGBOX_MAX;
            }
            else
            {
                if (mesLabelSize.Width + msgLocationX + GAP_CONTROL == WIDTH_MSGBOX_MAX)
                {
                    widthmore = mesLabelSize.Width - lbl.Width;
                }
                else
                {
                    widthmore = (int)(mesLabelSize.Width * 1.1) - lbl.Width;
                }

                // Shrinking stops at the minimum form width. For example, without an icon, text
                // measuring 200 px gives 220-320 = -100, and 346-100 < 346, so nothing changes;
                // text measuring 300 px gives 330-320 = +10, and both label and form grow by 10
                // px.
                if (widthmore < 0 && Width + widthmore < WIDTH_MSGBOX_MIN)
                {
                    widthmore = 0;
                }

                lbl.Width += widthmore;
                Width += widthmore;
            }

            // Caps the dialog at HEIGHT_MAX, for example 700 px on a 1280 px screen, leaving the
            // label 700-159 = 541 px.
            if (mesLabelSize.Height + HEIGHT_NON_MSG > HEIGHT_MAX)
            {
                lbl.Height = HEIGHT_MAX - HEIGHT_NON_MSG;
                Height = HEIGHT_MAX;
            }
            lbl.Text = strText;

            // Keeps the 48 px minimum even when earlier steps produced a smaller label.
            if (lbl.Height < HEIGHT_MSG_MIN) lbl.Height = HEIGHT_MSG_MIN;
            int scrWidth = WIDTH_MAX;
            int scrHeight = HEIGHT_MAX;

            // Centres in the fixed 1024 by HEIGHT_MAX area, not in the actual screen. For example,
            // a 346 by 142 form with HEIGHT_MAX 600 goes to ((1024-346)/2, (600-142)/2) = (339,
            // 229).
            int dialogLocationX = (scrWidth - Width) / 2;
            int dialogLocationY = (scrHeight - Height) / 2;

            Location = new Point(dialogLocationX, dialogLocationY);


            // Dealing with sum control's height more than form's height
            if (_DialogType == DialogType.Message)
            {
                // Puts the button row 10 px below the label's final bottom edge. The form grows if
                // the button layer's top offset, that row, the button height, a 10 px gap and the
                // 3 px panel gap do not fit.
                btnLocation = lbl.Location.Y + lbl.Height + GAP_MSG_BUTTON;

                int form_height = PanelDialog.ButtonLayer.Top + btnLocation + BTN_HEIGHT + GAP_MSG_BUTTON + GAP_PANEL;
                if (Height < form_height)
                {
                    Height = form_height;
                }
            }
        }
        /// <summary>
        /// Initial all buttons for Message Box
        /// </summary>
        private void InitButton()
        {
            // Every button gets the screen-dependent size and a "MessageBox.*" name, and is wired
            // to its click handler. The image file names are passed to CreateButton along with the
            // caption.
            btnOK = CreateButton("Msgbox_OK_btn.png", "OK");
            btnOK.Size = new Size(BTN_WIDTH, BTN_HEIGHT);
            btnOK.Name = "MessageBox.OK";
            btnOK.Click += new EventHandler(btnOK_Click);

            btnAbort = CreateButton("Msgbox_Abort_btn.png", "Abort");
            btnAbort.Size = new Size(BTN_WIDTH, BTN_HEIGHT);
            btnAbort.Name = "MessageBox.Abort";
            btnAbort.Click += new EventHandler(btnAbort_Click);

            btnRetry = CreateButton("Msgbox_Retry_btn.png", "Retry");
            btnRetry.Size = new Size(BTN_WIDTH, BTN_HEIGHT);
            btnRetry.Name = "MessageBox.Retry";
            btnRetry.Click += new EventHandler(btnRetry_Click);

            btnIgnore = CreateButton("Msgbox_Ignore_btn.png", "Ignore");
            btnIgnore.Size = new Size(BTN_WIDTH, BTN_HEIGHT);
            btnIgnore.Name = "MessageBox.Ignore";
            btnIgnore.Click += new EventHandler(btnIgnore_Click);

            btnCancel = CreateButton("Msgbox_Cancel_btn.png", "Cancel");
            btnCancel.Size = new Size(BTN_WIDTH, BTN_HEIGHT);
            btnCancel.Name = "MessageBox.Cancel";
            btnCancel.Click += new EventHandler(btnCancel_Click);

            btnYes = CreateButton("Msgbox_Yes_btn.png", "Yes");
            btnYes.Size = new Size(BTN_WIDTH, BTN_HEIGHT);
            btnYes.Name = "MessageBox.Yes";
            btnYes.Click += new EventHandler(btnYes_Click);

            btnNo = CreateButton("Msgbox_No_btn.png", "No");
            btnNo.Size = new Size(BTN_WIDTH, BTN_HEIGHT);
            btnNo.Name = "MessageBox.No";
            btnNo.Click += new EventHandler(btnNo_Click);
        }

        /// <summary>
        /// Initial Icon for Message Box
        /// </summary>
        /// <param name="IconImage"></param>
        private void InitIcon(string IconImage)
        {
            // Places the icon at the fixed top-left slot as a 48 px square; it is parented to the
            // panel later, in OnLoadForm.
            imageIcon = CreatePicture(IconImage);
            imageIcon.Size = new Size(ICON_SIZE, ICON_SIZE);
            imageIcon.Location = new Point(ICON_LOCATION_X, ICON_LOCATION_Y);
        }

        /// <summary>
        /// Initial Lable for Message Box
        /// </summary>
        private void InitLabel()
        {
            // Tahoma in the screen-dependent size, 18 or 14 pt. The font must be set before
            // InitSize measures text with this label.
            lbl = new Label();
            lbl.Font = new Font("Tahoma", FONT_SIZE, FontStyle.Regular);
        }

        /// <summary>
        /// Each button is unhooked from its handler, released through UIBase.DisposeBase and
        /// disposed. The cast requires every created button to derive from UIBase, and setting the
        /// field to null makes a repeated call skip it.
        /// </summary>
        private void DisposeButton()
        {
            if (btnCancel != null)
            {
                btnCancel.Click -= new EventHandler(btnCancel_Click);
                ((UIBase)btnCancel).DisposeBase();
                btnCancel.Dispose();
                btnCancel = null;
            }
            if (btnOK != null)
            {
                btnOK.Click -= new EventHandler(btnOK_Click);
                ((UIBase)btnOK).DisposeBase();
                btnOK.Dispose();
                btnOK = null;
            }
            if (btnAbort != null)
            {
                btnAbort.Click -= new EventHandler(btnAbort_Click);
                ((UIBase)btnAbort).DisposeBase();
                btnAbort.Dispose();
                btnAbort = null;
            }
            if (btnNo != null)
            {
                btnNo.Click -= new EventHandler(btnNo_Click);
                ((UIBase)btnNo).DisposeBase();
                btnNo.Dispose();
                btnNo = null;
            }
            if (btnYes != null)
            {
                btnYes.Click -= new EventHandler(btnYes_Click);
                ((UIBase)btnYes).DisposeBase();
                btnYes.Dispose();
                btnYes = null;
            }
            if (btnRetry != null)
            {
                btnRetry.Click -= new EventHandler(btnRetry_Click);
                ((UIBase)btnRetry).DisposeBase();
                btnRetry.Dispose();
                btnRetry = null;
            }
            if (btnIgnore != null)
            {
                btnIgnore.Click -= new EventHandler(btnIgnore_Click);
                ((UIBase)btnIgnore).DisposeBase();
                btnIgnore.Dispose();
                btnIgnore = null;
            }
        }

        private void DisposeIcon()
        {
            // Releases the icon the same way as the buttons, so the picture control must also
            // derive from UIBase.
            if (imageIcon != null)
            {
                ((UIBase)imageIcon).DisposeBase();
                imageIcon.Dispose();
                imageIcon = null;
            }
        }

        private void DisposeLabel()
        {
            // The label is a plain Label, so it gets only Dispose.
            if (lbl != null)
            {
                lbl.Dispose();
                lbl = null;
            }
        }

        /// <summary>
        /// Runs on the form's thread through OnThrLoad, and finishes each layout branch by calling
        /// OnThrDrawActual. A Normal dialog only brings its first SmoothListbox to the front, a
        /// Message dialog parents buttons, icon and label into the button layer, and a ListView
        /// dialog sizes its list box below the title. Any exception is passed to HandleException.
        /// </summary>
        private void OnLoadForm()
        {
            try
            {
                switch (_DialogType)
                {
                    case DialogType.Normal:
                        {
                            foreach (Control pan in PanelDialog.Controls)
                            {
                                // Compares full type names exactly, so only a control whose
                                // runtime type is exactly SmoothListbox matches, not a subclass.
                                // The loop stops at the first match.
                                if (typeof(UI.UISmoothLayer.SmoothListbox).FullName == pan.GetType().FullName)
                                {
                                    UI.UISmoothLayer.SmoothListbox listBox = (UI.UISmoothLayer.SmoothListbox)pan;
                                    listBox.BringToFront();
                                    listBox.BorderStyle = BorderStyle.FixedSingle;
                                    break;
                                }
                            }

                        } break;
                    case DialogType.Message:
                        {
                            // Add the buttons to the form.
                            if (_ShowTitleBar)
                            {
                                // ButtonType.None adds no buttons; any unlisted value falls back
                                // to a single OK button.
                                switch (_ButtonType)
                                {
                                    case ButtonType.None:
                                        break;
                                    case ButtonType.OKCancel:
                                        AddButton(ButtonType.OKCancel);
                                        break;
                                    case ButtonType.OK:
                                        AddButton(ButtonType.OK);
                                        break;
                                    case ButtonType.YesNo:
                                        AddButton(ButtonType.YesNo);
                                        break;
                                    case ButtonType.YesNoCancel:
                                        AddButton(ButtonType.YesNoCancel);
                                        break;

                                    default:
                                        AddButton(ButtonType.OK);
                                        break;
                                }

                                if (GotIcon)
                                {
                                    imageIcon.Parent = PanelDialog.ButtonLayer;             // Add Icon to panel
                                }
                            }

                            // The label is added hidden, and OnDrawActual shows it once the panel
                            // has been repainted.
                            lbl.Parent = PanelDialog.ButtonLayer;
                            lbl.BackColor = Color.FromArgb(250, 250, 250);
                            lbl.BringToFront();
                            lbl.Visible = false;
                        } break;
                    case DialogType.ListView:
                        {
                            foreach (Control pan in DialogPanel.Controls)
                            {
                                // Matches any child whose type name contains "UIListBox" and
                                // treats its first child control as the SmoothListbox. Only the
                                // first such child is handled.
                                if (-1 != pan.GetType().FullName.IndexOf("UIListBox"))
                                {
                                    Control dockPanel = pan;
                                    UI.UISmoothLayer.SmoothListbox listBox = (UI.UISmoothLayer.SmoothListbox)pan.Controls[0];

                                    if (_ShowTitleBar)
                                    {
                                        switch (_ButtonType)
                                        {
                                            case ButtonType.None:
                                                // Without buttons, the list takes the panel height
                                                // minus 50 px. With any button set, it takes 100 px
                                                // less, leaving room for the buttons placed at
                                                // btnLocation.
                                                dockPanel.Size = new Size(PanelDialog.Width, PanelDialog.Height - 50);
                                                listBox.Size = new Size(PanelDialog.Width, PanelDialog.Height - 50);
                                                break;
                                            case ButtonType.OKCancel:
                                                dockPanel.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                listBox.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                AddButton(ButtonType.OKCancel);
                                                break;
                                            case ButtonType.OK:
                                                dockPanel.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                listBox.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                AddButton(ButtonType.OK);
                                                break;
                                            case ButtonType.YesNo:
                                                dockPanel.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                listBox.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                AddButton(ButtonType.YesNo);
                                                break;
                                            case ButtonType.YesNoCancel:
                                                dockPanel.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                listBox.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                AddButton(ButtonType.YesNoCancel);
                                                break;

                                            default:
                                                dockPanel.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                listBox.Size = new Size(PanelDialog.Width, PanelDialog.Height - 100);
                                                AddButton(ButtonType.OK);
                                                break;
                                        }
                                        // Starts the list 50 px down, below the title; this
                                        // happens only when a title bar is shown.
                                        dockPanel.Location = new Point(0, 50);
                                    }

                                    dockPanel.BringToFront();
                                    listBox.BorderStyle = BorderStyle.FixedSingle;
                                    break;
                                }
                            }
                        } break;
                }

                // Records which dialog is loaded on the shared container, under the same fixed
                // name that DialogResponse uses.
                ContainerLoader.Container["DefaultInternalDialogContainer"].CurrentLoadedForm = mFormName;
                // The draw step is chained here, so it runs only after a successful layout; an
                // exception above skips it, leaving the label hidden and the shared lock as it
                // was.
                OnThrDrawActual();
            }
            catch (Exception ex)
            {
                HandleException.Process("frmDialog.cs - OnLoadForm: " + ex.Message);
            }
        }
        /// <summary>
        /// Clears ControlBitMap.DrawActual before the layout step, then runs OnLoadForm
        /// synchronously through Invoke.
        /// </summary>
        private void OnThrLoad()
        {
            try
            {
                ControlBitMap.DrawActual = false;
                if (myLoadForm != null)
                    this.Invoke(myLoadForm);
            }
            catch (Exception ex)
            {
                HandleException.Process("frmDialog.cs - OnThrLoad: " + ex.Message);
            }
        }
        /// <summary>
        /// Repaints the title and toggles panel visibility to force the panel and its children to
        /// redraw. It then shows the message label and, for Normal dialogs only, finalizes painting
        /// when DrawActual is set. Last, it releases the shared LockBaseComponent so that clicks
        /// are accepted again.
        /// </summary>
        private void OnDrawActual()
        {
            try
            {
                PanelDialog.RepaintTitle();
                PanelDialog.Visible = false;
                PanelDialog.Visible = true;
                if (_DialogType == DialogType.Message)
                {
                    lbl.Visible = true;
                }
                if (DialogType.Normal == _DialogType)
                    if (ControlBitMap.DrawActual) CoreForm.CoreForm.FinalizePaint();
                CoreForm.CoreForm.LockBaseComponent = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("frmDialog.cs - OnDrawActual: " + ex.Message);
            }
        }
        /// <summary>
        /// Sets ControlBitMap.DrawActual before OnDrawActual runs, so OnDrawActual sees it set for
        /// FinalizePaint.
        /// </summary>
        private void OnThrDrawActual()
        {
            try
            {
                ControlBitMap.DrawActual = true;
                if (myDrawActual != null)
                    this.Invoke(myDrawActual);
            }
            catch (Exception ex)
            {
                HandleException.Process("frmDialog.cs - OnThrDrawActual: " + ex.Message);
            }
        }
        /// <summary>
        /// Each button handler follows the same pattern: ignore the click while the shared lock is
        /// held, otherwise close the dialog with its own result and then set the lock to
        /// _buttonLock.
        /// </summary>
        private void btnIgnore_Click(object sender, EventArgs e)
        {
            if (!CoreForm.CoreForm.LockBaseComponent)
            {
                CoreForm.CoreForm.CloseDialog(DialogResult.Ignore);
                CoreForm.CoreForm.LockBaseComponent = _buttonLock;
            }
        }
        private void btnAbort_Click(object sender, EventArgs e)
        {
            if (!CoreForm.CoreForm.LockBaseComponent)
            {
                CoreForm.CoreForm.CloseDialog(DialogResult.Abort);
                CoreForm.CoreForm.LockBaseComponent = _buttonLock;
            }
        }
        private void btnNo_Click(object sender, EventArgs e)
        {
            if (!CoreForm.CoreForm.LockBaseComponent)
            {
                CoreForm.CoreForm.CloseDialog(DialogResult.No);
                CoreForm.CoreForm.LockBaseComponent = _buttonLock;
            }
        }
        private void btnYes_Click(object sender, EventArgs e)
        {
            if (!CoreForm.CoreForm.LockBaseComponent)
            {
                CoreForm.CoreForm.CloseDialog(DialogResult.Yes);
                CoreForm.CoreForm.LockBaseComponent = _buttonLock;
            }
        }
        private void btnRetry_Click(object sender, EventArgs e)
        {
            if (!CoreForm.CoreForm.LockBaseComponent)
            {
                CoreForm.CoreForm.CloseDialog(DialogResult.Retry);
                CoreForm.CoreForm.LockBaseComponent = _buttonLock;
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (!CoreForm.CoreForm.LockBaseComponent)
            {
                CoreForm.CoreForm.CloseDialog(DialogResult.Cancel);
                CoreForm.CoreForm.LockBaseComponent = _buttonLock;
            }
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!CoreForm.CoreForm.LockBaseComponent)
            {
                CoreForm.CoreForm.CloseDialog(DialogResult.OK);
                CoreForm.CoreForm.LockBaseComponent = _buttonLock;
            }
        }

        /// <summary>
        /// The form moves only when the mouse is released, by the distance moved since the press,
        /// clamped so the form stays inside the 1024 by HEIGHT_MAX area. For example, from
        /// (339,229), a press at (20,10) and a release at (120,40) move the form to (439,259).
        /// </summary>
        private void Title_OnMouseUp(object sender, MouseEventArgs e)
        {
            if (m_MouseDown)
            {
                m_MouseDown = false;

                int locationX = Location.X + e.X - m_MouseX;
                int locationY = Location.Y + e.Y - m_MouseY;

                if (locationX < 0)
                {
                    locationX = 0;
                }
                else if (locationX > WIDTH_MAX - this.Width)
                {
                    locationX = WIDTH_MAX - this.Width;
                }

                if (locationY < 0)
                {
                    locationY = 0;
                }
                else if (locationY > HEIGHT_MAX - this.Height)
                {
                    locationY = HEIGHT_MAX - this.Height;
                }
                Location = new Point(locationX, locationY);
            }
        }

        private void Title_OnMouseDown(object sender, MouseEventArgs e)
        {
            // A second press before a release is ignored, so the first press point is kept.
            if (!m_MouseDown)
            {
                m_MouseDown = true;
                m_MouseX = e.X;
                m_MouseY = e.Y;
            }
        }

        #region Add More Button
        /// <summary>
        /// Add required button for dialog box.
        /// Default, add OK button
        /// </summary>
        /// <param name="button">Type of the buttons to add</param>
        private void AddButton(ButtonType button)
        {
            try
            {
                switch (button)
                {
                    case ButtonType.OKCancel:
                        AddOKCancelButton();
                        break;
                    case ButtonType.YesNo:
                        AddYesNoButton();
                        break;
                    case ButtonType.YesNoCancel:
                        AddYesNoCancelButton();
                        break;
                    case ButtonType.OK:
                    default:
                        AddOKButton();
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("frmDialog.cs - AddButton: " + ex.Message);
            }
        }

        /// <summary>
        /// Centres one button. For example, on a 346 px panel with 134 px buttons, Left =
        /// (346-134)/2 = 106.
        /// </summary>
        private void AddOKButton()
        {
            btnOK.Parent = PanelDialog.ButtonLayer;
            btnOK.Left = (PanelDialog.Width - btnOK.Width) / 2;
            btnOK.Top = btnLocation;
            btnOK.BringToFront();
        }

        /// <summary>
        /// Centres the pair with a 10 px gap. With 134 px buttons on a 346 px panel, OK sits at
        /// (346-268-10)/2 = 34 and Cancel at 34+134+10 = 178.
        /// </summary>
        private void AddOKCancelButton()
        {
            btnOK.Top = btnLocation;
            btnOK.Left = (PanelDialog.Width - 2 * btnOK.Width - GAP_BUTTON) / 2;
            btnOK.Parent = PanelDialog.ButtonLayer;
            btnOK.BringToFront();

            btnCancel.Top = btnLocation;
            btnCancel.Left = btnOK.Left + btnOK.Width + GAP_BUTTON;
            btnCancel.Parent = PanelDialog.ButtonLayer;
            btnCancel.BringToFront();
        }

        private void AddYesNoButton()
        {
            btnYes.Top = btnLocation;
            btnYes.Left = (PanelDialog.Width - 2 * btnYes.Width - GAP_BUTTON) / 2;
            btnYes.Parent = PanelDialog.ButtonLayer;
            btnYes.BringToFront();

            btnNo.Top = btnLocation;
            btnNo.Left = btnYes.Left + btnYes.Width + GAP_BUTTON;
            btnNo.Parent = PanelDialog.ButtonLayer;
            btnNo.BringToFront();
        }

        /// <summary>
        /// Uses the form's Width, which equals the panel width because OnResize keeps them the
        /// same. On a 486 px form with 134 px buttons, Yes sits at (486-402-20)/2 = 32, No at 176
        /// and Cancel at 320.
        /// </summary>
        private void AddYesNoCancelButton()
        {
            btnYes.Top = btnLocation;
            btnYes.Left = (Width - 3 * btnYes.Width - 2 * GAP_BUTTON) / 2;
            btnYes.Parent = PanelDialog.ButtonLayer;
            btnYes.BringToFront();

            btnNo.Top = btnLocation;
            btnNo.Left = btnYes.Left + btnYes.Width + GAP_BUTTON;
            btnNo.Parent = PanelDialog.ButtonLayer;
            btnNo.BringToFront();

            btnCancel.Top = btnLocation;
            btnCancel.Left = btnNo.Left + btnNo.Width + GAP_BUTTON;
            btnCancel.Parent = PanelDialog.ButtonLayer;
            btnCancel.BringToFront();
        }
        #endregion
        #endregion

        /// <summary>
        /// Left empty so that the form draws nothing itself; the panel covers the whole client
        /// area.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {

        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {

        }
        /// <summary>
        /// Runs the layout and draw chain before the base Load event, so Load handlers see the
        /// finished layout.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            OnThrLoad();
            base.OnLoad(e);
        }
        protected override void OnResize(EventArgs e)
        {
            // Keeps the panel filling the form on every size change, including the Width and
            // Height changes made in InitSize.
            if (PanelDialog != null) PanelDialog.Size = Size;
            base.OnResize(e);
        }
        /// <summary>
        /// Releases all created controls and the panel, and unhooks the drag handlers first, before
        /// base closing runs. Errors are passed to HandleException and do not stop the close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                DisposeButton();
                DisposeIcon();
                DisposeLabel();
                if (PanelDialog != null)
                {
                    if (PanelDialog.TitleLayer != null)
                    {
                        PanelDialog.TitleLayer.MouseUp -= new MouseEventHandler(Title_OnMouseUp);
                        PanelDialog.TitleLayer.MouseDown -= new MouseEventHandler(Title_OnMouseDown);
                    }
                    PanelDialog.Dispose();
                    PanelDialog = null;
                }
                // Forces a full garbage collection after the controls are released.
                GC.Collect();

            }
            catch (Exception ex)
            {
                HandleException.Process("frmDialog.cs - OnClosing: " + ex.Message);
            }

            // Runs even when cleanup failed, so Closing handlers still see the event and can
            // cancel it.
            base.OnClosing(e);


        }
        
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the dialog's own controls are released
            // in OnClosing.
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // The contents of this method may not be modified by code editor.
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmDialog";
            this.Text = "frmDialog";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Designer container; it stays null unless designer-added components create it, which is
        /// why Dispose checks it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
