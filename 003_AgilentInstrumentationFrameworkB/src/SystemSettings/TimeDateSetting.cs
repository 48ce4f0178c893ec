/*
 * Runs a settings page that shows the device clock as separate month, day, year, 12-hour hour,
 * minute and AM/PM fields next to a time-zone list, and writes edits back only when Apply is
 * clicked. OnDataFromPreviousForm fills the fields from DateTimeHelper.LocalTime and the list from
 * TimeZoneCollection while m_init keeps the change handlers from enabling Apply. The step buttons
 * and lost-focus handlers wrap or clamp each field, fall back to the last accepted text kept in
 * MONTH, DAY, YEAR, HOUR and MINUTE on bad input, and enable Apply. Apply_OnClick builds a 24-hour
 * DateTime, sets the device clock and then the external RTC, then does the same for the time zone,
 * and rolls a step back when its RTC write fails. Cancel leaves through ExitDateTimePage, which
 * either returns to a page or raises the event published in OnLoad.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.EventBroker;
using Handlers = Agilent.Instrumentation.Framework.EventBroker.Handlers;
using Agilent.Instrumentation.Framework.EventBroker.Matchers;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Instrumentation.Framework.Core.App;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.Core.DateAndTime;
using Agilent.Instrumentation.Framework.UI.UIButton;
using Agilent.Instrumentation.Framework.UI.UIComboBox;
using Agilent.Instrumentation.Framework.UI.UILabel;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Bluejay.CustomComponents;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using System.Drawing;
using Agilent.Instrumentation.Framework.Core.UIControlBase;

namespace Agilent.Instrumentation.Framework.Bluejay.SystemSettings
{
    internal class TimeDateSetting : AppBase
    {

        #region Constants
        /// <summary>
        /// Shown in an error box when setting the clock or writing the external RTC fails during
        /// Apply.
        /// </summary>
        private const string DATE_TIME_CHANGE_FAILURE = "Failed to change date and time.";
        /// <summary>
        /// Shown in an error box when applying a new zone or writing the RTC after the zone change
        /// fails.
        /// </summary>
        private const string TIME_ZONE_CHANGE_FAILURE = "Failed to change time zone.";
        #endregion //Constants

        #region Members
        /// <summary>
        /// Registered with the event broker under the "OpenExperimentTab" topic in OnLoad and
        /// raised by ExitDateTimePage. While it is null OnLoad registers it again, and OnDispose
        /// nulls it after removing the publication.
        /// </summary>
        private event EventHandler CloseDateTimeSettingsEvent;
        /// <summary>
        /// True only while OnDataFromPreviousForm fills the controls. The zone and text-change
        /// handlers check it so that values set by code are not counted as user edits that enable
        /// Apply.
        /// </summary>
        private bool m_init = false;

        /// <summary>
        /// The device time, as "yyyy-MM-dd_HH:mm", captured by the last initTimeDate call. Apply
        /// compares the entered time against it to decide whether the clock must be set, and logs
        /// it as the previous value.
        /// </summary>
        private string m_timeBeforeApply = string.Empty;

        /// <summary>
        /// MONTH, DAY, YEAR, HOUR and MINUTE hold the last accepted text of each field.
        /// initTimeDate sets them, and each lost-focus handler restores from them on invalid input
        /// and then stores the accepted text back.
        /// </summary>
        private string MONTH = "";
        private string DAY = "";
        private string YEAR = "";
        private string HOUR = "";
        private string MINUTE = "";
        /// <summary>
        /// Created in OnDataFromPreviousForm. SetTime writes TodayDate on it and Apply_OnClick
        /// reads SelectedDate from it, so both depend on that method having run.
        /// </summary>
        private CalendarControl CalendarSystem;
        private UIComboBox m_timeZoneComboBox = null;
        /// <summary>
        /// Filled by PopulateList in InitTimeZone. SetTimeZone searches it by display name.
        /// </summary>
        private TimeZoneCollection m_timeZoneCollection = new TimeZoneCollection();
        /// <summary>
        /// Index of the zone in effect on the device. Apply treats a different combo selection as a
        /// pending zone change and uses this index to name and restore the old zone. It stays -1 if
        /// InitTimeZone fails before it is set.
        /// </summary>
        private int m_currentSelectedIndex = -1;
        #endregion //Members

        #region Life Cycle
        public override void OnRecall_FromHistory(params object[] args)
        {
            base.OnRecall_FromHistory(args);
        }

        public override void OnLoad()
        {
            // Registers the publication only when the event has no handlers, so a repeated OnLoad
            // does not register it twice.
            if (CloseDateTimeSettingsEvent == null)
            {
                CEventBroker broker = CEventBroker.getInstance();
                broker.AddPublication(
                    "OpenExperimentTab",
                    this,
                    ref CloseDateTimeSettingsEvent,
                    HandlerRestriction.All,
                    new IPublicationMatcher[0]);
            }
            base.OnLoad();
        }

        public override void OnDataFromPreviousForm(params object[] objParams)
        {
            // Set before the controls are filled so the UITextChanged and SelectedIndexChanged
            // handlers fired by those writes leave Apply disabled; cleared at the end of this
            // method.
            m_init = true;
            initTimeDate();
            InitTimeZone();
            StaticControl.Instance.CloseProgressDialog();
            // Runs after the fields are filled, so the page opens with no pending change.
            DisablebtnApply();

            // CalendarSystem exists only after this point. SetTime and Apply_OnClick dereference
            // it.
            CalendarSystem = new Agilent.Instrumentation.Framework.Bluejay.CustomComponents.CalendarControl();
            this.CalendarSystem.Location = new System.Drawing.Point(3, 4);
            this.CalendarSystem.Name = "CalendarSystem";
            this.CalendarSystem.Size = new System.Drawing.Size(358, 230);
            this.CalendarSystem.TabIndex = 12;
            base.OnDataFromPreviousForm(objParams);

            m_init = false;
        }

        public override void OnDispose()
        {
            try{
                // Drops the reference to the calendar.
                if (this.CalendarSystem != null)
                {
                    this.CalendarSystem = null;
                }
                // Undoes the registration made in OnLoad, then nulls the field so a later OnLoad
                // registers it again.
                if (CloseDateTimeSettingsEvent != null)
                {
                    CEventBroker broker = CEventBroker.getInstance();
                    broker.RemovePublication(
                        "OpenExperimentTab",
                        this,
                        ref CloseDateTimeSettingsEvent);
                    CloseDateTimeSettingsEvent = null;
                }
                base.OnDispose();
            }
            catch (Exception ex)
            {
                // Any exception during teardown, including one from base.OnDispose, is passed to
                // HandleException instead of propagating.
                HandleException.Process("TimeDateSetting.OnDispose", ex);
            }
        }
        #endregion //Life Cycle

        #region Private Helper Methods


        /// <summary>
        /// Fills the zone combo with one row per collection entry. The row text is DisplayName and
        /// the tag is "StandardName,DaylightName". It then selects the row matching the device's
        /// current zone and records its index in m_currentSelectedIndex.
        /// </summary>
        private void InitTimeZone()
        {
            string tag = string.Empty;
            int i;
            UIScrollListBoxItem item;
            TimeZoneInformation timeZoneInfo = new TimeZoneInformation();
            // Reads the zone list before the loop uses Count and the indexer.
            this.m_timeZoneCollection.PopulateList();
            this.m_timeZoneComboBox = (UIComboBox)base.colControls["dropDownListTimeZone"];
            // Layout stays suspended until the end of the method, including after a caught
            // exception, so the rows and selection are drawn once.
            this.m_timeZoneComboBox.UISuspendLayout = true;
            this.m_timeZoneComboBox.Items.Clear();
            for (i = 0; i < this.m_timeZoneCollection.Count; i++)
            {
                // timeZoneInfo is reused. After the loop it holds the last row's entry until
                // GetTimeZoneInformation overwrites it with the device zone.
                timeZoneInfo = this.m_timeZoneCollection[i];
                tag = string.Format("{0},{1}", timeZoneInfo.StandardName, timeZoneInfo.DaylightName);
                this.m_timeZoneComboBox.Items.Add(GetLBItem(timeZoneInfo.DisplayName, tag));
            }
            try
            {
                // Reads the device's current zone into timeZoneInfo through the ref parameter.
                DateTimeHelper.GetTimeZoneInformation(ref timeZoneInfo);
                item = m_timeZoneComboBox.Items.Find(
                    delegate(UIScrollListBoxItem p)
                    {
                        // Contains on the combined tag matches when either name of the device zone
                        // appears in a row's tag, so the first such row wins. For example, a zone
                        // whose standard name appears in two rows selects the earlier row.
                        return p.Tag.ToString().Contains(timeZoneInfo.StandardName) ||
                               p.Tag.ToString().Contains(timeZoneInfo.DaylightName);
                    });
                if (item != null)
                    this.m_timeZoneComboBox.SelectedItem = item;
                else 
                    this.m_timeZoneComboBox.SelectedIndex = 0;
                // Stored so Apply_OnClick only applies a zone the user changed after the page was
                // loaded.
                this.m_currentSelectedIndex = this.m_timeZoneComboBox.SelectedIndex;
            }
            catch (Exception ex)
            {
                HandleException.Process("TimeDateSetting:InitTimeZone", ex);
            }
            this.m_timeZoneComboBox.UISuspendLayout = false;
        }


        /// <summary>
        /// Builds a list row whose visible text is maintext. The tag carries the zone names that
        /// InitTimeZone matches against.
        /// </summary>
        private UIScrollListBoxItem GetLBItem(string maintext, string tag)
        {
            UIScrollListBoxItem item = new UIScrollListBoxItem();
            item.Texts.Add(new LBText() { ActualText = maintext });
            item.Tag = tag;
            return item;
        }


        /// <summary>
        /// Read current time and date from the system
        /// </summary>
        private void initTimeDate()
        {
            // Drops cached culture data so the values read next reflect the current zone and
            // culture settings.
            CultureInfo.CurrentCulture.ClearCachedData();
            string AMPM = "";
            string Hour = "";
            // The device clock, which Apply sets through DateTimeHelper.LocalTime.
            DateTime now = DateTimeHelper.LocalTime;

            // Converts the 24-hour clock to the 12-hour display: 0 becomes 12 AM, 12 becomes 12
            // PM, 15 becomes 3 PM and 9 stays 9 AM.
            if (now.Hour == 0)
            {
                Hour = "12";
                AMPM = "AM";
                base.colControls["AMPM"].MainText = AMPM;
            }
            else if (now.Hour == 12)
            {
                Hour = "12";
                AMPM = "PM";
                base.colControls["AMPM"].MainText = AMPM;
            }
            else if ((now.Hour) > 12)
            {
                Hour = (now.Hour - 12).ToString();
                AMPM = "PM";
                base.colControls["AMPM"].MainText = AMPM;
            }
            else
            {
                Hour = now.Hour.ToString();
                AMPM = "AM";
                base.colControls["AMPM"].MainText = AMPM;
            }
            // Each field is written as text; those writes fire the UITextChanged handler, which
            // only enables Apply when m_init is false.
            base.colControls["Hour"].MainText = ConvTwoDigit(Hour);
            base.colControls["Minute"].MainText = ConvTwoDigit(now.Minute.ToString());
            base.colControls["Year"].MainText = now.Year.ToString();
            base.colControls["Month"].MainText = ConvTwoDigit(now.Month.ToString());
            base.colControls["Day"].MainText = ConvTwoDigit(now.Day.ToString());
            //for discard changes
            HOUR = base.colControls["Hour"].MainText;
            MINUTE = base.colControls["Minute"].MainText;
            YEAR = base.colControls["Year"].MainText;
            MONTH = base.colControls["Month"].MainText;
            DAY = base.colControls["Day"].MainText;

            // The seconds are left out because Apply always builds a time with second 0 and
            // compares at minute precision.
            m_timeBeforeApply = now.ToString("yyyy-MM-dd_HH:mm");
        }

        /// <summary>
        /// use SystemTimeHelper to set the date time
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private bool SetTime(DateTime date)
        {
            try
            {
                // Setting LocalTime changes the device clock. If it throws, the calendar and
                // SystemDateTime are left untouched and false is returned.
                DateTimeHelper.LocalTime = date;
                CalendarSystem.TodayDate = date;
                // Resets SystemDateTime after the clock change.
                SystemDateTime.Reset();
                return true;

            }
            catch (Exception ex)
            {
                HandleException.Process("TimeDateSetting:SetTime", ex);
                // Every failure is logged and reported as false. Apply_OnClick then shows the
                // error box and stops.
                return false;
            }
        }

        /// <summary>
        /// useTimeZone helper to set time zone
        /// </summary>
        /// <param name="selectedTimeZone"></param>
        /// <returns></returns>
        private bool SetTimeZone(string selectedTimeZone)
        {
            try
            {
                TimeZoneInformation timeZoneInfo = new TimeZoneInformation();
                foreach (TimeZoneInformation item in this.m_timeZoneCollection)
                {
                    // Case-insensitive match on the display name from the combo row. If nothing
                    // matches, the default-constructed TimeZoneInformation from above is what gets
                    // passed on.
                    if (string.Compare(selectedTimeZone, item.DisplayName, true) == 0)
                    {
                        timeZoneInfo = item;
                        break;
                    }
                }
                DateTimeHelper.SetTimeZoneInformation(timeZoneInfo);
                // Clears cached culture data so later local-time reads use the new zone.
                CultureInfo.CurrentCulture.ClearCachedData();
                SystemDateTime.Reset();
                return true;
            }
            catch (Exception ex)
            {
                HandleException.Process("TimeDateSetting:SetTimeZone", ex);
                // Returns false on any exception so Apply_OnClick can report the failure or, on
                // rollback, continue to its error box.
                return false;
            }
        }

        /// <summary>
        /// Increment/Decrement value by 1 for minute and second                
        /// </summary>
        /// <param name="txtValue"></param>
        /// <returns></returns>
        private string ValueAdd(string txtValue)
        {
            string newAddValue;
            int intValue = int.Parse(txtValue);
            intValue++;
            if (intValue > 59)
            {
                intValue = 0;
            }
            newAddValue = ConvTwoDigit(intValue.ToString());
            return newAddValue;
        }

        /// <summary>
        /// Steps a 0–59 value down with wraparound: "00" becomes "59" and "10" becomes "09".
        /// </summary>
        private string ValueMinus(string txtValue)
        {
            string newMinusValue;
            int intValue = int.Parse(txtValue);
            intValue--;
            if (intValue < 0)
            {
                intValue = 59;
            }
            newMinusValue = ConvTwoDigit(intValue.ToString());
            return newMinusValue;
        }

        /// <summary>
        /// Left-pads a one-character string with "0": "7" becomes "07". An empty string and strings
        /// of two or more characters are returned unchanged.
        /// </summary>
        private string ConvTwoDigit(string value)
        {
            string Result = value;
            if (Result.Length == 1) { Result = "0" + Result; }
            return Result;
        }

        /// <summary>
        /// Enable Apply button
        /// </summary>
        private void EnablebtnApply()
        {
            // The Apply button's enabled state doubles as the "unsaved changes" flag that
            // Cancel_OnClick tests.
            base.colControls["Apply"].UIEnabled = true;
        }

        /// <summary>
        /// Disable Apply Button 
        /// </summary>
        private void DisablebtnApply()
        {
            base.colControls["Apply"].UIEnabled = false;
        }

        /// <summary>
        /// Picks where to go when leaving the page. With no history it loads Main. If the previous
        /// page was not a tab page it goes back to it. If it was a tab page, it raises
        /// CloseDateTimeSettingsEvent when the experiment tab is inactive and loads Main otherwise.
        /// </summary>
        private void ExitDateTimePage()
        {
            try
            {
                if (this.HistoryCount > 0)
                {
                    // check if PreviousPage is tab page
                    if (StaticControl.Instance.CheckIfTabPagePreviously(this.PreviousPageName))
                    {
                        if (StaticControl.Instance.ExperimentTabState == TabState.Inactive)
                        {
                            // Raised through the broker publication registered in OnLoad under the
                            // "OpenExperimentTab" topic.
                            this.CloseDateTimeSettingsEvent(this, null);
                        }
                        else
                        {
                            this.LoadForm("Main", false);
                        }
                    }
                    else
                    {
                        this.RequestPreviousPage();
                    }
                }
                else
                {
                    this.LoadForm("Main", false);
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("TimeDateSetting.ExitDateTimePage", ex);
            }
        }

        #endregion //Private Helper Methods

        #region WinForm Event Handlers

        [EventSubscription("TimeDateSetting.dropDownListTimeZone.SelectedIndexChanged", typeof(Handlers.UserInterface))]
        public void dropDownListTimeZone_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Zone selections made by InitTimeZone during loading are ignored; only later user
            // changes enable Apply.
            if(!m_init)            
              EnablebtnApply();            
        }

        [EventSubscription("TimeDateSetting.Cancel.Click", typeof(Handlers.UserInterface))]
        public void Cancel_OnClick(object sender, EventArgs e)
        {
            try
            {
                // An enabled Apply button means there are edits that have not been applied, so the
                // user is asked before leaving.
                if (base.colControls["Apply"].UIEnabled)
                {
                    // A confirmation counts only when the dialog returns Yes. Either way
                    // ComponentLock is released so the UI stays usable.
                    if (this.ShowMessageBox("Changes to Date/Time Settings have not been applied. Are you sure you want to leave this screen?", MessageBoxCaption.Warning, MessageBoxIcon.Warning, ButtonType.YesNo, true, true) == DialogResult.Yes)
                    {
                        ComponentLock = false;
                        ExitDateTimePage();
                    }
                    else
                    {
                        ComponentLock = false;
                    }
                }
                else
                {
                    // Nothing is pending, so the page is left without a prompt.
                    ExitDateTimePage();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("TimeDateSetting.Cancel_OnClick", ex);
                // Any exception while prompting or navigating is logged, reported in an error box,
                // and the lock is released.
                this.ShowMessageBox("Unable to update the date/time due to instrument error. Please try again at a later time.", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK, true, true);
                ComponentLock = false;
            }
        }

        [EventSubscription("TimeDateSetting.Apply.Click", typeof(Handlers.UserInterface))]
        public void Apply_OnClick(object sender, EventArgs e)
        {
            try
            {
                string sTimeBeforeApply = string.Empty;
                string sTimeApply = string.Empty;
                DateTime newSystemDate;

                // Everything below runs only when the calendar's selected year is 2006 or later.
                // Otherwise the click changes nothing and Apply stays enabled.
                if (CalendarSystem.SelectedDate.Year >= 2006)
                {
                    // Seconds are always applied as 0.
                    int second = 0;
                    int minute = int.Parse(base.colControls["Minute"].MainText);
                    int hour;
                    // Converts the 12-hour fields to 24-hour. AM keeps the hour and PM adds 12.
                    // Then 24 (12 PM) becomes noon 12 and 12 (12 AM) becomes midnight 0. For
                    // example, 03 PM gives 15 and 12 AM gives 0.
                    if (base.colControls["AMPM"].MainText == "AM")
                    {
                        hour = int.Parse(base.colControls["Hour"].MainText);
                    }
                    else
                    {
                        hour = int.Parse(base.colControls["Hour"].MainText) + 12;
                    }

                    if (hour == 24)
                    {
                        hour = 12;
                    }
                    else if (hour == 12)
                    {
                        hour = 0;
                    }
                    // int.Parse throws on non-numeric text, which goes to the outer catch and its
                    // generic error box.
                    int year = int.Parse(base.colControls["Year"].MainText);
                    int month = int.Parse(base.colControls["Month"].MainText);
                    int day = int.Parse(base.colControls["Day"].MainText);

                    //format the time
                    DateTime timeConvert = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, second);
                    //format the time in yyyy-MM-dd_HH:mm
                    newSystemDate = new DateTime(year, month, day, timeConvert.Hour, timeConvert.Minute, timeConvert.Second);
                    sTimeApply = newSystemDate.ToString("yyyy-MM-dd_HH:mm");
                    DateTime currentTime;

                    // The clock is only set when the entered minute differs from the one read at
                    // load or last apply. A zone-only change skips this block.
                    if (string.Compare(m_timeBeforeApply, sTimeApply) != 0)
                    {
                        //Store for rollback purpose
                        currentTime = DateTimeHelper.LocalTime;

                        if (SetTime(newSystemDate))
                        {
                            // The device clock is already changed here. The RTC is written second,
                            // so an RTC failure has to be undone below.
                            if (CoreIntergration.Instance.SetExternalRTC(newSystemDate))
                            {
                                string strText = string.Format("Previous dateTime: {0}, New dateTime: {1}",
                                                               m_timeBeforeApply, sTimeApply);
                                // The log entry records both the old and new "yyyy-MM-dd_HH:mm"
                                // strings.
                                EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "4003",
                                                              "Date Time Settings Changed", strText);

                                initTimeDate();
                            }
                            else
                            {
                                // Rolls the device clock back to the time captured before the
                                // change; the return value is not checked.
                                SetTime(currentTime);

                                this.ShowMessageBox(DATE_TIME_CHANGE_FAILURE, MessageBoxCaption.Error, MessageBoxIcon.Error,
                                                    ButtonType.OK, true, true);

                                ComponentLock = false;
                                // Returns before the zone step, so a failed time change also
                                // leaves any zone change unapplied and Apply enabled.
                                return;
                            }
                        }
                        else
                        {
                            this.ShowMessageBox(DATE_TIME_CHANGE_FAILURE, MessageBoxCaption.Error, MessageBoxIcon.Error,
                                                ButtonType.OK, true, true);

                            ComponentLock = false;
                            return;
                        }
                    }

                    // A zone change is applied after any time change, so a click that changes both
                    // does the time first.
                    if (m_currentSelectedIndex != m_timeZoneComboBox.SelectedIndex)
                    {
                        string strText;
                        //Apply Time Zone selection to Instrument time.                        
                        if (SetTimeZone(m_timeZoneComboBox.SelectedItem.MainText))
                        {
                            // After the zone change, the RTC is written with the new local time
                            // of the device clock, not the time the user entered.
                            if (CoreIntergration.Instance.SetExternalRTC(DateTimeHelper.LocalTime))
                            {
                                // m_currentSelectedIndex still points to the zone in effect before
                                // this change, so its row text names the previous zone.
                                strText = string.Format("Previous timezone: {0}, New timezone: {1}",
                                    m_timeZoneComboBox.Items[m_currentSelectedIndex].MainText, m_timeZoneComboBox.SelectedItem.MainText);
                                EventLogger.Instance.AddEvent(CoreIntergration.Instance.User, "4003", "Date Time Settings Changed", strText);

                                // The new selection becomes the baseline for later zone-change
                                // checks.
                                m_currentSelectedIndex = this.m_timeZoneComboBox.SelectedIndex;
                                // Refreshes the fields because changing the zone changes the
                                // device's local time.
                                initTimeDate();
                            }
                            else
                            {
                                // Restores the previous zone by its row text. The combo keeps the
                                // new selection, so a later Apply tries the change again.
                                SetTimeZone(m_timeZoneComboBox.Items[m_currentSelectedIndex].MainText);

                                this.ShowMessageBox(TIME_ZONE_CHANGE_FAILURE, MessageBoxCaption.Error, MessageBoxIcon.Error,
                                                    ButtonType.OK, true, true);

                                ComponentLock = false;
                                return;
                            }
                        }
                        else
                        {
                            this.ShowMessageBox(TIME_ZONE_CHANGE_FAILURE, MessageBoxCaption.Error, MessageBoxIcon.Error,
                                                ButtonType.OK, true, true);

                            ComponentLock = false;
                            return;
                        }
                    }
                    // Runs last, after any initTimeDate call above, so the page ends with Apply
                    // disabled once every step has succeeded.
                    DisablebtnApply();
                }
            }
            catch (Exception ex)
            {
                HandleException.Process("TimeDateSetting.Apply_OnClick", ex);
                // Reached by parse or DateTime range errors in the fields, or by any other
                // exception in the steps above.
                this.ShowMessageBox("Error changing date time setting", MessageBoxCaption.Error, MessageBoxIcon.Error, ButtonType.OK, true, true);
                ComponentLock = false;
            }
        }

        [EventSubscription("TimeDateSetting.AMPM.Click", typeof(Handlers.UserInterface))]
        public void AMPM_OnClick(object sender, EventArgs e)
        {
            // The AM/PM toggle counts as an edit because it changes the hour that Apply computes.
            EnablebtnApply();
            if (base.colControls["AMPM"].MainText == "AM")
                base.colControls["AMPM"].MainText = "PM";
            else
                base.colControls["AMPM"].MainText = "AM";
        }

        /// <summary>
        /// Month steps wrap 12 to 1 and 1 to 12. The day is then clamped to the new month's length:
        /// 31 in March, stepped to April, becomes 30.
        /// </summary>
        [EventSubscription("TimeDateSetting.MonthIncrement.Click", typeof(Handlers.UserInterface))]
        public void MonthIncrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int month = int.Parse(base.colControls["Month"].MainText);
            month++;
            if (month > 12)
                month = 1;

            int day = int.Parse(base.colControls["Day"].MainText);
            int year = int.Parse(base.colControls["Year"].MainText);
            switch (month)
            {
                case 4: case 6: case 9: case 11: if (day > 30) { day = 30; }; break;      
            }
            // Within the 2010–2099 range the year fields enforce, divisibility by 4 identifies
            // leap years, so February allows 29 days there and 28 otherwise.
            if (month == 2 && year % 4 == 0 && day > 29) { day = 29; }
            if (month == 2 && year % 4 != 0 && day > 28) { day = 28; }

            string m1 = month.ToString();
            string d1 = day.ToString();
            if (m1.Length == 1)
                m1 = "0" + m1;
            if (d1.Length == 1)
                d1 = "0" + d1;
            base.colControls["Month"].MainText = m1;
            base.colControls["Day"].MainText = d1;
        }

        /// <summary>
        /// Mirrors MonthIncrement_OnClick downward: January wraps to 12 (December), and 31 in
        /// March, stepped to February in a non-leap year, becomes 28.
        /// </summary>
        [EventSubscription("TimeDateSetting.MonthDecrement.Click", typeof(Handlers.UserInterface))]
        public void MonthDecrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int month = int.Parse(base.colControls["Month"].MainText);
            month--;
            if (month < 1)
                month = 12;

            int day = int.Parse(base.colControls["Day"].MainText);
            int year = int.Parse(base.colControls["Year"].MainText);
            switch (month)
            {
                case 4: case 6: case 9: case 11: if (day > 30) { day = 30; }; break;              
            }
            if (month == 2 && year % 4 == 0 && day > 29) { day = 29; }
            if (month == 2 && year % 4 != 0 && day > 28) { day = 28; }

            string m1 = month.ToString();
            string d1 = day.ToString();
            if (m1.Length == 1)
                m1 = "0" + m1;
            if (d1.Length == 1)
                d1 = "0" + d1;
            base.colControls["Month"].MainText = m1;
            base.colControls["Day"].MainText = d1;

        }

        /// <summary>
        /// Steps the day and wraps past the month's last day to 1: 30 in April becomes 01 and 28 in
        /// a non-leap February becomes 01.
        /// </summary>
        [EventSubscription("TimeDateSetting.DayIncrement.Click", typeof(Handlers.UserInterface))]
        public void DayIncrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int day = int.Parse(base.colControls["Day"].MainText);
            day++;
            int month = int.Parse(base.colControls["Month"].MainText);
            int year = int.Parse(base.colControls["Year"].MainText);

            switch (month)
            {
                case 1: case 3: case 5: case 7: case 8: case 10: case 12: if (day > 31) { day = 1; }; break;
                case 4: case 6: case 9: case 11: if (day > 30) { day = 1; }; break;
            }
            if (month == 2 && year % 4 == 0 && day > 29) { day = 1; }
            if (month == 2 && year % 4 != 0 && day > 28) { day = 1; }

            string d1 = day.ToString();
            if (d1.Length == 1)
                d1 = "0" + d1;
            base.colControls["Day"].MainText = d1;
        }

        /// <summary>
        /// Steps the day down and wraps below 1 to the month's last day: 01 in April becomes 30 and
        /// 01 in a leap-year February becomes 29.
        /// </summary>
        [EventSubscription("TimeDateSetting.DayDecrement.Click", typeof(Handlers.UserInterface))]
        public void DayDecrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int day = int.Parse(base.colControls["Day"].MainText);
            day--;
            int month = int.Parse(base.colControls["Month"].MainText);
            int year = int.Parse(base.colControls["Year"].MainText);

            switch (month)
            {
                case 1: case 3: case 5: case 7: case 8: case 10: case 12: if (day < 1) { day = 31; }; break;
                case 4: case 6: case 9: case 11: if (day < 1) { day = 30; }; break;
            }
            if (month == 2 && year % 4 == 0 && day < 1) { day = 29; }
            if (month == 2 && year % 4 != 0 && day < 1) { day = 28; }

            string d1 = day.ToString();
            if (d1.Length == 1)
                d1 = "0" + d1;
            base.colControls["Day"].MainText = d1;
        }

        /// <summary>
        /// Years cycle through 2010–2099: 2099 steps to 2010. A February 29 is clamped to 28 when
        /// the new year is not divisible by 4, for example when stepping from 2012 to 2013.
        /// </summary>
        [EventSubscription("TimeDateSetting.YearIncrement.Click", typeof(Handlers.UserInterface))]
        public void YearIncrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int year = int.Parse(base.colControls["Year"].MainText);
            year++;
            if (year > 2099)
                year = 2010;

            int day = int.Parse(base.colControls["Day"].MainText);
            int month = int.Parse(base.colControls["Month"].MainText);
            // Only February needs checking here, because a year change does not change the length
            // of any other month.
            if (month == 2 && year % 4 != 0 && day > 28) { day = 28; }

            string y = year.ToString();

            string d1 = day.ToString();
            if (d1.Length == 1)
                d1 = "0" + d1;

            base.colControls["Year"].MainText = y;
            base.colControls["Day"].MainText = d1;
        }

        /// <summary>
        /// Mirrors YearIncrement_OnClick downward: 2010 steps to 2099, with the same February 29
        /// clamp.
        /// </summary>
        [EventSubscription("TimeDateSetting.YearDecrement.Click", typeof(Handlers.UserInterface))]
        public void YearDecrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int year = int.Parse(base.colControls["Year"].MainText);
            year--;
            if (year < 2010)
                year = 2099;

            int day = int.Parse(base.colControls["Day"].MainText);
            int month = int.Parse(base.colControls["Month"].MainText);
            if (month == 2 && year % 4 != 0 && day > 28) { day = 28; }

            string y = year.ToString();

            string d1 = day.ToString();
            if (d1.Length == 1)
                d1 = "0" + d1;

            base.colControls["Year"].MainText = y;
            base.colControls["Day"].MainText = d1;
        }

        /// <summary>
        /// Cycles 1–12: 12 steps to 01. The AM/PM field is not changed when the hour wraps.
        /// </summary>
        [EventSubscription("TimeDateSetting.HourIncrement.Click", typeof(Handlers.UserInterface))]
        public void HourIncrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int result = int.Parse(base.colControls["Hour"].MainText);
            result++;
            if (result > 12)
                result = 1;

            string h = result.ToString();
            if (h.Length == 1)
                h = "0" + h;
            base.colControls["Hour"].MainText = h;
        }

        /// <summary>
        /// Cycles 12–1: 01 steps to 12, with AM/PM left as it is.
        /// </summary>
        [EventSubscription("TimeDateSetting.HourDecrement.Click", typeof(Handlers.UserInterface))]
        public void HourDecrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            int result = int.Parse(base.colControls["Hour"].MainText);
            result--;
            if (result < 1)
                result = 12;

            string h = result.ToString();
            if (h.Length == 1)
                h = "0" + h;
            base.colControls["Hour"].MainText = h;
        }

        /// <summary>
        /// Minute steps use ValueAdd and ValueMinus, which wrap within 0–59.
        /// </summary>
        [EventSubscription("TimeDateSetting.MinuteIncrement.Click", typeof(Handlers.UserInterface))]
        public void MinuteIncrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            base.colControls["Minute"].MainText = ValueAdd(base.colControls["Minute"].MainText);
        }

        [EventSubscription("TimeDateSetting.MinuteDecrement.Click", typeof(Handlers.UserInterface))]
        public void MinuteDecrement_OnClick(object sender, EventArgs e)
        {
            EnablebtnApply();
            base.colControls["Minute"].MainText = ValueMinus(base.colControls["Minute"].MainText);
        }

        /// <summary>
        /// Checks the typed hour when its field loses focus. Empty text is rebuilt from HOUR. Text
        /// outside 1–12 or non-numeric text falls back to HOUR. The accepted text then becomes the
        /// new HOUR.
        /// </summary>
        [EventSubscription("TimeDateSetting.Hour.UITextLostFocus", typeof(Handlers.UserInterface))]
        public void HourUITextLostFocus(object sender, EventArgs e)
        {
            string NewStringValue = base.colControls["Hour"].MainText;
            if (string.IsNullOrEmpty(NewStringValue))
            {
                string aAMPM = "";
                // HOUR goes through the same 24-to-12 conversion as initTimeDate, and AM/PM is set
                // to match: "12" gives 12 PM and "09" gives 09 AM.
                if (int.Parse(HOUR) == 0)
                {
                    NewStringValue = "12";
                    aAMPM = "AM";
                    base.colControls["AMPM"].MainText = aAMPM;
                }
                else if (int.Parse(HOUR) == 12)
                {
                    NewStringValue = "12";
                    aAMPM = "PM";
                    base.colControls["AMPM"].MainText = aAMPM;
                }
                else if ((int.Parse(HOUR)) > 12)
                {
                    NewStringValue = (int.Parse(HOUR) - 12).ToString();
                    aAMPM = "PM";
                    base.colControls["AMPM"].MainText = aAMPM;
                }
                else
                {
                    NewStringValue = int.Parse(HOUR).ToString();
                    aAMPM = "AM";
                    base.colControls["AMPM"].MainText = aAMPM;
                }
                base.colControls["Hour"].MainText = ConvTwoDigit(NewStringValue);
            }
            else
            {
                try
                {
                    int ans = int.Parse(NewStringValue);
                    // For example, "13" or "0" reverts to the previous HOUR, while "7" is kept and
                    // padded to "07".
                    if (ans > 12)
                        NewStringValue = HOUR;
                    else if (ans < 1)
                        NewStringValue = HOUR;

                    base.colControls["Hour"].MainText = ConvTwoDigit(NewStringValue);
                }
                catch
                {
                    NewStringValue = HOUR;//note that hour is a read/write variable
                    base.colControls["Hour"].MainText = ConvTwoDigit(NewStringValue);
                }
            }
            HOUR = base.colControls["Hour"].MainText;
        }

        /// <summary>
        /// Same pattern for minutes. Empty text restores MINUTE, values outside 0–59 and
        /// non-numeric text revert to MINUTE, and the result is stored back into MINUTE.
        /// </summary>
        [EventSubscription("TimeDateSetting.Minute.UITextLostFocus", typeof(Handlers.UserInterface))]
        public void MinuteUITextLostFocus(object sender, EventArgs e)
        {
            string NewStringValue = base.colControls["Minute"].MainText;
            if (string.IsNullOrEmpty(NewStringValue))
            {
                base.colControls["Minute"].MainText = ConvTwoDigit(MINUTE);
            }
            else
            {
                try
                {
                    int ans = int.Parse(NewStringValue);
                    if (ans > 59)
                        NewStringValue = MINUTE;
                    else if (ans < 0)
                        NewStringValue = MINUTE;

                    base.colControls["Minute"].MainText = ConvTwoDigit(NewStringValue);
                }
                catch
                {
                    NewStringValue = MINUTE;
                    base.colControls["Minute"].MainText = ConvTwoDigit(NewStringValue);
                }
            }
            MINUTE = base.colControls["Minute"].MainText;
        }

        [EventSubscription("TimeDateSetting.Year.UITextLostFocus", typeof(Handlers.UserInterface))]
        public void YearUITextLostFocus(object sender, EventArgs e)
        {
            // A year must be exactly four characters; anything else, including empty text,
            // restores YEAR.
            if (string.IsNullOrEmpty(base.colControls["Year"].MainText) || base.colControls["Year"].MainText.Length != 4)
            {
                base.colControls["Year"].MainText = YEAR;
            }
            else
            {
                try
                {
                    string NewStringValue = base.colControls["Year"].MainText;
                    int year = int.Parse(base.colControls["Year"].MainText);

                    // The February clamp uses the typed year before the range check below, so the
                    // day can change to 28 even when the typed year is then rejected.
                    int day = int.Parse(base.colControls["Day"].MainText);
                    int month = int.Parse(base.colControls["Month"].MainText);
                    if (month == 2 && year % 4 != 0 && day > 28) { day = 28; }

                    string d1 = day.ToString();
                    if (d1.Length == 1)
                        d1 = "0" + d1;
                    base.colControls["Day"].MainText = d1;

                    // Years outside 2010–2099, for example "2150", revert to YEAR, matching the
                    // range of the step buttons.
                    if (year > 2099)
                        NewStringValue = YEAR;
                    else if (year < 2010)
                        NewStringValue = YEAR;

                    base.colControls["Year"].MainText = NewStringValue;
                }
                catch
                {
                    base.colControls["Year"].MainText = YEAR;
                }
            }
            YEAR = base.colControls["Year"].MainText;
            // DAY is refreshed too, because the February clamp above can change the day.
            DAY = base.colControls["Day"].MainText;
        }

        /// <summary>
        /// Checks the typed month. The day is first clamped to that month's length, then a month
        /// outside 1–12 reverts to MONTH. On non-numeric text only Month is restored.
        /// </summary>
        [EventSubscription("TimeDateSetting.Month.UITextLostFocus", typeof(Handlers.UserInterface))]
        public void MonthUITextLostFocus(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(base.colControls["Month"].MainText))
            {
                base.colControls["Month"].MainText = ConvTwoDigit(MONTH);
            }
            else
            {
                try
                {
                    int month = int.Parse(base.colControls["Month"].MainText);

                    int day = int.Parse(base.colControls["Day"].MainText);
                    int year = int.Parse(base.colControls["Year"].MainText);
                    switch (month)
                    {
                        case 4: case 6: case 9: case 11: if (day > 30) { day = 30; }; break;     
                    }
                    if (month == 2 && year % 4 == 0 && day > 29) { day = 29; }
                    if (month == 2 && year % 4 != 0 && day > 28) { day = 28; }

                    // For example, typing "13" restores the previous MONTH, but the day has
                    // already passed through the length checks above with month 13, which match
                    // none of the cases.
                    if (month > 12)
                        month = int.Parse(MONTH);
                    else if (month < 1)
                        month = int.Parse(MONTH);

                    string m1 = month.ToString();
                    string d1 = day.ToString();
                    if (m1.Length == 1)
                        m1 = "0" + m1;
                    if (d1.Length == 1)
                        d1 = "0" + d1;


                    base.colControls["Month"].MainText = m1;
                    base.colControls["Day"].MainText = d1;
                }
                catch
                {
                    base.colControls["Month"].MainText = MONTH;
                }
            }
            MONTH = base.colControls["Month"].MainText;
            DAY = base.colControls["Day"].MainText;
        }

        /// <summary>
        /// Checks the typed day against the current month and year. A day past the month's end or
        /// below 1 reverts to DAY rather than being clamped, so 31 typed in April restores the
        /// previous day.
        /// </summary>
        [EventSubscription("TimeDateSetting.Day.UITextLostFocus", typeof(Handlers.UserInterface))]
        public void DayUITextLostFocus(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(base.colControls["Day"].MainText))
            {
                base.colControls["Day"].MainText = ConvTwoDigit(DAY);
            }
            else
            {
                try
                {
                    int day = int.Parse(base.colControls["Day"].MainText);

                    int month = int.Parse(base.colControls["Month"].MainText);
                    int year = int.Parse(base.colControls["Year"].MainText);

                    switch (month)
                    {
                        case 1: case 3: case 5: case 7: case 8: case 10: case 12: if (day > 31) { day = int.Parse(DAY); }; break;
                        case 4: case 6: case 9: case 11: if (day > 30) { day = int.Parse(DAY); }; break;
                    }
                    if (month == 2 && year % 4 == 0 && day > 29) { day = int.Parse(DAY); }
                    if (month == 2 && year % 4 != 0 && day > 28) { day = int.Parse(DAY); }

                    // Catches 0 and negative input, which the month-length checks above do not
                    // cover.
                    if (day < 1)
                        day = int.Parse(DAY);
                    string d1 = day.ToString();
                    if (d1.Length == 1)
                        d1 = "0" + d1;

                    base.colControls["Day"].MainText = d1;
                }
                catch
                {
                    base.colControls["Day"].MainText = DAY;
                }
            }
            DAY = base.colControls["Day"].MainText;
        }

        /// <summary>
        /// Any text change in the five date and time fields enables Apply, except changes made
        /// while m_init is set during loading.
        /// </summary>
        [EventSubscription("TimeDateSetting.Minute.UITextChanged", typeof(Handlers.UserInterface))]
        [EventSubscription("TimeDateSetting.Day.UITextChanged", typeof(Handlers.UserInterface))]
        [EventSubscription("TimeDateSetting.Hour.UITextChanged", typeof(Handlers.UserInterface))]
        [EventSubscription("TimeDateSetting.Year.UITextChanged", typeof(Handlers.UserInterface))]
        [EventSubscription("TimeDateSetting.Month.UITextChanged", typeof(Handlers.UserInterface))]
        public void TimeDateSetting_UITextChanged(object sender, EventArgs e)
        {
            if (!m_init)
                EnablebtnApply();
        }
        #endregion //Event Handlers


    }

}
