/*
 * Counts calendar days and ignores the time of day: 23:59 to 00:01 the next day gives 1, and an
 * earlier end gives a negative number.
 */
using System;

namespace soldavik.Utils
{
    public class DateTimeDiff
    {
        /// <summary>
        /// 两个时间相差的天数（按日期计）
        /// </summary>
        public static int DiffDays(DateTime start, DateTime end)
        {
            return (end.Date - start.Date).Days;
        }
    }
}
