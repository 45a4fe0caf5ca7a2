/*
 * Holds the settings for an HTTP SMS gateway and sends messages through it. To send, the code
 * joins ApiURL with a query string built from the QueryString template and issues a GET request.
 * On success it reads the JSON body into SMSResponse; on failure it copies the status code and
 * reason phrase into the response instead. SendPasswordSMS first fills a message template with a
 * generated code and ApiName, while SendSMS sends the given text unchanged. GeneratePassword
 * supplies the code for each request type, and IsValidSMSConfig reports whether the fields the
 * query needs are filled in.
 */
using Ethics.HelperModules.Logging;
using Ethics.HelperModules.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ethics.HelperModules.CommonClass
{
    /// <summary>
    /// One part of a message, keyed by message id and part number.
    /// </summary>
    public class MessagePart
    {
        public string MsgId { get; set; }
        public int PartId { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A phone number together with the parts of the message sent to it.
    /// </summary>
    public class MessageData
    {
        public string Number { get; set; }
        public IList<MessagePart> MessageParts { get; set; }
    }

    public class SMSApiConfig
    {
        /// <summary>
        /// The lock and attempt limits start at these defaults and keep them until they are set
        /// otherwise.
        /// </summary>
        public SMSApiConfig()
        {
            OTPAccessFailedCount = 5;
            SendSmsAttemptCount = 5;
            LockUserMinute = 60;
        }
        public int Id { get; set; }
        public string ApiName { get; set; }
        public string ApiURL { get; set; }
        public string UserParamValue { get; set; }
        public string UserName { get; set; }
        public string PasswordParamValue { get; set; }
        public string Password { get; set; }
        public bool? MessageIsEncoded { get; set; }
        public bool? IsSMSEnable { get; set; }
        public int? ClientId { get; set; }
        public string QueryString { get; set; }
        public int? LockUserMinute { get; set; }
        public int? SendSmsAttemptCount { get; set; }
        public int? OTPAccessFailedCount { get; set; }
        public string OTPTextMessage { get; set; }
        public string PasswordTextMessage { get; set; }
        /// <summary>
        /// The parameter names in UserParamValue and PasswordParamValue go into the result
        /// unencoded, unlike the other four values. ApiURL is not part of the result; callers put
        /// it in front.
        /// </summary>
        public string GetQueryStringOfAPI(string MobileNo, string TextMessage)
        {
            // QueryString is a composite format string whose placeholders map by position: {0}
            // user param name, {1} user name, {2} password param name, {3} password, {4} mobile
            // number, {5} message text. A placeholder above {5} throws FormatException. The values
            // are URL-encoded, so a "&" or "%" in them stays part of the value.
            return string.Format(this.QueryString, this.UserParamValue, WebUtility.UrlEncode(this.UserName), this.PasswordParamValue, WebUtility.UrlEncode(this.Password), WebUtility.UrlEncode(MobileNo), WebUtility.UrlEncode(TextMessage));
        }

        /// <summary>
        /// OTPNumber passes pwdLength on. Password always asks for 8 characters, whatever pwdLength
        /// is. Any other request type yields an empty string.
        /// </summary>
        public string GeneratePassword(int pwdLength, SMSType typeOfRequest)
        {
            switch (typeOfRequest)
            {
                case SMSType.OTPNumber:
                    return PasswordUtility.GenerateOTPRandomNo(pwdLength);
                case SMSType.Password:
                    return PasswordUtility.GetUniqueKey(8);
            }
            return string.Empty;
        }

        public bool IsValidSMSConfig
        {
            get
            {
                // Needs the gateway name, the template, both parameter names and both credentials.
                // ApiURL and IsSMSEnable are not checked here.
                return (!string.IsNullOrEmpty(this.ApiName) && !string.IsNullOrEmpty(this.QueryString)
                     && !string.IsNullOrEmpty(this.UserParamValue) && !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.PasswordParamValue) && !string.IsNullOrEmpty(this.Password));
            }
        }
        public async Task<SMSResponse> SendPasswordSMS(string MobileNo, string password, SMSType typeOfRequest)
        {
            SMSResponse respDetail = new SMSResponse();
            string messageText = string.Empty;
            switch (typeOfRequest)
            {
                case SMSType.OTPNumber:
                    // In both built-in templates and in any custom one, {0} is the generated code
                    // and {1} is ApiName. A request type other than these two leaves the text
                    // empty, and the empty text is still sent.
                    messageText = string.Format(string.IsNullOrEmpty(this.OTPTextMessage) ? "Dear Member, Your OTP for {1} is {0} Set password your account." : this.OTPTextMessage, password, ApiName);
                    break;
                case SMSType.Password:
                    messageText = string.Format(string.IsNullOrEmpty(this.PasswordTextMessage) ? "Dear Member, Your password for {1} is {0} Set password your account." : this.PasswordTextMessage, password,this.ApiName);
                    break;
            }

            using (HttpClient client = new HttpClient())
            {
                Logger.Log(string.Format("Sending Mobile No:{0} ", MobileNo), LogType.Normal);
                // ApiURL and the query string are joined with nothing between them. The separator
                // before the parameters must therefore end ApiURL or begin QueryString.
                HttpResponseMessage response = await client.GetAsync(string.Format("{0}{1}", this.ApiURL, this.GetQueryStringOfAPI(MobileNo, messageText)));
                // The request address holds the gateway credentials and the code, so it is left
                // out of the response that is logged below.
                response.RequestMessage = null;
                if (response.IsSuccessStatusCode)
                {
                    string responseText = response.Content.ReadAsStringAsync().Result;
                    respDetail = Newtonsoft.Json.JsonConvert.DeserializeObject<SMSResponse>(responseText);
                    // A success status with no JobId in the body is still returned to the caller,
                    // but the whole response is logged as an error.
                    if (!respDetail.JobId.HasValue)
                        Logger.Log(response.ToSerialize(), LogType.Error);
                }
                else
                {
                    Logger.Log(response.ToSerialize(), LogType.Error);
                    Logger.Log(string.Format("{0} ({1})", (int)response.StatusCode, response.ReasonPhrase), LogType.Error);
                    // On failure only ErrorCode and ErrorMessage are filled. ErrorCode gets the
                    // status name, such as NotFound, rather than its number.
                    respDetail.ErrorCode = response.StatusCode.ToString();
                    respDetail.ErrorMessage = response.ReasonPhrase.ToString();
                }
            }
            return respDetail;
        }

        public async Task<SMSResponse> SendSMS(string MobileNo, string messageText)
        {
            SMSResponse respDetail = new SMSResponse();
            using (HttpClient client = new HttpClient())
            {
                // Sends the text unchanged and, unlike SendPasswordSMS, logs neither the number
                // nor the response body.
                HttpResponseMessage response = await client.GetAsync(string.Format("{0}{1}", this.ApiURL, this.GetQueryStringOfAPI(MobileNo, messageText)));
                if (response.IsSuccessStatusCode)
                {
                    string responseText = response.Content.ReadAsStringAsync().Result;
                    respDetail = Newtonsoft.Json.JsonConvert.DeserializeObject<SMSResponse>(responseText);
                }
                else
                {
                    // The logged line carries the numeric code, such as "404 (Not Found)", while
                    // ErrorCode below gets the enum name.
                    Logger.Log(string.Format("{0} ({1})", (int)response.StatusCode, response.ReasonPhrase), LogType.Error);
                    respDetail.ErrorCode = response.StatusCode.ToString();
                    respDetail.ErrorMessage = response.ReasonPhrase.ToString();
                }
            }
            return respDetail;

        }

       
    }
}
