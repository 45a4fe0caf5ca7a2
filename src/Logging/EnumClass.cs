/*
 * Method and authorization choices read by AuthorizeAPI; only HttpPost and HttpGet reach an actual
 * send.
 */
namespace Ethics.HelperModules.Logging
{
    /// <summary>
    /// ReqType
    /// </summary>
    public enum ReqType
    {
        HttpPost,
        HttpGet,
        HttpPut,
        HttpDelete
    }

    /// <summary>
    /// AuthType
    /// </summary>
    public enum AuthType
    {
        AllowAnonymous,
        Authorize
    }
}
