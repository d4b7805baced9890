// Stands in for the game's stats server (GameStatManager's API endpoint), which can't be had here:
// a small HTTP server on 127.0.0.1 that takes each POST, keeps what it got and answers 200.
using System.Net;

namespace GameStatsServer;

public sealed class StatsServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public string Url { get; }

    /// <summary>Each request received: its X-Auth-Token header and its JSON body.</summary>
    public List<(string AuthToken, string Body)> Received { get; } = new();

    public StatsServer(int port)
    {
        Url = $"http://127.0.0.1:{port}/api/game-data";
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            using (var reader = new StreamReader(context.Request.InputStream))
            {
                var body = await reader.ReadToEndAsync();
                lock (Received) Received.Add((context.Request.Headers["X-Auth-Token"] ?? "", body));
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url?.AbsolutePath}: {body}");
            }
            context.Response.StatusCode = context.Request.HttpMethod == "POST" ? 200 : 405;
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
