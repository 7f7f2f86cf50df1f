// Stand-in for the orchestrator server: the login, vault and runtime-connection calls that
// PasswordSafe (002) and AgentCore (005) make, served from a JSON data file (orchestrator.json
// beside the program, or the file given with --data). Start it with --urls http://127.0.0.1:PORT.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var data = JsonNode.Parse(File.ReadAllText(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "orchestrator.json")))!;
var companyTokens = data["companyTokens"]!.AsArray().Select(t => (string)t!).ToHashSet();

bool KnownCompany(HttpRequest request)
{
    string authorization = request.Headers.Authorization.ToString();
    return authorization.StartsWith("Company ") && companyTokens.Contains(authorization["Company ".Length..]);
}

// The runtime's connection: a WebSocket on any path, for a known company token, kept open until the agent closes it.
app.UseWebSockets();
app.Use(async (context, next) =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        await next();
        return;
    }
    if (!KnownCompany(context.Request))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    Console.WriteLine("connected " + context.Request.Path);
    var buffer = new byte[4096];
    try
    {
        while (true)
        {
            var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (received.MessageType == WebSocketMessageType.Close)
                break;
            Console.WriteLine("text " + Encoding.UTF8.GetString(buffer, 0, received.Count));
        }
        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
    }
    catch (WebSocketException)
    {
        // the agent went away without closing
    }
    Console.WriteLine("disconnected " + context.Request.Path);
});

app.MapPost("/user/v2/auth", (JsonObject login) =>
{
    string password;
    try { password = Encoding.UTF8.GetString(Convert.FromBase64String((string?)login["password"] ?? "")); }
    catch (FormatException) { return Results.Unauthorized(); }
    bool known = data["users"]!.AsArray().Any(u => (string?)u!["username"] == (string?)login["username"] && (string?)u!["password"] == password);
    if (!known) return Results.Unauthorized();
    return Results.Json(new Dictionary<string, object>
    {
        ["access_token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)),
        ["token_type"] = "Bearer",
        ["expires_in"] = 3600,
        ["refresh_token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)),
    });
});

app.MapGet("/company-key-manager/unique-vault-validation/group/{group}", (string group, HttpRequest request) =>
{
    if (!KnownCompany(request)) return Results.Unauthorized();
    if (data["vault"]![group] is not JsonObject vault) return Results.NotFound();
    return Results.Json(new { data = new { vaultNameDuplicated = (bool)vault["vaultNameDuplicated"]! }, message = "", statusCode = 200, error = false });
});

app.MapGet("/company-key-manager/group/{group}/code/{code}", (string group, string code, HttpRequest request) =>
{
    if (!KnownCompany(request)) return Results.Unauthorized();
    if (data["vault"]![group] is not JsonObject vault || vault["codes"]![code] is not JsonNode secret) return Results.NotFound();
    string companyKeyManager = (string)vault["companyKeyManager"]!;
    // AES-128-CBC with PKCS7; key and IV are the first 16 UTF-8 bytes of companyKeyManager, zero-padded.
    var key = new byte[16];
    var keyBytes = Encoding.UTF8.GetBytes(companyKeyManager);
    Array.Copy(keyBytes, key, Math.Min(key.Length, keyBytes.Length));
    using var aes = Aes.Create();
    aes.Key = key;
    byte[] encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes((string)secret!), key);
    return Results.Json(new { id = 1, code, keyManager = Convert.ToBase64String(encrypted), description = group + "." + code, companyKeyManager, allowsSearchByObject = false });
});

app.Run();
