using System;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Bluejay.CustomComponents
{
    /// <summary>
    /// Month calendar holding the date the user picked (SelectedDate) and the instrument's
    /// current date (TodayDate).
    /// </summary>
    public class CalendarControl : MonthCalendar
    {
        /// <summary>
        /// The picked date; today's date until the user picks another.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return SelectionStart; }
            set { SetDate(value); }
        }
    }
}
