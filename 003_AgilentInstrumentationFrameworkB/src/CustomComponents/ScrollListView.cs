/*
 * Extends ListView with index-based selection helpers and disposes its own component container.
 * FocusAndSelect and the SelectedIndex setter both focus and select the item at the given
 * position, and the SelectedIndex getter reports the first selected position.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;


namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    public class ScrollListView : ListView
    {
        private System.ComponentModel.IContainer components = null;

        public ScrollListView()
        {
            InitializeComponent();
        }

        public void FocusAndSelect(int index)
        {
            // An index at or past the item count is ignored instead of raising an error.
            if (index < Items.Count)
            {
                Items[index].Focused = true;
                Items[index].Selected = true;
            }
        }

        new public void Dispose()
        {
            base.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // The container created in InitializeComponent is disposed first, then the base
            // ListView cleanup runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public int SelectedIndex
        {
            get
            {
                if (SelectedIndices.Count > 0)
                {
                    // Only the first entry of SelectedIndices is reported; -1 means no item is
                    // selected.
                    return SelectedIndices[0];
                }
                else
                {
                    return -1;
                }
            }
            set
            {
                // Negative or too-large values are ignored, and the setter does not clear any
                // existing selection itself.
                if (value >= 0 && value < Items.Count)
                {
                    Items[value].Focused = true;
                    Items[value].Selected = true;
                }
            }
        }

    }
}
