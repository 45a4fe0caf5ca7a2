/*
 * Enums with explicit values: SyncDirection starts at 1, and in ExecDuration every member except
 * ALL has the minute count its name gives, as One_Day = 1440 = 24 × 60.
 */
namespace Ethics.HelperModules.SyncLogic
{
    public enum SyncDirection
    {
        CPOS_TO_POS = 1,
        POS_TO_CPOS = 2
    }

    public enum ExecDuration
    {
        Five_Min = 5,
        Ten_Min = 10,
        Half_Hour = 30,
        One_Hour = 60,
        Three_Hour = 180,
        One_Day = 1440,
        ALL = 1720
    }
}
