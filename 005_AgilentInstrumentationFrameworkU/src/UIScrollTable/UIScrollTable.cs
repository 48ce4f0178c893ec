/*
 * Shows a scrolling table of rows and keeps the row cells in m_Items, with a child flag for each
 * row at the same index in m_IsChild. The AddItem overloads, RemoveSelectedItem and ClearList
 * change both lists and repaint. A press records its Y and the scroll offset. A move of more than
 * 8 px turns the press into a drag that scrolls. A click without a drag turns the recorded Y into
 * a row index and sets SelectedIndex, which repaints and raises SelectedIndexChanged through the
 * event broker. Painting draws the rows clipped below the header, then the header over them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.UI.UIScrollTable
{
    /// <summary>
    /// A table with a header row; rows scroll when dragged and the tapped row is selected. A
    /// change of selection is published as "Form.Name.SelectedIndexChanged".
    /// </summary>
    public class UIScrollTable : UIBase
    {
        /// <summary>
        /// The event broker registers this event in the constructor and removes it in
        /// UIBaseDisposing.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// Pixels that a child row's first cell is moved right, so children sit under their parent.
        /// </summary>
        private const int Indent = 20;
        private UIScrollTableProperties m_Properties;
        /// <summary>
        /// Every insert and remove touches both lists, so index i of m_Items and of m_IsChild
        /// always describe the same row.
        /// </summary>
        private List<string[]> m_Items = new List<string[]>();
        private List<bool> m_IsChild = new List<bool>();
        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        private int m_SelectedIndex = -1;
        /// <summary>
        /// How many pixels the rows are shifted up. Dragging keeps it between 0 and MaxOffset.
        /// </summary>
        private int m_ScrollOffset = 0;
        private bool m_MouseDown = false;
        /// <summary>
        /// Set once a move passes 8 px. It stays set until the next press, so the click after a
        /// drag selects nothing.
        /// </summary>
        private bool m_Dragged = false;
        /// <summary>
        /// The drag offset is worked out from these two start values, not step by step, so small
        /// moves do not add up errors.
        /// </summary>
        private int m_MouseDownY = 0;
        private int m_MouseDownOffset = 0;
        private string m_EventName;

        public UIScrollTable(UIScrollTableProperties p)
            : base(p)
        {
            m_Properties = p;
            Name = p.Name;
            Font = new Font(p.Font.Name, p.FontSize, p.Font.Style);
            // For example, FormName "Main" and Name "Runs" give "Main.Runs.SelectedIndexChanged".
            m_EventName = p.FormName + "." + p.Name + ".SelectedIndexChanged";
            CEventBroker.getInstance().AddPublication(m_EventName, this, ref SelectedIndexChanged);
        }

        /// <summary>
        /// The cells of each shown row, child rows after their parent.
        /// </summary>
        public List<string[]> Items
        {
            get { return m_Items; }
        }

        public override int SelectedIndex
        {
            get { return m_SelectedIndex; }
            set
            {
                // A value at or past the end becomes -1. With 5 rows, setting 5 clears the
                // selection.
                int index = value < m_Items.Count ? value : -1;
                // Setting the current value again returns here, with no repaint and no event.
                if (index == m_SelectedIndex)
                {
                    return;
                }
                m_SelectedIndex = index;
                Repaint();
                if (SelectedIndexChanged != null)
                {
                    SelectedIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        public override int getFileCount
        {
            get { return m_Items.Count; }
        }

        public override string getStrFileItems
        {
            get
            {
                List<string> rows = new List<string>();
                foreach (string[] row in m_Items)
                {
                    // Cells are joined by a space and rows by a comma. For example, ["a","b"] and
                    // ["c"] give "a b,c".
                    rows.Add(string.Join(" ", row));
                }
                return string.Join(",", rows.ToArray());
            }
        }

        private int ItemHeight
        {
            get { return m_Properties.ItemHeight; }
        }

        private int MaxOffset
        {
            // Content height minus the area below the header. 10 rows of 40 px in a 200 px control
            // give 400 - 160 = 240. When every row fits, it is 0.
            get { return Math.Max(0, m_Items.Count * ItemHeight - (Height - ItemHeight)); }
        }

        /// <summary>
        /// A row given as comma-separated cells, added at the end.
        /// </summary>
        public void AddItem(string cells)
        {
            // Each comma marks a column boundary and cells are not trimmed. An empty string gives
            // one empty cell.
            m_Items.Add(cells.Split(','));
            m_IsChild.Add(false);
            Repaint();
        }

        /// <summary>
        /// An entry and its children, inserted at index.
        /// </summary>
        public void AddItem(ItemEntry entry, int index)
        {
            // The index is clamped to 0..Count. With 4 rows, -3 becomes 0 and 99 becomes 4, which
            // appends.
            index = Math.Max(0, Math.Min(index, m_Items.Count));
            // Only name, data and run date become cells. ItemID is not stored.
            m_Items.Insert(index, new string[] { entry.ItemName, entry.ItemData, entry.ItemRunDate });
            m_IsChild.Insert(index, false);
            if (entry.ItemChild != null)
            {
                foreach (ItemEntry child in entry.ItemChild)
                {
                    // Children go directly after the parent, in list order. Their own ItemChild
                    // lists are not walked.
                    index++;
                    m_Items.Insert(index, new string[] { child.ItemName, child.ItemData, child.ItemRunDate });
                    m_IsChild.Insert(index, true);
                }
            }
            Repaint();
        }

        public void ClearList()
        {
            m_Items.Clear();
            m_IsChild.Clear();
            // The field is set directly, not through SelectedIndex, so clearing raises no
            // SelectedIndexChanged.
            m_SelectedIndex = -1;
            m_ScrollOffset = 0;
            Repaint();
        }

        public void RemoveSelectedItem()
        {
            if (m_SelectedIndex < 0)
            {
                return;
            }
            // Only the selected row is removed. Rows after it move up one index in both lists.
            m_Items.RemoveAt(m_SelectedIndex);
            m_IsChild.RemoveAt(m_SelectedIndex);
            SelectedIndex = -1;
            Repaint();
        }

        public void RenameColumn(int column, string title, int width)
        {
            // Pads Titles and Widths with an empty title and width 100 up to the column. With one
            // title, column 3 adds entries 1, 2 and 3. This changes the shared properties object.
            while (m_Properties.Titles.Count <= column)
            {
                m_Properties.Titles.Add(string.Empty);
                m_Properties.Widths.Add(100);
            }
            m_Properties.Titles[column] = title;
            m_Properties.Widths[column] = width;
            Repaint();
        }

        protected override void UIBaseMouseDown(object sender, MouseEventArgs e)
        {
            m_MouseDown = true;
            m_Dragged = false;
            m_MouseDownY = e.Y;
            m_MouseDownOffset = m_ScrollOffset;
        }

        protected override void UIBaseMouseMove(object sender, MouseEventArgs e)
        {
            if (!m_MouseDown)
            {
                return;
            }
            // The 8 px dead zone lets a slightly shaky tap still count as a click.
            if (Math.Abs(e.Y - m_MouseDownY) > 8)
            {
                m_Dragged = true;
            }
            if (m_Dragged)
            {
                // Dragging up makes e.Y smaller and raises the offset. With a start offset of 100
                // and a drag up of 30 px, the offset becomes 130, then is clamped to 0..MaxOffset.
                m_ScrollOffset = Math.Max(0, Math.Min(MaxOffset, m_MouseDownOffset - (e.Y - m_MouseDownY)));
                Repaint();
            }
        }

        protected override void UIBaseMouseUp(object sender, MouseEventArgs e)
        {
            // m_Dragged is left as it is, so the click that follows the release still sees whether
            // this was a drag.
            m_MouseDown = false;
        }

        protected override void UIBaseClicked()
        {
            // A press on the header row, or a drag, selects nothing.
            if (m_Dragged || m_MouseDownY < ItemHeight)
            {
                return;
            }
            // With ItemHeight 40, press Y 130 and offset 60: (130 - 40 + 60) / 40 = 3. Math.Max
            // keeps a configured height of 0 from dividing by zero.
            int index = (m_MouseDownY - ItemHeight + m_ScrollOffset) / Math.Max(1, ItemHeight);
            // A click below the last row leaves the selection as it was.
            if (index < m_Items.Count)
            {
                SelectedIndex = index;
            }
        }

        protected override void UIBeginPaint(PaintEventArgs e)
        {
            // Bitmap cannot be made with a zero size, so an unsized control paints nothing.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            try
            {
                using (Bitmap bitmap = new Bitmap(Width, Height))
                using (Graphics g = Graphics.FromImage(bitmap))
                using (StringFormat format = new StringFormat())
                using (SolidBrush text = new SolidBrush(Enabled ? ForeColor : Color.Gray))
                using (Font bold = new Font(Font, FontStyle.Bold))
                {
                    g.Clear(BackColor);
                    format.LineAlignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.EllipsisCharacter;
                    // The clip keeps rows scrolled above the top from drawing into the header
                    // band.
                    g.SetClip(new Rectangle(0, ItemHeight, Width, Height - ItemHeight));
                    for (int i = 0; i < m_Items.Count; i++)
                    {
                        // Row i starts one header height down, moved up by the scroll offset.
                        Rectangle row = new Rectangle(0, ItemHeight + i * ItemHeight - m_ScrollOffset, Width, ItemHeight);
                        // Rows wholly above the header or below the control are skipped.
                        if (row.Bottom < ItemHeight || row.Top > Height)
                        {
                            continue;
                        }
                        if (i == m_SelectedIndex)
                        {
                            g.FillRectangle(SystemBrushes.Highlight, row);
                        }
                        PaintCells(g, m_Items[i], row, m_IsChild[i] ? Indent : 0, Font, text, format);
                        g.DrawLine(Pens.LightGray, 0, row.Bottom - 1, Width, row.Bottom - 1);
                    }
                    g.ResetClip();
                    Rectangle header = new Rectangle(0, 0, Width, ItemHeight);
                    g.FillRectangle(Brushes.LightGray, header);
                    // The header uses the configured titles in bold, with no indent.
                    PaintCells(g, m_Properties.Titles.ToArray(), header, 0, bold, text, format);
                    g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
                    // The bitmap is disposed when the using block ends, so BackgroundImage gets
                    // its own copy.
                    DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                    BackgroundImage = new Bitmap(bitmap);
                }
            }
            catch (Exception ex)
            {
                // Any paint error is passed to HandleException.Process with the control's name and
                // is not rethrown.
                HandleException.Process("UIScrollTable.cs - UIBeginPaint() - (" + Name + "): " + ex.Message);
            }
        }

        /// <summary>
        /// Cells left to right at the column widths; the last column takes the rest.
        /// </summary>
        private void PaintCells(Graphics g, string[] cells, Rectangle row, int indent, Font font, Brush brush, StringFormat format)
        {
            // Cells start 5 px in, plus the child indent.
            int x = 5 + indent;
            for (int c = 0; c < cells.Length; c++)
            {
                // A column with a configured width uses it, except the last cell, which takes the
                // rest of the width. With widths [100,150], 3 cells and Width 400, the cells get
                // 100 at x 5, 150 at x 105 and 145 at x 255.
                int width = c < m_Properties.Widths.Count && c < cells.Length - 1 ? m_Properties.Widths[c] : Width - x;
                if (c == 0)
                {
                    // The first cell is narrowed by the indent, so a child's second column starts
                    // at the same x as its parent's.
                    width -= indent;
                }
                if (!string.IsNullOrEmpty(cells[c]) && width > 0)
                {
                    g.DrawString(cells[c], font, brush, new Rectangle(x, row.Y, width, row.Height), format);
                }
                // A negative width never moves x back left.
                x += Math.Max(0, width);
            }
        }

        protected override void UIBaseDisposing()
        {
            CEventBroker.getInstance().RemovePublication(m_EventName, this, ref SelectedIndexChanged);
        }
    }
}
