// STAND-IN: a small working replacement of the product's API and sign-in servers, which can't be
// had here. It serves what the desktop client's WebService calls, under the prefixes App.config
// names (/api/, /identity/, /app/, /site), from in-memory data seeded from seed.json (Store.cs).
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
// Every route is in this file. POST /test/reset and POST /api/notifications are for tests only.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using ApiServer;
using Microsoft.AspNetCore.Http.Json;

var builder = WebApplication.CreateBuilder(args);
// The client uses Newtonsoft with its default PascalCase names and enums as strings.
builder.Services.Configure<JsonOptions>(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.Converters.Add(new JsonStringEnumConverter());
});
var app = builder.Build();
var json = app.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<JsonOptions>>().Value.SerializerOptions;
var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"), json);
var listeners = new System.Collections.Concurrent.ConcurrentDictionary<WebSocket, byte>();
const int TokenLifetimeSeconds = 7 * 24 * 3600;
const int NotificationPageSize = 10;

app.UseWebSockets();
// One request at a time (the notification socket aside), so Store needs no locks.
var gate = new SemaphoreSlim(1, 1);
app.Use(async (ctx, next) =>
{
    if (ctx.WebSockets.IsWebSocketRequest) { await next(); return; }
    await gate.WaitAsync();
    try { await next(); } finally { gate.Release(); }
});

User UserOf(HttpContext ctx) => (User)ctx.Items["user"];
string Host(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

// ---- sign-in server ----
app.MapGet("/identity/.well-known/openid-configuration", (HttpContext ctx) =>
    Results.Json(new Dictionary<string, string> { ["issuer"] = Host(ctx) + "/identity", ["token_endpoint"] = Host(ctx) + "/identity/connect/token" }));

// OAuth2 password grant. A refusal is invalid_grant with the TokenResultCode name as error_description.
app.MapPost("/identity/connect/token", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    if (form["grant_type"] != "password")
        return Results.Json(new Dictionary<string, string> { ["error"] = "unsupported_grant_type" }, statusCode: 400);
    var user = store.Data.Users.FirstOrDefault(u => string.Equals(u.Email, form["username"], StringComparison.OrdinalIgnoreCase));
    var refusal = user == null || user.Password != form["password"] ? "IncorrectPassword" : user.Refusal;
    if (refusal != null)
        return Results.Json(new Dictionary<string, string> { ["error"] = "invalid_grant", ["error_description"] = refusal }, statusCode: 400);
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    store.Tokens[token] = (user.Email, DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds));
    return Results.Json(new Dictionary<string, object> { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = TokenLifetimeSeconds });
});

// ---- web pages the client only links to ----
app.MapGet("/app/avatars/{email}.png", (string email) =>
{
    var user = store.Data.Users.FirstOrDefault(u => u.Email == email && u.Avatar != null);
    return user == null ? Results.NotFound() : Results.Bytes(Convert.FromBase64String(user.Avatar), "image/png");
});
app.MapGet("/app/{**path}", (string path) => Results.Text($"Web app stand-in: /app/{path}"));
app.MapGet("/site/{**path}", (string path) => Results.Text($"Website stand-in: /site/{path}"));

// ---- tests only ----
app.MapPost("/test/reset", () => { store.Reset(); return Results.Ok(); });

// ---- API without a token ----
app.MapGet("/api/ping", () => Results.Text("API stand-in"));
app.MapPost("/api/alerts", (JsonNode alert) => { store.Received.Add(alert); return Results.Ok(); });

// ---- API with a bearer token (or ?access_token= for the websocket) ----
var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
{
    var ctx = context.HttpContext;
    var header = ctx.Request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ") ? header.Substring(7) : ctx.Request.Query["access_token"].ToString();
    if (!store.Tokens.TryGetValue(token, out var t) || t.ExpiresUtc < DateTime.UtcNow)
        return Results.Unauthorized();
    ctx.Items["user"] = store.Data.Users.First(u => u.Email == t.Email);
    ctx.Items["token"] = token;
    return await next(context);
});

api.MapGet("/date", () => DateTime.UtcNow);
api.MapGet("/user", (HttpContext ctx) => new { UserName = UserOf(ctx).Email, UserOf(ctx).FullName });
api.MapGet("/user/avatar", (HttpContext ctx) =>
    Results.Json(UserOf(ctx).Avatar == null ? "" : $"{Host(ctx)}/app/avatars/{Uri.EscapeDataString(UserOf(ctx).Email)}.png"));
api.MapPost("/user/timezone", (HttpContext ctx, TimeZoneChange body) =>
{
    try { TimeZoneInfo.FindSystemTimeZoneById(body.TimeZoneId ?? ""); }
    catch (TimeZoneNotFoundException) { return Results.BadRequest(); }
    UserOf(ctx).TimeZone = body.TimeZoneId;
    return Results.Ok();
});

api.MapGet("/settings", (HttpContext ctx) =>
{
    var settings = store.Data.Settings.DeepClone();
    settings["UserName"] = UserOf(ctx).FullName;
    settings["UserEmail"] = UserOf(ctx).Email;
    return Results.Json(settings);
});
// The user's own notification choices; refused when the company doesn't let the desktop change them.
api.MapPost("/settings/app", (HttpContext ctx, AppSettings body) =>
{
    if (store.Data.Settings["AllowChangeNotificationSettingsInDesktop"]?.GetValue<bool>() != true)
        return Results.StatusCode(403);
    store.Data.Settings["ScreenshotNotify"] = body.ScreenshotNotify;
    store.Data.Settings["ScreenshotNotifyPlaySound"] = body.PlaySound;
    UserOf(ctx).Language = body.Language;
    return Results.Ok();
});

api.MapGet("/projects", (HttpContext ctx) => store.Projects(UserOf(ctx)));
api.MapGet("/projects/weekly", (HttpContext ctx, Guid? currentPeriodId) =>
    new { Projects = store.Projects(UserOf(ctx)), WeeklyPeriods = store.WeeklyPeriods(UserOf(ctx)) });
api.MapGet("/periods/weekly", (HttpContext ctx) => store.WeeklyPeriods(UserOf(ctx)));
api.MapPost("/periods", (List<Period> periods) => { store.UpsertPeriods(periods); return Results.Ok(); });
api.MapPost("/notes", (List<Note> notes) => store.ApplyNotes(notes));
api.MapPost("/manualtime", (HttpContext ctx, ManualTimeRequest r) =>
{
    var errors = store.AddManualTime(UserOf(ctx), r.Date, r.StartTime, r.EndTime, r.ProjectId, r.NoteId);
    return errors.Count == 0
        ? Results.Json(new { Succeded = true, Errors = (object)null })
        : Results.Json(new { Succeded = false, Errors = errors }, statusCode: 400);
});

api.MapGet("/breaks", () => new { store.Data.Breaks });
api.MapPost("/breaks/periods", (ApiServer.BreakPeriod period) => store.AddBreak(period) ? Results.Ok() : Results.BadRequest());

api.MapPost("/reports/summary", (HttpContext ctx, SummaryQuery q) =>
    q.EDate.Date < q.SDate.Date || (q.EDate.Date - q.SDate.Date).TotalDays > 366
        ? Results.BadRequest()
        : Results.Json(store.SummaryReport(UserOf(ctx), q.SDate, q.EDate, q.Projects, q.Options)));
api.MapPost("/reports/monthly", (HttpContext ctx, MonthlyRequest r) =>
{
    var report = r.Month is >= 1 and <= 12 && r.Year is >= 2000 and <= 9999
        ? store.MonthlyReport(UserOf(ctx), r.Month, r.Year, r.Projects, r.Type) : null;
    return report == null ? Results.BadRequest() : Results.Json(report);
});

// Files arrive as multipart form data (field "file").
api.MapPost("/logs", async (HttpContext ctx) =>
{
    var file = (await ctx.Request.ReadFormAsync()).Files.FirstOrDefault();
    if (file == null) return Results.BadRequest();
    store.Files[$"logs/{UserOf(ctx).Email}/{file.FileName}"] = await ReadAll(file);
    return Results.Ok();
});
api.MapPost("/diagnostics", async (HttpContext ctx) =>
{
    var file = (await ctx.Request.ReadFormAsync()).Files.FirstOrDefault();
    if (file == null) return Results.BadRequest();
    var path = $"diagnostics/{Guid.NewGuid()}/{file.FileName}";
    store.Files[path] = await ReadAll(file);
    return Results.Json(path);
});
api.MapPost("/support", (SupportRequest r, HttpContext ctx) =>
{
    if (string.IsNullOrWhiteSpace(r.Subject) || (!string.IsNullOrEmpty(r.DiagnosticsBlobPath) && !store.Files.ContainsKey(r.DiagnosticsBlobPath)))
        return Results.BadRequest();
    store.Received.Add(JsonSerializer.SerializeToNode(r, json));
    return Results.Ok();
});
api.MapPost("/screenshots/{periodId:guid}", (Guid periodId, Screenshot s) =>
{
    if (string.IsNullOrEmpty(s.FileName) || s.OriginBytes == null || s.OriginBytes.Length == 0)
        return Results.BadRequest();
    store.Files[$"screenshots/{periodId}/{s.FileName}"] = s.OriginBytes;
    if (s.ResizedBytes != null) store.Files[$"screenshots/{periodId}/resized/{s.FileName}"] = s.ResizedBytes;
    return Results.Ok();
});
api.MapPost("/events", (JsonArray events) => { store.Received.Add(events); return Results.Ok(); });
api.MapPost("/usb-drives", (JsonObject drives) => { store.Received.Add(drives); return Results.Ok(); });

// ---- notifications ----
List<Notification> Unread() => store.Data.Notifications.Where(n => !n.IsRead).OrderByDescending(n => n.CreatedAt).ToList();
api.MapGet("/notifications/unread/count", () => Unread().Count);
api.MapGet("/notifications/unread", (string language = null) => Unread());
// Read ones, newest first, NotificationPageSize a page; page starts at 1.
api.MapGet("/notifications/read", (int page, string language = null) =>
{
    var read = store.Data.Notifications.Where(n => n.IsRead).OrderByDescending(n => n.CreatedAt).ToList();
    page = Math.Max(1, page);
    return new
    {
        TotalCount = read.Count, PageSize = NotificationPageSize, PageCount = (read.Count + NotificationPageSize - 1) / NotificationPageSize,
        CurrentPage = page, Items = read.Skip((page - 1) * NotificationPageSize).Take(NotificationPageSize).ToList()
    };
});
api.MapPost("/notifications/{id}/mark", (string id, bool isRead) =>
{
    var n = store.Data.Notifications.FirstOrDefault(x => x.Id == id);
    if (n == null) return Results.NotFound();
    n.IsRead = isRead;
    return Results.Ok();
});
api.MapPost("/notifications/{id}/unsubscribe", (string id) =>
{
    var n = store.Data.Notifications.FirstOrDefault(x => x.Id == id);
    if (n == null) return Results.NotFound();
    n.UserSubscribed = false;
    return Results.Ok();
});
api.MapPost("/notifications/negotiate", (HttpContext ctx) => new
{
    Url = $"ws://{ctx.Request.Host}/api/notifications/ws?access_token={ctx.Items["token"]}",
    ExpirationDate = store.Tokens[(string)ctx.Items["token"]].ExpiresUtc
});
// Listeners get one JSON notification per text message.
api.MapGet("/notifications/ws", async (HttpContext ctx) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
    listeners[socket] = 0;
    var buffer = new byte[1024];
    try
    {
        while (socket.State == WebSocketState.Open)
        {
            var r = await socket.ReceiveAsync(buffer, ctx.RequestAborted);
            if (r.MessageType == WebSocketMessageType.Close)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
    }
    catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
    finally { listeners.TryRemove(socket, out _); }
    return Results.Empty;
});
// Tests only: stores a regular notification (a command is only pushed) and pushes it to the listeners.
api.MapPost("/notifications", async (JsonObject body) =>
{
    if ((string)body["BaseType"] is null or "Regular")
    {
        var n = body.Deserialize<Notification>(json);
        n.Id ??= Guid.NewGuid().ToString();
        n.CreatedAt ??= DateTime.UtcNow.ToString("o");
        store.Data.Notifications.Add(n);
        body = JsonSerializer.SerializeToNode(n, json).AsObject();
    }
    var message = Encoding.UTF8.GetBytes(body.ToJsonString(json));
    foreach (var socket in listeners.Keys.Where(s => s.State == WebSocketState.Open))
    {
        try { await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (WebSocketException) { listeners.TryRemove(socket, out _); }
    }
    return Results.Ok();
});

app.Run();

static async Task<byte[]> ReadAll(IFormFile file)
{
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    return ms.ToArray();
}

record TimeZoneChange(string TimeZoneId);
record AppSettings(bool ScreenshotNotify, bool PlaySound, string Language);
record ManualTimeRequest(string Date, string StartTime, string EndTime, Guid ProjectId, long NoteId, string ApplicationLanguage);
record SummaryQuery(DateTime SDate, DateTime EDate, string Projects, string Options);
record MonthlyRequest(int Month, int Year, string Projects, string Type);
record SupportRequest(string Subject, string Description, string DiagnosticsBlobPath, string OSName);
record Screenshot(string FileName, byte[] OriginBytes, byte[] ResizedBytes);
