using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Tests;

/// <summary>Starts the built programs beside the tests and serves HTTP on loopback.</summary>
static class Helpers
{
    /// <summary>Debug or Release, as the tests were built.</summary>
    private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts the stand-in orchestrator on the url (else a free loopback port) with the data file shipped beside it; returns its url.</summary>
    public static (Process Process, string Url) StartOrchestrator(string? url = null)
    {
        url ??= $"http://127.0.0.1:{FreePort()}";
        var process = Process.Start(new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Orchestrator/bin", Configuration, "net10.0/Orchestrator.dll")} --urls {url}") { RedirectStandardOutput = true })!;
        process.OutputDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        using var client = new HttpClient();
        for (int i = 0; i < 100; i++)
        {
            try { client.GetAsync(url).Wait(); return (process, url); }
            catch { Thread.Sleep(100); }
        }
        throw new TimeoutException("the stand-in orchestrator did not start");
    }

    /// <summary>Runs a built program (its dll in the test folder) with the arguments and returns what it printed.</summary>
    public static string Run(string program, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output + error.Result;
    }

    /// <summary>Waits up to ten seconds for the condition.</summary>
    public static bool Eventually(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
        return condition();
    }
}

/// <summary>An HttpListener on 127.0.0.1 that answers every request with the handler; the requests are kept.</summary>
sealed class LocalHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Url { get; }
    public List<(string Method, string Path, Dictionary<string, string?> Headers, string Body)> Requests { get; } = new();

    public LocalHttpServer(Action<HttpListenerContext, string> handler)
    {
        Url = $"http://127.0.0.1:{Helpers.FreePort()}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        Task.Run(() =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Requests)
                    Requests.Add((context.Request.HttpMethod, context.Request.Url!.AbsolutePath, context.Request.Headers.AllKeys.ToDictionary(k => k!, k => context.Request.Headers[k], StringComparer.OrdinalIgnoreCase), body));
                try { handler(context, body); } catch { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        });
    }

    public static void Reply(HttpListenerContext context, string contentType, string body, int status = 200)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        var bytes = System.Text.Encoding.UTF8.GetBytes(body);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }

    public void Dispose() => _listener.Close();
}
