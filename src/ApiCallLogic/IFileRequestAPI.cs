/*
 * Extends the request contract with a settable path to a file.
 */
namespace Ethics.HelperModules.ApiCallLogic
{
    public interface IFileRequestAPI : IRequestAPI
    {
        string FilePath { get; set; }
    }
}
