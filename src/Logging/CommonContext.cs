namespace Ethics.HelperModules.Logging
{
    /// <summary>
    /// The JSON-RPC context / kwargs object; it carries nothing and serializes to {}.
    /// </summary>
    public class CommonContext
    {
    }
}
