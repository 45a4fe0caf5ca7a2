/*
 * Connection settings (base address, login endpoint, credentials, token folder) that the
 * AbstractAPI constructor copies.
 */
namespace Ethics.HelperModules.ApiCallLogic
{
    public interface ICallAPI
    {
        string BaseAddress { get; set; }
        string LoginAPIEndPoint { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string TokenDirPath { get; set; }
       
    }
}
