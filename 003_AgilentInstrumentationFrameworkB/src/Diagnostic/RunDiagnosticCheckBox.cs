/*
 * Wraps a framework UICheckBox in a diagnostic list row that acts as a plain test item, an
 * expandable group header, or a non-expandable group whose tick drives its children. The
 * constructor creates the control, adds it to the parent and hooks the mouse handlers. Mouse-down
 * records the press, and mouse-move marks the gesture as a drag once the pointer moves three
 * pixels vertically. Mouse-up then either discards the drag or toggles the tick, the expansion or
 * the children's ticks, and publishes CheckCheckBoxTicked through the event broker for that one
 * raise. The Check and EnabledChkBox setters both repaint the tick image, picking the normal or
 * large image set by screen width.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UIPictureBox;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    /// <summary>
    /// Child rows live in rdCheckBoxCollection, and the children are of this same type, so a
    /// header's children can own children of their own.
    /// </summary>
    internal class RunDiagnosticCheckBox
    {
        /// <summary>
        /// The wrapped control becomes null after DisposeCheckBox, and from then on members that
        /// touch it (MainText, Location, Check, EnabledChkBox) throw.
        /// </summary>
        private UICheckBox checkBox;

        private RunDiagnosticCheckBoxCollection rdCheckBoxCollection = new RunDiagnosticCheckBoxCollection();

        /// <summary>
        /// Indexed as [enabled ? 0 : 1][checked ? 0 : 1]; LoadCheckBoxImage picks one cell and
        /// appends its file name to path + "Images/".
        /// </summary>
        private string[][] mMark_ImageList = new string[][]{new string[]{"UIChecked.png","UIUnChecked.png"},new string[]{"UIChecked_Disabled.png","UIUnChecked_Disabled.png"}};

        /// <summary>
        /// Same layout as mMark_ImageList, used only when the primary screen is exactly 1280 pixels
        /// wide.
        /// </summary>
        private string[][] mMark_ImageList_1280x800 = new string[][]{new string[]{"UIChecked_Big.png","UIUnChecked_Big.png"},new string[]{"UIChecked_Disabled_Big.png","UIUnChecked_Disabled_Big.png"}};

        private string _name;
        private string _id;
        private string _text;
        /// <summary>
        /// Holds the last value given to MainText; the displayed text is read back from the
        /// control, not from here.
        /// </summary>
        private string main_text;
        private bool _isMandatory;
        private Point _location;
        private int _tab_index;

        /// <summary>
        /// Rows are 800x37 on an 800-pixel-wide primary screen and 750x60 on any other width; this
        /// test differs from the 1280 test that chooses the images.
        /// </summary>
        private Size CHECK_BOX_SIZE = Screen.PrimaryScreen.Bounds.Width == 800 ? new Size(800, 37) : new Size(750, 60);

        private bool hasSlave = false;
        private bool visible = true;
        private bool expanded = false;
        private bool notExpandable = false;

        private string _master;
        private Control _parent;

        /// <summary>
        /// The assembly's folder; AppFolder is appended as-is.
        /// </summary>
        private string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder;

        /// <summary>
        /// Drag detection shared by the box and its picture: mouse-down sets isMouseDown and the Y
        /// position, and mouse-move sets isMouseMove after at least three pixels of vertical
        /// travel. When both flags are set, mouse-up swallows the click and clears them.
        /// </summary>
        private bool isMouseMove = false;
        private bool isMouseDown = false;
        private int mouseDownYPosition = 0;
        /// <summary>
        /// When true, a click cannot untick the box, and the collection's Check and EnabledChkBox
        /// cascades skip it.
        /// </summary>
        private bool m_MustRun = false;
        /// <summary>
        /// Set through the collection's DependancyItem cascade; like MustRun, it makes the Check
        /// and EnabledChkBox cascades skip this box.
        /// </summary>
        private bool m_DependancyItem = false;
        private bool m_Enabled = true;
        /// <summary>
        /// Backing field for Check; LoadCheckBoxImage reads this field rather than the control's
        /// UIChecked state.
        /// </summary>
        private bool check = false;


        public event EventHandler ExpandChanged;
        public event EventHandler CheckChanged;
        /// <summary>
        /// Raised only inside the mouse-up handlers, while it is briefly published to the event
        /// broker.
        /// </summary>
        public event EventHandler CheckCheckBoxTicked;

        public RunDiagnosticCheckBox(String name, String id, String text, Point location,
            int tab_index, Control parent, bool slave_available, string master, bool isMandatory)
        {
            _name = name;
            _id = id;
            _text = text;
            main_text = _text;
            _location = location;
            _tab_index = tab_index;
            _parent = parent;
            _master = master;
            hasSlave = slave_available;
            _isMandatory = isMandatory;

            // Any failure here is only reported, so the object can survive with checkBox still
            // null.
            try
            {
                checkBox = new UICheckBox(_name,_text, _location,CHECK_BOX_SIZE, 13, tab_index, "RunDiagnostic");
                checkBox.IsDynamic = true;
                checkBox.Parent = _parent;
                
                // Added to the parent's Controls and brought to the front so it draws over earlier
                // rows.
                this._parent.Controls.Add(checkBox);
                checkBox.BringToFront();

                this.checkBox.Check_Pic.MouseUp += new MouseEventHandler(CheckPic_MouseUp);
                this.checkBox.Check_Pic.MouseDown += new MouseEventHandler(Check_Pic_MouseDown);
                this.checkBox.Check_Pic.MouseMove += new MouseEventHandler(Check_Pic_MouseMove);
                this.checkBox.MouseDown += new MouseEventHandler(checkBox_MouseDown);
                this.checkBox.MouseUp += new MouseEventHandler(CheckBox_MouseUp);
                this.checkBox.MouseMove += new MouseEventHandler(checkBox_MouseMove);
            }
            catch (Exception ex)
            {
                HandleException.Process("RunDiagnosticCheckBox.cs - RunDiagnosticCheckBox : " + ex.Message);
            }
        }

        /// <summary>
        /// Tears down child rows depth-first before this row, then removes this control from its
        /// parent and drops the references.
        /// </summary>
        public void DisposeCheckBox()
        {
            if (rdCheckBoxCollection != null)
            {
                foreach (RunDiagnosticCheckBox rdCheck in rdCheckBoxCollection)
                {
                    rdCheck.DisposeCheckBox();
                }

                rdCheckBoxCollection.Clear();
            }

            if (checkBox != null)
            {
                this._parent.Controls.Remove(checkBox);
                // A new delegate for the same method and target compares equal, so these removals
                // unhook the handlers added in the constructor.
                this.checkBox.Check_Pic.MouseUp -= new MouseEventHandler(CheckPic_MouseUp);
                this.checkBox.Check_Pic.MouseDown -= new MouseEventHandler(Check_Pic_MouseDown);
                this.checkBox.Check_Pic.MouseMove -= new MouseEventHandler(Check_Pic_MouseMove);

                this.checkBox.MouseDown -= new MouseEventHandler(checkBox_MouseDown);
                this.checkBox.MouseUp -= new MouseEventHandler(CheckBox_MouseUp);
                this.checkBox.MouseMove -= new MouseEventHandler(checkBox_MouseMove);

                checkBox.Check_Pic.Dispose();
                checkBox.Dispose();

                checkBox = null;
            }

            // A second call skips the control teardown because checkBox is already null.
            _parent = null;
        }

        private void CheckBox_MouseUp(Object sender, MouseEventArgs e)
        {
            try
            {
                // A drag (vertical scroll gesture) ends here without changing the tick or
                // expansion.
                if (isMouseDown && isMouseMove)
                {
                    isMouseDown = false;
                    isMouseMove = false;
                    return;
                }
                // Non-expandable group: flips the control's tick and makes every child follow it.
                // The row's own Check field is not changed here.
                if (HasSlave && NotExpandable)
                {
                    if (!EnabledChkBox) return;
                    ((UICheckBox)sender).UIChecked = !((UICheckBox)sender).UIChecked;

                    this.RDCheckBoxCollection.Check = ((UICheckBox)sender).UIChecked;
                }
                else if (Expanded && HasSlave)
                {
                    // Expandable group: a body click only toggles expansion, which raises
                    // ExpandChanged, and this works even when the box is disabled.
                    Expanded = false;
                }
                else if (!Expanded && HasSlave)
                {
                    Expanded = true;
                }
                else if (!HasSlave)
                {
                    if (!EnabledChkBox) return;
                    // Leaf item: MustRun forces the tick on, otherwise the tick toggles. For
                    // example, MustRun false with Check true gives false, while MustRun true gives
                    // true either way.
                    Check = MustRun || !Check;

                    // Items with a master raise CheckChanged once more, after the Check setter's
                    // own raise.
                    if (Master != "") this.CheckChanged(this, null);
                }

                // CheckCheckBoxTicked is published under this topic only for one raise. It is then
                // unpublished and the delegate is set to null, so nothing stays attached between
                // clicks.
                CEventBroker.getInstance().AddPublication("RunDiagnostic.CheckBox.CheckChanged", this, ref this.CheckCheckBoxTicked,
                        HandlerRestriction.ALL);
                this.CheckCheckBoxTicked(this, null);
                CEventBroker.getInstance().RemovePublication("RunDiagnostic.CheckBox.CheckChanged", this, ref this.CheckCheckBoxTicked);
                this.CheckCheckBoxTicked = null;

            }
            catch (Exception ex)
            {
                HandleException.Process("RunDiagnosticCheckBox.cs - CheckBox_MouseUp : " + ex.Message);
            }
        }

        #region checkbox bind event
        /// <summary>
        /// Click on the tick picture. Unlike a body click, a disabled box ignores it entirely, and
        /// it never expands or collapses a group.
        /// </summary>
        private void CheckPic_MouseUp(Object sender, MouseEventArgs e)
        {
            try
            {
                if (!EnabledChkBox) return;
                if (isMouseDown && isMouseMove)
                {
                    isMouseDown = false;
                    isMouseMove = false;
                    return;
                }

                // MustRun boxes are forced on. Other boxes toggle, through the control's tick for
                // a non-expandable group and through Check otherwise.
                if (!MustRun)
                {
                    if (HasSlave && NotExpandable)
                    {
                        ((UICheckBox)((PictureBox)sender).Parent).UIChecked = !((UICheckBox)((PictureBox)sender).Parent).UIChecked;
                    }
                    else
                    {
                        Check = !Check;
                    }
                }
                else
                {
                    Check = true;
                }

                if (HasSlave)
                {
                    if (NotExpandable)
                    {
                        // Children copy the group control's tick.
                        RDCheckBoxCollection.Check = ((UICheckBox)((PictureBox)sender).Parent).UIChecked;
                    }
                    else
                    {
                        // For an expandable group the children toggle as a set: if all are ticked
                        // they are all cleared, otherwise all are ticked. For example, two of
                        // three ticked gives AllChildChecked false, so all three become ticked.
                        RDCheckBoxCollection.Check = !RDCheckBoxCollection.AllChildChecked;
                    }
                }
                else
                {
                    // Leaf items with a master notify the CheckChanged handlers again.
                    if (Master != "") this.CheckChanged(this, null);
                }

                CEventBroker.getInstance().AddPublication("RunDiagnostic.CheckBox.CheckChanged", this, ref this.CheckCheckBoxTicked,
                        HandlerRestriction.ALL);
                this.CheckCheckBoxTicked(this, null);
                CEventBroker.getInstance().RemovePublication("RunDiagnostic.CheckBox.CheckChanged", this, ref this.CheckCheckBoxTicked);
                this.CheckCheckBoxTicked = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("RunDiagnosticCheckBox.cs - CheckPic_MouseUp : " + ex.Message);
            }
        }

        private void checkBox_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Records the press position for the drag test and clears any earlier drag flag.
                mouseDownYPosition = e.Y;
                isMouseDown = true;
                isMouseMove = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("RunDiagnosticCheckBox.cs - checkBox_MouseDown : " + ex.Message);
            }
        }

        private void Check_Pic_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                mouseDownYPosition = e.Y;
                isMouseDown = true;
                isMouseMove = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("RunDiagnosticCheckBox.cs - Check_Pic_MouseDown : " + ex.Message);
            }
        }

        private void checkBox_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // For example, a press at Y=40 followed by a move to Y=37 gives a difference of 3,
                // which marks a drag; only vertical movement counts.
                int diffYPosition = mouseDownYPosition - e.Y;
                if (Math.Abs(diffYPosition) >= 3)
                {
                    isMouseMove = true;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("RunDiagnosticCheckBox.cs - checkBox_MouseMove : " + ex.Message);
            }
        }

        private void Check_Pic_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Same three-pixel vertical test as checkBox_MouseMove, using the same shared
                // flags.
                int diffYPosition = mouseDownYPosition - e.Y;
                if (Math.Abs(diffYPosition) >= 3)
                {
                    isMouseMove = true;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("RunDiagnosticCheckBox.cs - Check_Pic_MouseMove : " + ex.Message);
            }
        }
        #endregion
        #region property
        /// <summary>
        /// Use to indicate this CheckBox has slave item.
        /// True if this CheckBox will expend to slave item if user click it.
        /// False if this CheckBox dont has slave item.
        /// </summary>
        public bool HasSlave
        {
            get { return hasSlave; }
        }

        /// <summary>
        /// The CheckBox name of this object
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The CheckBox ID of this object
        /// </summary>
        public string ID
        {
            get { return _id; }
        }

        /// <summary>
        /// The CheckBox text of this object
        /// </summary>
        public string Text
        {
            get { return _text; }
        }

        public string MainText
        {
            // Read from the control, so it includes any "[+] " prefix added by NotExpandable.
            get { return checkBox.MainText; }
            set
            {
                main_text = value;
                checkBox.MainText = main_text;
                // Text still returns the constructor's text; only the control's displayed text
                // changes here.
                checkBox.Refresh();
            }
        }

        public bool IsMandatory
        {
            get { return _isMandatory; }
        }

        /// <summary>
        /// The location of this CheckBox
        /// </summary>
        public Point Location
        {
            get { return _location; }
            set 
            { 
                _location = value;
                // Moves the control as well.
                checkBox.Location = _location;
            }
        }

        /// <summary>
        /// Tab index of this CheckBox
        /// </summary>
        public int TabIndex
        {
            get { return _tab_index; }
        }

        /// <summary>
        /// If this property is not blank, and this CheckBox with out slave,
        /// this CheckBox ticked or unticked,
        /// this CheckBox will be followed for work
        /// </summary>
        public string Master
        {
            get { return _master; }
        }

        public Control CParent
        {
            get { return _parent; }
            set 
            {
                _parent = value;
                // Only reassigns the control's Parent. DisposeCheckBox later removes the control
                // from this parent's Controls.
                checkBox.Parent = value;
            }
        }

        /// <summary>
        /// Sub item of this CheckBox
        /// </summary>
        public RunDiagnosticCheckBoxCollection RDCheckBoxCollection
        {
            get { return rdCheckBoxCollection; }
        }

        /// <summary>
        /// Currently CheckBox ticked or unticked
        /// </summary>
        public bool Check
        {
            get { return check; }
            set
            {
                // When the box is disabled, only the field changes and the control's UIChecked is
                // left as it was, though the image reload below still follows the new value.
                if (check != value)
                {
                    if (EnabledChkBox)
                    {
                        check = value;
                        checkBox.UIChecked = check;
                    }
                    else
                    {
                        check = value;
                    }
                }
     
                // The image reload and the CheckChanged raise happen on every set, even when the
                // value is unchanged.
                LoadCheckBoxImage();
                if (CheckChanged != null)
                {
                    CheckChanged(this, new EventArgs());
                }
            }
        }

        private bool Visible
        {
            get 
            {
                // Refreshes the cached field from the control on each read.
                visible = checkBox.UIVisible;
                return visible; 
            }
            set { visible = value;
            checkBox.UIVisible = visible;
            }
        }

        public bool Expanded
        {
            get { return expanded; }
            set 
            { 
                expanded = value;
                // Raised on every set, even when the value is unchanged.
                this.ExpandChanged(this, new EventArgs());
            }
        }

        public bool NotExpandable
        {
            get { return notExpandable; }
            set 
            { 
                notExpandable = value;
                // For a group that stays expandable, "[+] " is prepended to the current text on
                // each such assignment.
                if (hasSlave && !notExpandable)
                {
                    string text = checkBox.MainText;
                    checkBox.MainText = "[+]" + " " + text;
                }
            }
        }

        public bool MustRun
        {
            get { return m_MustRun; }
            set { m_MustRun = value; }
        }

        public bool DependancyItem
        {
            get { return m_DependancyItem; }
            set { m_DependancyItem = value; }
        }

        public bool EnabledChkBox
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                // The text colour changes only on a real change, but the tick image is reloaded on
                // every set.
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    if (m_Enabled)
                    {
                        checkBox.ForeColor = System.Drawing.Color.Black;
                    }
                    else
                    {
                        checkBox.ForeColor = System.Drawing.Color.Gray;
                    }
                }
                LoadCheckBoxImage();
            }
        }

        /// <summary>
        /// Picks the image from the check field, the enabled state and the screen width. For
        /// example, on a 1280-wide screen an enabled, unchecked box gets path +
        /// "Images/UIUnChecked_Big.png".
        /// </summary>
        private void LoadCheckBoxImage()
        {
            if (!check)
            {
                if (Screen.PrimaryScreen.Bounds.Width == 1280)
                {
                    if(EnabledChkBox)
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList_1280x800[0][1];
                    else
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList_1280x800[1][1];
                }
                else
                {
                    if (EnabledChkBox)
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList[0][1];
                    else
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList[1][1];
                }
            }
            else
            {
                if (Screen.PrimaryScreen.Bounds.Width == 1280)
                {
                    if (EnabledChkBox)
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList_1280x800[0][0];
                    else
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList_1280x800[1][0];
                }
                else
                {
                    if (EnabledChkBox)
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList[0][0];
                    else
                        checkBox.Check_Pic.ImagePath = path + "Images/" + mMark_ImageList[1][0]; 
                }
            }
            
            // Repaints so the new image shows immediately.
            checkBox.Refresh();
        }

        #endregion


    }
}
