using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace EvsaNex.Core.Steam;

/// <summary>
/// The browser sign-in through which the game learns its player's SteamID.
/// Steam sends the player's browser back to a loopback listener with an
/// OpenID 2.0 assertion, which is then confirmed with <c>steamcommunity.com</c>
/// or by the community server. The result is the confirmed <c>steamid64</c>.
///
/// The listener is loopback-only and lives only for the duration of one
/// sign-in.
/// </summary>
public sealed class SteamSignIn
{
    /// <summary>How long the game waits for the player to finish in the browser.</summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(10);

    /// <summary>The path Steam sends the browser back to.</summary>
    public const string CallbackPath = "/steam/";

    /// <summary>
    /// Bounds how long one connection may take to send its request and receive the page, so a
    /// stalled browser socket cannot keep a handler alive for the whole sign-in.
    /// </summary>
    private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(20);
    /// <summary>
    /// The request head is read into a buffer of this size; a head that does not fit is cut off and
    /// its first line parsed anyway.
    /// </summary>
    private const int MaxRequestBytes = 32 * 1024;

    private readonly HttpClient http;
    private readonly TimeProvider clock;

    public SteamSignIn(HttpClient http, TimeProvider clock)
    {
        this.http = http;
        this.clock = clock;
    }

    /// <summary>
    /// Runs one sign-in. openBrowser opens Steam's page in the player's
    /// browser; resultPage supplies the page shown afterwards (given whether
    /// the sign-in was successful); cancellation lets the caller stop waiting
    /// at any time.
    ///
    /// The sign-in completes with the first answer carrying the expected state
    /// that is then verified, either with Steam or through the hand-off to the
    /// community server. Requests that are not the expected answer are answered
    /// with an empty page and ignored. The outcome is the confirmed SteamID, a
    /// <see cref="SteamSignInException"/>, or cancellation by the caller.
    /// </summary>
    public async Task<ulong> RunAsync(
        Func<Uri, bool> openBrowser,
        Func<bool, string> resultPage,
        TimeSpan timeout,
        CancellationToken cancellation,
        Action<SignInProgress>? progress = null,
        Action<string>? trace = null,
        SignInHandOff? handOff = null)
    {
        // Elapsed time since the start of the sign-in prefixes every trace line, for example
        // "+12.3s Steam confirmed the sign-in".
        Stopwatch started = Stopwatch.StartNew();
        void Step(string step) =>
            trace?.Invoke("+" + started.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + "s " + step);

        // A hand-off without a usable state is refused before any listener is opened, so nothing
        // is left to clean up.
        if (handOff is not null && !handOff.HasUsableState)
        {
            throw new SteamSignInException(SteamSignInFailure.Network,
                "The community server gave an unusable sign-in challenge.");
        }

        TcpListener listener = StartListener(out string prefix);
        try
        {
            Step("listening on " + prefix + " (loopback only)" +
                 (handOff is null ? string.Empty : ", confirmed by the community server"));
            // Without a hand-off the state is 16 random bytes as 32 lowercase hex characters; with
            // one, the community server's state is used so it can recognise the answer.
            string state = handOff?.State ?? Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            // The state travels in return_to, so Steam sends it back and stale or foreign
            // callbacks can be told apart.
            Uri returnTo = new(prefix + "?" + "state" + "=" + state);
            Uri loginUrl = SteamOpenId.BuildLoginUrl(returnTo);

            bool opened = openBrowser(loginUrl);
            Step(opened
                ? "browser asked to open Steam's page"
                : "the browser did not open: waiting for the player to open the link himself");
            progress?.Invoke(new SignInProgress(loginUrl, opened));

            using CancellationTokenSource waiting = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
            // The timeout and the caller's cancellation share one token, so either stops both the
            // wait and the accept loop.
            waiting.CancelAfter(timeout);
            // Continuations run asynchronously so that completing the outcome inside a connection
            // handler does not run the caller's code on that handler.
            TaskCompletionSource<ulong> outcome = new(TaskCreationOptions.RunContinuationsAsynchronously);
            Task accepting = AcceptAsync(listener, state, returnTo, resultPage, handOff, outcome, Step, waiting.Token);
            try
            {
                // Setting the outcome does not end the accept loop; the finally block below does.
                return await outcome.Task.WaitAsync(waiting.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
            {
                Step("no answer from the browser in time");
                throw new SteamSignInException(SteamSignInFailure.TimedOut,
                    "No answer from the browser within " + timeout.TotalMinutes.ToString("0.#", CultureInfo.InvariantCulture)
                    + " minutes.");
            }
            finally
            {
                // Cancel first, then stop the listener to break a pending accept, then await the
                // loop so no handler outlives this call.
                await waiting.CancelAsync().ConfigureAwait(false);
                listener.Stop();
                await accepting.ConfigureAwait(false);
            }
        }
        finally
        {
            listener.Dispose();
        }
    }

    /// <summary>A loopback listener on an OS-chosen port.
    /// Throws SteamSignInException(ListenerUnavailable).</summary>
    internal static TcpListener StartListener(out string prefix)
    {
        // Port 0 lets the OS pick a free port; the real port is read back after Start.
        TcpListener listener = new(IPAddress.Loopback, 0);
        try
        {
            listener.Start();
        }
        catch (SocketException caught)
        {
            listener.Dispose();
            throw new SteamSignInException(SteamSignInFailure.ListenerUnavailable,
                "Nothing can listen on 127.0.0.1 (" + caught.SocketErrorCode + ").");
        }
        prefix = "http://127.0.0.1:" +
                 ((IPEndPoint)listener.LocalEndpoint).Port.ToString(CultureInfo.InvariantCulture) + CallbackPath;
        return listener;
    }

    /// <summary>Serves connections until cancelled, answering each one. Work on a
    /// request never holds up the listener itself - a browser opening a second
    /// connection for its retry is served right away rather than queueing behind
    /// the first - and a connection failing mid-exchange does not end the
    /// sign-in.</summary>
    private async Task AcceptAsync(TcpListener listener, string state, Uri returnTo,
        Func<bool, string> resultPage, SignInHandOff? handOff, TaskCompletionSource<ulong> outcome, Action<string>? trace,
        CancellationToken cancellation)
    {
        List<Task> connections = [];
        try
        {
            // Each connection is handled in its own task and not awaited here, so a slow request
            // never blocks the next accept.
            while (!cancellation.IsCancellationRequested)
            {
                TcpClient client = await listener.AcceptTcpClientAsync(cancellation).ConfigureAwait(false);
                connections.Add(AnswerAsync(client, state, returnTo, resultPage, handOff, outcome, trace, cancellation));
            }
        }
        catch (Exception caught) when (caught is OperationCanceledException or SocketException or ObjectDisposedException or InvalidOperationException)
        {
            // The listener was stopped: the sign-in is over or restarted.
        }

        // Waits for in-flight handlers so the listener is disposed only after every connection has
        // finished.
        await Task.WhenAll(connections).ConfigureAwait(false);
    }

    /// <summary>Answers one connection exactly once. Anything that is not the
    /// expected answer gets an empty page and no effect on the outcome.</summary>
    private async Task AnswerAsync(TcpClient client, string state, Uri returnTo,
        Func<bool, string> resultPage, SignInHandOff? handOff, TaskCompletionSource<ulong> outcome, Action<string>? trace, CancellationToken cancellation)
    {
        using (client)
        using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation))
        {
            // The per-connection timeout only guards reading and writing; verification itself uses
            // the shared token.
            timeout.CancelAfter(ConnectionTimeout);
            try
            {
                NetworkStream stream = client.GetStream();
                string? target = await ReadRequestTargetAsync(stream, timeout.Token).ConfigureAwait(false);
                if (target is null || !target.StartsWith(CallbackPath, StringComparison.Ordinal))
                {
                    await RespondAsync(stream, HttpStatusCode.NotFound, string.Empty, timeout.Token).ConfigureAwait(false);
                    return;
                }

                // The target is resolved against returnTo only to obtain its query; a malformed
                // target ends in UriFormatException and is dropped.
                Dictionary<string, string> received = ReadQuery(new Uri(returnTo, target));
                // Stale or unrelated requests: not ours, and not an answer.
                if (!received.TryGetValue("state", out string? receivedState) || receivedState != state
                    || outcome.Task.IsCompleted)
                {
                    await RespondAsync(stream, HttpStatusCode.NotFound, string.Empty, timeout.Token).ConfigureAwait(false);
                    return;
                }

                trace?.Invoke("Steam's answer received from the browser");
                ulong steamId = 0;
                SteamSignInException? refused = null;
                try
                {
                    if (handOff is null)
                    {
                        steamId = await VerifyAsync(received, returnTo, cancellation).ConfigureAwait(false);
                        trace?.Invoke("Steam confirmed the sign-in");
                    }
                    else
                    {
                        // With a hand-off the assertion is still checked locally first, and the
                        // SteamID comes from that check; the server only confirms.
                        steamId = SteamOpenId.ValidateCallback(received, returnTo, clock.GetUtcNow());
                        await handOff.Confirm(received, cancellation).ConfigureAwait(false);
                        trace?.Invoke("the community server confirmed the sign-in with Steam");
                    }
                }
                catch (SteamSignInException caught)
                {
                    trace?.Invoke("refused: " + caught.Failure + " (" + caught.Message + ")");
                    refused = caught;
                }

                try
                {
                    // The result page is sent before the outcome is set, so the caller's teardown
                    // does not cut off the player's page.
                    await RespondAsync(stream, HttpStatusCode.OK, resultPage(refused is null), timeout.Token).ConfigureAwait(false);
                }
                finally
                {
                    // In finally so the outcome is settled even when writing the page fails;
                    // TrySet keeps only the first of two racing answers.
                    if (refused is null) outcome.TrySetResult(steamId);
                    else outcome.TrySetException(refused);
                }
            }
            catch (Exception caught) when (caught is IOException or SocketException or OperationCanceledException
                                               or ObjectDisposedException or UriFormatException)
            {
                // The connection can fail at any point; only the outcome matters.
            }
        }
    }

    /// <summary>Reads the request line of an ordinary GET and returns its
    /// target, or null when the request is not one.</summary>
    private static async Task<string?> ReadRequestTargetAsync(NetworkStream stream, CancellationToken cancellation)
    {
        byte[] buffer = new byte[MaxRequestBytes];
        int read = 0;
        while (read < buffer.Length)
        {
            int received = await stream.ReadAsync(buffer.AsMemory(read), cancellation).ConfigureAwait(false);
            if (received == 0) break;
            read += received;
            // Reading stops at the end of the headers; any body is never read.
            if (buffer.AsSpan(0, read).IndexOf("\r\n\r\n"u8) >= 0) break;
        }

        string head = Encoding.ASCII.GetString(buffer, 0, read);
        int end = head.IndexOf("\r\n", StringComparison.Ordinal);
        // A request line must be exactly three space-separated parts, for example "GET
        // /steam/?state=ab HTTP/1.1".
        string[] line = (end < 0 ? head : head[..end]).Split(' ');
        return line.Length == 3 && line[0] == "GET" && line[1].StartsWith('/')
            && line[2].StartsWith("HTTP/1.", StringComparison.Ordinal)
            ? line[1]
            : null;
    }

    /// <summary>Sends a minimal HTTP/1.1 response telling the browser the
    /// window can be closed. No-referrer: the query string carries the
    /// single-use assertion, which must never travel onward in a header.</summary>
    private static async Task RespondAsync(NetworkStream stream, HttpStatusCode status, string html,
        CancellationToken cancellation)
    {
        // Content-Length counts UTF-8 bytes, not characters, so non-ASCII pages are sized
        // correctly.
        byte[] body = Encoding.UTF8.GetBytes(html);
        string head = "HTTP/1.1 " + ((int)status).ToString(CultureInfo.InvariantCulture) + " " +
                      (status == HttpStatusCode.OK ? "OK" : "Not Found") + "\r\n" +
                      "Content-Type: text/html; charset=utf-8\r\n" +
                      "Content-Length: " + body.Length.ToString(CultureInfo.InvariantCulture) + "\r\n" +
                      "Cache-Control: no-store\r\n" +
                      "Referrer-Policy: no-referrer\r\n" +
                      "Connection: close\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head), cancellation).ConfigureAwait(false);
        await stream.WriteAsync(body, cancellation).ConfigureAwait(false);
        await stream.FlushAsync(cancellation).ConfigureAwait(false);
    }

    /// <summary>
    /// Validates Steam's answer, asks Steam to confirm the assertion, and
    /// returns the confirmed steamid64. Every failure is a classified
    /// SteamSignInException.
    /// </summary>
    public async Task<ulong> VerifyAsync(IReadOnlyDictionary<string, string> query, Uri returnTo, CancellationToken cancellation)
    {
        // Local checks run before any network call, so a malformed answer never reaches Steam.
        ulong steamId = SteamOpenId.ValidateCallback(query, returnTo, clock.GetUtcNow());

        try
        {
            using FormUrlEncodedContent form = new(SteamOpenId.BuildVerificationForm(query));
            using HttpResponseMessage reply = await http.PostAsync("https://steamcommunity.com/openid/login", form, cancellation).ConfigureAwait(false);
            reply.EnsureSuccessStatusCode();
            string body = await reply.Content.ReadAsStringAsync(cancellation).ConfigureAwait(false);
            if (!SteamOpenId.IsConfirmedBySteam(body))
            {
                throw new SteamSignInException(SteamSignInFailure.RejectedBySteam, "Steam did not confirm the sign-in response.");
            }
        }
        catch (HttpRequestException caught)
        {
            throw new SteamSignInException(SteamSignInFailure.Network,
                caught.StatusCode is { } status
                    ? "Steam answered HTTP " + ((int)status).ToString(CultureInfo.InvariantCulture) + " to the confirmation."
                    : caught.Message);
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
            throw new SteamSignInException(SteamSignInFailure.Network, "Steam did not answer the confirmation in time.");
        }

        return steamId;
    }

    /// <summary>Parses the HTTP query string of an address into a dictionary.</summary>
    public static Dictionary<string, string> ReadQuery(Uri url)
    {
        Dictionary<string, string> parameters = new(StringComparer.Ordinal);
        // Parameters without "=" get an empty value; a repeated name keeps its last value.
        foreach (string pair in url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int separator = pair.IndexOf('=');
            string name = separator < 0 ? pair : pair[..separator];
            string value = separator < 0 ? string.Empty : pair[(separator + 1)..];
            // UrlDecode also turns "+" into a space, as form encoding does.
            parameters[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
        }

        return parameters;
    }
}
