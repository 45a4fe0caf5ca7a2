/*
 * Describes one SendRequest call: endpoint and query string, GET or POST, bearer token use, and a
 * JSON body.
 */
using Ethics.HelperModules.Logging;

namespace Ethics.HelperModules.ApiCallLogic
{
    public interface IRequestAPI
    {
        AuthType AuthType { get; set; }
        ReqType RequestType { get; set; }
        object PostData { get; set; }
        string QueryParameter { get; set; }
        string APIendPoint { get; set; }
    }
}
