/*
 * Time and day checks for the schedules, at hour and minute level, ignoring seconds and dates. A
 * day list that is null or empty matches every day. isTimeLaterThan(a, b) is true when a is at or
 * before b: 09:30 against 10:00 or 10:00 against 10:00 gives true, 10:05 against 10:00 gives
 * false. A window matches when its start is at or before now and now at or before its end, so a
 * window whose end is before its start matches no time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoScallingWorker
{
    using XMLParser.Configuration;
    class ServiceStatusUtils
    {
        public static bool isIn(DateTime now, TopTimeSchedule schedule)
        {
            if (schedule == null) return false;
            if (isToday(now, schedule.DaysOfWeek))
            {
                int nowHour = now.Hour;
                int nowMinute = now.Minute;
                return isTimeLaterThan(schedule.InitialHour, schedule.InitialMinute, nowHour, nowMinute)
                        && isTimeLaterThan(nowHour, nowMinute, schedule.FinalHour, schedule.FinalMinute);
            }
            else return false;
        }
        public static bool isToday(DateTime now, List<DayOfWeek> days)
        {
            if (days == null || days.Count == 0) return true;
            return days.Contains(now.DayOfWeek);

        }

        public static bool isTimeLaterThan(int firstHour, int firstMinute, int lastHour, int lastMinute)
        {
            return ((firstHour == lastHour && firstMinute <= lastMinute) || (firstHour < lastHour));
        }

        public static bool isIn(DateTime now, TimeSchedule newTime, TimeSchedule currentTime)
        {
            if (newTime == null || newTime.IsDefault) return false;

            bool result = isTimeLaterThan(newTime.Hour, newTime.Minutes, now.Hour, now.Minute);
            if (result && currentTime != null)
            {
                return isTimeLaterThan(currentTime.Hour, currentTime.Minutes, newTime.Hour, newTime.Minutes);
            }
            else return result;
        }
    }
}
