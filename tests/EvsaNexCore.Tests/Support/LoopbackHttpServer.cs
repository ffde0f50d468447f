using System.Net;
using System.Net.Sockets;

namespace EvsaNex.Core.Tests.Support;

/// <summary>
/// A small HTTP server on 127.0.0.1 and a free port, playing the server a job talks to. Each
/// path answers the bytes it was given; any other path answers 404.
/// </summary>
public sealed class LoopbackHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, (int Status, byte[] Body, string ContentType)> _routes = new();
    private readonly Task _loop;

    public LoopbackHttpServer()
    {
        Port = FreeTcpPort();
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        _loop = Task.Run(ServeAsync);
    }

    public int Port { get; }

    public Uri BaseAddress => new($"http://127.0.0.1:{Port}/");

    /// <summary>The paths asked for, in order.</summary>
    public List<string> Requests { get; } = [];

    /// <summary>Every request in order: its method, path with query, Authorization header and body text.</summary>
    public List<Request> Received { get; } = [];

    /// <summary>Asked first for each request; a null answer falls through to the served paths.</summary>
    public Func<Request, (int Status, string Body)?>? Answer { get; set; }

    public sealed record Request(string Method, string Path, string? Authorization, string Body);

    public Uri Serve(string path, byte[] body, int status = 200, string contentType = "application/octet-stream")
    {
        lock (_routes) _routes["/" + path.TrimStart('/')] = (status, body, contentType);
        return new Uri(BaseAddress, path.TrimStart('/'));
    }

    public Uri Serve(string path, string body, int status = 200, string contentType = "application/json") =>
        Serve(path, System.Text.Encoding.UTF8.GetBytes(body), status, contentType);

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            var path = context.Request.Url!.AbsolutePath;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = await reader.ReadToEndAsync();
            var asked = new Request(context.Request.HttpMethod, context.Request.Url.PathAndQuery,
                context.Request.Headers["Authorization"], body);
            (int Status, byte[] Body, string ContentType) route;
            bool found;
            lock (_routes)
            {
                Requests.Add(path);
                Received.Add(asked);
                found = _routes.TryGetValue(path, out route);
            }
            if (Answer?.Invoke(asked) is { } answer)
                (route, found) = ((answer.Status, System.Text.Encoding.UTF8.GetBytes(answer.Body), "application/json"), true);
            if (!found) route = (404, [], "text/plain");
            try
            {
                context.Response.StatusCode = route.Status;
                context.Response.ContentType = route.ContentType;
                context.Response.ContentLength64 = route.Body.Length;
                await context.Response.OutputStream.WriteAsync(route.Body);
                context.Response.Close();
            }
            catch (Exception) { }
        }
    }

    private static readonly HashSet<int> Given = [];

    /// <summary>
    /// A free port that no other server of this test run was given: the system may hand a port
    /// just released to the next probe, and two servers of parallel tests would share it.
    /// </summary>
    public static int FreeTcpPort()
    {
        while (true)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            lock (Given)
            {
                if (Given.Add(port)) return port;
            }
        }
    }

    public void Dispose()
    {
        // Close alone: after a Stop, Close asks for the port again to let it go, and a socket
        // that took the port meanwhile makes it throw "Address already in use".
        _listener.Close();
        try { _loop.Wait(TimeSpan.FromSeconds(2)); } catch (AggregateException) { }
    }
}
