/*
 * Holds the result of an SMS send call: an overall error code and description, plus one record per
 * message with its own error code, mobile number, message id and custom value.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Ethics.HelperModules.CommonClass
{
    public class SMSResponseNew
    {
        public Int32 ErrorCode { get; set; }
        public Object ErrorDescription { get; set; }
        public List<SMSData> Data { get; set; }

    }


    public class SMSData
    {
        public Int32 MessageErrorCode { get; set; }
        public String MessageErrorDescription { get; set; }
        public String MobileNumber { get; set; }
        public String MessageId { get; set; }
        public String Custom { get; set; }
    }
}
