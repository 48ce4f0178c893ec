/*
 * Packages a point and a selected flag as EventArgs data for a selection-change event; the
 * constructor sets both, and both stay writable afterwards.
 */
using System;

namespace Agilent.Instrumentation.Framework.UI.UIGridView{

    public class SelectedChangedEventArgs : EventArgs {

        /// <summary>
        /// Point is a struct, so getting or setting Position copies the value.
        /// </summary>
        private System.Drawing.Point _position;
        private bool _selected;

        public System.Drawing.Point Position {
            get { return _position; }
            set { _position = value; }
        }

        public bool Selected {
            get { return _selected; }
            set { _selected = value; }
        }

        public SelectedChangedEventArgs(System.Drawing.Point position, bool selected){
            Position = position;
            Selected = selected;
        }
    }
}
