// HTTP stand-ins: not the real services. One HttpListener on 127.0.0.1 at HTTP_PORT serves
// - the token API that AuthorizeAPI talks to (api/token, api/public/..., and api/... such as
//   api/common/test with a token it issued),
// - the SMS gateway that SMSApiConfig calls (sms/send),
// - the error-log collector that SendErrorLog.SendErrorLogToApi calls (session/authenticate,
//   dataset/call_kw), which appends the entries it receives to LOG_FILE. Like a JSON-RPC server it
//   answers a refused login with status 200 and an "error" in place of "result".
// Accounts come from stubs/settings.env; tokens and session ids are new random values each time.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIns
{
    public class HttpStandIns
    {
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        readonly ConcurrentDictionary<string, bool> sessions = new ConcurrentDictionary<string, bool>();
        readonly object logFileLock = new object();
        long jobId, logId;

        public HttpStandIns(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            (int status, string json) = path switch
            {
                "api/token" when request.HttpMethod == "POST" => Token(body),
                "sms/send" => Sms(request),
                "session/authenticate" when request.HttpMethod == "POST" => Authenticate(body),
                "dataset/call_kw" when request.HttpMethod == "POST" => CallKw(request, body),
                _ when path.StartsWith("api/") => Api(request, path, body),
                _ => (404, "{\"error\": \"not found\"}")
            };
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            response.OutputStream.Write(bytes);
            response.Close();
        }

        (int, string) Token(string body)
        {
            var form = System.Web.HttpUtility.ParseQueryString(body);
            if (form["grant_type"] != "password" || form["username"] != Program.Get("API_USER") || form["Password"] != Program.Get("API_PASSWORD"))
                return (400, "{\"error\": \"invalid_grant\", \"error_description\": \"The user name or password is incorrect.\"}");
            string token = NewId();
            tokens[token] = true;
            return (200, new JsonObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600, ["userName"] = form["username"] }.ToJsonString());
        }

        (int, string) Api(HttpListenerRequest request, string path, string body)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            if (!path.StartsWith("api/public/") && !(authorization.StartsWith("Bearer ") && tokens.ContainsKey(authorization.Substring(7))))
                return (401, "{\"Message\": \"Authorization has been denied for this request.\"}");
            // Past the token check these routes do no work: a POST gets its own body back, and
            // other methods get their query string as a flat JSON object.
            if (request.HttpMethod == "POST")
                return (200, body);
            var query = new JsonObject();
            foreach (string key in request.QueryString.AllKeys.Where(k => k != null)) query[key] = request.QueryString[key];
            return (200, query.ToJsonString());
        }

        (int, string) Sms(HttpListenerRequest request)
        {
            var query = request.QueryString;
            if (string.IsNullOrEmpty(query["number"]))
                return (400, "{\"ErrorCode\": \"400\", \"ErrorMessage\": \"number is required\"}");
            if (query["user"] != Program.Get("SMS_USER") || query["password"] != Program.Get("SMS_PASSWORD"))
                return (200, "{\"ErrorCode\": \"001\", \"ErrorMessage\": \"Login details cannot be blank or are incorrect\"}");
            long job = Interlocked.Increment(ref jobId);
            var data = new JsonArray();
            foreach (var (number, i) in query["number"].Split(',').Select((n, i) => (n.Trim(), i)))
                data.Add(new JsonObject
                {
                    ["Number"] = number,
                    ["MessageParts"] = new JsonArray(new JsonObject { ["MsgId"] = $"{job}-{i + 1}", ["PartId"] = 1, ["Text"] = query["text"] })
                });
            return (200, new JsonObject { ["ErrorCode"] = "000", ["ErrorMessage"] = "Done", ["JobId"] = job, ["MessageData"] = data }.ToJsonString());
        }

        (int, string) Authenticate(string body)
        {
            var p = JsonNode.Parse(body)?["params"];
            if ((string)p?["db"] != Program.Get("LOG_DB") || (string)p?["login"] != Program.Get("LOG_USER") || (string)p?["password"] != Program.Get("LOG_PASSWORD"))
                return (200, "{\"jsonrpc\": \"2.0\", \"error\": {\"code\": 200, \"message\": \"Access Denied\"}}");
            string session = NewId();
            sessions[session] = true;
            return (200, new JsonObject { ["jsonrpc"] = "2.0", ["result"] = new JsonObject { ["cache_hashes"] = new JsonObject { ["load_menus"] = session } } }.ToJsonString());
        }

        (int, string) CallKw(HttpListenerRequest request, string body)
        {
            if (!sessions.ContainsKey(request.Headers["session_id"] ?? ""))
                return (401, "{\"error\": \"session expired\"}");
            var p = JsonNode.Parse(body)?["params"];
            if ((string)p?["model"] != "store.error.log" || (string)p?["method"] != "create" || p?["args"] is not JsonArray entries)
                return (400, "{\"error\": \"only store.error.log create with a list of entries is served\"}");
            var ids = new JsonArray();
            lock (logFileLock)
            {
                File.AppendAllLines(Program.Get("LOG_FILE"), entries.Select(e => e.ToJsonString()));
                foreach (var _ in entries) ids.Add(++logId);
            }
            return (200, new JsonObject { ["jsonrpc"] = "2.0", ["result"] = ids }.ToJsonString());
        }
    }
}
