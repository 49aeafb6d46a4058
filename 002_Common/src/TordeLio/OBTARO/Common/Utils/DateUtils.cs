using System;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class DateUtils
    {
        /// <summary>
        /// Retrieves the reading date with the time specified
        /// </summary>
        public static DateTime GetRdngDateWithTimePortion(this DateTime rdngDate, string rdngTime)
        {
            // Midnight means "no time", so rdngTime is added, e.g. "14:30". Otherwise rdngTime is
            // ignored.
            return rdngDate.ToString("HH:mm:ss").ToLower().Equals("00:00:00") ? rdngDate.Date.Add(TimeSpan.Parse(rdngTime)) : rdngDate;
        }
    }
}
