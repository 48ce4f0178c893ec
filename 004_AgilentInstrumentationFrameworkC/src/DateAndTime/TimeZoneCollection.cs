using System;
using System.Collections;
using System.Collections.Generic;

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
        /// Refill the list from the system's time zones, in the system's order, with this
        /// machine's zone first when the system list lacks it (as Etc/UTC). A zone's names are its
        /// tz database name, as the device stand-in names its current zone; the list shows it
        /// after its offset, e.g. "(UTC-05:00) America/New_York".
        /// </summary>
        public void PopulateList()
        {
            InnerList.Clear();
            List<TimeZoneInfo> zones = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
            if (!zones.Exists(zone => zone.Id == TimeZoneInfo.Local.Id))
            {
                zones.Insert(0, TimeZoneInfo.Local);
            }

            foreach (TimeZoneInfo zone in zones)
            {
                TimeZoneInformation timeZone = new TimeZoneInformation();
                timeZone.Bias = -(int)zone.BaseUtcOffset.TotalMinutes;
                timeZone.StandardName = zone.Id;
                timeZone.DaylightName = zone.Id;
                timeZone.DisplayName = string.Format("(UTC{0}{1:hh\\:mm}) {2}",
                    zone.BaseUtcOffset < TimeSpan.Zero ? "-" : "+", zone.BaseUtcOffset, zone.Id);
                // The daylight bias is the usual one hour; the change-over dates stay unset.
                timeZone.DaylightBias = zone.SupportsDaylightSavingTime ? -60 : 0;
                Add(timeZone);
            }
        }
    }
}
