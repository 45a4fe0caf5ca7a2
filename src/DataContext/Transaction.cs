using System.Collections.Concurrent;

namespace Ethics.HelperModules.DataContext
{
    /// <summary>
    /// Enumeration transaction
    /// </summary>
    public enum Transaction
    {
        /// <summary>
        /// No transaction status
        /// </summary>
        None,
        /// <summary>
        /// Have created the transaction
        /// </summary>
        Begin,
        /// <summary>
        /// Have executed rollback operation
        /// </summary>
        RollBack,
        /// <summary>
        /// Have executed Commit operation
        /// </summary>
        Commit
    }
}
