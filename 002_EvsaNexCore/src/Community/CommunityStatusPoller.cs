namespace EvsaNex.Core.Community;

/// <summary>
/// The status loop (spec §4.4): local clock, jitter, backoff. The poller
/// asks; it never gets tapped on the shoulder, so there is no server to
/// hammer (§1 rule 4). Pausing, which includes backgrounding, is a network
/// state and not a convoy state, so <see cref="Last"/> is retained.
/// </summary>
public sealed class CommunityStatusPoller : IAsyncDisposable
{
    private readonly Lock _gate = new();
    private readonly Func<CancellationToken, Task<CommunityResponse<CommunityStatus>>> _fetch;
    private readonly CommunityPollingPolicy _policy;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly TimeProvider _clock;
    private readonly Func<double> _random;
    private CancellationTokenSource? _stop;
    private Task? _loop;
    /// <summary>
    /// Asynchronous continuations keep TrySetResult in RequestRefresh from running the loop's next
    /// steps on the caller's thread.
    /// </summary>
    private TaskCompletionSource _wake = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// MinValue lets the very first RequestRefresh pass the manual-gap check.
    /// </summary>
    private DateTimeOffset _lastAsk = DateTimeOffset.MinValue;

    /// <param name="fetch">A status fetch -- in practice <c>GetStatus</c>.</param>
    public CommunityStatusPoller(
        Func<CancellationToken, Task<CommunityResponse<CommunityStatus>>> fetch,
        CommunityPollingPolicy? policy = null,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        TimeProvider? clock = null,
        Func<double>? random = null)
    {
        _fetch = fetch;
        _policy = policy ?? CommunityPollingPolicy.Default;
        _delay = delay ?? ((wait, cancellation) => Task.Delay(wait, cancellation));
        _clock = clock ?? TimeProvider.System;
        _random = random ?? Random.Shared.NextDouble;
    }

    public CommunityPollingPolicy Policy => _policy;
    public CommunityStatus? Last { get; private set; }
    public DateTimeOffset? LastSuccessAt { get; private set; }
    public int ConsecutiveFailures { get; private set; }

    /// <summary>
    /// Not answering lately (spec §4.1). Offline is never evidence of
    /// "people are waiting", so the indicator has to say that the silence
    /// came from here, not from the gathering.
    /// </summary>
    public bool IsOffline => ConsecutiveFailures > 0;

    /// <summary>
    /// Fired after every status fetch, with the last status known, null until a fetch succeeds.
    /// The flag is the negation of <c>CommunityResponse.IsOk</c>: whether that fetch failed.
    /// </summary>
    public event Action<CommunityStatus?, bool>? Updated;

    /// <summary>Idempotent; restarting after <see cref="StopAsync"/> is fine.</summary>
    public void Start()
    {
        // The lock stops two concurrent Start calls from each launching a loop.
        using var scope = _gate.EnterScope();
        if (_loop is not null)
            return;
        _stop = new CancellationTokenSource();
        _loop = RunAsync(_stop.Token);
    }

    /// <summary>
    /// Ask for a fresh ask now, at most once per
    /// <see cref="CommunityPollingPolicy.MinimumManualGap"/> since the last ask.
    /// Asking is not poking (spec §4.4, §1 rule 4).
    /// </summary>
    public void RequestRefresh()
    {
        // The gap is measured from the start of the last fetch, manual or scheduled, so a
        // scheduled poll also delays the next manual ask.
        if (_clock.GetUtcNow() - _lastAsk >= _policy.MinimumManualGap)
            _wake.TrySetResult();
    }

    public async Task StopAsync()
    {
        Task? loop;
        using (var scope = _gate.EnterScope())
        {
            loop = _loop;
            // Cancelling and clearing under the lock lets a later Start create a fresh loop; the
            // old loop is awaited outside the lock.
            _stop?.Cancel();
            _loop = null;
        }

        if (loop is not null)
            await loop.ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync().ConfigureAwait(false);
        _stop?.Dispose();
    }

    /// <summary>One fetch, for tests and for a caller that owns its own timer.</summary>
    public async Task PollOnceAsync(CancellationToken cancellation)
    {
        // The ask time is taken before the fetch, so the gap counts from when the request began.
        _lastAsk = _clock.GetUtcNow();
        var response = await _fetch(cancellation).ConfigureAwait(false);
        if (response.IsOk)
        {
            Last = response.Value;
            LastSuccessAt = _clock.GetUtcNow();
            ConsecutiveFailures = 0;
        }
        else
        {
            ConsecutiveFailures++;
        }

        // On failure Last keeps the previous status, so listeners still see the last known convoy
        // state along with the failed flag.
        Updated?.Invoke(Last, !response.IsOk);
    }

    private async Task RunAsync(CancellationToken cancellation)
    {
        try
        {
            while (!cancellation.IsCancellationRequested)
            {
                await PollOnceAsync(cancellation).ConfigureAwait(false);

                // Arm the wake-up before waiting.
                var wake = _wake = new TaskCompletionSource(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                // Example: after two failures 90 s doubles twice to 360 s, the cap brings it to
                // 300 s, and a random of 0.5 leaves it there.
                var wait = _policy.NextDelay(ConsecutiveFailures, _random());
                using var waiting = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
                // WhenAny never throws on cancellation; a stop shows up in the loop condition
                // instead.
                await Task.WhenAny(_delay(wait, waiting.Token), wake.Task).ConfigureAwait(false);
                // Cancelling ends the pending delay when the wake-up won, so its timer does not
                // outlive the cycle.
                await waiting.CancelAsync().ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
