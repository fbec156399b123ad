// Stand-in for the vendor's backup portal (not the real service). It is written only from the calls
// the SybeFen client makes (src/Functions/ServerClient.cs and its callers) and does real work on
// what it receives: one account, its rows, logs, settings and tokens, kept in memory and saved to a
// JSON file after every change.
//
// Start (binds to 127.0.0.1 only):
//   cd stubs/portal && dotnet run -- --port 5080 [--data /path/portal-data.json] [--download-dir /path]
//        [--user demo --password demo123] [--ftp-host 127.0.0.1 --ftp-port 21 --ftp-user backup --ftp-pass backup]
// Each flag overrides the matching "Portal" key of appsettings.json (Port, DataFile, DownloadDir,
// UserName, Password, FtpHost, FtpPort, FtpUserName, FtpPass; also StorageLimitBytes, AppVersion,
// InstallerUrl as --Portal:Key=value). Without --port, an explicit --urls is honoured.
// Defaults: data file <bin dir>/portal-data.json (uploaded logs go to "logfiles" beside it),
// download dir ~/Downloads.
//
// Routes: POST /Auth/{Login,TokenControl,GetAppVersion}, POST /Server/<name> (see Handle below) and
// the test-only POST /Test/SetPaid (paid=true|false, form or query): the only way to mark the
// subscription paid; and the test-only POST /Test/SetAppVersion (version, url). By default the account's service is unpaid (expired, Status false).
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Configuration.AddCommandLine(args, new Dictionary<string, string>
{
    ["--port"] = "Portal:Port", ["--data"] = "Portal:DataFile", ["--download-dir"] = "Portal:DownloadDir",
    ["--user"] = "Portal:UserName", ["--password"] = "Portal:Password", ["--ftp-host"] = "Portal:FtpHost",
    ["--ftp-port"] = "Portal:FtpPort", ["--ftp-user"] = "Portal:FtpUserName", ["--ftp-pass"] = "Portal:FtpPass",
});
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
var app = builder.Build();

var cfg = app.Configuration.GetSection("Portal");
string Cfg(string key, string def) => string.IsNullOrWhiteSpace(cfg[key]) ? def : cfg[key]!;
var dataFile = Path.GetFullPath(Cfg("DataFile", Path.Combine(AppContext.BaseDirectory, "portal-data.json")));
var logDir = Path.Combine(Path.GetDirectoryName(dataFile)!, "logfiles");
var downloadDir = Path.GetFullPath(Cfg("DownloadDir", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")));
string account = Cfg("UserName", "demo"), password = Cfg("Password", "demo123");
string ftpHost = Cfg("FtpHost", "127.0.0.1"), ftpUser = Cfg("FtpUserName", "backup"), ftpPass = Cfg("FtpPass", "backup");
int ftpPort = int.Parse(Cfg("FtpPort", "21"));
long limit = long.Parse(Cfg("StorageLimitBytes", (5L << 30).ToString()));
if (cfg["Port"] is { Length: > 0 } port && (args.Any(a => a.StartsWith("--port")) || string.IsNullOrEmpty(app.Configuration["urls"])))
{ app.Urls.Clear(); app.Urls.Add($"http://127.0.0.1:{port}"); }
Directory.CreateDirectory(Path.GetDirectoryName(dataFile)!);
try { Directory.CreateDirectory(downloadDir); } catch (IOException) { }

var jsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
// ---- state: { Counters: {table: lastId}, Users: {name: {Id, Service, Tokens, Backup, SubFile, VersionedFileData, Logs, Settings, AppVersion}} }
var db = File.Exists(dataFile) ? JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject() : new JsonObject();
var users = Obj(db, "Users");
var counters = Obj(db, "Counters");
if (users[account] is not JsonObject)
{
    var id = Next("User");
    users[account] = new JsonObject { ["Id"] = id, ["Service"] = ServiceNode(false, id) };
}
var tokens = new Dictionary<string, string>();   // issued token -> user name
foreach (var (name, u) in users)
    foreach (var t in Arr(u!.AsObject(), "Tokens")) tokens[(string)t!] = name;
Save();

app.MapMethods("/{area}/{name}", ["GET", "POST"], async (HttpContext ctx, string area, string name) =>
{
    var req = ctx.Request;
    var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    foreach (var q in req.Query) form[q.Key] = q.Value.ToString();
    JsonNode? body = null;
    IFormFile? file = null;
    if (req.HasFormContentType)
    {
        var f = await req.ReadFormAsync();
        foreach (var kv in f) form[kv.Key] = kv.Value.ToString();
        file = f.Files["file"];
    }
    else
    {
        var text = await new StreamReader(req.Body).ReadToEndAsync();
        try { if (!string.IsNullOrWhiteSpace(text)) body = JsonNode.Parse(text); }
        catch (JsonException) { return Reply(Fail("Invalid JSON body")); }
    }
    var route = $"{area}/{name}";
    string auth = req.Headers["auth"].ToString();
    string? userName;
    lock (db) userName = tokens.GetValueOrDefault(auth);

    // Routes that wait on the network or the disk run outside the lock.
    if (route == "Server/IsWorkedFtp" && userName != null)
    {
        using var tcp = new TcpClient();
        try { await tcp.ConnectAsync(ftpHost, ftpPort).WaitAsync(TimeSpan.FromSeconds(3)); }
        catch (Exception e) when (e is SocketException or TimeoutException) { return Reply(Fail($"FTP {ftpHost}:{ftpPort} unreachable")); }
        return Reply(Ok());
    }
    if (route == "Server/SaveLogFile" && userName != null)
    {
        if (file == null || file.Length == 0) return Reply(Fail("No file"));
        var dir = Path.Combine(logDir, userName);
        Directory.CreateDirectory(dir);
        var target = Path.Combine(dir, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}_{Path.GetFileName(file.FileName)}");
        await using (var fs = File.Create(target)) await file.CopyToAsync(fs);
        return Reply(new JsonObject { ["status"] = true, ["file"] = Path.GetFileName(target) });
    }
    lock (db) return Reply(Handle(route, auth, userName, form, body));
});
app.MapFallback(() => Reply(Fail("Unknown route")));
app.Run();

JsonObject Handle(string route, string auth, string? userName, Dictionary<string, string> form, JsonNode? body)
{
    switch (route)
    {
        case "Auth/Login":
            if (!string.Equals(form.GetValueOrDefault("userName"), account, StringComparison.OrdinalIgnoreCase)
                || form.GetValueOrDefault("password") != password)
                return Fail("Wrong user name or password");
            var tk = Issue(account);
            Save();
            return new JsonObject { ["status"] = true, ["token"] = tk };
        case "Auth/TokenControl":
        {
            if (userName == null) return Fail("Unknown token");
            var res = new JsonObject { ["status"] = true };
            // A fresh token is handed out only when the subscription differs from the one the token carries.
            var held = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(auth)));
            if (!JsonNode.DeepEquals(held?["Service"], User(userName)["Service"])) { res["token"] = Issue(userName); Save(); }
            return res;
        }
        case "Auth/GetAppVersion":
            return new JsonObject { ["status"] = true, ["version"] = Cfg("AppVersion", ""), ["url"] = Cfg("InstallerUrl", "") };
        case "Test/SetAppVersion":
            // Test-only: the newest client version and installer that GetAppVersion names.
            cfg["AppVersion"] = form.GetValueOrDefault("version") ?? "";
            cfg["InstallerUrl"] = form.GetValueOrDefault("url") ?? "";
            return new JsonObject { ["status"] = true };
        case "Test/SetPaid":
        {
            var who = form.GetValueOrDefault("userName") ?? account;
            if (!bool.TryParse(form.GetValueOrDefault("paid"), out var paid)) return Fail("paid=true|false required");
            if (users[who] is not JsonObject tu) return Fail("Unknown user");
            tu["Service"] = ServiceNode(paid, Int(tu["Id"]));
            Save();
            return Ok(tu["Service"]!.DeepClone());
        }
    }
    if (!route.StartsWith("Server/")) return Fail($"Unknown route {route}");
    if (userName == null) return Fail("Not signed in");
    var u = User(userName);
    var name = route["Server/".Length..];
    var rows = (body as JsonArray ?? (body is JsonObject o ? new JsonArray(o.DeepClone()) : new JsonArray())).OfType<JsonObject>().ToList();
    switch (name)
    {
        case "GetDataCount":
            return new JsonObject
            {
                ["status"] = true, ["backupCount"] = Arr(u, "Backup").Count,
                ["fileCount"] = Arr(u, "SubFile").Count, ["versionedFileCount"] = Arr(u, "VersionedFileData").Count,
            };
        case "GetDataBackup" or "GetDataFile" or "GetDataVersionedFile":
        {
            var table = name switch { "GetDataBackup" => "Backup", "GetDataFile" => "SubFile", _ => "VersionedFileData" };
            int.TryParse(form.GetValueOrDefault("skip"), out var skip);
            var page = Arr(u, table).OfType<JsonObject>().OrderBy(r => Int(r["Id"])).Skip(Math.Max(skip, 0)).Take(500);
            return new JsonObject { ["status"] = true, ["backup"] = new JsonArray(page.Select(r => r.DeepClone()).ToArray()) };
        }
        case "GetLogs":
        {
            var logs = Arr(u, "Logs").OfType<JsonObject>().OrderByDescending(r => Int(r["Id"])).Take(1000);
            return new JsonObject { ["status"] = true, ["data"] = new JsonArray(logs.Select(r => r.DeepClone()).ToArray()) };
        }
        case "SetLog":
        {
            string[] types = ["Info", "Download", "Delete", "Success", "Error"];
            var tn = body?["type"];
            int type = tn is JsonValue v && v.TryGetValue<string>(out var s) && Array.IndexOf(types, s) is >= 0 and var ix ? ix : Int(tn);
            if (type is < 0 or > 4) type = 0;
            var logs = Arr(u, "Logs");
            logs.Add(new JsonObject
            {
                ["Id"] = Next("Log"), ["UserId"] = Int(u["Id"]), ["Type"] = types[type], ["TypeId"] = type,
                ["Content"] = Str(body?["message"]) ?? "", ["EntryDate"] = DateTime.UtcNow.ToString("o"), ["ClientDate"] = body?["date"]?.DeepClone(),
            });
            while (logs.Count > 10000) logs.RemoveAt(0);
            break;
        }
        case "GetUserSettings":
        {
            var st = Settings(u);
            return new JsonObject
            {
                ["status"] = true, ["DefaultDownloadPath"] = st["DefaultDownloadPath"]!.DeepClone(),
                ["data"] = new JsonObject { ["DefaultDownloadPath"] = st["DefaultDownloadPath"]!.DeepClone(), ["IsRemoteControl"] = false, ["IsNotify"] = st["IsNotify"]!.DeepClone() },
            };
        }
        case "UserSettingsSave":
        {
            var st = Settings(u);
            if (form.TryGetValue("defaultDownloadPath", out var dp) && dp.Trim() != "") st["DefaultDownloadPath"] = dp.Trim();
            if (form.TryGetValue("isNotify", out var nt))
            {
                if (!bool.TryParse(nt, out var notify)) return Fail("isNotify must be true or false");
                st["IsNotify"] = notify;
            }
            Save();
            return new JsonObject { ["status"] = true };
        }
        case "FolderSettingsSave":
        {
            var row = int.TryParse(form.GetValueOrDefault("id"), out var id) ? Find(u, "Backup", id) : null;
            if (row == null) return Fail("Unknown backup");
            var path = form.GetValueOrDefault("path");
            if (!string.IsNullOrEmpty(path) && Norm(path) != Norm(Str(row["Path"]))) return Fail("Path does not match the backup");
            if (!int.TryParse(form.GetValueOrDefault("typeId"), out var typeId) || !int.TryParse(form.GetValueOrDefault("periodId"), out var periodId)
                || !int.TryParse(form.GetValueOrDefault("deletePeriodId"), out var delId) || !int.TryParse(form.GetValueOrDefault("backupWithExtension"), out var withExt))
                return Fail("Invalid settings");
            row["BackupTypeId"] = typeId; row["BackupPeriodId"] = periodId; row["DeletePeriodType"] = delId;
            row["BackupWithExtension"] = withExt; row["SelectedExtensions"] = form.GetValueOrDefault("extensions") ?? "";
            Save();
            return new JsonObject { ["status"] = true };
        }
        case "AddBackupData":
        {
            if (body is not JsonObject b) return Fail("Backup row expected");
            var row = Add(u, "Backup", b);
            row["UstId"] ??= 0;
            Save();
            return Ok(row.DeepClone());
        }
        case "SubFolderAdd" or "FileAdd":
        {
            // Parent folders are found by path: rows stored earlier, then rows of this same batch.
            var byPath = new Dictionary<string, int>();
            foreach (var r in Arr(u, "Backup").OfType<JsonObject>()) byPath[Norm(Str(r["Path"]))] = Int(r["Id"]);
            var added = new JsonArray();
            foreach (var r in rows)
            {
                var row = Add(u, name == "FileAdd" ? "SubFile" : "Backup", r);
                var parent = Parent(Str(row["Path"]));
                var parentId = parent != null && byPath.TryGetValue(Norm(parent), out var pid) ? pid : 0;
                if (name == "FileAdd") { if (Int(row["FolderId"]) == 0 && parentId > 0) row["FolderId"] = parentId; }
                else
                {
                    if (parentId > 0) row["UstId"] = parentId; else row["UstId"] ??= 0;
                    byPath[Norm(Str(row["Path"]))] = Int(row["Id"]);
                }
                added.Add(row.DeepClone());
            }
            Save();
            return Ok(added);
        }
        case "BackupUpdate" or "FileUpdate" or "FileBackedupUpdate" or "FileMarkDeleteUpdate" or "FileUnMarkDeleteUpdate" or "UpdateVersionFile" or "VersionFileUpdate":
        {
            var table = name.StartsWith("Backup") ? "Backup" : name.StartsWith("File") ? "SubFile" : "VersionedFileData";
            foreach (var r in rows) Upsert(u, table, r);
            Save();
            break;
        }
        case "BackupRemove" or "FileRemove" or "RemoveVersionFile":
            Remove(u, name == "BackupRemove" ? "Backup" : name == "FileRemove" ? "SubFile" : "VersionedFileData", rows.Select(r => Int(r["Id"])));
            Save();
            break;
        case "SuccessDeleteData":
        {
            string[] kinds = ["BackupData", "Folder", "SubFile", "VersionFile"];
            foreach (var r in rows)
            {
                var kn = r["DeleteDataType"];
                int kind = kn is JsonValue v && v.TryGetValue<string>(out var s) ? Array.IndexOf(kinds, s) : Int(kn);
                if (kind is < 0 or > 3) return Fail($"Unknown DeleteDataType for Id {Int(r["Id"])}");
                Remove(u, kind <= 1 ? "Backup" : kind == 2 ? "SubFile" : "VersionedFileData", [Int(r["Id"])]);
            }
            Save();
            break;
        }
        case "CreateVersionFile" or "CreateVersionBackupFile":
        {
            if (body is not JsonObject src) return Fail("Row expected");
            var isRoot = name == "CreateVersionBackupFile";
            var id = Int(src["Id"]);
            var stored = Find(u, isRoot ? "Backup" : "SubFile", id);
            if (stored == null) return Fail("Unknown file");
            var rootId = isRoot ? id : Int(src["RootFolderId"]) is > 0 and var rf ? rf : Int(stored["RootFolderId"]);
            var fileName = Str(src["Name"]) ?? Str(stored["Name"]) ?? "file";
            var bp = Str(src["BackedupPath"]) ?? Str(stored["BackedupPath"]) ?? "/" + fileName;
            var cut = bp.LastIndexOf('/');
            var folder = $"/{rootId}" + (cut > 0 ? bp[..cut] : "");
            string stem = Path.GetFileNameWithoutExtension(fileName), ext = Path.GetExtension(fileName);
            var versions = Arr(u, "VersionedFileData").OfType<JsonObject>().ToList();
            bool Mine(JsonObject v) => Int(v["FileId"]) == (isRoot ? 0 : id) && Int(v["RootId"]) == rootId && (v["IsRootFile"] is JsonValue b && b.TryGetValue<bool>(out var br) && br) == isRoot;
            // Numbers only grow per file (a removed version's name is not handed out again).
            var seq = Obj(u, "VersionSeq");
            var seqKey = isRoot ? $"root{rootId}" : $"file{id}";
            int n = Math.Max(Int(seq[seqKey]), versions.Count(Mine));
            string vName, remote;
            do { n++; vName = $"{stem}.v{n}"; remote = $"{folder}/{vName}{ext}"; }
            while (versions.Any(v => Str(v["RemotePath"]) == remote || (Mine(v) && Str(v["VersionName"]) == vName)));
            seq[seqKey] = n;
            var ver = new JsonObject
            {
                ["Id"] = Next("VersionedFileData"), ["FileId"] = isRoot ? 0 : id, ["RootId"] = rootId, ["IsRootFile"] = isRoot,
                ["UserId"] = Int(u["Id"]), ["VersionName"] = vName, ["Name"] = fileName, ["RemoteFolder"] = folder, ["RemotePath"] = remote,
                ["Size"] = (src["Size"] ?? stored["Size"])?.DeepClone() ?? 0, ["IsMoved"] = false, ["IsDeleted"] = false,
                ["CreatedDate"] = DateTimeOffset.Now.ToString("o"), ["BackupDate"] = null, ["Sira"] = 0,
            };
            Arr(u, "VersionedFileData").Add(ver);
            Save();
            return Ok(ver.DeepClone());
        }
        case "SetAppVersion":
            if (Str(body?["version"]) is not { Length: > 0 } version) return Fail("version required");
            u["AppVersion"] = version;
            Save();
            break;
        case "CheckFilesServerless" or "UnMarkDeleteFileConfirm":
        {
            var unknown = rows.Select(r => Int(r["Id"])).Where(id => Find(u, "SubFile", id) == null).ToList();
            if (unknown.Count > 0) return Fail("Unknown file ids: " + string.Join(",", unknown));
            break;
        }
        default:
            return Fail($"Unknown route {route}");
    }
    return Ok();
}

// ---- helpers
JsonObject User(string name) => users[name]!.AsObject();
JsonObject Ok(JsonNode? data = null) => new() { ["status"] = true, ["data"] = data, ["message"] = "" };
JsonObject Fail(string message) => new() { ["status"] = false, ["data"] = null, ["message"] = message };
IResult Reply(JsonObject o) => Results.Content(o.ToJsonString(jsonOut), "application/json; charset=utf-8");
JsonObject Obj(JsonObject o, string key) => o[key] as JsonObject ?? (JsonObject)(o[key] = new JsonObject())!;
JsonArray Arr(JsonObject o, string key) => o[key] as JsonArray ?? (JsonArray)(o[key] = new JsonArray())!;
string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : n?.ToString();
int Int(JsonNode? n) => n is not JsonValue v ? 0
    : v.TryGetValue<int>(out var i) ? i : v.TryGetValue<long>(out var l) ? (int)l : v.TryGetValue<double>(out var d) ? (int)d
    : v.TryGetValue<string>(out var s) && int.TryParse(s, out var p) ? p : 0;
int Next(string table) { var id = Int(counters[table]) + 1; counters[table] = id; return id; }
string Norm(string? path) => (path ?? "").TrimEnd('/', '\\');
string? Parent(string? path)
{
    var s = Norm(path);
    var i = s.LastIndexOfAny(['/', '\\']);
    return i < 0 ? null : i == 0 ? s[..1] : i == 2 && s[1] == ':' ? s[..3] : s[..i];
}
JsonObject? Find(JsonObject u, string table, int id) => Arr(u, table).OfType<JsonObject>().FirstOrDefault(r => Int(r["Id"]) == id);
JsonObject Add(JsonObject u, string table, JsonObject row)
{
    var r = (JsonObject)row.DeepClone();
    r["Id"] = Next(table);
    r["UserId"] = Int(u["Id"]);
    Arr(u, table).Add(r);
    return r;
}
void Upsert(JsonObject u, string table, JsonObject row)
{
    var id = Int(row["Id"]);
    var r = id > 0 ? Find(u, table, id) : null;
    if (r == null)
    {
        if (id <= 0) { Add(u, table, row); return; }
        r = (JsonObject)row.DeepClone();              // unknown Id: keep the client's Id
        r["UserId"] = Int(u["Id"]);
        if (Int(counters[table]) < id) counters[table] = id;
        Arr(u, table).Add(r);
        return;
    }
    foreach (var (k, v) in row)
        if (k is not "Id" and not "UserId") r[k] = v?.DeepClone();
}
void Remove(JsonObject u, string table, IEnumerable<int> ids)
{
    var set = ids.ToHashSet();
    var a = Arr(u, table);
    for (var i = a.Count - 1; i >= 0; i--)
        if (set.Contains(Int(a[i]?["Id"]))) a.RemoveAt(i);
}
JsonObject Settings(JsonObject u)
{
    var st = Obj(u, "Settings");
    st["DefaultDownloadPath"] ??= downloadDir;
    st["IsNotify"] ??= true;
    return st;
}
JsonObject ServiceNode(bool paid, int id)
{
    var now = DateTimeOffset.Now;
    return new JsonObject
    {
        ["Id"] = id, ["EntryDate"] = (paid ? now : now.AddDays(-31)).ToString("o"),
        ["ExpiredDate"] = (paid ? now.AddYears(1) : now.AddDays(-1)).ToString("o"),
        ["Status"] = paid, ["StartService"] = paid,
        ["ServicePackage"] = new JsonObject { ["Limit"] = limit, ["StorageUnit"] = 3 },
    };
}
string Issue(string name)
{
    var u = User(name);
    var t = new JsonObject
    {
        ["FtpHost"] = ftpHost, ["FtpUserName"] = ftpUser, ["FtpPass"] = ftpPass, ["Service"] = u["Service"]!.DeepClone(), ["backupType"] = 0,
        ["UserId"] = Int(u["Id"]), ["UserName"] = name, ["Nonce"] = Guid.NewGuid().ToString("N"), ["IssuedAt"] = DateTimeOffset.Now.ToString("o"),
    };
    var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(t.ToJsonString(jsonOut)));
    Arr(u, "Tokens").Add(token);
    tokens[token] = name;
    return token;
}
void Save()
{
    var tmp = dataFile + ".tmp";
    File.WriteAllText(tmp, db.ToJsonString(new JsonSerializerOptions(jsonOut) { WriteIndented = true }));
    File.Move(tmp, dataFile, true);
}
