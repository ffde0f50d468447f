using System.ComponentModel;
using EvsaNex.Core.Game;

namespace EvsaNex.Core.Telemetry;

/// <summary>
/// The live block goes live only while the game runs, and says so once —
/// the file reader's guard for the shared memory.
/// </summary>
public sealed class LiveBlockGuard
{
    private ulong? _session;
    private bool _isGame;

    public event Action? Refused;

    public TelemetrySnapshot? Accept(TelemetrySnapshot? live, Func<bool> isGameRunning)
    {
        if (live is null)
            return null;
        // The game check runs once per session number, so Refused fires at most once per new
        // session, not on every read.
        if (_session != live.Session)
        {
            _session = live.Session;
            try { _isGame = isGameRunning(); }
            catch (Exception failure) when (failure is InvalidOperationException
                or Win32Exception or UnauthorizedAccessException)
            {
                // If the process list cannot be read, the block is let through rather than
                // refused.
                _isGame = true; // unknown
            }
            if (!_isGame)
                Refused?.Invoke();
        }
        return _isGame ? live : null;
    }
}

/// <summary>
/// Counts the wake-ups and whether they found a block, and reports the rate
/// once a window of reads.
/// </summary>
public sealed class LiveRateMeter
{
    public static readonly TimeSpan Window = TimeSpan.FromSeconds(60);
    private DateTimeOffset? _since;
    private int _reads;
    private int _withBlock;

    /// <summary>The window's note once it has elapsed, else none — and resets.</summary>
    public string? Note(DateTimeOffset now, bool gotBlock)
    {
        // The first call only starts the window; a note needs at least Window of elapsed time.
        var since = _since ??= now;
        _reads++;
        _withBlock += gotBlock ? 1 : 0;
        var elapsed = now - _since.Value;
        if (elapsed < Window)
            return null;
        // Rates divide by the real elapsed time, which can exceed Window: 130 reads over 65 s
        // gives 2.0 a second.
        var seconds = elapsed.TotalSeconds;
        var note = string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"Logbook mode: the duty day was fed {_reads / seconds:0.0} times a second over {seconds:0} s ({_withBlock / seconds:0.0} with a live block).");
        // The next window starts at this call's time, so this read is counted in the old window
        // only.
        _since = now;
        _reads = 0;
        _withBlock = 0;
        return note;
    }
}
