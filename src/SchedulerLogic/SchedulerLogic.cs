/*
 * Works out a schedule's next run time from the current local time. GenerateNextDate returns null
 * for one-time, yearly and unrecognised schedules; daily adds the interval, weekly searches
 * forward for an allowed weekday in a chosen week of the month, and monthly uses either a fixed
 * day or a numbered week and weekday some months ahead. DaysInWeek and GetWeekNumber share one
 * numbering in which weeks start on Sunday and week 1 holds the 1st.
 */
using System;
using System.Globalization;
using System.Linq;
using Ethics.HelperModules.Logging;
using System.Collections.Generic;
using System.Data;

namespace Ethics.HelperModules.SchedulerLogic
{
    public static class SchedulerLogic
    {
        public static SchedulerModel SchEntity { get; set; }
        /// <summary>
        /// Daily keeps the current clock time, while the other results are built from dates only
        /// and fall at midnight.
        /// </summary>
        public static DateTime? GenerateNextDate(SchedulerModel objSch)
        {
            DateTime? retDt;
            try
            {
                retDt = null;
                switch (objSch.ScheduleType)
                {
                    case ScheduleType.OneTime:
                        retDt = null;
                        break;
                    case ScheduleType.Reccuring:
                        switch (objSch.SchOccurs)
                        {
                            case SchOccues.Daily:
                                // A null interval counts as 1; e.g. 3 gives now plus three days,
                                // and 0 gives now.
                                retDt = DateTime.Now.AddDays(objSch.SchReccursEvery ?? 1);
                                break;
                            case SchOccues.Weekly:
                                // SchWeekDay is a comma list of DayOfWeek numbers with Sunday as
                                // 0, e.g. "1,3" for Monday and Wednesday; a non-numeric entry
                                // makes Convert.ToInt32 throw.
                                int[] intDays = { 1, 2, 3, 4, 5, 6, 7 };
                                if (!string.IsNullOrEmpty(objSch.SchWeekDay))
                                    intDays = objSch.SchWeekDay.Split(',').Select(t => Convert.ToInt32(t)).ToArray();
                                var dateTime = DateTime.Now;
                                // Each pass asks for allowed days after now in the target week of
                                // dateTime's month; with none found it moves one day ahead, which
                                // can change the week number and, at a month end, the month.
                                while (retDt == null)
                                {
                                    IEnumerable<string> days = DaysInWeek(dateTime.Year, dateTime.Month, GetWeekNumber(dateTime, objSch.SchReccursEvery ?? 1), intDays).ToList();
                                    if (days.Any())
                                    {
                                        retDt = DateTime.ParseExact(days.First(), "dd-MM-yyyy", CultureInfo.InvariantCulture);
                                        Logger.Log(retDt.ToString(), LogType.Error);
                                    }
                                    else
                                    {
                                        dateTime = dateTime.AddDays(1);
                                    }
                                }
                                break;

                            case SchOccues.Monthly:





                                // Fixed day of the month, tried first; e.g. on 10 March with day 5
                                // every 2 months the result is 5 May at midnight.
                                if (objSch.SchMonthDayReccur > 0 && objSch.SchMonthDayOfEvery > 0)
                                {
                                    retDt = DateTime.Now.AddMonths((int)objSch.SchMonthDayOfEvery);
                                    // A day past the month's end, e.g. 31 in February, gives its last day.
                                    retDt = new DateTime(retDt.Value.Year, retDt.Value.Month, Math.Min((int)objSch.SchMonthDayReccur, DateTime.DaysInMonth(retDt.Value.Year, retDt.Value.Month)));
                                }
                                // Numbered week and weekday, used only when the fixed-day form set
                                // nothing; e.g. week 2, day 3 means the Wednesday in the month's
                                // second Sunday-start week.
                                if (objSch.SchMonthTheWeek > 0 && objSch.SchMonthTheDay > 0 && retDt == null)
                                {
                                    var dt = DateTime.Now.AddMonths(objSch.SchMonthTheEvery ?? 1);
                                    IEnumerable<string> days = DaysInWeek(dt.Year, dt.Month, (int)objSch.SchMonthTheWeek, new int[] { (int)objSch.SchMonthTheDay }).ToList();
                                    if (days.Any())
                                    {
                                        retDt = DateTime.ParseExact(days.First(), "dd-MM-yyyy", CultureInfo.InvariantCulture);
                                    }
                                    else {
                                        // Reached when that week has no such weekday, as when week
                                        // 1 starts on a Friday and Monday is asked for.
                                        retDt = DateTime.Now;
                                    }
                                }

                                break;
                            case SchOccues.Yearly:
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retDt;
        }

        /// <summary>
        /// Yields dd-MM-yyyy strings in date order for days of the month in the given week that lie
        /// strictly after now and whose DayOfWeek number is in daysin. E.g. when the 1st is a
        /// Wednesday, week 1 is the 1st to the 4th and week 2 the 5th to the 11th.
        /// </summary>
        public static IEnumerable<string> DaysInWeek(
       int year, int month, int week, int[] daysin)
        {
            DateTime date = new DateTime(year, month, 1);
            GregorianCalendar calendar = new GregorianCalendar();

            int firstWeek = calendar.GetWeekOfYear(date, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

            var daysInWeek =
                from day in Enumerable.Range(0, calendar.GetDaysInMonth(year, month))
                let dayDate = date.AddDays(day)
                let dayWeek = calendar.GetWeekOfYear(dayDate, CalendarWeekRule.FirstDay, DayOfWeek.Sunday) - firstWeek + 1
                where dayWeek == week && dayDate > DateTime.Now && daysin.Contains((int)dayDate.DayOfWeek)
                select dayDate.Day;
            foreach (var d in daysInWeek)
                yield return $"{d:00}-{month:00}-{year:0000}";
        }

        /// <summary>
        /// Starting at the date's week of the month, steps through 1 to 5, wrapping after 5, and
        /// returns the first week divisible by SchEvery; after 10 tries it returns 1. E.g. week 3
        /// with SchEvery 2 gives 4, SchEvery 7 gives 1, and 0 throws DivideByZeroException.
        /// </summary>
        public static int GetWeekNumber(this DateTime date, int SchEvery)
        {
            int count = 0;
            // Week of the month, weeks starting on Sunday as in DaysInWeek.
            var weekOfMonth = (date.Day - 1 + ((int)new DateTime(date.Year, date.Month, 1).DayOfWeek)) / 7 + 1;
            int? intret = null;
            var i = weekOfMonth;
            while (intret == null)
            {
                if (count < 10)
                {
                    count++;
                    if (i % SchEvery == 0)
                    {
                        intret = i;
                    }
                    else
                    {
                        if (i < 5)
                            i++;
                        else
                            i = 1;
                    }
                }
                else
                {
                    intret = 1;
                }
            }

            return (int)intret;
        }
    }
}
