// A POS back end's sync pass: read the encrypted connection file, take the pending rows over SQL
// Server, post them to the API with a bearer token, and mark them synced. Run by run-example.sh:
//   Example make-connection-file <settings.env> <file> | Example run <settings.env> <file>
using Ethics.HelperModules.ApiCallLogic;
using Ethics.HelperModules.DataContext;
using Ethics.HelperModules.ExtensionMethods;
using Ethics.HelperModules.Logging;
using Ethics.HelperModules.ReadConnection;
using Ethics.HelperModules.SyncLogic;
using Newtonsoft.Json.Linq;

// Each line holding '=' and not starting with '#' becomes a pair split at the first '=', so
// "A=b=c" gives key A with value "b=c"; a repeated key makes ToDictionary throw.
var settings = File.ReadAllLines(args[1]).Where(l => l.Contains('=') && !l.StartsWith("#"))
    .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
var connection = new ReadConnectionString(args[2]);
// This mode only writes the encrypted connection XML to args[2] and returns before any database or
// API work; a later run reads that file back.
if (args[0] == "make-connection-file")
{
    File.WriteAllText(args[2], connection.EncryptString($"<Connection><Server><sName>127.0.0.1,{settings["TDS_PORT"]}</sName><uName>{settings["DB_USER"]}</uName>"
        + $"<uPassword>{settings["DB_PASSWORD"]}</uPassword><uDbName>{settings["DB_NAME"]}</uDbName><uPCName>{Environment.MachineName}</uPCName></Server></Connection>"));
    return;
}

// Set before the repository is created, since the data helpers read this shared static.
SharedProperties.connectionString = connection.ConStr;
var config = new SyncSqlConfiguration { SyncId = 1, POS_SPName = "pos_sync_items", POS_SPStatus = "PENDING", JsonAliasName = "Items", ApiEndPoint = "api/sync/items" };
using var repository = new SyncSqlDataClientRepository { syncConfig = config, spName = config.POS_SPName };
SyncData pending = repository.GetPOSSyncData(config.POS_SPStatus);
Console.WriteLine($"sending {pending.RecordCount} pending rows");

// The token file is AES-encrypted with this key.
AESKey.Key = "example-key-0123456789abcdefghij";
// Key and IV are assigned before AuthorizeAPI is built and Login runs, so the token file is
// handled with them.
AESKey.Iv = "example-iv-01234";
using var api = new AuthorizeAPI(new ApiReq { BaseAddress = $"http://127.0.0.1:{settings["HTTP_PORT"]}/", UserName = settings["API_USER"], Password = settings["API_PASSWORD"], TokenDirPath = Path.GetDirectoryName(Path.GetFullPath(args[2])) });
await api.Login();
SyncData answer = await api.SendRequest<SyncData>(new SyncRequest { PostData = pending, APIendPoint = config.ApiEndPoint });
Console.WriteLine($"API answered: {answer.RecordCount} records, data {answer.Data}");

// Takes the "id" of each entry under "Items", so {"Items":[{"id":"7"},{"id":"9"}]} gives "7,9";
// null Data parses as "{}", giving an empty list.
repository.UpdateSyncFlag("SYNCED", string.Join(",", JObject.Parse((string)pending.Data ?? "{}")["Items"]?.Select(i => (string)i["id"]) ?? []));
// Queries again with the same status to show how many rows remain.
Console.WriteLine($"still pending: {repository.GetPOSSyncData(config.POS_SPStatus).RecordCount}");

/// <summary>
/// Defaults to an authorized HTTP POST; QueryParameter stays null unless set.
/// </summary>
class SyncRequest : IRequestAPI
{
    public AuthType AuthType { get; set; } = AuthType.Authorize;
    public ReqType RequestType { get; set; } = ReqType.HttpPost;
    public object PostData { get; set; }
    public string QueryParameter { get; set; }
    public string APIendPoint { get; set; }
}
