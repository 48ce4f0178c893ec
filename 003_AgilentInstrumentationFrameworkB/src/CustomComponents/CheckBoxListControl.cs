/*
 * Builds a grid of top-level check boxes from CheckBoxDataList, places each one by row and column,
 * sizes the scrolling host to fit them, and keeps a virtual scroll bar and a smooth-scroll list
 * box in step. Callers set SSLBox and ScrollBarControl, fill CheckBoxDataList, can register row
 * and column overrides, and then call PopulateListBox. PopulateListBox clears the previous boxes,
 * creates new ones, resizes the host and resets the scroll offset. When a slave box changes, its
 * master in RDCheckBoxCollection follows it. Dispose unhooks every event and releases the boxes.
 */
using Agilent.Instrumentation.Framework.Bluejay.CustomComponents;
using System;
using System.Collections.Generic;
using System.Drawing;
using Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UIVirtualScrollBar;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.UI;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>
    /// Recycling check box
    /// </summary>
    internal class CheckBoxListControl
    {
        #region Constructor
        //---------------------------------------
        //Constructor
        //---------------------------------------
        public CheckBoxListControl(string name, Control checkBoxListCtrlParent)
        {
            m_name = name;
            m_checkBoxListCtrlParent = checkBoxListCtrlParent;

            // Defaults depend on the primary screen: when it is exactly 1280 pixels wide, rows are
            // 60 high and columns 600 wide; at any other width they are 40 and 280.
            m_defaultRowDefinition = new RowDefinition() { RowHeight = Screen.PrimaryScreen.Bounds.Width == 1280 ? 60 : 40 };
            m_defaultColumnDefinition = new ColumnDefinition() { ColumnWidth = Screen.PrimaryScreen.Bounds.Width == 1280 ? 600 : 280 };
            // Default box size before the 3-pixel gap that CalculateCurrentLocation subtracts.
            m_defaultCheckBoxSize = new Size(m_defaultColumnDefinition.ColumnWidth, m_defaultRowDefinition.RowHeight);
        }
        #endregion Constructor

        #region Public Method( Get Set )
        //---------------------------------------
        //Public Method( Get Set )
        //---------------------------------------
        public int TotalColumnsInListBox
        {
            get { return m_totalColumnInListBox; }
            set
            {
                // The early return skips the recalculation when the same count is set again, even
                // if the host width has changed since.
                if (m_totalColumnInListBox == value) return;
                m_totalColumnInListBox = value;
                //calculate default column width
                m_defaultColumnDefinition.ColumnWidth = m_checkBoxListCtrlParent.Parent.Width / m_totalColumnInListBox;
                // Size is a struct field, so assigning Width changes the stored default in place.
                m_defaultCheckBoxSize.Width = m_defaultColumnDefinition.ColumnWidth;
            }
        }
        public List<CheckBoxData> CheckBoxDataList
        {
            get { return m_checkBoxDataList; }
            set { m_checkBoxDataList = value; }
        }
        public SmoothScrollListbox SSLBox
        {
            get { return m_sslBox; }
            set
            {
                // The handler is detached from the previous list box first, so the old box no
                // longer drives the scroll bar and the handler is not attached twice. The value
                // must not be null, because the handler is attached to it directly.
                if (m_sslBox != null) m_sslBox.OffsetChanged -= SslBox_OffsetChanged;
                m_sslBox = value;
                m_sslBox.OffsetChanged += SslBox_OffsetChanged;
            }
        }
        public UIVirtualScrollBar ScrollBarControl
        {
            get { return m_scrollBar; }
            set
            {
                // Same swap pattern as SSLBox. PopulateListBox and both sync handlers dereference
                // this, so it must be set first.
                if (m_scrollBar != null) m_scrollBar.scrollLayerOffsetChanged -= ScrollBar_ScrollLayerOffsetChanged;

                m_scrollBar = value;
                m_scrollBar.scrollLayerOffsetChanged += ScrollBar_ScrollLayerOffsetChanged;
            }
        }
        /// <summary>
        /// Put the CheckBoxes user want to select into RDCheckBoxCollection collection before calling the PopulateListBox.
        /// </summary>
        public CheckBoxCollection RDCheckBoxCollection
        {
            get { return m_rdCheckBoxCollection; }
        }
        /// <summary>
        /// Both branches give (30,20). This offset is added to every computed row and column
        /// position.
        /// </summary>
        private Point m_checkBoxStartLOC =  Screen.PrimaryScreen.Bounds.Width == 1280? new Point(30, 20): new Point(30, 20);
        private int m_totalColumnInListBox = 1;
        /// <summary>
        /// Minimum scroll-layer height. AdjustScrollLayerSize never sets a height below this.
        /// </summary>
        private const int MIN_SIZE_Y = 380;
        #endregion Public Method( Get Set )

        #region private member variable
        //---------------------------------------
        //private member variable
        //---------------------------------------
        private List<CheckBoxData> m_checkBoxDataList = new List<CheckBoxData>();
        private string m_name;
        /// <summary>
        /// Number of boxes created by the last CreateCheckBox.
        /// </summary>
        private int m_nextCount;
        private Control m_checkBoxListCtrlParent = null;
        private UIVirtualScrollBar m_scrollBar;
        private SmoothScrollListbox m_sslBox = null;

        /// <summary>
        /// Top-level boxes only. CheckBox_CheckChanged looks up masters here, and CleanUpCheckBoxes
        /// unhooks and disposes everything in it.
        /// </summary>
        private CheckBoxCollection m_rdCheckBoxCollection = new CheckBoxCollection();

        /// <summary>
        /// Per-index overrides registered through SetRowDefinitions and SetColumnDefinitions.
        /// Indexes without an entry fall back to the default size times the index.
        /// </summary>
        private Dictionary<int, RowDefinition> m_RowDefinitions = new Dictionary<int, RowDefinition>();
        private Dictionary<int, ColumnDefinition> m_columnDefinitions = new Dictionary<int, ColumnDefinition>();

        private RowDefinition m_defaultRowDefinition;
        private ColumnDefinition m_defaultColumnDefinition;
        private Size m_defaultCheckBoxSize;

        /// <summary>
        /// Scratch values that CalculateCurrentLocation writes and CreateCheckBox reads immediately
        /// afterwards for each box.
        /// </summary>
        private Point m_currentLocation;
        private Size m_currentCheckBoxSize;
        #endregion private member variable

        #region Event handlers
        //---------------------------------------
        //Event handlers
        //---------------------------------------
        /// <summary>
        /// To sync the scroll layer's Y offset to the scroll bar.
        /// </summary>
        private void SslBox_OffsetChanged(object sender, System.EventArgs e)
        {
            ScrollBarControl.Scroll_Offset = SSLBox.Scroll_Bar_Offset;
        }

        /// <summary>
        /// To sync the scroll layer offset according to the scroll bar Y position.
        /// </summary>
        private void ScrollBar_ScrollLayerOffsetChanged(object sender, System.EventArgs e)
        {
            SSLBox.Scroll_Layer_Offset = ScrollBarControl.Scroll_Layer_Offset;
        }

        private void CheckBox_CheckChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Only boxes without slaves take part. Their master is found from their own ID.
                if (!((CheckBoxEx)sender).HasSlave)
                {
                    CheckBoxEx objMaster = null;

                    // The slave attaches to its starting block.
                    // e.g 0001 will attach to 0000,0001-0011 will attach to 0010
                    string masterId = string.Format("{0}00", ((CheckBoxEx)sender).ID.Substring(0, ((CheckBoxEx)sender).ID.Length - 2));

                    int idxSameLevel = RDCheckBoxCollection.IndexOf(masterId);

                    // A slave whose master was not created as a top-level box is ignored.
                    if (idxSameLevel == -1)
                    {
                        // Return when the master can't be found in RDCheckBoxCollection
                        return;
                    }
                    else
                    {
                        objMaster = RDCheckBoxCollection[idxSameLevel];
                    }

                    // Checking any slave forces the master on. Unchecking turns the master off
                    // only once none of its children remain checked.
                    if (!objMaster.Check && ((CheckBoxEx)sender).Check)
                    {
                        //If slave is checked and master is not checked, check the master.
                        objMaster.Check = true;
                    }
                    else if (!((CheckBoxEx)sender).Check && !objMaster.RDCheckBoxCollection.ChildChecked)
                    {
                        //if slave checkbox gets unchecked and master has no children checked, uncheck the master.
                        objMaster.Check = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are passed to HandleException.Process with a method tag and are not
                // rethrown. The same pattern is used throughout this class.
                HandleException.Process("CheckBoxListControl:CheckBox_CheckChanged", ex);
            }
        }
        #endregion Event handlers

        #region Method
        //---------------------------------------
        //Method
        //---------------------------------------
        /// <summary>
        /// Populate the content of the listbox scroll layer
        /// </summary>
        public void PopulateListBox()
        {
            try
            {
                // Layout is suspended so adding many boxes does not trigger a layout pass per box.
                m_checkBoxListCtrlParent.SuspendLayout();
                CreateCheckBox();
                AdjustScrollLayerSize();
                // Returns the view to the top after repopulating.
                ScrollBarControl.Scroll_Offset = 0;
                m_checkBoxListCtrlParent.ResumeLayout();
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxListControl:PopulateListBox", ex);
            }
        }
        public void SetRowDefinitions(int rowIndex, int rowHeight, int startPosition)
        {
            RowDefinition row = new RowDefinition() { RowIndex = rowIndex, RowHeight = rowHeight, StartPosition = startPosition };
            // Dictionary.Add throws on a duplicate index. Definitions must be registered before
            // PopulateListBox, because CalculateCurrentLocation reads them then.
            m_RowDefinitions.Add(rowIndex, row);
        }
        public void SetColumnDefinitions(int columnIndex, int columnWidth, int startPosition)
        {
            ColumnDefinition col = new ColumnDefinition() { ColumnIndex = columnIndex, ColumnWidth = columnWidth, StartPosition = startPosition };
            m_columnDefinitions.Add(columnIndex, col);
        }
        /// <summary>
        /// Computes one cell's position and size from the row and column overrides or the defaults.
        /// With default row height 40, row 3 gives Y = 20 + 120 = 140 and height 37. With default
        /// width 280, column 1 gives X = 30 + 280 = 310 and width 277.
        /// </summary>
        private void CalculateCurrentLocation(int rowIndex, int columnIndex)
        {
            int rowSpecifiedStartPosition;
            if (m_RowDefinitions.ContainsKey(rowIndex))
            {
                rowSpecifiedStartPosition = m_RowDefinitions[rowIndex].StartPosition;
                 m_currentCheckBoxSize.Height= m_RowDefinitions[rowIndex].RowHeight-3;
            }
            else
            {
                rowSpecifiedStartPosition = rowIndex * m_defaultRowDefinition.RowHeight;
                m_currentCheckBoxSize.Height = m_defaultRowDefinition.RowHeight - 3;
            }

            int colSpecifiedStartPosition;
            if (m_columnDefinitions.ContainsKey(columnIndex))
            {
                colSpecifiedStartPosition = m_columnDefinitions[columnIndex].StartPosition;
                m_currentCheckBoxSize.Width = m_columnDefinitions[columnIndex].ColumnWidth-3;
            }
            else
            {
                colSpecifiedStartPosition = columnIndex * m_defaultColumnDefinition.ColumnWidth;
                m_currentCheckBoxSize.Width = m_defaultColumnDefinition.ColumnWidth-3;
            }
            m_currentLocation.X = m_checkBoxStartLOC.X + colSpecifiedStartPosition;
            m_currentLocation.Y = m_checkBoxStartLOC.Y + rowSpecifiedStartPosition;
            }

        /// <summary>
        /// Create check boxes and populate
        /// </summary>
            private void CreateCheckBox()
            {
                try
                {
 
                    // Earlier boxes are unhooked and disposed first, so repeated calls do not
                    // stack controls or handlers.
                    UnloadCheckBox();
                    int count = 0;
                    m_currentLocation = m_checkBoxStartLOC;
                    for (int i = 0; i < m_checkBoxDataList.Count; i++)
                    {
                        // Only entries at Parent level with an empty MasterText become boxes. All
                        // other entries are skipped.
                        if (m_checkBoxDataList[i].CheckBoxLevel == CheckBoxLevel.Parent && string.IsNullOrEmpty(m_checkBoxDataList[i].MasterText))
                        {
                            CalculateCurrentLocation(m_checkBoxDataList[i].RowIdx, m_checkBoxDataList[i].ColumnIdx);
                            // The name and sequence number count only the boxes created, not the
                            // list position. The first created box is "chkBox1" with number 1.
                            CheckBoxEx chk = new CheckBoxEx(string.Format("chkBox{0}", (count + 1).ToString()), m_checkBoxDataList[i].ID,
                                m_checkBoxDataList[i].Text, m_currentLocation, count + 1, m_checkBoxListCtrlParent,
                                m_checkBoxDataList[i].HasSlave, m_checkBoxDataList[i].MasterText, false, string.Empty,
                                m_checkBoxDataList[i], m_currentCheckBoxSize);



                            if (m_checkBoxDataList[i].CustomImage != null)
                                chk.ImageList = m_checkBoxDataList[i].CustomImage;

                            chk.Check = m_checkBoxDataList[i].IsChecked;
                            chk.EnabledChkBox = m_checkBoxDataList[i].IsEnabled;
                            // A box without slaves is marked as not expandable.
                            chk.NotExpandable = !m_checkBoxDataList[i].HasSlave;
                            // This subscription is removed in CleanUpCheckBoxes by an equal
                            // delegate.
                            chk.CheckChanged += new System.EventHandler(CheckBox_CheckChanged);

                            m_rdCheckBoxCollection.Add(chk);

                            count++;
                        }
                    }
                    m_nextCount = count;
                }
                catch (Exception ex)
                {
                    HandleException.Process("CheckBoxListControl:CreateCheckBox", ex);
                }
            }

        /// <summary>
        /// Adjust Scroll Layer Size to the accommodate checkboxes
        /// </summary>
        private void AdjustScrollLayerSize()
        {
            // Finds the lowest box bottom among the host's direct children, starting from
            // MIN_SIZE_Y. The exact type check excludes subclasses of UICheckBox.
            List<int> checkBoxBottom = new List<int>();
            int maxChkBoxBottom = MIN_SIZE_Y;

            try
            {
                foreach (Control c in m_checkBoxListCtrlParent.Controls)
                {
                    if (c.GetType() == typeof(UICheckBox))
                    {
                        checkBoxBottom.Add((c).Location.Y + ((UICheckBox)c).Size.Height);
                    }
                }

                foreach (var bottom in checkBoxBottom)
                {
                    if (bottom > maxChkBoxBottom)
                    {
                        maxChkBoxBottom = bottom;
                    }
                }

                m_checkBoxListCtrlParent.SuspendLayout();

                // 100 pixels of padding are added only when some box extends past 380. For
                // example, a bottom of 500 gives 600, while a bottom at or above 380 stays at 380.
                if (maxChkBoxBottom != MIN_SIZE_Y) maxChkBoxBottom += 100;

                // The parent's parent gets the new height, and the scroll bar's total height is
                // set to the same value so its range matches.
                m_checkBoxListCtrlParent.Parent.Size = new System.Drawing.Size(m_checkBoxListCtrlParent.Parent.Width, maxChkBoxBottom);
                ScrollBarControl.Total_Height = maxChkBoxBottom;
                m_checkBoxListCtrlParent.Parent.Update();
                m_checkBoxListCtrlParent.Parent.Refresh();
                m_checkBoxListCtrlParent.ResumeLayout();
                checkBoxBottom.Clear();
                checkBoxBottom = null;
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxListControl:AdjustScrollLayerSize", ex);
            }
        }

        /// <summary>
        /// Dispose unloaded memory
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Boxes are unloaded before the host reference is cleared, because UnloadCheckBox
                // walks the host's controls. After Dispose, PopulateListBox cannot be used again.
                UnloadCheckBox();

                if (m_scrollBar != null)
                {
                    m_scrollBar.scrollLayerOffsetChanged -= ScrollBar_ScrollLayerOffsetChanged;
                    m_scrollBar = null;
                }

                if (m_sslBox != null)
                {
                    m_sslBox.OffsetChanged -= SslBox_OffsetChanged;
                    m_sslBox = null;
                }

                m_checkBoxDataList.Clear();
                m_checkBoxListCtrlParent = null;

                
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxListControl:Dispose", ex);
            }
        }

        /// <summary>
        /// Unload current checkboxes
        /// </summary>
        public void UnloadCheckBox()
        {
            try
            {
                CleanUpCheckBoxes();

                // The null check covers calls made after Dispose has cleared the host.
                if (m_checkBoxListCtrlParent != null)
                {
                    // Leftover UICheckBox controls are disposed from both the host's parent and
                    // the host itself.
                    foreach (Control c in m_checkBoxListCtrlParent.Parent.Controls)
                    {
                        DisposeUICheckBox(c);
                    }

                    foreach (Control c in m_checkBoxListCtrlParent.Controls)
                    {
                        DisposeUICheckBox(c);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxListControl:UnloadCheckBox", ex);
            }
        }

        private void DisposeUICheckBox(Control c)
        {
            // Exact type match only. Other controls in the containers are left alone.
            if (c.GetType() == typeof(UICheckBox))
            {
                c.Dispose();
            }
        }

        private void CleanUpCheckBoxes()
        {
            try
            {
                CheckBoxEx chk;
                for (int i = 0; i < m_rdCheckBoxCollection.Count; i++)
                {
                    chk = m_rdCheckBoxCollection[i];
                    // Removing with a new delegate instance works, because delegates compare equal
                    // when their target and method match.
                    chk.CheckChanged -= new System.EventHandler(CheckBox_CheckChanged);
                    // Each master's slaves are unhooked and disposed before the master itself.
                    foreach (CheckBoxEx chkSlave in chk.RDCheckBoxCollection)
                    {
                        chkSlave.CheckChanged -= new System.EventHandler(CheckBox_CheckChanged);
                        chkSlave.DisposeCheckBox();
                    }
                    chk.RDCheckBoxCollection.Clear();

                    chk.DisposeCheckBox();
                }
                m_rdCheckBoxCollection.Clear();
            }
            catch (Exception ex)
            {
                HandleException.Process("CheckBoxListControl:CleanUpCheckBoxes", ex);
            }
        }

        #endregion Method
    }
}
