// A stand-in for the audit web service the app calls. It answers the methods under /json/jsondata.asmx/ in the
// JSONP form the app strips (callback + "(" + JSON + ")"), takes posted audits on /api/ams/audit, serves the
// contract PDF (/contracts/<file>) and the company logos (/logos/<file>), works from data.json, keeps what it
// receives in memory, logs every call to stdout (GET /log returns the lines, GET /state what was kept) and, when
// AUDIT_STORAGE is set, creates the public "images" container in Azurite. It listens on 127.0.0.1 only.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
builder.Logging.AddFilter("Microsoft.AspNetCore.Server.Kestrel", LogLevel.Error);
var config = builder.Configuration;

// Addresses: --urls (or ASPNETCORE_URLS); by default http://127.0.0.1:5080, and https://127.0.0.1:5443 when the
// PEM certificate is given (AUDIT_CERT, with its key in AUDIT_CERT_KEY or in the same file). Only the port of each
// address is used: every endpoint binds to 127.0.0.1.
var certFile = config["AUDIT_CERT"];
var certKey = config["AUDIT_CERT_KEY"];
var hasCert = !string.IsNullOrEmpty(certFile);
var urls = config["urls"];
if (string.IsNullOrEmpty(urls))
{
    urls = "http://127.0.0.1:5080" + (hasCert ? ";https://127.0.0.1:5443" : "");
}
builder.WebHost.ConfigureKestrel(kestrel =>
{
    foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
    {
        var secure = url.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
        var port = int.Parse(url.TrimEnd('/').Split(':').Last());
        if (secure && !hasCert)
        {
            throw new InvalidOperationException("An https address needs AUDIT_CERT (and AUDIT_CERT_KEY): PEM files");
        }
        kestrel.Listen(IPAddress.Loopback, port, listen =>
        {
            if (secure)
            {
                listen.UseHttps(X509Certificate2.CreateFromPemFile(certFile, string.IsNullOrEmpty(certKey) ? null : certKey));
            }
        });
    }
});

// The data file (AUDIT_DATA, default data.json beside the program); contracts/ and logos/ sit beside it.
var dataPath = Path.GetFullPath(config["AUDIT_DATA"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
var data = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
var filesDir = Path.GetDirectoryName(dataPath);
var apiKey = (string)data["ApiKey"];
var caching = data["DataForCaching"].AsObject();
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

// What the service keeps, all under one lock.
var gate = new object();
var logLines = new List<string>();
var subContractors = new JsonArray();
var headers = new Dictionary<string, JsonObject>();
var employment = new JsonArray();
var audits = new JsonArray();
var bankDetails = data["BankDetails"].AsArray().Select(b => BankKey((string)b["BankAccountNumber"], (string)b["BankSortCode"])).ToHashSet();
int subbyCount = 0, headerCount = 1000, itemCount = 0;

var app = builder.Build();

void Log(string line)
{
    line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + line;
    lock (gate)
    {
        logLines.Add(line);
    }
    Console.WriteLine(line);
}

static string BankKey(string account, string sortCode)
{
    static string Clean(string s) => new string((s ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
    return Clean(account) + "/" + Clean(sortCode);
}

static JsonObject Msg(string message) => new JsonObject { ["Status"] = "0", ["Message"] = message };

string Quote(string s) => JsonSerializer.Serialize(s ?? "", json);

// The host:port the audits' BaseUrl names: the https endpoint when there is one (the app prefixes "https://").
string SecureHost(HttpContext ctx)
{
    var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses;
    var secure = addresses?.FirstOrDefault(a => a.StartsWith("https:", StringComparison.OrdinalIgnoreCase));
    return secure == null ? ctx.Request.Host.Value : new Uri(secure).Authority;
}

// Reads a call's parameters: query, form fields and files, or a JSON body. Returns the start of its log line.
async Task<(Dictionary<string, string> p, List<IFormFile> files, JsonNode body, string line)> ReadCall(HttpContext ctx, string name, IEnumerable<KeyValuePair<string, string>> extra)
{
    var req = ctx.Request;
    var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    var files = new List<IFormFile>();
    JsonNode body = null;
    foreach (var q in req.Query)
    {
        p[q.Key] = q.Value.ToString();
    }
    foreach (var e in extra)
    {
        p[e.Key] = e.Value;
    }
    if (req.HasFormContentType)
    {
        var form = await req.ReadFormAsync();
        foreach (var f in form)
        {
            p[f.Key] = f.Value.ToString();
        }
        files.AddRange(form.Files);
    }
    else if (req.ContentType?.Contains("json", StringComparison.OrdinalIgnoreCase) == true)
    {
        var text = await new StreamReader(req.Body).ReadToEndAsync();
        body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }
    var line = new StringBuilder(req.Method + " " + name);
    foreach (var kv in p)
    {
        line.Append(' ').Append(kv.Key).Append('=').Append(Quote(kv.Value));
    }
    foreach (var f in files)
    {
        line.Append(' ').Append(f.Name).Append('=').Append(Quote(f.FileName)).Append(' ').Append(f.Name).Append(".size=").Append(f.Length);
    }
    if (body != null)
    {
        line.Append(" body=").Append(body.ToJsonString(json));
    }
    return (p, files, body, line.ToString());
}

// Answers in the JSONP form when the call gave a callback, as plain JSON otherwise, and logs the call.
IResult Answer(Dictionary<string, string> p, string line, int status, JsonNode answer)
{
    var text = answer.ToJsonString(json);
    Log(line + " -> " + status + " " + (text.Length > 300 ? text[..300] + "..." : text));
    var callback = p.GetValueOrDefault("callback");
    return string.IsNullOrEmpty(callback)
        ? Results.Text(text, "application/json; charset=utf-8", Encoding.UTF8, status)
        : Results.Text(callback + "(" + text + ")", "application/javascript; charset=utf-8", Encoding.UTF8, status);
}

JsonObject Params(Dictionary<string, string> p, params string[] skip)
{
    var o = new JsonObject();
    foreach (var kv in p.Where(kv => !skip.Contains(kv.Key, StringComparer.OrdinalIgnoreCase)))
    {
        o[kv.Key] = kv.Value;
    }
    return o;
}

IResult Method(HttpContext ctx, string method, Dictionary<string, string> p, List<IFormFile> files, JsonNode body, string line)
{
    string Get(string key) => p.GetValueOrDefault(key) ?? "";
    IResult Ok(JsonNode answer) => Answer(p, line, 200, answer);
    IResult Fail(int status, string message) => Answer(p, line, status, Msg(message));

    if (Get("ApiKey") != apiKey)
    {
        return Fail(401, "Invalid API key");
    }
    switch (method.ToLowerInvariant())
    {
        case "getlogondata":
        {
            if (data["Companies"][Get("loginNumber")] is not JsonObject company)
            {
                return Fail(404, "Unknown company login number");
            }
            var o = company.DeepClone().AsObject();
            o.Remove("LogoFile");
            o["logo"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/logos/{company["LogoFile"]}";
            return Ok(new JsonArray(o));
        }
        case "audituserlogin":
        {
            var user = data["Users"].AsArray().FirstOrDefault(u =>
                string.Equals((string)u["Email"], Get("UserEmail"), StringComparison.OrdinalIgnoreCase) && (string)u["Password"] == Get("UserPassword"));
            if (user == null)
            {
                return Fail(401, "Invalid username or password");
            }
            var o = user.DeepClone().AsObject();
            o.Remove("Email");
            o.Remove("Password");
            return Ok(o);
        }
        case "getalldataforcaching":
        {
            var o = caching.DeepClone().AsObject();
            foreach (var audit in o["Audits"].AsArray())
            {
                audit["BaseUrl"] = SecureHost(ctx);
            }
            return Ok(o);
        }
        case "getinsuranceexcessbands":
            return Ok(caching["InsuranceExcessBands"].DeepClone());
        case "issubcontractorbankdetailsduplicate":
        {
            bool duplicate;
            lock (gate)
            {
                duplicate = bankDetails.Contains(BankKey(Get("BankAccountNumber"), Get("BankSortCode")));
            }
            return Ok(new JsonObject
            {
                ["IsDataDuplicate"] = duplicate ? "Y" : "N",
                ["Message"] = duplicate ? "These bank details are already held for another sub-contractor" : "These bank details are not held yet",
            });
        }
        case "uploadsubcontractor":
        {
            if (Get("OperatorName") == "")
            {
                return Ok(new JsonObject { ["NewSubbyStatus"] = "0", ["NewSubbyMessage"] = "Operator name is required", ["NewSubbyCode"] = "" });
            }
            string code;
            lock (gate)
            {
                code = $"SC{++subbyCount:D4}";
                var subby = Params(p, "ApiKey", "callback");
                subby["SubbyCode"] = code;
                subContractors.Add(subby);
                if (Get("BankAccountNumber") != "")
                {
                    bankDetails.Add(BankKey(Get("BankAccountNumber"), Get("BankSortCode")));
                }
            }
            return Ok(new JsonObject { ["NewSubbyStatus"] = "1", ["NewSubbyMessage"] = "Sub-contractor " + code + " created", ["NewSubbyCode"] = code });
        }
        case "uploadsubcontractoremploymenthistory":
        {
            if (Get("SubbyCode") == "" || Get("EmployerName") == "")
            {
                return Ok(new JsonObject { ["Code"] = "0", ["Message"] = "Sub-contractor code and employer name are required" });
            }
            lock (gate)
            {
                employment.Add(Params(p, "ApiKey", "callback"));
            }
            return Ok(new JsonObject { ["Code"] = "1", ["Message"] = "Employment history saved for " + Get("SubbyCode") });
        }
        case "createauditresponseheader":
        {
            var audit = caching["Audits"].AsArray().FirstOrDefault(a => (string)a["AuditVersionID"] == Get("AuditVersionID"));
            if (audit == null)
            {
                return Ok(new JsonObject { ["AuditResponseHeaderID"] = "", ["AuditResponseHeaderStatus"] = "0", ["AuditResponseHeaderMessage"] = "Unknown audit version" });
            }
            string id;
            lock (gate)
            {
                id = (++headerCount).ToString();
                var header = Params(p, "ApiKey", "callback");
                header["AuditResponseHeaderID"] = id;
                header["AuditID"] = (string)audit["AuditID"];
                header["Completed"] = false;
                header["Items"] = new JsonArray();
                headers[id] = header;
            }
            return Ok(new JsonObject { ["AuditResponseHeaderID"] = id, ["AuditResponseHeaderStatus"] = "1", ["AuditResponseHeaderMessage"] = "Audit response header created" });
        }
        case "createauditreponseitem":
        {
            lock (gate)
            {
                if (!headers.TryGetValue(Get("HeaderID"), out var header))
                {
                    return Fail(404, "Unknown audit response header");
                }
                var audit = caching["Audits"].AsArray().First(a => (string)a["AuditID"] == (string)header["AuditID"]);
                if (!audit["AuditGroups"].AsArray().SelectMany(g => g["AuditGroupQuestions"].AsArray()).Any(q => (string)q["AITEM"] == Get("ItemID")))
                {
                    return Fail(400, "Unknown item for this audit");
                }
                var item = Params(p, "ApiKey", "callback");
                item["AuditResponseItemID"] = (++itemCount).ToString();
                item["HasFile"] = files.Count > 0;
                item["FileSize"] = files.Sum(f => f.Length);
                header["Items"].AsArray().Add(item);
                return Ok(new JsonObject { ["Status"] = "1", ["Message"] = "Audit response item saved", ["AuditResponseItemID"] = itemCount.ToString() });
            }
        }
        case "completeauditresponse":
        {
            lock (gate)
            {
                if (!headers.TryGetValue(Get("AuditResponseHeaderID"), out var header))
                {
                    return Fail(404, "Unknown audit response header");
                }
                header["Completed"] = true;
                return Ok(new JsonObject { ["Status"] = "1", ["Message"] = "Audit response completed", ["Items"] = header["Items"].AsArray().Count });
            }
        }
        case "postcodelookup":
        {
            static string Clean(string s) => (s ?? "").Replace(" ", "").ToUpperInvariant();
            var found = data["Postcodes"].AsObject().FirstOrDefault(kv => Clean(kv.Key) == Clean(Get("PostCode"))).Value;
            return Ok(found?.DeepClone() ?? new JsonArray());
        }
        case "audit":
        {
            if (body is not JsonObject posted)
            {
                return Fail(400, "An audit (JSON object) is required");
            }
            lock (gate)
            {
                audits.Add(posted.DeepClone());
                return Ok(new JsonObject { ["Status"] = "1", ["Message"] = "Audit received", ["AuditID"] = posted["AuditID"]?.DeepClone(), ["Received"] = audits.Count });
            }
        }
        default:
            return Fail(404, "Unknown method " + method);
    }
}

async Task<IResult> Call(HttpContext ctx, string method, string logName, IEnumerable<KeyValuePair<string, string>> extra)
{
    try
    {
        var (p, files, body, line) = await ReadCall(ctx, logName, extra);
        return Method(ctx, method, p, files, body, line);
    }
    catch (Exception e) when (e is JsonException or InvalidDataException or IOException)
    {
        var p = new Dictionary<string, string> { ["callback"] = ctx.Request.Query["callback"].ToString() };
        return Answer(p, ctx.Request.Method + " " + logName + " " + ctx.Request.QueryString, 400, Msg("Bad request: " + e.Message));
    }
}

app.MapMethods("/json/jsondata.asmx/{method}", new[] { "GET", "POST" }, (HttpContext ctx, string method) => Call(ctx, method, method, []));

// The app posts audits to "/api/ams/audit" + "&ApiKey=...&callback=/" relative to its base address, so the
// parameters arrive in the path itself: /api/ams/audit&ApiKey=YOUR_API_KEY&callback=/
app.MapMethods("/api/ams/{**rest}", new[] { "GET", "POST" }, (HttpContext ctx, string rest) =>
{
    var parts = rest.Split('&');
    var extra = parts.Skip(1).Select(s => s.Split('=', 2)).Select(kv => KeyValuePair.Create(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : ""));
    return Call(ctx, parts[0] == "audit" ? "audit" : "unknown:" + parts[0], "api/ams/" + parts[0], extra.ToList());
});

IResult ServeFile(string folder, string file, string type)
{
    var path = Path.Combine(filesDir, folder, file);
    var found = Path.GetFileName(file) == file && File.Exists(path);
    Log($"GET /{folder}/{file} -> {(found ? 200 : 404)}" + (found ? $" {new FileInfo(path).Length} bytes" : ""));
    return found ? Results.File(path, type) : Results.NotFound();
}

app.MapGet("/contracts/{file}", (string file) => ServeFile("contracts", file, "application/pdf"));
app.MapGet("/logos/{file}", (string file) => ServeFile("logos", file, "image/png"));

app.MapGet("/log", () =>
{
    lock (gate)
    {
        return Results.Text(string.Concat(logLines.Select(l => l + "\n")), "text/plain; charset=utf-8");
    }
});

app.MapGet("/state", () =>
{
    lock (gate)
    {
        var state = new JsonObject
        {
            ["SubContractors"] = subContractors.DeepClone(),
            ["AuditHeaders"] = new JsonArray(headers.Values.Select(h => (JsonNode)h.DeepClone()).ToArray()),
            ["EmploymentHistory"] = employment.DeepClone(),
            ["Audits"] = audits.DeepClone(),
        };
        return Results.Text(state.ToJsonString(json), "application/json; charset=utf-8");
    }
});

app.MapFallback((HttpContext ctx) =>
{
    Log($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> 404 (no such call)");
    return Results.NotFound();
});

// Azurite: create the "images" container the app uploads photos and signatures to, with public read access to
// its blobs. Azurite may still be starting, so this tries for about 20 seconds before going on without it.
var storage = config["AUDIT_STORAGE"];
if (!string.IsNullOrEmpty(storage))
{
    var container = CloudStorageAccount.Parse(storage).CreateCloudBlobClient().GetContainerReference("images");
    var options = new BlobRequestOptions { RetryPolicy = new NoRetry(), MaximumExecutionTime = TimeSpan.FromSeconds(5) };
    for (var attempt = 1; ; attempt++)
    {
        try
        {
            await container.CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, options, null);
            await container.SetPermissionsAsync(new BlobContainerPermissions { PublicAccess = BlobContainerPublicAccessType.Blob }, null, options, null);
            Log("Storage: container 'images' ready with public blob access at " + container.Uri);
            break;
        }
        catch (Exception e) when (attempt < 40)
        {
            if (attempt == 1)
            {
                Console.WriteLine("Storage: waiting for Azurite (" + e.Message + ")");
            }
            await Task.Delay(500);
        }
        catch (Exception e)
        {
            Log("Storage: could not create container 'images': " + e.Message);
            break;
        }
    }
}

Log("Audit service: data " + dataPath + ", API key set, " + (hasCert ? "https on" : "https off"));
app.Run();
