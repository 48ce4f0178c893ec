/*
 * Shows list rows in a window scrolled by pixels. Each refresh paints off-screen only the rows
 * that overlap the window, then a scroll thumb and an optional border. A press records its Y and
 * the offset; a move beyond the threshold turns it into a drag that scrolls. A click that was no
 * drag selects the row under the press point. Selection goes through Select, which keeps
 * SelectedIndex and SelectedIndexList together, refreshes, and raises SelectedIndexChanged when
 * something changed. RefreshList clamps the offset and repaints unless layout is suspended;
 * AddItem, ClearList, scrolling and selection all call it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UIControlBase;
using Agilent.Instrumentation.Framework.Core.UIImaging;
using Agilent.Instrumentation.Framework.EventBroker;

namespace Agilent.Instrumentation.Framework.UI.UIScrollListBox
{
    /// <summary>
    /// A list of rows that scrolls when dragged and selects the row tapped. A change of
    /// selection raises SelectedIndexChanged, published as "Form.Name.SelectedIndexChanged"
    /// unless the list belongs to a combo box.
    /// </summary>
    public class UIScrollListBox : UIBase
    {
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// A press must move more than 8 pixels vertically before it counts as a drag; a smaller
        /// move still ends in a selecting tap.
        /// </summary>
        private const int DragThreshold = 8;
        /// <summary>
        /// Width of the scroll thumb. Rows also keep this much free at the right, so icons do not
        /// sit under the thumb.
        /// </summary>
        private const int BarWidth = 6;
        private UIScrollListBoxProperties m_Properties;
        private List<UIScrollListBoxItem> m_Items = new List<UIScrollListBoxItem>();
        /// <summary>
        /// Every selected row index. Without multi-selection it holds at most the one
        /// SelectedIndex.
        /// </summary>
        private List<int> m_SelectedIndexList = new List<int>();
        /// <summary>
        /// Bitmaps for row pictures and icons. The dictionary is passed to UILayer.GetImage on each
        /// call, and its images are disposed with the list.
        /// </summary>
        private Dictionary<string, UIImage> m_Images = new Dictionary<string, UIImage>();
        private int m_SelectedIndex = -1;
        private int m_ScrollOffset = 0;
        private bool m_EnableSelectItem = true;
        private bool m_EnableMultiSelection = false;
        private bool m_VerticalScroll = true;
        private bool m_SuspendLayout = false;
        private bool m_MouseDown = false;
        private bool m_Dragged = false;
        private int m_MouseDownY = 0;
        private int m_MouseDownOffset = 0;
        /// <summary>
        /// Stays null for a combo box's list; disposal checks it to know whether to unpublish.
        /// </summary>
        private string m_EventName = null;

        /// <summary>
        /// A combo box's own list is not published; the combo box publishes its choice itself.
        /// </summary>
        public UIScrollListBox(UIScrollListBoxProperties p, bool isComboList)
            : base(p)
        {
            m_Properties = p;
            m_EnableMultiSelection = p.MultiSelect;
            BackColor = p.BackColor;
            if (!isComboList)
            {
                Name = p.Name;
                m_EventName = p.FormName + "." + p.Name + ".SelectedIndexChanged";
                CEventBroker.getInstance().AddPublication(m_EventName, this, ref SelectedIndexChanged);
            }
        }

        #region Properties
        public List<UIScrollListBoxItem> Items
        {
            get { return m_Items; }
            // A null list is replaced by an empty one. Assigning does not repaint.
            set { m_Items = value ?? new List<UIScrollListBoxItem>(); }
        }

        public int ItemCount
        {
            get { return m_Items.Count; }
        }

        public int ItemHeight
        {
            get { return m_Properties.ItemHeight; }
        }

        public override int SelectedIndex
        {
            get { return m_SelectedIndex; }
            // An index at or past the item count becomes -1, which clears the selection. The set
            // never toggles, so it replaces any multi-selection.
            set { Select(value < m_Items.Count ? value : -1, false); }
        }

        public UIScrollListBoxItem SelectedItem
        {
            get { return m_SelectedIndex < 0 ? null : m_Items[m_SelectedIndex]; }
            set { SelectedIndex = m_Items.IndexOf(value); }
        }

        public List<int> SelectedIndexList
        {
            get { return m_SelectedIndexList; }
        }

        public bool EnableSelectItem
        {
            get { return m_EnableSelectItem; }
            set { m_EnableSelectItem = value; }
        }

        public bool EnableMultiSelection
        {
            get { return m_EnableMultiSelection; }
            set { m_EnableMultiSelection = value; }
        }

        public bool UISuspendLayout
        {
            get { return m_SuspendLayout; }
            set
            {
                m_SuspendLayout = value;
                // Turning suspension off refreshes once, catching up on changes made while
                // RefreshList returned early.
                if (!value)
                {
                    RefreshList();
                }
            }
        }

        public override string getCbMainText
        {
            get { return m_SelectedIndex < 0 ? string.Empty : m_Items[m_SelectedIndex].MainText; }
        }

        public override int getFileCount
        {
            get { return m_Items.Count; }
        }

        public override string getStrFileItems
        {
            get
            {
                List<string> texts = new List<string>();
                foreach (UIScrollListBoxItem item in m_Items)
                {
                    texts.Add(item.MainText);
                }
                return string.Join(",", texts.ToArray());
            }
        }

        private int MaxOffset
        {
            // Content height minus window height, never below 0. Ten rows of 40 in a 150-pixel
            // window give 250; three rows give 0, so a short list cannot scroll.
            get { return Math.Max(0, m_Items.Count * ItemHeight - Height); }
        }
        #endregion

        #region Public Methods
        public void AddItem(UIScrollListBoxItem item)
        {
            m_Items.Add(item);
            RefreshList();
        }

        /// <summary>
        /// Removes every row and the selection.
        /// </summary>
        public void ClearList()
        {
            m_Items.Clear();
            m_SelectedIndex = -1;
            m_SelectedIndexList.Clear();
            m_ScrollOffset = 0;
            RefreshList();
        }

        public void Reset()
        {
            ClearList();
        }

        public void ControlVerticalScroll(bool enable)
        {
            m_VerticalScroll = enable;
        }

        /// <summary>
        /// The list scrolls vertically only; a horizontal scroll has nothing to move.
        /// </summary>
        public void ControlHorizontalScroll(bool enable)
        {
        }

        public int GetItemIndexUnderDisplayY(int y)
        {
            // Adds the scroll offset to turn a window Y into a content Y, then divides by the row
            // height (at least 1). At offset 30 with rows of 40, y 50 gives row 2; a Y past the
            // last row gives -1.
            int index = (y + m_ScrollOffset) / Math.Max(1, ItemHeight);
            return index < m_Items.Count ? index : -1;
        }

        /// <summary>
        /// Scrolls just enough to show the row.
        /// </summary>
        public void EnsureSrollList(int index)
        {
            if (index < 0 || index >= m_Items.Count)
            {
                return;
            }
            int top = index * ItemHeight;
            if (top < m_ScrollOffset)
            {
                // The row is above the window, so its top becomes the window's top.
                m_ScrollOffset = top;
            }
            else if (top + ItemHeight > m_ScrollOffset + Height)
            {
                // The row is below the window, so scroll until its bottom meets the window's
                // bottom. Row 5 of height 40 in a 150-pixel window at offset 0 needs 240 - 150 =
                // 90.
                m_ScrollOffset = Math.Min(MaxOffset, top + ItemHeight - Height);
            }
            RefreshList();
        }

        public void RefreshList()
        {
            // While layout is suspended, the offset is not clamped and nothing is painted.
            if (m_SuspendLayout)
            {
                return;
            }
            m_ScrollOffset = Math.Max(0, Math.Min(m_ScrollOffset, MaxOffset));
            Repaint();
        }
        #endregion

        #region Selection and Mouse
        private void Select(int index, bool toggle)
        {
            // Only a toggling call in multi-selection flips the row: it is removed if selected,
            // added if not. Any other call replaces the list with the one index, or empties it for
            // -1.
            if (m_EnableMultiSelection && toggle && index >= 0)
            {
                if (!m_SelectedIndexList.Remove(index))
                {
                    m_SelectedIndexList.Add(index);
                }
            }
            else
            {
                m_SelectedIndexList.Clear();
                if (index >= 0)
                {
                    m_SelectedIndexList.Add(index);
                }
            }
            // With multi-selection, a toggle always counts as a change, even on the same row,
            // because the set of rows changed. Otherwise only a different index does.
            bool changed = m_SelectedIndex != index || (m_EnableMultiSelection && toggle);
            m_SelectedIndex = index;
            RefreshList();
            if (changed && SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        protected override void UIBaseMouseDown(object sender, MouseEventArgs e)
        {
            m_MouseDown = true;
            // Each press clears the drag flag, so the following click depends only on this press's
            // movement.
            m_Dragged = false;
            m_MouseDownY = e.Y;
            m_MouseDownOffset = m_ScrollOffset;
        }

        protected override void UIBaseMouseMove(object sender, MouseEventArgs e)
        {
            // With vertical scrolling off, no move is tracked. m_Dragged then stays false, and any
            // press and release selects.
            if (!m_MouseDown || !m_VerticalScroll)
            {
                return;
            }
            if (Math.Abs(e.Y - m_MouseDownY) > DragThreshold)
            {
                m_Dragged = true;
            }
            if (m_Dragged)
            {
                // Moving the pointer down 20 pixels from the press lowers the offset by 20, so the
                // content follows the pointer, clamped to 0..MaxOffset. Once past the threshold,
                // the drag continues even if the pointer returns near the start.
                m_ScrollOffset = Math.Max(0, Math.Min(MaxOffset, m_MouseDownOffset - (e.Y - m_MouseDownY)));
                RefreshList();
            }
        }

        protected override void UIBaseMouseUp(object sender, MouseEventArgs e)
        {
            m_MouseDown = false;
        }

        /// <summary>
        /// A tap that was not a drag selects the row under it.
        /// </summary>
        protected override void UIBaseClicked()
        {
            if (m_Dragged || !m_EnableSelectItem)
            {
                return;
            }
            int index = GetItemIndexUnderDisplayY(m_MouseDownY);
            if (index >= 0)
            {
                // Uses the press Y, not the release point. Toggle is passed, so with
                // multi-selection a tap adds or removes the row; otherwise it selects it alone.
                Select(index, true);
            }
        }
        #endregion

        #region Paint
        protected override void UIBeginPaint(PaintEventArgs e)
        {
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            try
            {
                using (Bitmap bitmap = new Bitmap(Width, Height))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(BackColor);
                    // The first visible row is the offset divided by the row height. The loop
                    // stops at the first row whose top is at or below the window's bottom. At
                    // offset 90 with rows of 40, row 2 is first and is drawn from y -10.
                    int first = m_ScrollOffset / Math.Max(1, ItemHeight);
                    for (int i = first; i < m_Items.Count && i * ItemHeight - m_ScrollOffset < Height; i++)
                    {
                        PaintItem(g, i, new Rectangle(0, i * ItemHeight - m_ScrollOffset, Width, ItemHeight));
                    }
                    PaintScrollBar(g);
                    if (m_Properties.DrawBorder)
                    {
                        g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
                    }
                    DrawImage(bitmap, e.Graphics, GetOnContainerPoint(this));
                    // A copy is kept as the background because the drawn bitmap is disposed when
                    // the block ends.
                    BackgroundImage = new Bitmap(bitmap);
                }
            }
            catch (Exception ex)
            {
                // Paint errors go to the exception handler with the control's name instead of
                // propagating out of the paint.
                HandleException.Process("UIScrollListBox.cs - UIBeginPaint() - (" + Name + "): " + ex.Message);
            }
        }

        /// <summary>
        /// Picture at the left, main text beside it, sub text 1 under the main text and sub text
        /// 2 at the right; the icons sit at the far right.
        /// </summary>
        private void PaintItem(Graphics g, int index, Rectangle row)
        {
            UIScrollListBoxItem item = m_Items[index];
            UIScrollListBoxProperties p = m_Properties;
            // The selection fill wins over the alternate stripe. Stripes go on odd rows only and
            // are off while AltColor is empty.
            if (m_SelectedIndexList.Contains(index))
            {
                using (SolidBrush brush = new SolidBrush(p.SelectColor))
                    g.FillRectangle(brush, row);
            }
            else if (index % 2 == 1 && !p.AltColor.IsEmpty)
            {
                using (SolidBrush brush = new SolidBrush(p.AltColor))
                    g.FillRectangle(brush, row);
            }

            int x = row.X + 5;
            // When ItemImage is null, a null path is passed. A found picture is drawn at the
            // item's stored size, centred vertically, and the text starts 5 pixels past it.
            UIImage image = UILayer.UILayer.GetImage(this, m_Images, item.ItemImage == null ? null : item.ItemImage.Path);
            if (image != null)
            {
                Size size = item.ItemImage.Size;
                g.DrawImage(image.Bitmap, new Rectangle(x, row.Y + (row.Height - size.Height) / 2, size.Width, size.Height));
                x += size.Width + 5;
            }
            int right = row.Right - BarWidth - 5;
            // Icon 2 is placed first at the right edge and icon 1 to its left. Each is a square no
            // taller than the row minus 4 or its bitmap's height, with 5 pixels between them. The
            // text rectangle ends where the icons begin.
            foreach (string icon in new string[] { item.ItemIcon2Image, item.ItemIcon1Image })
            {
                UIImage iconImage = UILayer.UILayer.GetImage(this, m_Images, icon);
                if (iconImage == null)
                {
                    continue;
                }
                int side = Math.Min(row.Height - 4, iconImage.Bitmap.Height);
                right -= side;
                g.DrawImage(iconImage.Bitmap, new Rectangle(right, row.Y + (row.Height - side) / 2, side, side));
                right -= 5;
            }

            Rectangle textRect = new Rectangle(x, row.Y, Math.Max(0, right - x), row.Height);
            Color mainColor = Enabled ? p.MainTextColor : Color.Gray;
            // With a sub text 1, the text area splits into halves: main text above, sub text
            // below. Otherwise the main text uses the full height.
            if (item.SubText1 != string.Empty)
            {
                Rectangle upper = new Rectangle(textRect.X, textRect.Y, textRect.Width, textRect.Height / 2);
                Rectangle lower = new Rectangle(textRect.X, textRect.Y + textRect.Height / 2, textRect.Width, textRect.Height / 2);
                DrawText(g, item.MainText, p.MainTextFont, mainColor, upper, p.MainTextFormat);
                DrawText(g, item.SubText1, p.SubText1Font, p.SubText1Color, lower, p.SubText1Format);
            }
            else
            {
                DrawText(g, item.MainText, p.MainTextFont, mainColor, textRect, p.MainTextFormat);
            }
            // Sub text 2 shares the full text area. With the default format from the properties,
            // it sits at the right, centred vertically.
            DrawText(g, item.SubText2, p.SubText2Font, p.SubText2Color, textRect, p.SubText2Format);

            if (p.DrawDivider)
            {
                g.DrawLine(Pens.LightGray, row.X, row.Bottom - 1, row.Right, row.Bottom - 1);
            }
        }

        private static void DrawText(Graphics g, string text, Font font, Color color, Rectangle rect, StringFormat format)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (SolidBrush brush = new SolidBrush(color))
                g.DrawString(text, font, brush, rect, format);
        }

        private void PaintScrollBar(Graphics g)
        {
            int total = m_Items.Count * ItemHeight;
            if (total <= Height)
            {
                return;
            }
            // The thumb height is the visible fraction of the window, at least 20: 400 pixels of
            // content in a 150-pixel window give 56. Its top moves from 0 to Height - 56 as the
            // offset goes from 0 to MaxOffset, e.g. 94 at offset 250.
            int barHeight = Math.Max(20, Height * Height / total);
            int barY = (Height - barHeight) * m_ScrollOffset / Math.Max(1, MaxOffset);
            g.FillRectangle(Brushes.DarkGray, Width - BarWidth - 1, barY, BarWidth, barHeight);
        }
        #endregion

        protected override void UIBaseDisposing()
        {
            // Only a list that published (not a combo box's list) unpublishes. The images are then
            // disposed and the dictionary emptied.
            if (m_EventName != null)
            {
                CEventBroker.getInstance().RemovePublication(m_EventName, this, ref SelectedIndexChanged);
            }
            foreach (UIImage image in m_Images.Values)
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
            m_Images.Clear();
        }
    }
}
