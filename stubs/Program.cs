// Stand-in, for tests and tries on a machine without them, for two servers CopySync talks to:
// - Synology DSM's File Station, only the login, download and upload calls that SynologySyncProvider makes;
// - the cloud clipboard service, GET and PUT /clipboard as CloudSyncProvider calls them, one body per Bearer key.
// Everything it is sent is kept in memory.
// A login's sid ends once it sat idle for session-timeout seconds (default 900), as on DSM.
// Start: dotnet run --project stubs -- --urls http://127.0.0.1:5080 --user alice --password secret
using System.Collections.Concurrent;

var app = WebApplication.CreateBuilder(args).Build();
string user = app.Configuration["user"] ?? "", password = app.Configuration["password"] ?? "";
var sessionTimeout = TimeSpan.FromSeconds(app.Configuration.GetValue("session-timeout", 900));
var sids = new ConcurrentDictionary<string, DateTime>();
var files = new ConcurrentDictionary<string, byte[]>();
var clipboards = new ConcurrentDictionary<string, byte[]>();

IResult Failure(int code) => Results.Json(new { success = false, error = new { code } });

// True while the request's sid is a live session; each use restarts its idle time
bool Active(HttpRequest request)
{
    var sid = request.Query["_sid"].ToString();
    if (!sids.TryGetValue(sid, out var lastUse) || DateTime.UtcNow - lastUse > sessionTimeout) return false;
    sids[sid] = DateTime.UtcNow;
    return true;
}

app.MapGet("/webapi/auth.cgi", (string account, string passwd) =>
{
    if (account != user || passwd != password) return Failure(400);
    var sid = Guid.NewGuid().ToString("N");
    sids[sid] = DateTime.UtcNow;
    return Results.Json(new { success = true, data = new { sid } });
});

// Any GET here with a live sid is a download; DSM instead picks the call by its api and method
// parameters.
app.MapGet("/webapi/entry.cgi", (HttpRequest request) =>
{
    if (!Active(request)) return Failure(119);
    return files.TryGetValue(request.Query["path"].ToString(), out var data) ? Results.Bytes(data, "application/octet-stream") : Results.NotFound();
});

app.MapPost("/webapi/entry.cgi", async (HttpRequest request) =>
{
    if (!Active(request)) return Failure(119);
    var form = await request.ReadFormAsync();
    var file = form.Files["file"]!;
    using var content = new MemoryStream();
    await file.CopyToAsync(content);
    files[form["path"].ToString().TrimEnd('/') + "/" + file.FileName] = content.ToArray();
    return Results.Json(new { success = true });
});

string? BearerKey(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && header.Length > 7 ? header[7..] : null;
}

app.MapGet("/clipboard", (HttpRequest request) =>
{
    var key = BearerKey(request);
    if (key == null) return Results.Unauthorized();
    return clipboards.TryGetValue(key, out var data) ? Results.Bytes(data, "application/json") : Results.NotFound();
});

app.MapPut("/clipboard", async (HttpRequest request) =>
{
    var key = BearerKey(request);
    if (key == null) return Results.Unauthorized();
    using var content = new MemoryStream();
    await request.Body.CopyToAsync(content);
    clipboards[key] = content.ToArray();
    return Results.Ok();
});

app.Run();
