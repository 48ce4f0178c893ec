/*
 * Implements an owner-drawn drop-down selector on UIBase. It paints a fixed-size box showing the
 * selected item's text, or an italic gray caption, plus an optional side label, picture and mark
 * image, and uses a hidden UIScrollListBox as the drop-down. Selecting the control toggles the
 * list. To show it, the list is reparented under the UIMainLayer beneath the enclosing
 * SmoothListbox and sized and placed above or below to fit the primary screen; hiding moves it
 * back under this control. A pick in the list hides it, repaints the box and raises
 * SelectedIndexChanged, which RegisterEvent can publish through the event broker. Painting renders
 * to an offscreen bitmap whose copy is cached as BackgroundImage; Refresh and repaint drop that
 * cache, and UISuspendLayout suppresses both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Remote;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.UI;
using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UIImaging;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.UI.UIPictureBox;
using Agilent.Instrumentation.Framework.UI.UIRadioButton;
using Agilent.Instrumentation.Framework.UI.UIScrollBar;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    public class UIComboBox : UIBase
    {
        #region Custom Tweak Parameters
        /// <summary>
        /// Computed once per instance from the primary screen, e.g. a 1080-pixel-high screen gives
        /// 108; comboListVisible keeps this much room at the screen edge when sizing the drop-down.
        /// </summary>
        private int m_screenPadding = (int)(Screen.PrimaryScreen.Bounds.Height * 0.1);  //padding between top of screen
        private int m_xyPadding = 20;                                                   //padding between picture & label
        /// <summary>
        /// Used on each side of the mark and picture; the control is grown to at least the mark
        /// height plus 2 * m_ctrlPadding.
        /// </summary>
        private int m_ctrlPadding = 2;                                                  //padding between control & picture
        #endregion

        #region Private Variables
        private int mMark_xPos = 0;
        private int mMark_yPos = 0;
        private int mPic_Height = 0;
        private int mPic_Width = 0;
        private int mPic_xPos = 0;
        private int mPic_yPos = 0;
        /// <summary>
        /// Base folder for images: the executing assembly's directory followed directly by
        /// AppSetting.AppFolder; image paths then append "Images/" and a file name by plain
        /// concatenation.
        /// </summary>
        private string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder;
        /// <summary>
        /// Index 0 is the drop mark image loaded from path + "Images/"; index 1 is passed as it
        /// stands to the list's vertical scrollbar as VImagePath.
        /// </summary>
        private string[] mMark_ImageList = new string[] { "combo_14x12.png", "vscrollbar_14x126.PNG" };
        /// <summary>
        /// Decoded copy of the mark image; in this class it serves only to size picMark.
        /// </summary>
        private Bitmap bitmapMark = null;
        private UIPictureBox.UIPictureBox picMark = null;
        private UIPictureBox.UIPictureBox picImage = null;
        private UIScrollListBox.UIScrollListBox comboList = null;
        private Agilent.Instrumentation.Framework.UI.UILayer.LText m_cbMainTxt = null;
        private Agilent.Instrumentation.Framework.UI.UILayer.LText m_cbSubTxt = null;
        private string m_SelectedItem = string.Empty;
        private Point m_lastMouseLocation;
        /// <summary>
        /// Separate from comboList.SelectedIndex: changed only through CurrentSelectedIndex, which
        /// also updates the label subtext and strSelectedValue.
        /// </summary>
        private int intSelectedIndex = -1;
        private string strSelectedValue = string.Empty;
        private Agilent.Instrumentation.Framework.Core.UI.UIListBoxItem.UIListBoxItem m_SelectedListBoxItem = null;
        /// <summary>
        /// Settings the control was built from; painting, layout and list placement read it
        /// throughout.
        /// </summary>
        private UIComboBoxProperties prop;
        //for remote access control, get dropdown menu pos
        int pixelOffset = 5;

        /// <summary>
        /// Y probe for the first visible list row in the remote-access methods, also added to a
        /// row's offset so the returned point lands inside that row; pixelOffset is the margin
        /// above the list bottom used when that sum overshoots.
        /// </summary>
        int firstItemPixel = 10;//the first item distance to the top description
        /// <summary>
        /// While true, Refresh, repaint and RefreshList do nothing; the value is mirrored to
        /// comboList.
        /// </summary>
        private bool m_suspendLayout = false;
        #endregion

        #region Properties
        /// <summary>
        /// Raised after the list's own selection changes, with null EventArgs; RegisterEvent hands
        /// this field to the event broker by reference.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
        public bool UISuspendLayout
        {
            get
            {
                return m_suspendLayout;
            }
            set
            {
                // Only real changes are pushed, and turning suspension off repaints once so
                // changes made in the meantime show. comboList is dereferenced, so this must not
                // be set before InitComboList has run or after Dispose.
                if (m_suspendLayout != value)
                {
                    m_suspendLayout = value;
                    comboList.UISuspendLayout = value;
                    if (!m_suspendLayout)
                        repaint();
                }
            }
        }
        //Updates UIEnabled based on Parent's, and toggle (virtual) UIEnabled accordingly
        public override bool UIEnabled
        {
            get
            {
                return base.UIEnabled;
            }
            set
            {
                // Set before the equality check so the Windows Forms Enabled state follows every
                // assignment, even when the virtual value is already equal.
                Enabled = value;    //force controlState piggyback onto uibase.Enabled as it's internal state

                if (base.UIEnabled == value)
                    return;

                base.UIEnabled = value;
                Refresh();

                // The mark is refreshed too so it redraws in the new state.
                if (picMark != null)
                    picMark.Refresh();
            }
        }
        //Updates UIVisible based on Parent's, and toggle (virtual) UIVisible accordingly
        public override bool UIVisible
        {
            get
            {
                return base.UIVisible;
            }
            set
            {
                Visible = value;    //force controlState piggyback onto uibase.Visible as it's internal state

                if (base.UIVisible == value)
                    return;

                base.UIVisible = value;
                Refresh();

                // With a connected remote session that asks for changes, a ControlChange event is
                // sent as container, form name and control name joined by colons, then a space and
                // the new Visible value, e.g. ending in " False".
                if (RemoteAccessLoader.remote.isConnected && RemoteAccessLoader.remote.ResponseChanges)
                {
                    string controlname = FormName + ":" + Name;
                    string str = getCurrentAttachedContainer(this) + ":" + controlname + " " + Visible;
                    RemoteAccessLoader.remote.EventTrigger(TriggerType.ControlChange, str);
                }

            }
        }
        /// <summary>
        /// Reads and writes go straight to the drop-down list; -1 means no selection or no list
        /// yet. Writing an equal value neither touches the list nor repaints.
        /// </summary>
        public override int SelectedIndex
        {
            get
            {
                if (comboList != null)
                    return comboList.SelectedIndex;
                else
                    return -1;
            }
            set
            {
                if (comboList != null)
                {
                    if (comboList.SelectedIndex != value)
                    {
                        comboList.SelectedIndex = value;
                        repaint();
                    }
                }
            }
        }
        /// <summary>
        /// Text for the current choice: the item's MainText; with no selection, the configured
        /// caption; "" when there is no caption or no list.
        /// </summary>
        public override string getCbMainText
        {
            get
            {
                if (comboList != null)
                {
                    if (this.comboList.SelectedIndex == -1)
                    {
                        if (prop != null && 
                            prop.CtrlComboBox != null && 
                            !string.IsNullOrEmpty(prop.CtrlComboBox.Caption))
                        {
                            return prop.CtrlComboBox.Caption;
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        return this.comboList.Items[this.comboList.SelectedIndex].MainText;
                    }
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// Item count, 0 before the list exists.
        /// </summary>
        public override int getCbItemsCount
        {
            get
            {
                if (comboList != null)
                    return comboList.Items.Count;
                else
                    return 0;
            }
        }
        /// <summary>
        /// Joins every item's MainText with commas and no spaces, e.g. items A, B and C give
        /// "A,B,C"; no items or no list give an empty string.
        /// </summary>
        public override string getStrComboListItems
        {
            get
            {
                string allItems = String.Empty;

                if (comboList != null)
                {
                    int i = 0;
                    foreach (UIScrollListBoxItem item in comboList.Items)
                    {
                        if (i > 0)
                        {
                            allItems += ",";
                        }

                        allItems += item.MainText;
                        i++;
                    }
                }
                return allItems;
            }
        }
        /// <summary>
        /// With no selection, the getter returns a new empty item instead of null. The setter
        /// compares by reference and repaints after handing the item to the list.
        /// </summary>
        public UIScrollListBoxItem SelectedItem
        {
            get
            {
                if (SelectedIndex != -1)
                    return Items[SelectedIndex];
                else
                    return new UIScrollListBoxItem();
            }
            set
            {
                if (SelectedIndex == -1 || Items[SelectedIndex] != value)
                {
                    comboList.SelectedItem = value;
                    repaint();
                }
            }
        }
        /// <summary>
        /// The list object itself, not a copy; adding or removing items here does not repaint the
        /// box by itself.
        /// </summary>
        public List<UIScrollListBoxItem> Items
        {
            get
            {
                return comboList.Items;
            }
        }
        public Agilent.Instrumentation.Framework.UI.UILayer.LText cbMainTxt
        {
            get
            {
                return m_cbMainTxt;
            }
        }
        public Agilent.Instrumentation.Framework.UI.UILayer.LText cbSubTxt
        {
            get
            {
                return m_cbSubTxt;
            }
        }
        /// <summary>
        /// Tracks an index into prop.CtrlComboListItem separately from the list. A change to a
        /// value other than -1 copies text into the label subtext, paints at once and may pass the
        /// subtext on to a file explorer.
        /// </summary>
        public int CurrentSelectedIndex
        {
            get
            {
                return intSelectedIndex;
            }
            set
            {
                if (intSelectedIndex != value)
                {
                    intSelectedIndex = value;

                    if (intSelectedIndex != -1)
                    {
                        if (m_SelectedListBoxItem != null)
                        {
                            // A preset SelectedListBoxItem takes priority; its Item must be a
                            // UIRadioButton, otherwise the cast throws.
                            prop.CtrlLabel.Subtext = ((UIRadioButton.UIRadioButton)m_SelectedListBoxItem.Item).Properties.CtrlLabel.Text;
                        }
                        else
                        {
                            // Otherwise the index must lie within prop.CtrlComboListItem.
                            prop.CtrlLabel.Subtext = prop.CtrlComboListItem[intSelectedIndex].Text;
                        }
                        
                        strSelectedValue = prop.CtrlLabel.Subtext;
                        // Paints immediately through a temporary Graphics rather than waiting for
                        // a paint message.
                        using (Graphics g = CreateGraphics())
                        {
                            UIBeginPaint(new PaintEventArgs(g, ClientRectangle));
                        }

                        // Requires a grandparent; only an exact UIFileExplorer grandparent, not a
                        // subclass, receives the subtext as its SortType.
                        if (Parent.Parent.GetType() == typeof(Agilent.Instrumentation.Framework.UI.UIFileExplorer.UIFileExplorer))
                        {
                            ((UIFileExplorer.UIFileExplorer)Parent.Parent).SortType = prop.CtrlLabel.Subtext;
                        }
                    }
                }
            }
        }

        public string SelectedValue
        {
            get
            {
                return strSelectedValue;
            }
        }
        public Agilent.Instrumentation.Framework.Core.UI.UIListBoxItem.UIListBoxItem SelectedListBoxItem
        {
            get
            {
                return m_SelectedListBoxItem;
            }
            set
            {
                m_SelectedListBoxItem = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Order matters here. Visibility and enablement are applied before the child pictures
        /// exist, and InitComboList must run before SelectedIndex is applied, because that setter
        /// does nothing while comboList is null.
        /// </summary>
        public UIComboBox(UIComboBoxProperties p)
            : base(p)
        {
            prop = p;
            SuspendLayout();
            Location = prop.Location;
            Name = prop.Name;
            Size = prop.Size;
            // Both the Windows Forms flags and the virtual flags are set; the virtual setters also
            // refresh, and UIVisible may notify a remote session.
            Visible = prop.CtrlBehavior.Visible;
            UIVisible = prop.CtrlBehavior.Visible;
            Enabled = prop.CtrlBehavior.Enabled;
            UIEnabled = prop.CtrlBehavior.Enabled;
            TabIndex = prop.TabIndex;
            BackColor = prop.BackColor;

            // Hooked here and removed again in Dispose.
            this.LostFocus += new EventHandler(UIComboBox_LostFocus);

            //< Update Control Label Setting
            if (prop.CtrlLabel != null)
            {
                // Label text color: the configured color when enabled, gray when constructed
                // disabled; it is read when the label is painted.
                if (prop.CtrlBehavior.Enabled)
                    ForeColor = prop.CtrlLabel.TxtForeColor;
                else
                    ForeColor = Color.Gray;
            }
            //>

            //< Update PictureBox Setting
            UIImage image = null;
            // The image is decoded once to copy its bitmap; the using block disposes the UIImage
            // right after.
            image = new UIImage(path + "Images/" + mMark_ImageList[0]);
            using (image)
            {
                bitmapMark = new Bitmap(image.Bitmap);
            }

            // The mark is a plain child added through Controls.Add; its name is the control name
            // plus ".Status".
            picMark = new UIPictureBox.UIPictureBox(prop, path + "Images/" + mMark_ImageList[0],false);
            picMark.Name = prop.Name + ".Status";
            picMark.Size = new Size(bitmapMark.Width, bitmapMark.Height);
            picMark.SizeMode = PictureBoxSizeMode.CenterImage;
            picMark.Visible = prop.CtrlBehavior.Visible;
            picMark.TabIndex = 0;
            picMark.ImagePath = path + "Images/" + mMark_ImageList[0];

            // Grows the control so the mark fits with padding, e.g. a mark 12 pixels high needs a
            // height of at least 16.
            if (Height < (picMark.Height + (2 * m_ctrlPadding)))        //< image padding
                Height = picMark.Height + (2 * m_ctrlPadding);

            if (prop.CtrlPicture != null)
            {
                mPic_xPos = mPic_yPos = m_ctrlPadding;                      //< image padding
                // The picture fills the height inside the padding, so Height 40 gives 36. With a
                // label it is square (36 wide); without one it takes the width left after mark,
                // padding and gap, e.g. Width 200 and a 14-pixel mark give 200 - 14 - 4 - 20 =
                // 162.
                mPic_Height = base.Height - (2 * m_ctrlPadding);            //< 1 picture only so no width required

                if (prop.CtrlLabel != null)
                {
                    mPic_Width = mPic_Height;
                }
                else
                {
                    mPic_Width = base.Width - picMark.Width - (2 * m_ctrlPadding) - m_xyPadding;
                }
            }

            // The mark sits 12 pixels from the right edge and is centred vertically: Width 200,
            // Height 30 and a 14 x 12 mark give (174, 9).
            mMark_xPos = Width - picMark.Width - 12;
            mMark_yPos = (Height - picMark.Height) / 2;

            picMark.Location = new Point(mMark_xPos, mMark_yPos);
            Controls.Add(picMark);

            if (prop.CtrlPicture != null)
            { 
                picImage = new Agilent.Instrumentation.Framework.UI.UIPictureBox.UIPictureBox(prop, path + prop.CtrlPicture.Image, false);
                base.AddChild(picImage);
                picImage.Location = new Point(mPic_xPos ,mPic_yPos);
                picImage.SizeMode = prop.CtrlPicture.Mode;
                picImage.Visible = prop.CtrlBehavior.Visible;
                picImage.TabIndex = 0;
                picImage.BackColor = prop.CtrlPicture.BackColor;
                picImage.Name = prop.Name + ".picImage";
                picImage.Size = new Size(mPic_Width, mPic_Height);
                Controls.Add(picImage);
            }
            //>

            //< Create and Init new Combo Control 
            InitComboList(prop);
            //>

            SelectedIndex = prop.CtrlComboBox.SelectedIdx;

            // Applies the layout settings without forcing an immediate layout pass.
            ResumeLayout(false);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Skipped while layout is suspended.
        /// </summary>
        public void RefreshList() 
        {
            if (!UISuspendLayout)
                comboList.RefreshList();
        }
        
        #region AddItem

        /// <summary>
        /// Clears the shared list in place and then drops the selection; the box repaints only if
        /// the index was not already -1.
        /// </summary>
        public void ClearItems()
        {
            Items.Clear();
            SelectedIndex = -1;
        }
        #endregion

        #endregion

        #region Private Methods

        #region Control Initializer
        /// <summary>
        /// Builds the drop-down. Styling comes from CtrlComboList when present; the list is then
        /// created hidden as a child of this control, hooked up and filled from CtrlComboListItem.
        /// </summary>
        private void InitComboList(UIComboBoxProperties prop)
        {
            UIScrollListBoxProperties listProp = new UIScrollListBoxProperties();

            if (prop.CtrlComboList != null)
            {
                listProp.MainTextFont = new Font(prop.CtrlComboList.Text.TxtFont.Name,
                                                 prop.CtrlComboList.Text.TxtFont.Size,
                                                 prop.CtrlComboList.Text.TxtFont.Style);

                listProp.MainTextFormat = new StringFormat();
                listProp.MainTextFormat.Alignment = prop.CtrlComboList.Text.TxtAlign;
                listProp.MainTextFormat.LineAlignment = StringAlignment.Center;
                listProp.MainTextColor = prop.CtrlComboList.Text.TxtForeColor;

                listProp.SubText1Font = new Font(prop.CtrlComboList.Text.SubFont.Name,
                                                 prop.CtrlComboList.Text.SubFont.Size,
                                                 prop.CtrlComboList.Text.SubFont.Style);

                listProp.SubText1Format = new StringFormat();
                listProp.SubText1Format.Alignment = prop.CtrlComboList.Text.SubAlign;
                listProp.SubText1Format.LineAlignment = StringAlignment.Center;
                listProp.SubText1Color = prop.CtrlComboList.Text.SubForeColor;
                
                listProp.SubText2Font = new Font(prop.CtrlComboList.Text.SubFont.Name,
                                                 prop.CtrlComboList.Text.SubFont.Size,
                                                 prop.CtrlComboList.Text.SubFont.Style);

                listProp.SubText2Format = new StringFormat();
                listProp.SubText2Format.Alignment = prop.CtrlComboList.Text.SubAlign;
                listProp.SubText2Format.LineAlignment = StringAlignment.Center;
                listProp.SubText2Color = prop.CtrlComboList.Text.SubForeColor;
                listProp.BackColor = prop.CtrlComboList.BackColor;

                // Rows and scrollbar share ItemHeight, which comboListVisible also uses to size
                // the list.
                listProp.ItemHeight = prop.CtrlComboList.ItemHeight;
                listProp.DrawDivider = false;

                // Only a FixedSingle border style turns on the list border.
                if (prop.CtrlComboList.Border.Style == EBorderStyle.FixedSingle)
                    listProp.DrawBorder = true;
                else
                    listProp.DrawBorder = false;

                // AltColor equals BackColor, so alternating rows look the same.
                listProp.AltColor = prop.CtrlComboList.BackColor;
                listProp.Draggable = false;
                listProp.Droppable = false;
                listProp.ShowLongText = false;
                listProp.LongPressed = false;
                
                //< Update ScrollBar Setting
                listProp.ScrollBar = new UIScrollBar.UIScrollBarProperties();
                listProp.ScrollBar.CustomBar = true;
                listProp.ScrollBar.Type = EScrollType.Vertical;
                listProp.ScrollBar.ItemHeight = prop.CtrlComboList.ItemHeight;
                listProp.ScrollBar.VImagePath = mMark_ImageList[1];
                //>
            }

            comboList = new UIScrollListBox.UIScrollListBox(listProp, true);

            // The list starts 10 pixels in from the left of the drawn box. With a label or picture
            // the box is right-aligned, e.g. Width 300 and box width 200 give x = 110; y is the
            // box height minus 5.
            int cbl_xPos = 10;

            if (prop.CtrlLabel != null || prop.CtrlPicture != null)
            {
                cbl_xPos += base.Width - this.prop.CtrlComboBox.Size.Width;
            }

            comboList.Location = new Point(cbl_xPos, prop.CtrlComboBox.Size.Height - 5);
            comboList.Size = new Size(prop.CtrlComboList.Size.Width, prop.CtrlComboList.Size.Height);
            comboList.Visible = false;
            comboList.Name = Name + "_cbList";

            // The parent is this control while the list is hidden; comboListVisible moves it
            // elsewhere only while it is shown.
            comboList.Parent = this;
            comboList.Dock = DockStyle.None;

            // Both handlers are removed again in Dispose.
            comboList.LostFocus += new EventHandler(comboList_LostFocus);
            comboList.SelectedIndexChanged += new EventHandler(comboList_SelectedIndexChanged);

            if (prop.CtrlComboListItem != null)
            {
                foreach (CcomboListItems listItem in prop.CtrlComboListItem)
                {
                    UIScrollListBoxItem item = new UIScrollListBoxItem();

                    if (listItem.Picture != null)
                    {
                        item.ItemImage = new LBImage();
                        item.ItemImage.Path = listItem.Picture.Image;
                        item.ItemImage.Size = listItem.Picture.PictureSize;
                    }
                    // An empty Text or Subtext leaves the item's field at its default.
                    if (listItem.Text != string.Empty)
                    {
                        item.MainText = listItem.Text;
                    }
                    if (listItem.Subtext != string.Empty)
                    {
                        item.SubText1 = listItem.Subtext;
                    }
                    Items.Add(item);
                    item = null;
                }
            }
        }
        #endregion

        #region Events

        public override void RaiseRemoteAccessAction()
        {
            // Looks up the row shown at y = firstItemPixel in the list's display and has the list
            // ensure that row is in view.
            int firstIndex = comboList.GetItemIndexUnderDisplayY(firstItemPixel);
            comboList.EnsureSrollList(firstIndex);

        }

        /// <summary>
        /// Expects a string containing "cb_"; the text after it is matched exactly against item
        /// MainText, e.g. "cb_Volts" looks for "Volts". The resulting screen Point is put in rets
        /// before the base method is called; args without "cb_" leave rets untouched.
        /// </summary>
        public override void RaiseRemoteAccessMethod(object args, ref object rets)
        {
            if (args == null)
                return;

            int index = 0;
            int argsCase = 0;
            int _x = 0, _y = 0;
            int argsIndex = 0, Y = 0;

            // Index of the row shown at the top, used to turn an item index into a display offset.
            int firstIndex = comboList.GetItemIndexUnderDisplayY(firstItemPixel);

            // argsCase is the position of "cb_" found case-insensitively; the substring is taken
            // from the original args, so item text keeps its case.
            if ((argsCase = ((string)args).ToLower().IndexOf("cb_")) != -1)
            {
                string strArgs = ((string)args).Substring(argsCase + 3);
                //UpDown button Ctrl space offset for test software

                if (((string)args).ToLower().IndexOf("up_") != -1 || ((string)args).ToLower().IndexOf("down_") != -1)
                {
                    // For up or down requests, found anywhere in args, the point is the list's top
                    // edge, 50 pixels in from its left.
                    _x = comboList.GetScreenLocation().X + 50/*offset*/;
                    _y = comboList.GetScreenLocation().Y;
                }
                else
                {
                    //query dropdown box argument index
                    foreach (UIScrollListBoxItem item in comboList.Items)
                    {
                        // The loop leaves index equal to Count when nothing matches, which the
                        // check after it uses to return without a point.
                        if (item.MainText.Equals(strArgs))
                        {
                            argsIndex = index;
                            break;
                        }
                        
                        index++;
                    }

                    //if not found
                    if (index >= comboList.Items.Count)
                        return;

                    //calc display pixel
                    Y = argsIndex >= firstIndex ? (argsIndex - firstIndex) * comboList.ItemHeight : argsIndex * comboList.ItemHeight;

                    //if index pixel listbox panel pixel  > listbox height
                    if (Y >= comboList.Height)
                        return;

                    // Worked case: firstIndex 2, argsIndex 5 and ItemHeight 30 give Y = 90; adding
                    // firstItemPixel gives 100, but for a list 95 pixels high the point is pulled
                    // back to 95 - 5 = 90.
                    Y = Y + firstItemPixel > comboList.Height ? comboList.Height - pixelOffset : Y + firstItemPixel;

                    _x = comboList.GetScreenLocation().X + 50/*offset*/;
                    _y = comboList.GetScreenLocation().Y + Y;
                }

                Point p = new Point(_x, _y);
                rets = p;

                base.RaiseRemoteAccessMethod(args, ref rets);
            }
        }

        //< EVENT HANDLING (DoubleClick would not be fired when Enabled = False)
        protected override void UIBaseClicked()
        {
        }

        //< Explicit Freeing up of Handles, Graphic Objects, Menus, etc.
        protected override void UIBaseDisposing()
        {
            Dispose();
        }

        /// <summary>
        /// A mouse move over the box closes the list.
        /// </summary>
        protected override void UIBaseMouseMove(object sender, MouseEventArgs e)
        {
            // Mono repeats a move at the pointer's place after a click: only a real move closes it.
            if (e.Location != m_lastMouseLocation)
                comboListVisible(false);
            // Stored after the check so the next event is compared with this one.
            m_lastMouseLocation = e.Location;
            base.UIBaseMouseMove(sender, e);
        }

        protected override void UIBaseSelected(object sender)
        {
            // Ancestors come nearest first, so Find takes the closest exact SmoothScrollListbox.
            // Its scrolling is switched off while the list is toggled and back on afterwards.
            List<Control> parentList = GetParentHierarchy(this);
            Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer.SmoothScrollListbox scrollListBox = (Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer.SmoothScrollListbox)parentList.Find(p => p.GetType().Equals(typeof(Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer.SmoothScrollListbox)));

            if (scrollListBox != null)
                scrollListBox.EnableScrolling = false;

            // Selecting the box toggles the list.
            if (comboList.Visible)
                comboListVisible(false);
            else
                comboListVisible(true);

            if (scrollListBox != null)
                scrollListBox.EnableScrolling = true;

            base.UIBaseSelected(sender);
        }

        private void UIComboBox_LostFocus(object sender, EventArgs e)
        {
            // Mono raises LostFocus before the list has taken the focus: checked once it has moved.
            BeginInvoke((Action)(() => { if (!comboList.Focused && !Focused) comboListVisible(false); }));
        }
        //> EVENT HANDLING (FOCUS CHANGED)
        private void comboList_LostFocus(object sender, EventArgs e)
        {
            // Focus passing from the list to the box itself leaves the list open.
            if (!this.Focused)
            {
                comboListVisible(false);
            }
        }

        private void comboList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list closes before the repaint so the box shows the new item; subscribers get
            // null EventArgs.
            comboListVisible(false);
            repaint();

            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Shows the list on top of the page or returns it hidden to this control. Showing depends
        /// on the hidden list's Location still holding the offset that InitComboList or the hide
        /// branch gave it.
        /// </summary>
        private void comboListVisible(bool show)
        {
            if (show)
            {
                //< Impt!!! ComboList.Parent is a Blocking Control, all Parent 
                //< Controls have attributes (Disabled & Button handling)

                //< Façade Panel is a Blocking Control for ComboList
                //< After Scroll done, all black cursor appear will
                //  overlap on those Blocking Panel
                //< Thus, Reset ComboList.Parent back to Fakade Panel

                Control parentHierarchy = this;

                // Walks up from this control until an exact SmoothListbox is found, then reparents
                // the list to the UIMainLayer at its Controls[0].Controls[0]. An ancestor of that
                // type must exist, or the walk reaches a null parent.
                while (true)
                {
                    if (parentHierarchy.GetType().FullName == typeof(Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox).FullName)
                    {
                        comboList.Parent = (Agilent.Instrumentation.Framework.Core.UI.UIMainLayer.UIMainLayer)parentHierarchy.Controls[0].Controls[0];
                        break;
                    }
                    else
                    {
                        parentHierarchy = parentHierarchy.Parent;
                    }
                }

                // Converts the list's offset inside this control into UIMainLayer coordinates by
                // adding each Location from this control up to, but not including, the
                // UIMainLayer. E.g. a list at (110, 25) in a box at (40, 300) inside a panel at
                // (0, 60) gives (150, 385).
                int xPos = comboList.Location.X;
                int yPos = comboList.Location.Y;
                Control parent = this;

                while (true)
                {
                    if (parent.GetType().FullName == typeof(Agilent.Instrumentation.Framework.Core.UI.UIMainLayer.UIMainLayer).FullName)
                    {
                        break;
                    }

                    xPos += parent.Location.X;
                    yPos += parent.Location.Y;
                    parent = parent.Parent;
                }

                // Full height shows every item: 10 items of 30 pixels need 300.
                int maxHeight = comboList.Items.Count * comboList.ItemHeight;

                // Room below is the screen height less m_screenPadding and 20; with a 1080 screen
                // and 108 padding the limit is 952, so yPos 300 with 300 pixels of items fits at
                // full height.
                if ((yPos + maxHeight) < (Screen.PrimaryScreen.Bounds.Height - m_screenPadding - 20 /*ComboBox Height*/))
                {
                    comboList.Size = new Size(comboList.Size.Width, maxHeight);
                    comboList.Location = new Point(xPos, yPos);
                }
                else
                {
                    // If that is too tall, a box in the lower quarter of the range opens upward.
                    // E.g. yPos 800 > 952 * 0.75 = 714 with a 40-pixel box caps the height at 800
                    // - 108 - 40 = 652, and 200 pixels of items then sit at y = 800 - (200 + 40 -
                    // 20) = 580.
                    if (yPos > (Screen.PrimaryScreen.Bounds.Height - m_screenPadding - 20 /*ComboBox Height*/) * 0.75)
                    { 
                        if (maxHeight > (yPos - m_screenPadding - prop.CtrlComboBox.Size.Height))
                        {
                            maxHeight = yPos - m_screenPadding - prop.CtrlComboBox.Size.Height;
                        }

                        comboList.Size = new Size(comboList.Size.Width, maxHeight);
                        comboList.Location = new Point(xPos, yPos - (comboList.Size.Height + prop.CtrlComboBox.Size.Height - 20));
                    }
                    else
                    {
                        // Otherwise the list stays below and is cut to fit: yPos 600 leaves 1080 -
                        // 600 - 108 - 20 = 352 pixels, so a 400-pixel list shrinks to 352.
                        if (maxHeight > (Screen.PrimaryScreen.Bounds.Height - yPos - m_screenPadding - 20 /*ComboBox Height*/))
                        {
                            maxHeight = Screen.PrimaryScreen.Bounds.Height - yPos - m_screenPadding - 20;
                        }

                        comboList.Size = new Size(comboList.Size.Width, maxHeight);
                        comboList.Location = new Point(xPos, yPos);
                    }
                }

                // Shown, redrawn, raised above its siblings in the new parent and focused, so
                // leaving it raises comboList_LostFocus.
                comboList.Visible = true;
                comboList.Refresh();
                comboList.BringToFront();
                comboList.Focus();
            }
            else
            {
                // hidden records whether the list was showing; only then is the parent refreshed.
                bool hidden = comboList.Visible;
                comboList.Visible = false;

                // Restores the start position and parent set by InitComboList, so the next show
                // computes from the same offset.
                int cbl_xPos = 10;

                if (prop.CtrlLabel != null || prop.CtrlPicture != null)
                {
                    cbl_xPos += base.Width - prop.CtrlComboBox.Size.Width;
                }

                comboList.Location = new Point(cbl_xPos, prop.CtrlComboBox.Size.Height - 5);
                comboList.Parent = this;

                if (Parent != null)
                {
                    if (hidden)
                    {
                        Parent.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Returns ancestors from the direct parent outward, or an empty list for a control with no
        /// parent; on an exception it logs and returns null.
        /// </summary>
        private List<Control> GetParentHierarchy(Control control)
        {
            try
            {
                List<Control> parentHierarchies = new List<Control>();

                for (Control parent = control.Parent; parent != null; parent = parent.Parent)
                {
                    parentHierarchies.Add(parent);
                }

                return parentHierarchies;
            }
            catch (Exception e)
            {
                HandleException.Process("UIComboBox.cs - GetParentHierarchy() - (" + Name + "): " + e.Message + ", StackTrace: " + e.StackTrace);
                return null;
            }
        }
        #endregion

        #region Events Handling
        /// <summary>
        /// Renders the whole control into an offscreen bitmap in layers: parent background, the box
        /// shape via GDI, the selected text or caption, then the side label. The result is drawn to
        /// the container and a copy is cached.
        /// </summary>
        protected override void UIBeginPaint(PaintEventArgs e)
        {
            using (Bitmap bitmap = new Bitmap(ClientSize.Width, ClientSize.Height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                try
                {
                    //< Decorate the Display
                    if (Parent is IControlBackground)
                    {
                        // A parent that offers a background image has the part under this control
                        // copied, using Bounds as the source rectangle; otherwise the parent's
                        // color fills the bitmap.
                        IControlBackground parent = (IControlBackground)Parent;
                        // Draw the parent's background.
                        if (parent.BackgroundImage != null)
                            g.DrawImage(
                              parent.BackgroundImage,
                              0, 0,
                              Bounds,
                              GraphicsUnit.Pixel);
                        else
                            g.Clear(Parent.BackColor);
                    }
                    else
                    {
                        g.Clear(Parent.BackColor);
                    }

                    //< Background
                    IntPtr myGraphics = g.GetHdc();
                    // A disabled box fills with LightGray. The GDI brush and pen are selected into
                    // the HDC and the previous objects are kept for restoring.
                    IntPtr myBkBrush = Native.CreateSolidBrush(HelperMethods.ColorToWin32(Enabled ? prop.CtrlComboBox.BackColor : Color.LightGray));
                    IntPtr myPen = Native.CreatePen((int)prop.CtrlComboBox.Border.Style, prop.CtrlComboBox.Border.Width, HelperMethods.ColorToWin32(prop.CtrlComboBox.Border.Color));
                    IntPtr hOldBrush = Native.SelectObject(myGraphics, myBkBrush);
                    IntPtr hOldPen = Native.SelectObject(myGraphics, myPen);
                    
                    // The box is right-aligned and vertically centred: Width 300, Height 40 and a
                    // 200 x 30 box give posX 100 and posY 5.
                    int posX = base.Size.Width - prop.CtrlComboBox.Size.Width;
                    int posY = (base.Size.Height - prop.CtrlComboBox.Size.Height) / 2;
                    
                    //< Created fixed size rectangle for combolist
                    if (prop.CtrlComboBox.IsRounded)
                        Native.RoundRect(myGraphics,
                                posX, posY,
                                posX + prop.CtrlComboBox.Size.Width, posY + prop.CtrlComboBox.Size.Height,
                                20, 20);
                    else
                        Native.SquareRect(myGraphics,
                                posX, posY,
                                posX + prop.CtrlComboBox.Size.Width, posY + prop.CtrlComboBox.Size.Height);

                    // The old objects must be reselected before DeleteObject, and the HDC released
                    // before g draws anything more.
                    Native.SelectObject(myGraphics, hOldBrush);
                    Native.SelectObject(myGraphics, hOldPen);
                    Native.DeleteObject(myBkBrush);
                    Native.DeleteObject(myPen);
                    g.ReleaseHdc(myGraphics);

                    //< Manual Text Fade (FIXED SIZE) -- Primary Text
                    if (this.SelectedItem != null)
                    {
                        // An item without MainText, including the empty item SelectedItem returns
                        // when nothing is selected, shows the caption instead, in italic gray.
                        bool isDefault = string.IsNullOrEmpty(this.SelectedItem.MainText);
                        string displayText = isDefault ? prop.CtrlComboBox.Caption : this.SelectedItem.MainText;


                        if (!string.IsNullOrEmpty(displayText))
                        {
                            int width = 0, height = 0;

                            // The text area is inset 10 pixels left and right and 5 above and
                            // below: the 200 x 30 box at (100, 5) gives a 180 x 20 rectangle at
                            // (110, 10). A box too small in either direction draws no text.
                            if (prop.CtrlComboBox.Size.Width - 20 > 0)
                            {
                                posX = posX + 10;
                                width = prop.CtrlComboBox.Size.Width - 20;
                            }
                            if (prop.CtrlComboBox.Size.Height - 10 > 0)
                            {
                                posY = posY + 5;
                                height = prop.CtrlComboBox.Size.Height - 10;
                            }

                            if (height != 0 & width != 0)
                            {
                                Rectangle rectText = new Rectangle(posX,
                                                                   posY,
                                                                   width,
                                                                   height);

                                string displayString = displayText;
                                Font font = prop.CtrlComboBox.Font;

                                if (isDefault)
                                {
                                    font = new Font(font.Name, font.Size, FontStyle.Italic);
                                }

                                if (g.MeasureString(displayString, font).Width > width)
                                {
                                    for (; g.MeasureString(displayString, font).Width > width; )
                                    {
                                        displayString = displayString.Remove(0, 1);
                                    }

                                    int length = displayString.Length;

                                    displayString = displayText.Substring(0, displayString.Length - 2);
                                    displayString = string.Format("{0}...", displayString);
                                }

                                Color foreColor = prop.CtrlComboBox.ForeColor;

                                if (isDefault)
                                {
                                    foreColor = Color.Gray;
                                }

                                using (StringFormat stringFormat = new StringFormat())
                                using (SolidBrush brush = new SolidBrush(foreColor))
                                {
                                    stringFormat.Alignment = prop.CtrlComboBox.Align;
                                    stringFormat.LineAlignment = StringAlignment.Center;
                                    g.DrawString(displayString, font, brush, rectText, stringFormat);
                                }
                            }
                        }
                    }

                    //< Manual Text Fade -- includes Label Format
                    if(prop.CtrlLabel != null)
                    {
                        // Side label drawn to the left of the box, with an optional subtext line
                        // beneath it.
                        Clabel lb = prop.CtrlLabel;

                        int subxPos = 0, subyPos = 0;
                        int vOffset = 0, iWidth = 0, iHeight = 0;
                        SizeF strSize = e.Graphics.MeasureString(lb.Text, lb.TxtFont);
                        SizeF subSize = new SizeF(0f, 0f);

                        // iWidth is the space left of the box after gap and padding; iHeight is
                        // used as the label's x start: 2 without a picture, or 20 past the
                        // picture's right edge with one.
                        if (picImage == null)
                        {
                            iWidth = base.Width - prop.CtrlComboBox.Size.Width - m_xyPadding - m_ctrlPadding;
                            iHeight = m_ctrlPadding;
                        }
                        else
                        {
                            iWidth = base.Width - prop.CtrlComboBox.Size.Width - picImage.Width - m_xyPadding - m_ctrlPadding;
                            iHeight = picImage.Right + m_xyPadding;
                        }

                        if (lb.Subtext == string.Empty)
                        {
                            // Without subtext the label is centred vertically: Height 40 and a
                            // 14-pixel text height give 20 - 7 = 13.
                            vOffset = (base.Height / 2) - ((int)strSize.Height / 2);   //center vertically   (ctrl.height - str.height)/2
                        }
                        else
                        {
                            // With subtext the main text starts at y = 2 and the subtext sits
                            // against the bottom: Height 40 and a 12-pixel subtext give 40 - 8 -
                            // 12 = 20.
                            subxPos = iHeight;
                            vOffset = m_ctrlPadding;                                //start of label offset
                            subSize = e.Graphics.MeasureString(lb.Subtext, lb.SubFont);
                            subyPos = base.Height - (4 * m_ctrlPadding) - (int)subSize.Height;          //end of label offset
                        }

                        // Center adds half the slack and Far all of it: iWidth 100 and a text
                        // width of 60 shift x by 20 or by 40.
                        if (lb.TxtAlign == StringAlignment.Center) //0 = Left, 1 = center, 2 = right
                            iHeight += (iWidth - (int)strSize.Width) / 2;
                        else if (lb.TxtAlign == StringAlignment.Far)
                            iHeight += (iWidth - (int)strSize.Width);

                        if (lb.Subtext != string.Empty)
                        {
                            if (lb.SubAlign == StringAlignment.Center) //0 = Left, 1 = center, 2 = right
                                subxPos += (iWidth - (int)subSize.Width) / 2;
                            else if (lb.SubAlign == StringAlignment.Far)
                                subxPos += (iWidth - (int)subSize.Width);
                        }

                        // Both strings use the control's ForeColor, set to gray in the constructor
                        // for a disabled box.
                        using (SolidBrush sb = new SolidBrush(ForeColor))
                        {
                            Rectangle rect1 = new Rectangle(iHeight, vOffset, (int)strSize.Width, (int)strSize.Height);
                            g.DrawString(lb.Text, lb.TxtFont, sb, rect1);

                            if (lb.Subtext != string.Empty)
                            {
                                Rectangle rect2 = new Rectangle(subxPos, subyPos, (int)subSize.Width, (int)subSize.Height);
                                g.DrawString(lb.Subtext, lb.SubFont, sb, rect2);
                            }
                        }
                    }

                    // The finished bitmap is drawn onto the paint target at this control's point
                    // in its container.
                    DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                    // A copy is kept as BackgroundImage; Refresh and repaint dispose it before
                    // drawing again, and any previous copy is freed when replaced here.
                    Image oldBackground = BackgroundImage;
                    BackgroundImage = new Bitmap(bitmap);
                    if (oldBackground != null)
                        oldBackground.Dispose();
                }
                catch (OutOfMemoryException ee)
                {
                    HandleException.Process("UIComboBox.cs - UIBeginPaint() - (" + Name + "): " + ee.Message + ", StackTrace: " + ee.StackTrace);
                }
                catch (Exception ee)
                {
                    HandleException.Process("UIComboBox.cs - UIBeginPaint() - (" + Name + "): " + ee.Message + ", StackTrace: " + ee.StackTrace);
                }
            }
        }

        /// <summary>
        /// Skipped entirely while suspended; otherwise the cached background is dropped first so
        /// the next paint rebuilds it.
        /// </summary>
        public override void Refresh()
        {
            if(!UISuspendLayout)
            {
                //< Clear old image because UIBaseFocused was not fired, hence repaint
                if (BackgroundImage != null)
                {
                    BackgroundImage.Dispose();
                    BackgroundImage = null;
                }

                base.Refresh();
            }
        }
        
        /// <summary>
        /// Drops the cached background the same way as Refresh, then calls Refresh itself.
        /// </summary>
        private void repaint()
        {
            if (!UISuspendLayout)
            {
                //< Clear old image because UIBaseFocused was not fired, hence repaint
                if (BackgroundImage != null)
                {
                    BackgroundImage.Dispose();
                    BackgroundImage = null;
                }

                Refresh();
            }
        }
        #endregion
        /// <summary>
        /// Passes through to the list when it exists.
        /// </summary>
        public void Reset()
        {
            if (comboList != null)
                comboList.Reset();
        }
        /// <summary>
        /// Publishes SelectedIndexChanged under FormName, Name and "SelectedIndexChanged" joined by
        /// dots, e.g. form Main and box cbMode give "Main.cbMode.SelectedIndexChanged";
        /// UnRegisterEvent must build the same name.
        /// </summary>
        public void RegisterEvent()
        {
            string EVENT_NAME = prop.FormName + "." + prop.Name + "." + "SelectedIndexChanged";



            CEventBroker.getInstance().AddPublication(EVENT_NAME, this, ref SelectedIndexChanged);
        }

        public void UnRegisterEvent()
        {
            string EVENT_NAME = prop.FormName + "." + prop.Name + "." + "SelectedIndexChanged";


            CEventBroker.getInstance().RemovePublication(EVENT_NAME, this, ref SelectedIndexChanged);
        }
        /// <summary>
        /// Unhooks the handlers before disposing the list, then disposes the owned pictures, mark
        /// bitmap, list and selected item, nulling each, and withdraws the broker publication.
        /// Members that use comboList without a null check, such as Items, UISuspendLayout and
        /// RefreshList, must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            this.LostFocus -= new EventHandler(UIComboBox_LostFocus);
            comboList.LostFocus -= new EventHandler(comboList_LostFocus);
            comboList.SelectedIndexChanged -= new EventHandler(comboList_SelectedIndexChanged);

            if (picMark != null)
            {
                picMark.Dispose();
                picMark = null;
            }

            if (picImage != null)
            {
                picImage.Dispose();
                picImage = null;
            }

            if (bitmapMark != null)
            {
                bitmapMark.Dispose();
                bitmapMark = null;
            }

            if (comboList != null)
            {
                comboList.Dispose();
                comboList = null;
            }

            if (m_SelectedListBoxItem != null)
            {
                m_SelectedListBoxItem.DisposeBase();
                m_SelectedListBoxItem = null;
            }

            UnRegisterEvent();
            base.Dispose();
        }
        #endregion
    }
}
