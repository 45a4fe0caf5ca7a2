/*
 * Sends JSON requests to a web API over HttpClient and adds a bearer token when a request asks for
 * authorization. The constructor reads the token cached by AbstractAPI. With no cached token it
 * requires UserName and BaseAddress; with one it starts validateTokenIsValid, which probes
 * api/common/test and logs in again on any non-200 answer. getAuthorizeToken posts a password
 * grant and writes the returned access_token back to the token file. Each SendRequest waits for
 * that check and builds a fresh HttpClient, then ReturnAPIResponse issues a GET or a POST; log
 * messages go out through the static OnSendLog event.
 */
using Ethics.HelperModules.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Ethics.HelperModules.ApiCallLogic
{
    public class AuthorizeAPI : AbstractAPI, IDisposable
    {
        public delegate void PrintLog(string Message, LogType logType);
        /// <summary>
        /// Static, so one subscriber list serves every AuthorizeAPI instance; SendLogToProject
        /// raises it only when a handler is attached.
        /// </summary>
        public static event PrintLog OnSendLog;

        /// <summary>
        /// Replaced by the object deserialized from each login reply; only its access_token is read
        /// here.
        /// </summary>
        internal LoginResponse bearerToken = new LoginResponse();
        HttpClient client = null;
        /// <summary>
        /// Set by the generic SendRequest; the non-generic overload and the default branch of
        /// ReturnAPIResponse return it as it stands.
        /// </summary>
        HttpResponseMessage response = null;
        HttpRequestMessage request = null;
        // The check of a cached token that the constructor starts; SendRequest waits for it.
        Task validation = null;

        #region Construction
        public AuthorizeAPI(ICallAPI obj) : base(obj)
        {
            this.bearerToken.access_token = ApiToken;
            if (string.IsNullOrEmpty(this.bearerToken.access_token))
            {
                // With a cached token these checks are skipped, so credentials are needed only
                // when no token can be read from the file.
                this.SendLogToProject("token is empty call api for generate token", LogType.Normal);
                if (string.IsNullOrEmpty(UserName))
                {
                    this.SendLogToProject("username and password not found", LogType.Normal);
                    throw new Exception("username and password not found");
                }
                if (string.IsNullOrEmpty(BaseAddress))
                {
                    this.SendLogToProject("BaseAddress not found", LogType.Normal);
                    throw new Exception("BaseAddress not found");
                }
                // No login happens here; a token is obtained through Login or by the first
                // Authorize request.
                this.InitHttpClient();
            }
            else
            {
                // The constructor returns before the check finishes; SendRequest awaits it, so no
                // request goes out with a token that the check is about to replace.
                validation = validateTokenIsValid();
            }
        }
        private void InitHttpClient()
        {
            // The client it replaces is disposed, so its connections are released.
            client?.Dispose();
            client = new HttpClient();
            // new Uri throws when BaseAddress is null or is not an absolute URI.
            client.BaseAddress = new Uri(BaseAddress);

            client.DefaultRequestHeaders.Accept.Clear();
        }
        #endregion

        #region Exist bearer token validation 
        private async Task validateTokenIsValid()
        {
            try
            {
                // InitHttpClient runs before the first await, so client is already set when the
                // constructor returns and Login can use it.
                InitHttpClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + bearerToken.access_token);
                // The path is relative to BaseAddress; any status other than 200 OK, other 2xx
                // codes included, forces a fresh login that overwrites the cached file.
                HttpResponseMessage result = await client.GetAsync("api/common/test");
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    bearerToken = await getAuthorizeToken(true);
                }
            }
            catch (Exception ex)
            {
                this.SendLogToProject(ex.Message, LogType.Error);
            }
        }
        #endregion

        /// <summary>
        /// Login
        /// </summary>
        /// <returns></returns>
        public async Task<LoginResponse> Login()
        {
           // Logs in again even when the current token is valid, and returns the reply object that
           // is also kept in bearerToken.
           return await getAuthorizeToken(true);
        }

        /// <summary>
        /// getAuthorizeToken => generate bearer token if not exist
        /// </summary>
        /// <param name="isReplaceToken"></param>
        /// <returns></returns>
        private async Task<LoginResponse> getAuthorizeToken(bool isReplaceToken = false)
        {
            // Returns the current token without a login when one exists, unless isReplaceToken is
            // true.
            if (string.IsNullOrEmpty(bearerToken.access_token) | isReplaceToken)
            {
                if (string.IsNullOrEmpty(LoginAPIEndPoint))
                {
                    // The default is stored in the property, so later logins use it too.
                    LoginAPIEndPoint = "api/token";
                }
                var pairs = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("grant_type", "password"),
                    new KeyValuePair<string, string>("username", UserName ),
                    new KeyValuePair<string, string>("Password", Password)
                };
                var content = new FormUrlEncodedContent(pairs);

                // The URL is built by string concatenation, not from client.BaseAddress: a
                // BaseAddress ending in "/" plus "api/token" gives base/api/token, while one
                // without the slash runs the two parts together.
                var response = await client.PostAsync(BaseAddress + LoginAPIEndPoint, content);

                var res = await response.Content.ReadAsStringAsync();
                // The body is deserialized whatever the status code; its access_token is then
                // written encrypted to the token file, and a failed write is swallowed by
                // GetSetTokenIntoFile.
                bearerToken = JsonConvert.DeserializeObject<LoginResponse>(res);
                GetSetTokenIntoFile(bearerToken.access_token, "Set", ValidateAndGenerateFilePath());
            }

            return bearerToken;
        }

        /// <summary>
        /// to send log
        /// </summary>
        /// <param name="message"></param>
        /// <param name="logType"></param>
        public void SendLogToProject(string Message, LogType logType)
        {
            if (OnSendLog != null)
            {
                OnSendLog(Message, logType);
            }
        }

        /// <summary>
        /// To Send Request
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objReq"></param>
        /// <returns></returns>
        public async Task<T> SendRequest<T>(IRequestAPI objReq) where T : class
        {
            this.response = await SendRequest(objReq);
            // A 2xx response is read as T through ReadAsAsync; any other status throws an
            // Exception whose message is the raw response body.
            if (this.response.IsSuccessStatusCode)
            {
                return await this.response.Content.ReadAsAsync<T>();
            }
            else
            {
                throw new Exception(await this.response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// To Send Request
        /// </summary>
        /// <param name="objReq"></param>
        /// <returns></returns>
        public async Task<HttpResponseMessage> SendRequest(IRequestAPI objReq)
        {
            try
            {
                // The first request waits for the constructor's token check; after that the
                // finished task returns at once.
                if (validation != null) await validation;
                // A fresh client for each request stops Authorization headers from piling up
                // across calls, because DefaultRequestHeaders.Add appends rather than replaces.
                this.InitHttpClient();
                if (this.ValidateParameter(objReq))
                {
                    switch (objReq.AuthType)
                    {
                        case AuthType.AllowAnonymous:
                            return await ReturnAPIResponse(objReq);
                        case AuthType.Authorize:
                            {
                                // Without a token, one is taken by logging in; a request that still
                                // has none is sent without it and gets the server's refusal.
                                if (string.IsNullOrEmpty(bearerToken.access_token))
                                    bearerToken = await getAuthorizeToken();
                                if (!string.IsNullOrEmpty(bearerToken.access_token))
                                {
                                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + bearerToken.access_token);
                                }
                                return await ReturnAPIResponse(objReq);
                            }
                    }
                }
                // Null until the generic SendRequest has stored a response; reached only when the
                // request fails ValidateParameter.
                return this.response;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ReturnAPIResponse
        /// </summary>
        /// <param name="objReq"></param>
        /// <returns></returns>
        private async Task<HttpResponseMessage> ReturnAPIResponse(IRequestAPI objReq)
        {
            // The query string is appended as given, with no separator added: APIendPoint
            // "api/items" and QueryParameter "?id=5" give "api/items?id=5", resolved against
            // client.BaseAddress.
            string endPoint = $"{objReq.APIendPoint}{objReq.QueryParameter}";
            SendLogToProject($"generated url : {endPoint}", LogType.Normal);
            prepareHttpRequestMessage(objReq);
            switch (objReq.RequestType)
            {
                case ReqType.HttpGet: return await client.GetAsync(endPoint);
                case ReqType.HttpPost: return await client.PostAsync(endPoint, GetReqData(objReq.PostData));
                // HttpPut and HttpDelete are not sent; the last stored response, possibly null, is
                // returned.
                default: return this.response;
            }
        }
        /// <summary>
        /// build the http request message for the api call
        /// </summary>
        /// <param name="objReq"></param>
        private void prepareHttpRequestMessage(IRequestAPI objReq)
        {
            // Escapes base plus endpoint without the query string, and picks POST for every type
            // that is not HttpGet.
            request = new HttpRequestMessage(objReq.RequestType == ReqType.HttpGet ? HttpMethod.Get : HttpMethod.Post, Uri.EscapeUriString(client.BaseAddress.ToString() + objReq.APIendPoint));
            request.Content = GetReqData(objReq.PostData);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            if (objReq.AuthType == AuthType.Authorize)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken.access_token);
        }

        private HttpContent GetReqData(object postData)
        {
            if (postData != null)
            {
                return new StringContent(JsonConvert.SerializeObject(postData), Encoding.UTF8, "application/json");
            }
            else
            {
                // A null body becomes empty content, and a "Post Data Not Found" message is logged
                // after passing through Logger.ToStackFrame.
                SendLogToProject(Logger.ToStackFrame("Post Data Not Found"),LogType.Normal);
                return new StringContent("");
            }
        }

        /// <summary>
        /// ValidateParameter
        /// </summary>
        /// <param name="objReq"></param>
        /// <returns></returns>
        private bool ValidateParameter(IRequestAPI objReq)
        {
            string errMessage = string.Empty;
            // The only rule is a non-empty APIendPoint; a null objReq throws
            // NullReferenceException here.
            if (string.IsNullOrEmpty(objReq.APIendPoint))
            {
                errMessage = "API Url should not empty";
            }
            return errMessage.Equals(string.Empty);
        }

        public void Dispose()
        {
            // Setting the fields to null makes a second Dispose call do nothing.
            if (client != null)
            {
                client.Dispose();
                client = null;
                bearerToken = null;
            }

            if (request != null)
            {
                request.Dispose();
                request = null;
            }
        }
    }

    /// <summary>
    /// Shape of the login reply that getAuthorizeToken deserializes by property name; only
    /// access_token is used here.
    /// </summary>
    public class LoginResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string userMenu { get; set; }
        public string userName { get; set; }
        public string hfr { get; set; }

    }
}
