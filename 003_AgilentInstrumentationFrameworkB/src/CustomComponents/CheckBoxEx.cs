/*
 * Wraps a UICheckBox that is placed on a parent control, and keeps its own checked, enabled,
 * expanded and mandatory state apart from the control's state. The mouse-down and mouse-move
 * handlers on both the box and its picture record where a press started. They flag a drag once the
 * pointer has moved 3 or more pixels vertically. The mouse-up handlers then ignore a drag;
 * otherwise they toggle the check, expand or collapse a box that has slaves, or push the new state
 * to the child collection. Changing the check, the enabled state or the image list reloads the
 * tick image. After a handled click, the instance is published on the event broker,
 * CheckCheckBoxTicked is raised, and the publication is removed again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

using Agilent.Instrumentation.Framework.Core;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using Agilent.Instrumentation.Framework.UI.UIPictureBox;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.UI.UIButton;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    //Customized checkbox
    internal class CheckBoxEx
    {
        /// <summary>
        /// The control that the wrapped box is added to and removed from; DisposeCheckBox sets it
        /// to null.
        /// </summary>
        private Control m_parent;
        /// <summary>
        /// The wrapped control. DisposeCheckBox sets it to null, and it stays null if its creation
        /// in the constructor threw.
        /// </summary>
        private UICheckBox m_checkBox;
        private Point m_location;
        /// <summary>
        /// Name of the master item. Both mouse-up handlers compare it with "" to decide whether a
        /// box without slaves raises CheckChanged an extra time.
        /// </summary>
        private string m_master;
        private string m_name;
        private string m_id;
        private string m_text;
        /// <summary>
        /// Written by the MainText setter; the MainText getter reads the control instead of this
        /// field.
        /// </summary>
        private string m_mainText;
        private bool m_isMandatory; // if this is mandatory run, cannot be changed by user
        private int m_tabIndex;
        /// <summary>
        /// Child boxes of a master. The mouse-up handlers set its Check, and DisposeCheckBox
        /// disposes each entry recursively.
        /// </summary>
        private CheckBoxCollection m_rdCheckBoxCollection = new CheckBoxCollection();

        /// <summary>
        /// Normal-size tick images. Row 0 is for enabled and row 1 for disabled; column 0 is
        /// checked and column 1 is unchecked. ImageList can replace this set.
        /// </summary>
        private string[][] m_markImageList = new string[][]{new string[]{"UIChecked.png","UIUnChecked.png"},
                                                              new string[]{"UIChecked_Disabled.png","UIUnChecked_Disabled.png"}};

        /// <summary>
        /// Same layout as m_markImageList, used instead of it when the primary screen is exactly
        /// 1280 pixels wide. ImageList never replaces this set.
        /// </summary>
        private string[][] m_markImageList_1280x800 = new string[][]{new string[]{"UIChecked_Big.png","UIUnChecked_Big.png"},
                                                                     new string[]{"UIChecked_Disabled_Big.png","UIUnChecked_Disabled_Big.png"}};

        /// <summary>
        /// Image paths are built from this value followed directly by "Images/" and the file name,
        /// with no separator added in between.
        /// </summary>
        private string m_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Settings.AppSetting.AppFolder; // the path for image store
        private bool m_hasSlave = false;
        private bool m_visible = true;
        /// <summary>
        /// Flipped by clicks on the text of a box that has slaves; every set raises ExpandChanged.
        /// </summary>
        private bool m_expanded = false;
        private bool m_notExpandable = false; // this property for an expanded enable or disable manner
        /// <summary>
        /// Set once the pointer has moved vertically far enough after a press. Together with
        /// m_isMouseDown, it turns the next mouse-up into a no-op.
        /// </summary>
        private bool m_isMouseMove = false; //mouse move on tp panel
        /// <summary>
        /// Set by either MouseDown handler, and cleared only by a mouse-up that detects a drag.
        /// </summary>
        private bool m_isMouseDown = false; //mousedown on tp panel
        /// <summary>
        /// When true, a click on the picture always sets Check to true instead of toggling it.
        /// </summary>
        private bool m_mustRun = false;
        private bool m_dependancyItem = false;
        private bool m_enabled = true; // this property define whether to enabled or disable a checkbox
        /// <summary>
        /// Checked flag read by LoadCheckBoxImage. It can differ from the control's UIChecked,
        /// because the Check setter skips UIChecked while the box is disabled.
        /// </summary>
        private bool m_check = false;
        private object m_tag;

        /// <summary>
        /// Y position of the last press, relative to whichever control received it. Both move
        /// handlers measure vertical drift from it.
        /// </summary>
        private int m_mouseDownYPosition = 0;

        public event EventHandler ExpandChanged;
        public event EventHandler CheckChanged;
        public event EventHandler CheckCheckBoxTicked;

        // Create a new empty checkbox
        public CheckBoxEx(string name, string id, string text, Point location, int tab_index,
                                Control parent, bool slave_available, string master, bool isMandatory, string formName, object tag, Size checkBoxSize)
        {
            m_name = name;
            m_id = id;
            m_text = text;
            m_mainText = m_text; // Need this member since text will change in this customized checkbox
            m_location = location;
            m_tabIndex = tab_index;
            m_parent = parent;
            m_master = master;
            m_hasSlave = slave_available;
            m_isMandatory = isMandatory;
            m_tag = tag;

            // Handlers are attached to both the box and its Check_Pic, so a press and release on
            // either part is tracked. A failure here is passed to HandleException and leaves
            // m_checkBox as it was at that point.
            try
            {
                m_checkBox = new UICheckBox(m_name, m_text, m_location, checkBoxSize, 13, tab_index, formName);
                m_checkBox.IsDynamic = true;

                // The control gets its Parent set and is also added to the parent's Controls.
                // BringToFront keeps it above sibling controls that overlap it.
                m_checkBox.Parent = m_parent;
                m_parent.Controls.Add(m_checkBox);
                m_checkBox.BringToFront();
                m_checkBox.Check_Pic.MouseUp += new MouseEventHandler(CheckPic_MouseUp);
                m_checkBox.Check_Pic.MouseDown += new MouseEventHandler(Check_Pic_MouseDown);
                m_checkBox.Check_Pic.MouseMove += new MouseEventHandler(Check_Pic_MouseMove);

                m_checkBox.MouseDown += new MouseEventHandler(CheckBox_MouseDown);
                m_checkBox.MouseUp += new MouseEventHandler(CheckBox_MouseUp);
                m_checkBox.MouseMove += new MouseEventHandler(CheckBox_MouseMove);
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:CheckBoxEx", ex);
            }
        }

        // get tag
        public object Tag
        {
            get { return m_tag; }
        }

        // Get has slave or not
        public bool HasSlave
        {
            get { return m_hasSlave; }
        }

        // Get the name of a checkbox
        public string Name
        {
            get { return m_name; }
        }

        // Get the id of a checkbox
        public string ID
        {
            get { return m_id; }
        }

        // Get the text of a checkbox
        public string Text
        {
            get { return m_text; }
        }

        // Get / Set the main text of a checkbox
        public string MainText
        {
            // Read from the control, so the result includes any "[+]" prefix added by
            // NotExpandable.
            get { return m_checkBox.MainText; }
            set 
            {
                m_mainText = value;
                m_checkBox.MainText = m_mainText;
                m_checkBox.Refresh();
            }
        }

        // Get the mandatory status
        public bool IsMandatory
        {
            get { return m_isMandatory; }
        }

        // Get / Set the location of a checkbox
        public Point Location
        {
            get { return m_location; }
            set
            {
                m_location = value;
                m_checkBox.Location = m_location;
            }
        }

        // Get the tab index of a checkbox
        public int TabIndex
        {
            get { return m_tabIndex; }
        }

        // Get the master item of the checkbox
        public string Master
        {
            get { return m_master; }
        }

        // Get / Set the parent of a checkbox
        public Control CParent
        {
            get { return m_parent; }
            set 
            {
                m_parent = value;
                m_checkBox.Parent = value;
            }
        }

        //Get the checkbox collection the checkbox 
        public CheckBoxCollection RDCheckBoxCollection
        {
            get { return m_rdCheckBoxCollection; }
        }

        // Get / Set check box is checked or not, the logic is used by only custom control itself
        public bool Check
        {
            get { return m_check; 
            }
            set 
            {
                // The control's UIChecked is given the new value, alongside the update of
                // m_check. A disabled box does not touch UIChecked at all.
                if(m_check != value)
                {
                    if (EnabledChkBox)
                    {
                        m_checkBox.UIChecked = value;
                    }
                    m_check = value;
                }
                // The image reload and CheckChanged run on every set, even when the value did not
                // change.
                LoadCheckBoxImage();

                if (CheckChanged != null)
                {
                    CheckChanged(this, new EventArgs());
                }
            }
        }

        // Get / Set the visible of a checkbox
        private bool Visible
        {
            get 
            {
                // Refreshed from the control, so a change made directly on UIVisible is picked up.
                m_visible = m_checkBox.UIVisible;
                return m_visible; 
            }
            set 
            {
                m_visible = value; 
                m_checkBox.UIVisible = m_visible;
            }
        }

        // Get / Set the expanded item status of master item
        public bool Expanded
        {
            get { return m_expanded; }
            set 
            { 
                m_expanded = value; 
                // Raised on every set, whether or not the value changed.
                ExpandChanged(this, new EventArgs());
            }
        }

        // Get / Set the expandable of a checkbox have slave
        public bool NotExpandable
        {
            get { return m_notExpandable; }
            set 
            { 
                m_notExpandable = value;

                // Only a box with slaves that is set to expandable gets the prefix; for example,
                // "Run" becomes "[+] Run". Each such set prepends the prefix again, and nothing in
                // this class removes it.
                if (m_hasSlave && !m_notExpandable)
                {
                    string show = m_checkBox.MainText; // Get the text
                    m_checkBox.MainText = string.Format("{0} {1}", "[+]", show);
                }
            }
        }

        // Get / Set the must run property
        public bool MustRun
        {
            get { return m_mustRun; }
            set { m_mustRun = value; }
        }

        // Get / Set the dependency item property
        public bool DependancyItem
        {
            get { return m_dependancyItem; }
            set { m_dependancyItem = value; }
        }

        // Get / Set the enabled of a checkbox
        public bool EnabledChkBox
        {
            get { return m_enabled; }
            set 
            {
                // The text colour changes only on a real change, but the image is reloaded on
                // every set. UIChecked is not re-synced with m_check when the box is enabled
                // again.
                if (m_enabled != value)
                {
                    m_enabled = value;

                    if (m_enabled)
                    {
                        m_checkBox.ForeColor = Color.Black;
                    }
                    else
                    {
                        m_checkBox.ForeColor = Color.Gray;
                    }
                }
                LoadCheckBoxImage();
            }
        }

        // Get / Set the defined image list of a checkbox
        public string[][] ImageList
        {
            get 
            {   
                return m_markImageList; 
            }
            set 
            { 
                // Replaces only the normal-size set. The array needs at least two rows of two
                // names each; otherwise LoadCheckBoxImage fails and reports the error through
                // HandleException.
                m_markImageList = value;
                LoadCheckBoxImage();
            }
        }

        //Load customized checkbox with defined images
        private void LoadCheckBoxImage()
        {
            try
            {
                // Layout is suspended while the image path changes, then resumed with pending
                // layout performed and the control repainted.
                m_checkBox.SuspendLayout();

                // Column 1 is used when unchecked and column 0 when checked; row 0 when enabled
                // and row 1 when disabled. For example, a checked, disabled box on a 1920-wide
                // screen gets m_path + "Images/UIChecked_Disabled.png".
                if (!m_check)
                {
                    // Only an exact width of 1280 picks the big images; a width of 1366, for
                    // example, uses the normal set.
                    if (Screen.PrimaryScreen.Bounds.Width == 1280)
                    {
                        if (EnabledChkBox)
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList_1280x800[0][1]);
                        else
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList_1280x800[1][1]);
                    }
                    else
                    {
                        if (EnabledChkBox)
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList[0][1]);
                        else
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList[1][1]);
                    }
                }
                else
                {
                    if (Screen.PrimaryScreen.Bounds.Width == 1280)
                    {
                        if (EnabledChkBox)
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList_1280x800[0][0]);
                        else
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList_1280x800[1][0]);
                    }
                    else
                    {
                        if (EnabledChkBox)
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList[0][0]);
                        else
                            m_checkBox.Check_Pic.ImagePath = string.Format("{0}Images/{1}", m_path, m_markImageList[1][0]);
                    }
                }
        
                m_checkBox.ResumeLayout(true);
                m_checkBox.Refresh();
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:LoadCheckBoxImage", ex);
            }
        }

        // to dispose a checkbox
        public void DisposeCheckBox()
        {
            string what = string.Empty;

            try
            {
                // Children are disposed first, each recursing into its own children, and the
                // collection is then emptied.
                if (m_rdCheckBoxCollection != null)
                {
                    foreach (CheckBoxEx chkBox in m_rdCheckBoxCollection)
                    {
                        chkBox.DisposeCheckBox();
                    }

                    m_rdCheckBoxCollection.Clear();
                }

                if (m_checkBox != null)
                {
                    // Unsubscribing with new delegate instances still removes the handlers,
                    // because delegates compare equal by target and method.
                    m_parent.Controls.Remove(m_checkBox);
                    m_checkBox.Check_Pic.MouseUp -= new MouseEventHandler(CheckPic_MouseUp);
                    m_checkBox.Check_Pic.MouseDown -= new MouseEventHandler(Check_Pic_MouseDown);
                    m_checkBox.Check_Pic.MouseMove -= new MouseEventHandler(Check_Pic_MouseMove);

                    m_checkBox.MouseDown -= new MouseEventHandler(CheckBox_MouseDown);
                    m_checkBox.MouseUp -= new MouseEventHandler(CheckBox_MouseUp);
                    m_checkBox.MouseMove -= new MouseEventHandler(CheckBox_MouseMove);
                    m_checkBox.Check_Pic.Dispose();
                    m_checkBox.Dispose();
                    m_checkBox = null;
                }
                // Cleared even when m_checkBox was already null, so a second call skips the
                // control teardown.
                m_parent = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:DisposeCheckBox", ex);
            }
        }

        //Checkbox MouseUp
        void CheckBox_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // A drag ends the gesture without toggling or publishing anything, and both flags
                // are reset for the next press.
                if (m_isMouseDown && m_isMouseMove)
                {
                    m_isMouseDown = false;
                    m_isMouseMove = false;

                    return;
                }

                // Here sender is the checkbox call this function
                if (HasSlave && NotExpandable) // Not allow expand for special cases
                {
                    if (!EnabledChkBox)
                        return;

                    ((UICheckBox)sender).UIChecked = !((UICheckBox)sender).UIChecked;
                    RDCheckBoxCollection.Check = ((UICheckBox)sender).UIChecked;
                }
                else if (Expanded && HasSlave) // if expanded and has slave, first collspae and fire the event
                {
                    Expanded = false;
                }
                else if (!Expanded && HasSlave) // if not expanded and has slave, expand it and fire the event,this means just expand, rather than check the checkbox
                {
                    Expanded = true;
                }
                else if (!HasSlave) // no slave just check the checkbox
                {
                    if (!EnabledChkBox)
                        return;

                    // For a box without slaves, toggling Check already raises CheckChanged through
                    // the setter. When Master is non-empty, it is raised a second time with null
                    // arguments.
                    Check = !Check;

                    if (this.Master != "")
                        CheckChanged(this, null); // if it has master, test run need to know whether check or uncheck and do further action
                }

                // The broker publication is added, raised and removed around each click. The field
                // is then set to null so that no delegate carries over to the next click.
                CEventBroker.getInstance().AddPublication("CheckBoxEx.CheckBox.CheckChanged", this, ref CheckCheckBoxTicked, HandlerRestriction.OneHandlerPerApplication);
                CheckCheckBoxTicked(this, null);
                CEventBroker.getInstance().RemovePublication("CheckBoxEx.CheckBox.CheckChanged", this, ref CheckCheckBoxTicked);
                CheckCheckBoxTicked = null;


            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:CheckBox_MouseUp", ex);
            }
        }

        //Checkpic MouseUp
        void CheckPic_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // A disabled box ignores clicks on the picture before the drag check, so any drag
                // flags stay set.
                if (!EnabledChkBox)
                    return;

                if (m_isMouseDown && m_isMouseMove)
                {
                    m_isMouseDown = false;
                    m_isMouseMove = false;

                    return;
                }

                // A box with MustRun set can only become checked from the picture, never
                // unchecked.
                if (!MustRun)
                {
                    // The sender is expected to be a UIPictureBox whose Parent is the UICheckBox;
                    // the toggle works on the control's UIChecked, not on m_check.
                    if (HasSlave && NotExpandable)
                    {
                        ((UICheckBox)((UIPictureBox)sender).Parent).UIChecked = !((UICheckBox)((UIPictureBox)sender).Parent).UIChecked;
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
                        RDCheckBoxCollection.Check = ((UICheckBox)((UIPictureBox)sender).Parent).UIChecked;
                    }
                    else
                    {
                        // Children are set to the opposite of AllChildChecked: if every child is
                        // checked they are all unchecked, otherwise they are all checked.
                        RDCheckBoxCollection.Check = !RDCheckBoxCollection.AllChildChecked;
                    }
                }
                else
                {
                    // As in CheckBox_MouseUp, a box without slaves that has a master raises
                    // CheckChanged again, with null arguments.
                    if (this.Master != "")
                        CheckChanged(this, null);
                }

                CEventBroker.getInstance().AddPublication("CheckBoxEx.CheckBox.CheckChanged", this, ref CheckCheckBoxTicked, HandlerRestriction.OneHandlerPerApplication);
                CheckCheckBoxTicked(this, null);
                CEventBroker.getInstance().RemovePublication("CheckBoxEx.CheckBox.CheckChanged", this, ref CheckCheckBoxTicked);
                CheckCheckBoxTicked = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:CheckPic_MouseUp", ex);
            }
        }

        //Checkbox MouseDown
        void CheckBox_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Starts a new gesture: the Y position is saved and any earlier drag flag is
                // cleared.
                m_mouseDownYPosition = e.Y;
                m_isMouseDown = true;
                m_isMouseMove = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:checkBox_MouseDown", ex);
            }
        }

        //Checkpic MouseDown
        void Check_Pic_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                m_mouseDownYPosition = e.Y;
                m_isMouseDown = true;
                m_isMouseMove = false;
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:Check_Pic_MouseDown", ex);
            }
        }

        //Checkbox MouseMove
        void CheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Only vertical drift counts. For a press at Y=10, moving to Y=13 gives delta -3,
                // which marks a drag; moving to Y=12 does not.
                int delta = m_mouseDownYPosition - e.Y;
                if (Math.Abs(delta) >= 3)
                {
                    m_isMouseMove = true;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:checkBox_MouseMove", ex);
            }
        }

        //Checkpic MouseMove
        void Check_Pic_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Same 3-pixel vertical rule as CheckBox_MouseMove, using coordinates reported by
                // the picture.
                int delta = m_mouseDownYPosition - e.Y;
                if (Math.Abs(delta) >= 3)
                {
                    m_isMouseMove = true;
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxEx:Check_Pic_MouseMove", ex);
            }
        }


    }
}
