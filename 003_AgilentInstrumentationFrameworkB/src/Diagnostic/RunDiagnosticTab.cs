/*
 * Builds and manages a scrollable, two-level tree of diagnostic check boxes for one tab. Callers
 * feed entries through AddText into five index-aligned lists. LoadCheckBox then turns entries with
 * level 0 and empty master text into top-level boxes under an "All Tests" root, and attaches each
 * entry whose master text equals a top-level box's text as that box's child. Expanding or
 * collapsing a top-level box moves its children and every box below it, then resizes the scroll
 * layer. The scroll layer and scroll bar copy each other's offset through event handlers, and
 * check changes on boxes without slaves propagate to a parent found by ID.
 */
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer;
using Agilent.Instrumentation.Framework.Core.UI.UIVirtualScrollBar;
using Agilent.Instrumentation.Framework.UI.UICheckBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UILayer;

using System.Drawing;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.Diagnostic
{
    internal class RunDiagnosticTab
    {
        /// <summary>
        /// Minimum scroll layer height in pixels; AdjustScrollLayerSize never sets a smaller
        /// height, and adds no margin when no check box reaches past it.
        /// </summary>
        private const int MIN_SIZE_Y = 380;

        /// <summary>
        /// Tab layer whose fill colours Selected and Deselected change; DisposeRunDignosticTab
        /// disposes it and sets it to null.
        /// </summary>
        private UILayer                 mTab;
        private UIVirtualScrollBar      scrollBar;
        private SmoothScrollListbox     sslBox;
        private RunDiagnosticCheckBox   RDCheckBoxMaster;
        private string                  tabName;
        /// <summary>
        /// The five Text lists are parallel: AddText appends to all of them in one call, so index i
        /// in each describes the same entry, and the loaders read them by that shared index.
        /// </summary>
        private System.Collections.Generic.List<string> 
                                        TextList = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Master text of each entry: empty for a top-level entry, otherwise the display text of
        /// the top-level entry it belongs under.
        /// </summary>
        private System.Collections.Generic.List<string> 
                                        TextMasterList = new System.Collections.Generic.List<string>();
        /// <summary>
        /// CheckBoxLevel of each entry stored as int; LoadMasterCheckBox treats the value 0
        /// together with empty master text as top level.
        /// </summary>
        private System.Collections.Generic.List<int>    
                                        TextLevelList = new System.Collections.Generic.List<int>();
        /// <summary>
        /// ID of each entry; RunDiagnosticCheckBox_CheckChanged derives a parent ID from a child's
        /// ID by replacing its last two characters.
        /// </summary>
        private System.Collections.Generic.List<string>
                                        TextID= new System.Collections.Generic.List<string>();
        /// <summary>
        /// Whether each entry's check box is preset checked, disabled and marked MustRun by
        /// PresetSlaveCheckBoxes.
        /// </summary>
        private System.Collections.Generic.List<bool>
                                        TextIsMandatory = new System.Collections.Generic.List<bool>();
        
        /// <summary>Start Check box location</summary>
        private Point   CHECK_BOX_START_LOC = Screen.PrimaryScreen.Bounds.Width == 1280 ? new Point(70, 20) : new Point(70, 20);
    
        /// <summary> Holds the check box collection in Run Diagnostic tab</summary>
        private RunDiagnosticCheckBoxCollection rdTabCheckBoxCollection = new RunDiagnosticCheckBoxCollection();
        
        /// <summary> Stores the number of next check box item to display </summary>
        private int nextCount;

        /// <summary> Store curret location to display </summary>
        private Point currentLocation;
        
        /// <summary> Store the scroll layer </summary>
        private Control chkBoxParent;

        /// <summary> Construction of Run Diagnostic Tab </summary>
        public RunDiagnosticTab()
        {
        
        }
        
        ///<summary> Return or set tab layer object </summary>
        public UILayer TabControl
        {
            get { return mTab; }
            set { mTab = value; }
        }

        ///<summary> Return or set scroll layer object </summary>
        public SmoothScrollListbox SSLBox
        {
            get { return sslBox; }
            set 
            {
                // The handler is detached from the previous list box before it is attached to the
                // new one, so repeated assignment does not stack subscriptions.
                if (sslBox != null)
                    sslBox.OffsetChanged -= new System.EventHandler(this.sslBox_OffsetChanged);
                
                sslBox = value;
                sslBox.OffsetChanged += new System.EventHandler(this.sslBox_OffsetChanged);
            }
        }

        ///<summary> Return or set scroll bar object </summary>
        public UIVirtualScrollBar ScrollBarControl
        {
            get { return scrollBar; }
            set 
            {
                // Same detach-then-attach order as SSLBox, so only the current scroll bar drives
                // the list box offset.
                if (scrollBar != null)
                    scrollBar.scrollLayerOffsetChanged -= new System.EventHandler(this.scrollBar_ScrollLayerOffsetChanged);
                
                scrollBar = value;
                scrollBar.scrollLayerOffsetChanged += new System.EventHandler(this.scrollBar_ScrollLayerOffsetChanged);
            }
        }

        ///<summary> Return available check box collection inside Run Dignostic tab </summary>
        public RunDiagnosticCheckBoxCollection RDTabCheckBoxCollection
        { 
            get 
            {
                // Holds only the top-level boxes; their children live in each box's own
                // RDCheckBoxCollection.
                return rdTabCheckBoxCollection;
            }
        }

        /// <summary>
        /// Gets the master check box of this tab.
        /// </summary>
        public RunDiagnosticCheckBox RDChkBoxMaster
        {
            get
            {
                // Null until LoadMasterCheckBox runs; it is the "All Tests" root, and its
                // collection holds the same top-level boxes as RDTabCheckBoxCollection.
                return RDCheckBoxMaster;
            }
        }

        /// <summary> Get or Set main control where check box(es) reside </summary>
        public Control ChkBoxParent
        {
            get { return chkBoxParent; }
            set { chkBoxParent = value; }
        }

        /// <summary> Get current instance tab name </summary>
        public string  TabName
        {
            get { return tabName; }
        }
        
        /// <summary>
        /// Stores the name returned by TabName; the parameterless constructor leaves it null.
        /// </summary>
        public RunDiagnosticTab(string name)
        {
            tabName = name;
        }

        /// <summary>
        /// Tears down the check boxes, the event hookups and the tab layer, and empties the text
        /// lists so the next AddText calls start from index 0.
        /// </summary>
        public void DisposeRunDignosticTab()
        {
            //Release all check box contents inside this class 
            UnloadCheckBox();

            // Removal with newly created delegates works because C# delegate equality compares
            // target and method, so these match the handlers added in the setters.
            if (scrollBar != null)
            {
                scrollBar.scrollLayerOffsetChanged -= new System.EventHandler(this.scrollBar_ScrollLayerOffsetChanged);
                scrollBar = null;
            }
            
            if (sslBox != null)
            {
                sslBox.OffsetChanged -= new System.EventHandler(this.sslBox_OffsetChanged);
                sslBox = null;
            }

           if (mTab != null)
           {
               mTab.Dispose();
               mTab = null;
           }

           TextList.Clear();
           TextLevelList.Clear();
           TextMasterList.Clear();
           TextID.Clear();
           TextIsMandatory.Clear();
           // chkBoxParent is cleared only after UnloadCheckBox has used it to find the controls to
           // dispose.
           chkBoxParent = null;
        }

        /// <summary>
        /// Paints the tab white and refreshes the scroll bar, so both TabControl and
        /// ScrollBarControl must be set before this is called.
        /// </summary>
        public void Selected()
        {
            mTab.FillStartColor = System.Drawing.Color.FromArgb(255, 255, 255);
            mTab.FillEndColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.ScrollBarControl.Refresh();
        }

        /// <summary>
        /// Draws a grey gradient from 240 to 220 per channel and, unlike Selected, does not refresh
        /// the scroll bar.
        /// </summary>
        public void Deselected()
        {
            mTab.FillStartColor = System.Drawing.Color.FromArgb(240, 240, 240);
            mTab.FillEndColor = System.Drawing.Color.FromArgb(220,220,220) ;
        }

        /// <summary>
        /// Add Text list to be used for checkboxes name
        /// </summary>
        /// <param name="text">text content</param>
        /// <param name="level">text list started level</param>
        /// <param name="text_master">master check box content</param>
        /// <param name="id">check box unique identifier</param>
        /// <param name="isMandatory">set true if check box must be run</param>
        public void AddText(string text, CheckBoxLevel level, 
                                string text_master, string id, bool isMandatory)
        {
            // Entries are not checked for duplicates, and order matters: top-level boxes are laid
            // out in list order, and children in list order under each master.
            TextList.Add(text);
            TextLevelList.Add((int)level);
            TextMasterList.Add(text_master);
            TextID.Add(id);
            TextIsMandatory.Add(isMandatory);
        }

        /// <summary>
        /// Load only master check box with unexpand slaves
        /// </summary>
        public void LoadCheckBox(Control chk_box_parent)
        {
            // chk_box_parent must have a Parent, because unloading and sizing use that Parent as
            // the scroll layer, and ScrollBarControl must be set before this call.
            chkBoxParent = chk_box_parent;
            chkBoxParent.SuspendLayout();

            // Top-level boxes must exist before LoadSlaveCheckBox, which matches children against
            // them and numbers from nextCount. Sizing then sees the new controls, the offset
            // returns to the top, and the mandatory presets run last on the finished tree.
            UnloadCheckBox();
            LoadMasterCheckBox();
            LoadSlaveCheckBox();

            AdjustScrollLayerSize();
            ScrollBarControl.Scroll_Offset = 0;
            PresetSlaveCheckBoxes();
            chkBoxParent.ResumeLayout();
        }

        /// <summary>
        /// Disable a check box
        /// </summary>
        /// <param name="c"></param>
        private void DisposeCheckBox(RunDiagnosticCheckBox c)
        {
            // Removing both handlers before disposing stops later events from these boxes from
            // reaching this tab.
            c.ExpandChanged -= new System.EventHandler(RunDiagnosticCheckBox_ExpandChanged);
            c.CheckChanged -= new System.EventHandler(RunDiagnosticCheckBox_CheckChanged);

            // Only the box and its direct children are detached and disposed; collections inside
            // the children are not visited.
            foreach (RunDiagnosticCheckBox check_box in c.RDCheckBoxCollection)
            {
                check_box.ExpandChanged -= new System.EventHandler(RunDiagnosticCheckBox_ExpandChanged);
                check_box.CheckChanged -= new System.EventHandler(RunDiagnosticCheckBox_CheckChanged);
                check_box.DisposeCheckBox();
            }
            c.RDCheckBoxCollection.Clear();  
            c.DisposeCheckBox();
        }

        /// <summary>
        /// Unload all the check box inside layer
        /// </summary>
        public void UnloadCheckBox()
        {
            try
            {
                // The root's tree is torn down first, then UICheckBox controls are disposed from
                // both chkBoxParent and its parent. The match is on exact type, so subclasses of
                // UICheckBox are not disposed here.
                if (RDCheckBoxMaster != null)
                {
                    DisposeCheckBox(RDCheckBoxMaster);
                }
                rdTabCheckBoxCollection.Clear();
                if (chkBoxParent != null)
                {
                    foreach (Control c in chkBoxParent.Parent.Controls)
                    {
                        if (c.GetType() == typeof(UICheckBox))
                        {
                            c.Dispose();
                        }
                    }
                    foreach (Control c in chkBoxParent.Controls)
                    {
                        if (c.GetType() == typeof(UICheckBox))
                        {
                            c.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                // Any exception is passed to HandleException.Process with the method name rather
                // than rethrown; the same pattern is used in each method below that has a catch.
                HandleException.Process("RunDiagnosticTab.cs - UnloadCheckBox : " + Ex.Message);
            }
        }

        /// <summary>
        /// Load only master check box with unexpand slaves
        /// </summary>
        private void LoadMasterCheckBox()
        {
            try
            {
                bool hasSubNode = false;
                int masterNodePosition = 0;

                // A 1280-pixel-wide primary screen selects 60-pixel spacing; any other width
                // selects 40 pixels.
                bool is1280 = (Screen.PrimaryScreen.Bounds.Width == 1280);

                UnloadCheckBox();

                // The root sits at the start location with position 0 and no ID, and NotExpandable
                // keeps it from expanding.
                RDCheckBoxMaster = new RunDiagnosticCheckBox("checkBoxMaster", "",
                                                              "All Tests", CHECK_BOX_START_LOC, 0, chkBoxParent, true,
                                                              "", false);
                RDCheckBoxMaster.NotExpandable = true;
                // The first top-level box sits one step right of and below the start location. On
                // a 1280-wide screen, (70,20) gives (130,80), and the next boxes go 60 lower at
                // (130,140) and (130,200).
                currentLocation = is1280 ? new Point(CHECK_BOX_START_LOC.X + 60, CHECK_BOX_START_LOC.Y + 60) :
                                           new Point(CHECK_BOX_START_LOC.X + 40, CHECK_BOX_START_LOC.Y + 40);

                for (int autoDiag = 0; autoDiag < TextLevelList.Count; autoDiag++)
                {
                    // Entries that are not top level are skipped here but still advance autoDiag,
                    // so TextList, TextID and TextMasterList stay read at the same index.
                    if (TextLevelList[autoDiag] == 0 && TextMasterList[autoDiag] == "")
                    {
                        // Find master node from the master node list
                        string NO_SLAVE_NODE_Found = TextMasterList.Find(x => x == TextList[autoDiag]);

                        if (NO_SLAVE_NODE_Found != null)
                        {
                            hasSubNode = true;
                        }

                        // Top-level boxes are named chkBox1, chkBox2 and so on in order, and take
                        // that number as their position.
                        RunDiagnosticCheckBox rdcheck = new RunDiagnosticCheckBox("chkBox" + (masterNodePosition + 1).ToString(),
                                                                                    TextID[autoDiag],
                                                                                    TextList[autoDiag],
                                                                                    currentLocation, masterNodePosition + 1, chkBoxParent,
                                                                                    hasSubNode, 
                                                                                    TextMasterList[autoDiag], 
                                                                                    false);

                        // Boxes without children are marked not expandable.
                        rdcheck.NotExpandable = (!hasSubNode);

                        rdcheck.ExpandChanged += new System.EventHandler(RunDiagnosticCheckBox_ExpandChanged);
                        rdcheck.CheckChanged += new System.EventHandler(RunDiagnosticCheckBox_CheckChanged);
                        if (is1280) currentLocation.Y = currentLocation.Y + 60;
                        else currentLocation.Y = currentLocation.Y + 40;

                        // Each top-level box goes both under the root and into the tab's
                        // collection; the tab's collection is what LoadSlaveCheckBox,
                        // ExpandCheckBox and PresetSlaveCheckBoxes walk.
                        RDCheckBoxMaster.RDCheckBoxCollection.Add(rdcheck);
                        rdTabCheckBoxCollection.Add(rdcheck);
                        masterNodePosition++;

                    }
                    // hasSubNode is reset after every entry, including skipped ones, so one
                    // entry's result cannot carry into the next.
                    hasSubNode = false;
                }
                //Makes this itteration ready for next check box list.
                nextCount = masterNodePosition;
            }
            catch (System.Exception Ex)
            {
                HandleException.Process("RunDiagnosticTab.cs - LoadMasterCheckBox : " + Ex.Message);
            }
        }

        /// <summary>
        /// Load slave check box that belongs to master check boxes
        /// </summary>
        private void LoadSlaveCheckBox()
        {
            try
            {
                int slaveNodePosition = 0;

                string masterNodeText = string.Empty;
                string master_Master_Check = string.Empty;

                bool hasSubNode = false;
                // Children all start at (0,0); ExpandCheckBox gives them their real positions.
                currentLocation.X = 0;
                currentLocation.Y = 0;

                for (int slaveIndex = 0; slaveIndex < rdTabCheckBoxCollection.Count; slaveIndex++)
                {
                    masterNodeText = rdTabCheckBoxCollection[slaveIndex].Text;
                    for (int subTest = 0; subTest < TextMasterList.Count; subTest++)
                    {
                        // Children are matched by display text, and every entry is tested against
                        // every top-level box. Two top-level boxes with the same text would
                        // therefore both receive the same entries as children.
                        if (TextMasterList[subTest] == rdTabCheckBoxCollection[slaveIndex].Text)
                        {
                            // A child gets an expand handler only when some entry names it as
                            // master.
                            master_Master_Check = TextMasterList.Find(x => x == TextList[subTest]);

                            hasSubNode = (master_Master_Check != null) ? true : false;

                            // Child numbers continue after the top-level boxes and count from
                            // nextCount + 1 within each master. With 3 top-level boxes, the first
                            // child of each master is named chkBox4.
                            RunDiagnosticCheckBox rdcheck = new RunDiagnosticCheckBox("chkBox" + (nextCount + slaveNodePosition + 1).ToString(),
                                                                                        TextID[subTest],
                                                                                        TextList[subTest],
                                                                                        currentLocation, nextCount + slaveNodePosition + 1, chkBoxParent,
                                                                                        hasSubNode, 
                                                                                        TextMasterList[subTest],
                                                                                        TextIsMandatory[subTest]);

                            // after expand, need to know parent control
                            rdcheck.CParent = chkBoxParent.Parent;
                            if (hasSubNode) rdcheck.ExpandChanged += new System.EventHandler(RunDiagnosticCheckBox_ExpandChanged);
                            
                            rdcheck.CheckChanged += new System.EventHandler(RunDiagnosticCheckBox_CheckChanged);

                            slaveNodePosition++;
                            //Add these slaves to respective masters
                            rdTabCheckBoxCollection[slaveIndex].RDCheckBoxCollection.Add(rdcheck); 
                        }
                    }
                    // Position restarts at zero for the next master.
                    slaveNodePosition = 0;
                }
            }
            catch (System.Exception Ex)
            {
                HandleException.Process("RunDiagnosticTab.cs - LoadSlaveCheckBox : " + Ex.Message);
            }
        }

        /// <summary>
        /// Expands slave check box - makes them visible
        /// </summary>
        /// <param name="rdCheckBox">check box instance</param>
        /// <param name="Expand">make this true to expand</param>
        private void ExpandCheckBox(RunDiagnosticCheckBox rdCheckBox, bool Expand)
        {
            try
            {
                int yArrange = 0;
                int rdcIndex = 0;

                // yArrange starts one step below the master when expanding and at 0 when
                // collapsing. After the child loop it holds the total shift applied to the boxes
                // below.
                if (Expand)
                    yArrange = (Screen.PrimaryScreen.Bounds.Width == 1280)? 60 : 40;
                else
                    yArrange = 0;

                chkBoxParent.SuspendLayout();
                
                // The master's index in the top-level collection decides which boxes after it are
                // moved.
                RunDiagnosticCheckBox currentMaster = rdTabCheckBoxCollection[rdTabCheckBoxCollection.IndexOf(rdCheckBox)];
                rdcIndex = rdTabCheckBoxCollection.IndexOf(currentMaster);
                
                RunDiagnosticCheckBox slaveCheckBox;
                Point currentPoint = currentMaster.Location;
                // Children are indented 40 pixels right of their master.
                currentPoint = new Point(currentPoint.X + 40, currentPoint.Y);

                // Expanding places each child one step below the previous one and parents it to
                // ChkBoxParent. Collapsing sets each child's parent to null and lowers yArrange by
                // one step per child.
                for (int slaveCount = 0; slaveCount < currentMaster.RDCheckBoxCollection.CheckBoxCount; slaveCount++)
                {
                    slaveCheckBox = currentMaster.RDCheckBoxCollection[slaveCount];
                    slaveCheckBox.Location = new Point(currentPoint.X, currentPoint.Y + yArrange);
                    if (Expand)
                    {
                        slaveCheckBox.CParent = ChkBoxParent;
                        yArrange += (Screen.PrimaryScreen.Bounds.Width == 1280) ? 60 : 40;
                    }
                    else
                    {
                        slaveCheckBox.CParent = null;
                        yArrange -= (Screen.PrimaryScreen.Bounds.Width == 1280) ? 60 : 40;
                    }
                }
                
                // Example on a 1280-wide screen with 3 children: expanding places them 60, 120 and
                // 180 below the master, and yArrange ends at 240. Subtracting one step leaves 180,
                // so later boxes move down 180. Collapsing ends at -180 and moves them back up by
                // the same amount.
                if (Expand) 
                    yArrange -= (Screen.PrimaryScreen.Bounds.Width == 1280)? 60 : 40;
                
                // Rearrange all other check boxes
                for (int rdr = rdcIndex + 1; rdr < rdTabCheckBoxCollection.Count; rdr++)
                {
                    // Each later top-level box, and the children of any expanded one, shift by
                    // yArrange so the list stays contiguous, and each is parented to ChkBoxParent
                    // again.
                    rdTabCheckBoxCollection[rdr].Location = new Point(rdTabCheckBoxCollection[rdr].Location.X, rdTabCheckBoxCollection[rdr].Location.Y + yArrange);
                    rdTabCheckBoxCollection[rdr].CParent = ChkBoxParent;
                    if (rdTabCheckBoxCollection[rdr].Expanded)
                    {
                        for (int rdr_rdc = 0; rdr_rdc < rdTabCheckBoxCollection[rdr].RDCheckBoxCollection.Count; rdr_rdc++)
                        {
                            rdTabCheckBoxCollection[rdr].RDCheckBoxCollection[rdr_rdc].Location = new Point(rdTabCheckBoxCollection[rdr].RDCheckBoxCollection[rdr_rdc].Location.X, rdTabCheckBoxCollection[rdr].RDCheckBoxCollection[rdr_rdc].Location.Y + yArrange);
                            rdTabCheckBoxCollection[rdr].RDCheckBoxCollection[rdr_rdc].CParent = ChkBoxParent;
                        }
                    }

                }
                // Sizing runs after ResumeLayout so the scroll layer height follows the moved
                // boxes.
                chkBoxParent.ResumeLayout();
                AdjustScrollLayerSize(); 
            }
            catch (System.Exception Ex)
            {
                HandleException.Process("RunDiagnosticTab.cs - ExpandCheckBox : " + Ex.Message);
            }
        }

        /// <summary>
        /// Pre-sets slave check boxes that are mandatory
        /// </summary>
        private void PresetSlaveCheckBoxes()
        {
            string masterCheckText = string.Empty;
            for (int masterCount = 0; masterCount < rdTabCheckBoxCollection.Count; masterCount++)
            {
                foreach (RunDiagnosticCheckBox chkbox_slave in rdTabCheckBoxCollection[masterCount].RDCheckBoxCollection)
                {
                    // A master gets MustRun when any of its children is mandatory; non-mandatory
                    // children are left as they are.
                    if (chkbox_slave.IsMandatory)
                    {
                        chkbox_slave.EnabledChkBox = false;
                        chkbox_slave.Check = true;
                        rdTabCheckBoxCollection[masterCount].MustRun = true;
                        chkbox_slave.MustRun = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adjust Scroll Layer size in this tab
        /// </summary>
        private void AdjustScrollLayerSize()
        {
            System.Collections.Generic.List<int> yBottom = new System.Collections.Generic.List<int>();
            int biggest = MIN_SIZE_Y;

            try
            {
                // Collects the bottom edge (Location.Y plus height) of each control whose exact
                // type is UICheckBox.
                foreach (Control c in chkBoxParent.Controls)
                {
                    if (c.GetType() == typeof(UICheckBox))
                    {
                        yBottom.Add(((UICheckBox)c).Location.Y + ((UICheckBox)c).Size.Height);
                    }
                }
                foreach (int v in yBottom)
                {
                    if (v > biggest)
                    {
                        biggest = v;
                    }
                }
                chkBoxParent.SuspendLayout();
                // The 100-pixel margin is added only when a bottom edge exceeds the minimum.
                // Bottoms of 200 and 450 give 550; bottoms all at or under 380 leave 380.
                if (biggest != MIN_SIZE_Y)
                    biggest += 100;
                // The scroll layer (the parent of chkBoxParent) keeps its width and takes the new
                // height, and the scroll bar gets the same total height so its range matches.
                chkBoxParent.Parent.Size = new System.Drawing.Size(chkBoxParent.Parent.Width, biggest);
                ScrollBarControl.Total_Height = biggest;
                chkBoxParent.Parent.Update();
                chkBoxParent.Parent.Refresh();
                chkBoxParent.ResumeLayout();
                yBottom.Clear();
                yBottom = null;
            }
            catch (System.Exception Ex)
            {
                HandleException.Process("RunDiagnosticTab.cs - AdjustScrollLayerSize : " + Ex.Message);
            }
        }

        //
        // Scroll Layer and scroll bar related functions and event handlers
        //
        private void sslBox_OffsetChanged(object sender, System.EventArgs e)
        {
            // The two handlers mirror offsets both ways: a list box change sets the scroll bar
            // offset, and a scroll bar change sets the list box's layer offset.
            ScrollBarControl.Scroll_Offset = SSLBox.Scroll_Bar_Offset;
        }

        private void scrollBar_ScrollLayerOffsetChanged(object sender, System.EventArgs e)
        {
            SSLBox.Scroll_Layer_Offset = ScrollBarControl.Scroll_Layer_Offset;
        }

        //// Check Box related functions and event handlers
        private void RunDiagnosticCheckBox_ExpandChanged(object sender, System.EventArgs e)
        {
            try
            {
                RunDiagnosticCheckBox rq = (RunDiagnosticCheckBox)sender;
                // Only boxes with HasSlave true react. MainText swaps '+' and '-' to show the
                // state, and Replace changes every such character in the text.
                if (((RunDiagnosticCheckBox)sender).Expanded && ((RunDiagnosticCheckBox)sender).HasSlave)
                {
                    ExpandCheckBox(rq, true);
                    rq.MainText = rq.MainText.Replace('+', '-');
                }
                else if (!((RunDiagnosticCheckBox)sender).Expanded && ((RunDiagnosticCheckBox)sender).HasSlave)
                {
                    ExpandCheckBox(rq, false);
                    rq.MainText = rq.MainText.Replace('-', '+');
                }

            }
            catch (System.Exception Ex)
            {
                HandleException.Process("RunDiagnosticTab.cs - RunDiagnosticCheckBox_ExpandChanged : " + Ex.Message);
            }
        }

        private void RunDiagnosticCheckBox_CheckChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Runs only for boxes whose HasSlave is false; boxes with slaves leave the handler
                // without change.
                if (!((RunDiagnosticCheckBox)sender).HasSlave) // Only Master Checkbox Are Checked
                {
                    // Create Parent Index
                    string strParentIdx = ((RunDiagnosticCheckBox)sender).ID.Substring(0,
                                            ((RunDiagnosticCheckBox)sender).ID.Length - 2) + "00";

                    // A box whose derived parent ID is not found in the collection is ignored.
                    if (RDTabCheckBoxCollection.IndexOf(strParentIdx) == -1)
                    {
                        return;
                    }

                    // Checking a child checks its parent. Unchecking it clears the parent only
                    // when the parent's collection reports no child still checked.
                    if (!RDTabCheckBoxCollection[RDTabCheckBoxCollection.IndexOf(strParentIdx)].Check && ((RunDiagnosticCheckBox)sender).Check)
                    {
                        RDTabCheckBoxCollection[RDTabCheckBoxCollection.IndexOf(strParentIdx)].Check = true;
                    }
                    else if (!((RunDiagnosticCheckBox)sender).Check && !RDTabCheckBoxCollection[RDTabCheckBoxCollection.IndexOf(strParentIdx)].RDCheckBoxCollection.ChildChecked)
                    {
                        RDTabCheckBoxCollection[RDTabCheckBoxCollection.IndexOf(strParentIdx)].Check = false;
                    }

                }
            }
            catch (System.Exception Ex)
            {
                HandleException.Process("RunDiagnosticTab.cs - RunDiagnosticCheckBox_CheckChanged : " + Ex.Message);
            }     
        }
    }
}
