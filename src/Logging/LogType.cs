namespace Ethics.HelperModules.Logging
{
    /// <summary>
    /// Severity sent with each OnSendLog message; AuthorizeAPI sends Error only when the check of a
    /// cached token fails.
    /// </summary>
    public enum LogType
    {
        SqlError,
        Error,
        Normal
    }
}
