/*
 * Checks SchedulerLogic's calendar helpers. DaysInWeek lists the dates of chosen weekdays within a
 * numbered week of a month as dd-MM-yyyy strings. GenerateNextDate works out a schedule's next run
 * from today. Expected values are derived from DateTime.Now, so the assertions hold whatever the
 * date.
 */
using System;
using System.Globalization;
using System.Linq;
using Ethics.HelperModules.SchedulerLogic;
using Xunit;
using Scheduler = Ethics.HelperModules.SchedulerLogic.SchedulerLogic;

namespace Ethics.HelperModules.Tests
{
    public class SchedulerTests : TempDirTests
    {
        [Fact]
        public void DaysInWeek_GivesTheMatchingDays()
        {
            // 1 January 2031 is a Wednesday: week 1 is 1-4 January, week 2 is 5-11 January.
            Assert.Equal(new[] { "06-01-2031" }, Scheduler.DaysInWeek(2031, 1, 2, new[] { 1 }));
            // Days are numbered from 1 for Monday, so 4 and 6 give Thursday 2 January and Saturday
            // 4 January.
            Assert.Equal(new[] { "02-01-2031", "04-01-2031" }, Scheduler.DaysInWeek(2031, 1, 1, new[] { 4, 6 }));
            // Week 5 of January 2031 runs from 26 to 31 January, and day 5, a Friday, is the 31st.
            Assert.Equal(new[] { "31-01-2031" }, Scheduler.DaysInWeek(2031, 1, 5, new[] { 5 }));
            // The same week and weekday in January 2020 give no date.
            Assert.Empty(Scheduler.DaysInWeek(2020, 1, 2, new[] { 1 }));
            // Weeks start on Sunday, so Saturday 4 January falls in week 1 and Monday 6 January in
            // week 2.
            Assert.Equal(2, new DateTime(2031, 1, 6).GetWeekNumber(1));
            Assert.Equal(1, new DateTime(2031, 1, 4).GetWeekNumber(1));
        }

        [Fact]
        public void GenerateNextDate_OneTimeDailyWeeklyMonthly()
        {
            var culture = CultureInfo.CurrentCulture;
            // GenerateNextDate runs under en-US, and the finally block puts the caller's culture
            // back even when an assertion fails.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                DateTime today = DateTime.Now.Date;
                // A one-time schedule has no next date.
                Assert.Null(Scheduler.GenerateNextDate(new SchedulerModel { ScheduleType = ScheduleType.OneTime }));
                // Daily every 3 days lands three days after today.
                Assert.Equal(today.AddDays(3), Scheduler.GenerateNextDate(new SchedulerModel { SchOccurs = SchOccues.Daily, SchReccursEvery = 3 }).Value.Date);

                foreach (int? every in new int?[] { 1, null })
                {
                    // Weekly with an interval of 1 and with no interval both land on a Monday
                    // (weekday "1") within forty days.
                    DateTime weekly = Scheduler.GenerateNextDate(new SchedulerModel { SchOccurs = SchOccues.Weekly, SchReccursEvery = every, SchWeekDay = "1" }).Value;
                    Assert.Equal(DayOfWeek.Monday, weekly.DayOfWeek);
                    Assert.InRange(weekly, DateTime.Now, DateTime.Now.AddDays(40));
                }

                DateTime byDay = Scheduler.GenerateNextDate(new SchedulerModel { SchOccurs = SchOccues.Monthly, SchMonthDayReccur = 15, SchMonthDayOfEvery = 1 }).Value;
                // Monthly on day 15, every 1 month, gives the 15th of next month.
                Assert.Equal(new DateTime(today.AddMonths(1).Year, today.AddMonths(1).Month, 15), byDay);
                // Day 31 of a February is its last day.
                int toFebruary = (14 - today.Month) % 12 == 0 ? 12 : (14 - today.Month) % 12;
                DateTime february = Scheduler.GenerateNextDate(new SchedulerModel { SchOccurs = SchOccues.Monthly, SchMonthDayReccur = 31, SchMonthDayOfEvery = toFebruary }).Value;
                Assert.Equal((2, DateTime.DaysInMonth(february.Year, 2)), (february.Month, february.Day));

                DateTime nth = Scheduler.GenerateNextDate(new SchedulerModel { SchOccurs = SchOccues.Monthly, SchMonthTheWeek = 2, SchMonthTheDay = 1, SchMonthTheEvery = 2 }).Value;
                DateTime month = today.AddMonths(2);
                // The second Monday two months ahead must match what DaysInWeek gives for that
                // month.
                Assert.Equal(Scheduler.DaysInWeek(month.Year, month.Month, 2, new[] { 1 }).Single(), nth.ToString("dd-MM-yyyy"));
                Assert.Equal(DayOfWeek.Monday, nth.DayOfWeek);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
