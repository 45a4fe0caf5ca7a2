/*
 * Settings of one schedule rule as GenerateNextDate reads them: schedule type, recurrence kind and
 * interval, allowed weekdays, and two alternative monthly forms, a fixed day every N months or a
 * numbered week and weekday every N months.
 */
using System;

namespace Ethics.HelperModules.SchedulerLogic
{
    public class SchedulerModel
    {
        public int RuleID { get; set; }
        public DateTime? SchDateTime { get; set; }
        public SchOccues SchOccurs { get; set; }
        public int? SchReccursEvery { get; set; }
        public string SchWeekDay { get; set; }
        public DateTime?  SchLastRunAt{ get; set; }
        public int? SchExcStatus { get; set; }
        public ScheduleType ScheduleType { get; set; }

        public int? SchMonthDayReccur { get; set; }
        public int? SchMonthDayOfEvery { get; set; }

        public int? SchMonthTheWeek { get; set; }
        public int? SchMonthTheDay { get; set; }
        public int? SchMonthTheEvery { get; set; }

    }
}
