namespace Ethics.HelperModules.SchedulerLogic
{
    /// <summary>
    /// Scheduler type option
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>
        /// Occues wise rule schedule type
        /// </summary>
        Reccuring = 0,
        /// <summary>
        /// Specific day type
        /// </summary>
        OneTime = 1
    }
    /// <summary>
    /// Scheduler Rule options
    /// </summary>
    public enum RuleOption
    {
        /// <summary>
        /// execute task on manual click
        /// </summary>
        OnAction = 0,
        /// <summary>
        /// execute task on schedule options set
        /// </summary>
        OnSchedule = 1
    }
    /// <summary>
    /// Schedule occues with time choose
    /// </summary>
    public enum SchOccues
    {
        /// <summary>
        /// Daily basis
        /// </summary>
        Daily = 1,
        /// <summary>
        /// Values continue from Daily = 1, so an unset SchOccues field holds 0, which names no
        /// member. Reccuring and OneTime map to 0 and 1.
        /// </summary>
        Weekly = 2,
        Monthly = 3,
        Yearly = 4
    }
}
