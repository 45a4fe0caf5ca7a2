using System.Collections.Generic;

namespace Ethics.HelperModules.CommonClass
{
    /// <summary>
    /// The gateway's reply to one send; JobId is empty when the gateway refused the message.
    /// </summary>
    public class SMSResponse
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public long? JobId { get; set; }
        public List<MessageData> MessageData { get; set; }
    }
}
