/*
 * Holds two combo box behavior flags that other code can read and set. Both start true, and
 * nothing in the class reacts when they change.
 */
using System;

namespace Agilent.Instrumentation.Framework.UI.UIComboBox
{
    /// <summary>
    /// Object representing the Combobox behavior properties.
    /// </summary>
    public class Cbehavior
    {
        #region "Properties"

        /// <summary>
        /// Defaults to true, so a new instance reports the combo box as enabled until a caller sets
        /// false.
        /// </summary>
        private Boolean m_Enabled = true;
        private Boolean m_Visible = true;

        public Boolean Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                // The inequality check guards no further work, so this setter acts like a plain
                // assignment.
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                }
            }
        }

        public Boolean Visible
        {
            get
            {
                return m_Visible;
            }
            set
            {
                if (m_Visible != value)
                {
                    m_Visible = value;
                }
            }
        }


        #endregion //Properties

        #region "Constructor"
        /// <summary>
        /// Create new instance of Cbehavior.
        /// </summary>
        public Cbehavior()
        {
        }
        #endregion //Constructor
    }
}
