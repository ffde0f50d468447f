using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using EvsaNex.Core.Api;
using EvsaNex.Core.IO;
using EvsaNex.Core.Steam;

namespace EvsaNex.Core.Community;

/// <summary>
/// The launcher's side of the community API: every call is one request to a <c>v1/...</c> address
/// under the manifest's API url, in camelCase JSON, answered as a <see cref="CommunityResponse{T}"/>.
/// Account calls carry the session token as a bearer; the session is renewed through the install
/// token <see cref="CommunityClientOptions.RefreshMargin"/> before it expires, and once more when
/// the API turns the token away.
/// </summary>
public sealed partial class CommunityApiClient
{
    /// <summary>Who a call is for: anyone, anyone but the account when there is one, or the account only.</summary>
    private enum Access { Public, Optional, Account }

    private readonly HttpClient _http;
    private readonly Uri _apiUrl;
    private readonly CommunityClientOptions _options;
    private readonly Lock _gate = new();
    private readonly SemaphoreSlim _renewing = new(1, 1);
    private CommunitySession? _session;

    public CommunityApiClient(HttpClient http, Uri apiUrl, CommunityClientOptions? options = null)
    {
        _http = http;
        _apiUrl = apiUrl;
        _options = options ?? new CommunityClientOptions();
    }

    /// <summary>Raised with the new session, or null when it is gone (signed out, forgotten, refused).</summary>
    public event Action<CommunitySession?>? SessionChanged;

    public CommunitySession? Session
    {
        get { lock (_gate) return _session; }
    }

    public bool IsSignedIn => Session is not null;

    /// <summary>
    /// Takes back a saved install token. The session it stands for is already expired, so the
    /// first account call renews it; its names stay empty until then.
    /// </summary>
    public void Restore(string steamId, string installToken) =>
        Set(new CommunitySession(steamId, string.Empty, string.Empty, string.Empty, string.Empty,
            DateTimeOffset.MinValue, installToken, DateTimeOffset.MaxValue));

    /// <summary>Drops the session here only; the API is not told.</summary>
    public void Forget() => Set(null);

    /// <summary>Signs out here at once, then asks the API to end the install token too.</summary>
    public async Task SignOutAsync(CancellationToken cancellation = default)
    {
        if (Session is not { } session)
            return;
        Set(null);
        await SendAsync<EmptyBody>(HttpMethod.Post, "v1/auth/sign-out", new RefreshRequest(session.InstallToken),
            Access.Public, cancellation).ConfigureAwait(false);
    }

    /// <summary>The state the Steam sign-in carries, issued by the API so it can confirm the answer.</summary>
    public Task<CommunityResponse<SignInChallenge>> StartSignInAsync(CancellationToken cancellation = default) =>
        SendAsync<SignInChallenge>(HttpMethod.Post, "v1/auth/challenge", null, Access.Public, cancellation);

    /// <summary>
    /// Hands Steam's assertion to the API, which confirms it with Steam and opens the session. A
    /// refusal throws <see cref="SteamSignInException"/>, as <see cref="SignInHandOff.Confirm"/> expects.
    /// </summary>
    public async Task CompleteSignInAsync(IReadOnlyDictionary<string, string> assertion, CancellationToken cancellation = default)
    {
        var answer = await SendAsync<CommunitySession>(HttpMethod.Post, "v1/auth/steam",
            new SteamSignInRequest(assertion, _options.Client), Access.Public, cancellation).ConfigureAwait(false);
        if (!answer.IsOk)
            throw new SteamSignInException(
                answer.Outcome is CommunityOutcome.Refused or CommunityOutcome.SignedOut
                    ? SteamSignInFailure.RejectedBySteam
                    : SteamSignInFailure.Network,
                $"The community server did not confirm the sign-in ({answer.Outcome} {answer.ErrorCode}).");
        Set(answer.Value);
    }

    private void Set(CommunitySession? next)
    {
        CommunitySession? previous;
        lock (_gate)
            (previous, _session) = (_session, next);
        if (!ReferenceEquals(previous, next))
            SessionChanged?.Invoke(next);
    }

    /// <summary>Replaces <paramref name="from"/> only while it is still the session, so a sign-out meanwhile stands.</summary>
    private void Swap(CommunitySession from, CommunitySession? to)
    {
        lock (_gate)
        {
            if (!ReferenceEquals(_session, from))
                return;
            _session = to;
        }
        SessionChanged?.Invoke(to);
    }

    /// <summary>
    /// A session token still good for <see cref="CommunityClientOptions.RefreshMargin"/>, renewed
    /// first when it is not or when the API just refused it. A refused install token drops the session.
    /// </summary>
    private async Task<(string? Token, CommunityOutcome Outcome)> TokenAsync(string? refused, CancellationToken cancellation)
    {
        if (Session is not { } session)
            return (null, CommunityOutcome.SignedOut);
        if (IsFresh(session, refused))
            return (session.SessionToken, CommunityOutcome.Ok);

        await _renewing.WaitAsync(cancellation).ConfigureAwait(false);
        try
        {
            // Another call may have renewed it while this one waited.
            if (Session is not { } current)
                return (null, CommunityOutcome.SignedOut);
            if (IsFresh(current, refused))
                return (current.SessionToken, CommunityOutcome.Ok);
            if (DateTimeOffset.UtcNow >= current.InstallTokenExpiresAt)
            {
                Swap(current, null);
                return (null, CommunityOutcome.SignedOut);
            }

            var renewed = await ExchangeAsync<CommunitySession>(HttpMethod.Post, "v1/auth/refresh",
                new RefreshRequest(current.InstallToken), null, cancellation).ConfigureAwait(false);
            if (renewed.IsOk)
            {
                Swap(current, renewed.Value);
                return (renewed.Value!.SessionToken, CommunityOutcome.Ok);
            }
            // Only a refusal ends the session; an outage keeps it for the next call.
            if (renewed.Outcome is CommunityOutcome.SignedOut or CommunityOutcome.Refused)
            {
                Swap(current, null);
                return (null, CommunityOutcome.SignedOut);
            }
            return (null, renewed.Outcome);
        }
        finally
        {
            _renewing.Release();
        }
    }

    private bool IsFresh(CommunitySession session, string? refused) =>
        session.SessionToken != refused && DateTimeOffset.UtcNow + _options.RefreshMargin < session.SessionExpiresAt;

    private async Task<CommunityResponse<T>> SendAsync<T>(HttpMethod method, string path, object? body, Access access,
        CancellationToken cancellation) where T : class
    {
        string? refused = null;
        while (true)
        {
            string? token = null;
            if (access == Access.Account || access == Access.Optional && IsSignedIn)
            {
                (token, var outcome) = await TokenAsync(refused, cancellation).ConfigureAwait(false);
                // An optional call goes on without the account when its session cannot be had.
                if (token is null && access == Access.Account)
                    return new CommunityResponse<T>(outcome, null);
            }

            var answer = await ExchangeAsync<T>(method, path, body, token, cancellation).ConfigureAwait(false);
            if (answer.Outcome != CommunityOutcome.SignedOut || token is null)
                return answer;
            // The session token was turned away: renewed once; refused again, the session goes.
            if (refused is not null)
            {
                if (Session is { } session && session.SessionToken == token)
                    Swap(session, null);
                return answer;
            }
            refused = token;
        }
    }

    /// <summary>One request, tried again after an outage or a 5xx, waiting longer each time up to MaxRetryDelay.</summary>
    private async Task<CommunityResponse<T>> ExchangeAsync<T>(HttpMethod method, string path, object? body, string? token,
        CancellationToken cancellation) where T : class
    {
        for (var attempt = 1; ; attempt++)
        {
            var answer = await AttemptAsync<T>(method, path, body, token, cancellation).ConfigureAwait(false);
            var passing = answer.Outcome == CommunityOutcome.Offline
                || answer.Outcome == CommunityOutcome.ServerError && (int?)answer.Status >= 500;
            if (!passing || attempt >= _options.MaxAttempts)
                return answer;
            await Task.Delay(RetryDelay(attempt), cancellation).ConfigureAwait(false);
        }
    }

    private TimeSpan RetryDelay(int attempt) => TimeSpan.FromTicks((long)Math.Min(
        _options.RetryBaseDelay.Ticks * Math.Pow(2, attempt - 1), _options.MaxRetryDelay.Ticks));

    private async Task<CommunityResponse<T>> AttemptAsync<T>(HttpMethod method, string path, object? body, string? token,
        CancellationToken cancellation) where T : class
    {
        using var request = new HttpRequestMessage(method, new Uri(_apiUrl, path));
        request.Headers.UserAgent.TryParseAdd(_options.Client);
        if (token is not null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body is not null)
            request.Content = JsonContent.Create(body, body.GetType(), options: ApiJson.Options);

        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        limit.CancelAfter(_options.RequestTimeout);
        HttpStatusCode? status = null;
        try
        {
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, limit.Token)
                .ConfigureAwait(false);
            status = response.StatusCode;
            if (!response.IsSuccessStatusCode)
                return new CommunityResponse<T>(OutcomeOf(response.StatusCode), null,
                    await ReadErrorAsync(response, limit.Token).ConfigureAwait(false), status);
            // An action answers with nothing the launcher reads: done is all it says.
            if (typeof(T) == typeof(EmptyBody))
                return new CommunityResponse<T>(CommunityOutcome.Ok, (T)(object)new EmptyBody(), null, status);
            var value = await ReadAsync<T>(response, limit.Token).ConfigureAwait(false);
            return new CommunityResponse<T>(value is null ? CommunityOutcome.ServerError : CommunityOutcome.Ok, value, null, status);
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
            return new CommunityResponse<T>(CommunityOutcome.Offline, null, null, status);
        }
        catch (Exception failure) when (failure is TooLargeException or JsonException)
        {
            return new CommunityResponse<T>(CommunityOutcome.ServerError, null, null, status);
        }
        catch (Exception failure) when (failure is HttpRequestException or IOException)
        {
            return new CommunityResponse<T>(CommunityOutcome.Offline, null, null, status);
        }
    }

    private static CommunityOutcome OutcomeOf(HttpStatusCode status) => (int)status switch
    {
        401 => CommunityOutcome.SignedOut,
        429 => CommunityOutcome.TooFast,
        >= 400 and < 500 => CommunityOutcome.Refused,
        _ => CommunityOutcome.ServerError,
    };

    /// <summary>
    /// The body under <see cref="CommunityClientOptions.MaxResponseBytes"/>: a declared length over
    /// it is refused before reading, and the capped stream holds a body that declares none or lies.
    /// </summary>
    private async Task<T?> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellation)
    {
        var max = _options.MaxResponseBytes;
        if (response.Content.Headers.ContentLength > max)
            throw new TooLargeException(max);
        await using var stream = new CappedReadStream(
            await response.Content.ReadAsStreamAsync(cancellation).ConfigureAwait(false), max);
        return await JsonSerializer.DeserializeAsync<T>(stream, ApiJson.Options, cancellation).ConfigureAwait(false);
    }

    /// <summary>The API's own word on a refusal, or null when the body says nothing readable.</summary>
    private async Task<ApiErrorBody?> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellation)
    {
        try
        {
            return await ReadAsync<ApiErrorBody>(response, cancellation).ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is JsonException or IOException)
        {
            return null;
        }
    }

    private static string Part(string value) => Uri.EscapeDataString(value);
}
