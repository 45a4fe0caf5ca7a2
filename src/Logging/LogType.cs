namespace Ethics.HelperModules.Logging
{
    /// <summary>
    /// Severity sent with each OnSendLog message; AuthorizeAPI sends only Normal.
    /// </summary>
    public enum LogType
    {
        SqlError,
        Error,
        Normal
    }
}
