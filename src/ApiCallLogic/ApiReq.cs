/*
 * Plain holder of the ICallAPI settings, handed to the AuthorizeAPI constructor, which copies
 * them.
 */
namespace Ethics.HelperModules.ApiCallLogic
{
    public class ApiReq : ICallAPI
    {
        public string BaseAddress { get; set; }
        public string LoginAPIEndPoint { get; set; }
        public string Password { get; set; }
        public string TokenDirPath { get; set; }
        public string UserName { get; set; }
    }
}
