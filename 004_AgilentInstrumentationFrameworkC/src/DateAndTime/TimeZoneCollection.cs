using System;
using System.Collections;

namespace Agilent.Instrumentation.Framework.Core.DateAndTime
{
    /// <summary>
    /// The time zones the system knows, filled by PopulateList.
    /// </summary>
    public class TimeZoneCollection : CollectionBase
    {
        public int Add(TimeZoneInformation timeZone)
        {
            return InnerList.Add(timeZone);
        }

        public TimeZoneInformation this[int Index]
        {
            get { return (TimeZoneInformation)List[Index]; }
        }

        /// <summary>
        /// Refill the list from the system's time zones, in the system's order.
        /// </summary>
        public void PopulateList()
        {
            InnerList.Clear();

            foreach (TimeZoneInfo zone in TimeZoneInfo.GetSystemTimeZones())
            {
                TimeZoneInformation timeZone = new TimeZoneInformation();
                timeZone.Bias = -(int)zone.BaseUtcOffset.TotalMinutes;
                timeZone.StandardName = zone.StandardName;
                timeZone.DaylightName = zone.DaylightName;
                timeZone.DisplayName = zone.DisplayName;
                // The daylight bias is the usual one hour; the change-over dates stay unset.
                timeZone.DaylightBias = zone.SupportsDaylightSavingTime ? -60 : 0;
                Add(timeZone);
            }
        }
    }
}
