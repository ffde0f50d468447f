using System.Security.Cryptography;
using System.Text;

using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Community;

// The time driven in the game, measured here and reported as one number a minute, never the times of separate
// drives.
public sealed class PlayClock
{
    // Moving at less than this counts as stopped.
    public const double MovingMs = 0.3;

    public static readonly TimeSpan Every = TimeSpan.FromSeconds(60);

    // A gap between readings counts for no more than this.
    private static readonly TimeSpan MaxStep = TimeSpan.FromSeconds(3);

    private readonly string _device;
    private ulong? _gameSession;
    private string _session = NewSession();
    private int _seq;
    private DateTimeOffset? _lastReading;
    private DateTimeOffset? _lastSent;
    private double _movingSeconds;
    private TelemetrySnapshot? _latest;

    private DateOnly? _today;
    private double _openToday;
    private double _rolledToday;

    public PlayClock(string device) => _device = device;

    public double MovingSeconds => _movingSeconds;
    public double OpenSecondsToday => _openToday;
    public double RolledSecondsToday => _rolledToday;
    public DateOnly? Today => _today;

    // live is null when there is no reading: nothing is counted, and a new game session comes back counting
    // from zero.
    public void Read(DateTimeOffset now, TelemetrySnapshot? live)
    {
        if (live is null)
        {
            _latest = null;
            _lastReading = null;
            return;
        }

        // A new game session discards unsent moving time and restarts numbering, so nothing is
        // carried across sessions.
        if (_gameSession != live.Session)
        {
            _gameSession = live.Session;
            _session = NewSession();
            _seq = 0;
            _movingSeconds = 0;
            _lastSent = null;
            _lastReading = null;
        }

        // A day change zeroes only the daily totals; moving time not yet sent is kept.
        var day = RewardRules.HasDayZone ? RewardRules.DayOf(now) : DateOnly.FromDateTime(now.UtcDateTime);
        if (_today != day)
        {
            _today = day;
            _openToday = 0;
            _rolledToday = 0;
        }

        if (_lastReading is { } last)
        {
            var step = now - last;
            // A clock that stands still or steps back adds nothing.
            if (step > TimeSpan.Zero)
            {
                // With readings 10 seconds apart, only 3 seconds are counted, so a stall or sleep
                // does not inflate the totals.
                var counted = Math.Min(step.TotalSeconds, MaxStep.TotalSeconds);
                _openToday += counted;
                // Paused or slower than 0.3 m/s still counts as open time but not as moving time.
                if (!live.IsPaused && live.SpeedMs >= MovingMs)
                {
                    _movingSeconds += counted;
                    _rolledToday += counted;
                }
            }
        }

        _lastReading = now;
        _latest = live;
    }

    /// <summary>
    /// A zero odometer together with zero game minutes is taken as no save loaded yet, so nothing
    /// is reported.
    /// </summary>
    public static bool IsBeforeLoad(TelemetrySnapshot live) =>
        live.OdometerKm <= 0 && live.GameMinutes == 0;

    // What this minute is owed, or nothing if it was already sent or there is nothing to say yet.
    public HeartbeatRequest? Due(DateTimeOffset now)
    {
        if (_latest is not { } live || IsBeforeLoad(live)
            || (_lastSent is { } sent && now - sent < Every))
        {
            return null;
        }

        // The minute is marked as sent and moving time cleared before any answer arrives, so a
        // failed send does not resend that time.
        _lastSent = now;
        // Capped at 65 seconds so a late tick cannot report much more than one minute of driving.
        var moving = (int)Math.Clamp(Math.Round(_movingSeconds), 0, 65);
        _movingSeconds = 0;
        return new HeartbeatRequest(
            _session, _seq, Math.Max(0, live.OdometerKm), (long)live.GameMinutes, live.IsPaused, moving, _device);
    }

    /// <summary>
    /// The server chooses the next sequence number, so the count follows its answer instead of
    /// adding one here.
    /// </summary>
    public void Answered(HeartbeatResult result) => _seq = result.NextSeq;

    public void Lost()
    {
        _session = NewSession();
        _seq = 0;
    }

    // What should happen after a send fails. Offline and a server error keep the counter, so the same sequence
    // number is offered again. Any other outcome starts a new session.
    public bool Failed(CommunityOutcome outcome)
    {
        if (outcome is CommunityOutcome.Offline or CommunityOutcome.ServerError)
        {
            return true;
        }

        Lost();
        return false;
    }

    private static string NewSession() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));

    // A one-way mark of the machine id.
    public static string DeviceMark(string machineId) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("overdrive-rewards-device-v1|" + machineId.Trim().ToLowerInvariant())));
}
