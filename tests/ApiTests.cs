/*
 * Exercises AuthorizeAPI end to end against the HTTP token service at Settings.HttpBase. It covers
 * logging in, caching the token encrypted on disk, and sending authorized, anonymous, GET and POST
 * requests. The test's dir serves as TokenDirPath. The constructor sets the static AES key and iv
 * used for the token file before any AuthorizeAPI is made. Messages raised through the static
 * OnSendLog event are gathered in messages, so a test can tell whether an instance logged in
 * afresh or reused the cached token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ethics.HelperModules.ApiCallLogic;
using Ethics.HelperModules.ExtensionMethods;
using Ethics.HelperModules.Logging;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    /// <summary>A request as a caller describes one.</summary>
    public class ItemRequest : IRequestAPI
    {
        /// <summary>
        /// The defaults describe an authorized GET to api/items, so each test overrides only the
        /// fields that differ.
        /// </summary>
        public AuthType AuthType { get; set; } = AuthType.Authorize;
        public ReqType RequestType { get; set; } = ReqType.HttpGet;
        public object PostData { get; set; }
        public string QueryParameter { get; set; }
        public string APIendPoint { get; set; } = "api/items";
    }

    public class EchoItem
    {
        /// <summary>
        /// Receives the echoed values as strings: for example, ?id=5&amp;name=tea comes back as id
        /// "5" and name "tea".
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>AuthorizeAPI against the token API stand-in.</summary>
    public class ApiTests : TempDirTests
    {
        /// <summary>
        /// Filled by Collect on every OnSendLog event while this instance is subscribed, and
        /// cleared between the phases of a test.
        /// </summary>
        readonly List<string> messages = new List<string>();

        public ApiTests()
        {
            // AESKey is static, so these values hold for every AuthorizeAPI in the process, and
            // the token file is written and read with them.
            AESKey.Key = "0123456789abcdef0123456789abcdef";
            AESKey.Iv = "fedcba9876543210";
            // OnSendLog is a static event, so Dispose must remove the handler or it would keep
            // collecting messages from later tests.
            AuthorizeAPI.OnSendLog += Collect;
        }

        void Collect(string message, LogType type) => messages.Add(message);

        public override void Dispose()
        {
            AuthorizeAPI.OnSendLog -= Collect;
            // The token file is named TokenDirPath + "\EILKEY.txt".
            File.Delete(dir + "\\EILKEY.txt");
            base.Dispose();
        }

        /// <summary>
        /// With no user name the request carries only the password, and the constructor then throws
        /// unless a cached token file already exists in dir.
        /// </summary>
        ApiReq Request(string user = null) => new ApiReq { BaseAddress = Settings.HttpBase, TokenDirPath = dir, UserName = user, Password = Settings.Get("API_PASSWORD") };

        [Fact]
        public async Task Login_CachesTheTokenForTheNextInstance()
        {
            // With nothing cached yet and no user name, the constructor refuses.
            Assert.Equal("username and password not found", Assert.Throws<Exception>(() => new AuthorizeAPI(Request())).Message);

            string token;
            using (var api = new AuthorizeAPI(Request(Settings.Get("API_USER"))))
            {
                var login = await api.Login();
                token = login.access_token;
                Assert.Equal(("bearer", Settings.Get("API_USER")), (login.token_type, login.userName));
                // The file at this path holds the token encrypted with the shared AES key, so the
                // plain token must not appear in it but must decrypt back.
                string file = File.ReadAllText(api.ValidateAndGenerateFilePath());
                Assert.DoesNotContain(token, file);
                Assert.Equal(token, file.ToDecryptEncryptedText());
            }
            // This message shows the instance found no cached token and called the API for one.
            Assert.Contains("token is empty call api for generate token", messages);

            messages.Clear();
            // No user name is given this time, and the constructor still succeeds because the
            // first instance left the token file behind.
            using (var api = new AuthorizeAPI(Request()))
            {
                // The query string is appended to APIendPoint unchanged, which the logged
                // generated url confirms.
                var item = await api.SendRequest<EchoItem>(new ItemRequest { QueryParameter = "?id=5&name=tea" });
                Assert.Equal(("5", "tea"), (item.id, item.name));
                // A POST sends PostData and the service echoes it back, so id "6" and name "rice"
                // return.
                item = await api.SendRequest<EchoItem>(new ItemRequest { RequestType = ReqType.HttpPost, PostData = new EchoItem { id = "6", name = "rice" } });
                Assert.Equal(("6", "rice"), (item.id, item.name));
            }
            Assert.DoesNotContain("token is empty call api for generate token", messages);
            Assert.Contains("generated url : api/items?id=5&name=tea", messages);
        }

        [Fact]
        public async Task Requests_WithoutAValidTokenLogInFirstOrAreRefused()
        {
            using (var api = new AuthorizeAPI(Request(Settings.Get("API_USER"))))
            {
                // AllowAnonymous returns the raw response rather than a deserialized object, and
                // the public echo turns ?a=1 into {"a":"1"}.
                var anonymous = await api.SendRequest(new ItemRequest { AuthType = AuthType.AllowAnonymous, APIendPoint = "api/public/echo", QueryParameter = "?a=1" });
                Assert.Equal("{\"a\":\"1\"}", await anonymous.Content.ReadAsStringAsync());
                // An empty endpoint yields null instead of a response.
                Assert.Null(await api.SendRequest(new ItemRequest { APIendPoint = "" }));
                Assert.Equal("5", (await api.SendRequest<EchoItem>(new ItemRequest { QueryParameter = "?id=5" })).id);
                // Overwrites the cache with a token that decrypts cleanly but that the service
                // will not accept.
                File.WriteAllText(api.ValidateAndGenerateFilePath(), "forged-token".ToAESSyncEncrypt());
            }
            // The cached token fails the check, which logs in again before the first request goes out.
            using (var api = new AuthorizeAPI(Request(Settings.Get("API_USER"))))
                Assert.Equal("6", (await api.SendRequest<EchoItem>(new ItemRequest { QueryParameter = "?id=6" })).id);

            var wrong = Request(Settings.Get("API_USER"));
            wrong.Password = "wrong";
            // Removes the valid token left by the previous instance, so this one has to log in
            // with the wrong password.
            File.Delete(dir + "\\EILKEY.txt");
            using (var api = new AuthorizeAPI(wrong))
            {
                // A failed login returns a result whose access_token is null instead of throwing.
                Assert.Null((await api.Login()).access_token);
                // A request after a failed login throws, carrying the service's refusal text.
                var refused = await Assert.ThrowsAsync<Exception>(() => api.SendRequest<EchoItem>(new ItemRequest()));
                Assert.Contains("Authorization has been denied", refused.Message);
            }
        }
    }
}
