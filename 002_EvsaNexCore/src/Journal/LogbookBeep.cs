namespace EvsaNex.Core.Journal;

/// <summary>
/// Drives the Logbook's quiet periodic warning while the truck is moving with the page open.
/// It is a pure decision: the caller owns the timer, truck speed reader, page lifecycle, and sound.
/// </summary>
public sealed class LogbookBeep
{
    /// <summary>Speed needed to begin listening for sustained driving.</summary>
    public const double StartAboveKmh = 10;

    /// <summary>Speed below which listening resets immediately.</summary>
    public const double StopBelowKmh = 5;

    /// <summary>How long speed must remain strictly above <see cref="StartAboveKmh"/> before the first warning.</summary>
    public static readonly TimeSpan Sustain = TimeSpan.FromSeconds(3);

    /// <summary>Minimum interval between warning signals.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromSeconds(5);

    private DateTimeOffset? _fastSince;
    private DateTimeOffset? _lastBeep;

    /// <summary>Observes one speed sample and reports whether its caller should emit at most one warning.</summary>
    /// <param name="now">Caller-supplied current instant.</param>
    /// <param name="speedKmh">Live speedometer reading. NaN is treated as below stop.</param>
    /// <param name="isPageOpen">True when the Logbook page is the current view.</param>
    /// <param name="isEnabled">Current persisted warning-sound preference.</param>
    /// <returns>True only when this call's caller should emit at most one warning; the service adds no separate beep.</returns>
    /// <remarks>Call at most once per second from the caller. In C#, NaN fails <c>&lt;</c>, so the explicit NaN guard is load-bearing.</remarks>
    public bool Take(DateTimeOffset now, double speedKmh, bool isPageOpen, bool isEnabled)
    {
        // NaN must be tested separately because NaN < 5 is false and would otherwise fall through
        // as moving.
        if (!isEnabled || !isPageOpen || speedKmh < StopBelowKmh || double.IsNaN(speedKmh))
        {
            Reset();
            return false;
        }

        if (_lastBeep is null)
        {
            // Before the first beep, dipping to between 5 and 10 km/h restarts the sustain timer
            // without a full reset.
            if (speedKmh <= StartAboveKmh)
            {
                _fastSince = null;
                return false;
            }

            var fastSince = _fastSince ?? now;
            _fastSince = fastSince;
            // With a 3-second sustain, samples at t0 and t0+2s stay silent and one at t0+3s beeps.
            if (now - fastSince < Sustain) return false;
            _lastBeep = now;
            return true;
        }

        // After the first beep, any speed at or above 5 km/h keeps the cadence; the 10 km/h
        // threshold no longer applies.
        if (now - _lastBeep < Every) return false;
        // The cadence advances by one interval to avoid drift, but after a gap of 10 seconds or
        // more it restarts at now instead of firing catch-up beeps.
        _lastBeep = now - _lastBeep >= Every + Every ? now : _lastBeep + Every;
        return true;
    }

    /// <summary>Discards the current sustain timer and post-warning cadence.</summary>
    /// <remarks>Call when the Logbook leaves the page or the sound preference is changed while it is open.</remarks>
    public void Reset()
    {
        _fastSince = null;
        _lastBeep = null;
    }
}
