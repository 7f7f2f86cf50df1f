/*
 * Runs the HttpBackwardCompatibility program with positional arguments and parses the JSON it
 * prints, against a LocalHttpServer that records each request it gets. The arguments are url, auth
 * type, Rest or Soap, method, RAW, username, password, path and body, followed by name and value
 * header pairs; NOT_ values fill slots a call does not use. Replies are reported with a code, the
 * status and the result; failures report REQ002 or RPA007. One test drives
 * HttpRequestCompatibility directly to check that cookies and headers carry across calls.
 */
using System.Net;
using HttpBackwardCompatibility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

public class HttpBackwardCompatibilityTests
{
    private static JObject Call(params string[] args) => JObject.Parse(Helpers.Run("HttpBackwardCompatibility", args));

    [Fact]
    public void RestGetSendsHeaderAndBasicLoginAndPrintsParsedReply()
    {
        using var server = new LocalHttpServer((c, _) => LocalHttpServer.Reply(c, "application/json", "{\"name\":\"ok\"}"));
        // BASIC with user and pass must produce the Authorization header built from them, and the
        // trailing pair becomes the X-Trace header.
        var output = Call(server.Url + "x", "BASIC", "Rest", "GET", "RAW", "user", "pass", "NOT_PATH", "NOT_DATA", "X-Trace", "abc");

        // RPA001 marks a reply that was received; a Rest reply body is printed as parsed JSON, not
        // as a string.
        Assert.Equal("RPA001", (string)output["code"]!);
        Assert.Equal(200, (int)output["statusCode"]!);
        Assert.Equal("ok", (string)output["result"]!["name"]!);
        var request = Assert.Single(server.Requests);
        Assert.Equal(("GET", "/x"), (request.Method, request.Path));
        Assert.Equal("abc", request.Headers["X-Trace"]);
        Assert.Equal("Basic dXNlcjpwYXNz", request.Headers["Authorization"]);
    }

    [Fact]
    public void RestPostSendsJsonBody()
    {
        using var server = new LocalHttpServer((c, body) => LocalHttpServer.Reply(c, "application/json", body, 201));
        // NONE sends no Authorization header, and the handler echoes the body back with status
        // 201.
        var output = Call(server.Url + "items", "NONE", "Rest", "POST", "RAW", "NOT_USERNAME", "NOT_PASSWORD", "NOT_PATH", "{\"id\":7}", "Content-Type", "application/json");

        Assert.Equal(201, (int)output["statusCode"]!);
        Assert.Equal(7, (int)output["result"]!["id"]!);
        var request = Assert.Single(server.Requests);
        Assert.Equal("{\"id\":7}", request.Body);
        Assert.StartsWith("application/json", request.Headers["Content-Type"]);
        Assert.False(request.Headers.ContainsKey("Authorization"));

        // A header before the content type leaves the raw body alone.
        Call(server.Url + "items", "NONE", "Rest", "POST", "RAW", "NOT_USERNAME", "NOT_PASSWORD", "NOT_PATH", "hello", "X-Trace", "abc", "Content-Type", "text/plain");
        // The same server keeps every request, so the second call is at index 1.
        Assert.Equal("hello", server.Requests[1].Body);
    }

    [Fact]
    public void SoapPostSendsEnvelopeAndPrintsRawReplyWithStatus()
    {
        const string reply = "<Envelope><Body><Sum>3</Sum></Body></Envelope>";
        // The reply is XML; a Soap result is printed as the raw string rather than parsed.
        using var server = new LocalHttpServer((c, _) => LocalHttpServer.Reply(c, "text/xml", reply));
        var output = Call(server.Url + "soap", "NONE", "Soap", "POST", "RAW", "NOT_USERNAME", "NOT_PASSWORD", "NOT_PATH",
            "<Envelope><Body><Add><a>1</a><b>2</b></Add></Body></Envelope>", "Content-Type", "text/xml", "SOAPAction", "Add");

        Assert.Equal("RPA001", (string)output["code"]!);
        Assert.Equal(200, (int)output["statusCode"]!);
        Assert.Equal(reply, (string)output["result"]!);
        var request = Assert.Single(server.Requests);
        Assert.Contains("<a>1</a>", request.Body);
        Assert.Equal("Add", request.Headers["SOAPAction"]);
        Assert.Equal("text/xml", request.Headers["Content-Type"]);
    }

    [Fact]
    public void GetAndPostKeepTheCookiesOfEarlierReplies()
    {
        using var server = new LocalHttpServer((c, _) =>
        {
            // Only the /login reply sets the cookie, so any Cookie header on a later request comes
            // from the kept cookies.
            if (c.Request.Url!.AbsolutePath == "/login") c.Response.Headers.Add("Set-Cookie", "session=abc; Path=/");
            LocalHttpServer.Reply(c, "text/plain", "done");
        });
        var http = new HttpRequestCompatibility { Base = server.Url, UserAgent = "robot" };
        http.Headers.Add("X-Trace", "abc");

        Assert.Equal("OK", http.Get("login", out var first));
        Assert.Equal("done", first);
        Assert.Equal("OK", http.Post("data", "payload", out _));

        // The first request goes out before any cookie is set; the second carries it, so cookies
        // persist across calls on one instance.
        Assert.False(server.Requests[0].Headers.ContainsKey("Cookie"));
        Assert.Equal("session=abc", server.Requests[1].Headers["Cookie"]);
        Assert.Equal("payload", server.Requests[1].Body);
        // Both GET and POST send application/json, the UserAgent property and the added headers.
        Assert.All(server.Requests, r => Assert.Equal(("application/json", "robot", "abc"), (r.Headers["Content-Type"], r.Headers["User-Agent"], r.Headers["X-Trace"])));
    }

    [Fact]
    public void OddHeaderCountIsReportedWithoutSending()
    {
        using var server = new LocalHttpServer((c, _) => LocalHttpServer.Reply(c, "text/plain", "x"));
        // Accept with no value leaves an odd number of header arguments, which gives RPA007 and no
        // request at all.
        var output = Call(server.Url, "NONE", "Rest", "GET", "RAW", "NOT_USERNAME", "NOT_PASSWORD", "NOT_PATH", "NOT_DATA", "Accept");

        Assert.Equal("RPA007", (string)output["code"]!);
        Assert.Empty(server.Requests);
    }

    [Theory]
    [InlineData("Rest")]
    [InlineData("Soap")]
    public void NonSuccessStatusIsReportedWithItsCode(string kind)
    {
        using var server = new LocalHttpServer((c, _) => LocalHttpServer.Reply(c, "text/plain", "missing", 404));
        var output = Call(server.Url + "none", "NONE", kind, "GET", "RAW", "NOT_USERNAME", "NOT_PASSWORD", "NOT_PATH", "NOT_DATA");

        // Both kinds give REQ002 with a message starting with the status code.
        Assert.Equal("REQ002", (string)output["code"]!);
        Assert.StartsWith("404", (string)output["message"]!);
        Assert.Equal(404, (int)output["statusCode"]!);
    }

    [Theory]
    [InlineData("Rest")]
    [InlineData("Soap")]
    public void NothingListeningIsReportedAsAnError(string kind)
    {
        var output = Call($"http://127.0.0.1:{Helpers.FreePort()}/", "NONE", kind, "GET", "RAW", "NOT_USERNAME", "NOT_PASSWORD", "NOT_PATH", "NOT_DATA");

        Assert.Equal("REQ002", (string)output["code"]!);
        // With no reply, the status reported is 0.
        Assert.Equal(0, (int)output["statusCode"]!);
    }
}
