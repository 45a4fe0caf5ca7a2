namespace Ethics.HelperModules.DataContext
{
    /// <summary>
    /// Settings shared by every data helper; the caller sets the connection string before
    /// creating a repository.
    /// </summary>
    public static class SharedProperties
    {
        public static string connectionString { get; set; }
    }
}
