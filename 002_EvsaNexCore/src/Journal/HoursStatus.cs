/*
 * Works out, from driving minutes measured against a limit, the time left or over, whether a
 * warning or over state applies, the minutes until the next offence, and a 0 to 1 progress
 * fraction.
 */
using System;
using System.Linq;

namespace EvsaNex.Core.Journal;

// Driving time against the hours-of-service limit, with the warning window
// before it and the interval at which offences follow once it is passed.
public sealed record HoursStatus(
    long DrivingMinutes,
    long MaxDrivingMinutes,
    long WarnBeforeMinutes,
    long IntervalMinutes,
    bool IsEnabled,
    bool IsRealTime = false,
    int PausesTaken = 0,
    int PausesAllowed = 0,
    long RestMinutes = 0,
    long BreakMinutes = 0,
    bool IsStoppedEngineOn = false)
{
    public long RemainingMinutes => Math.Max(0, MaxDrivingMinutes - DrivingMinutes);
    public long OverMinutes => Math.Max(0, DrivingMinutes - MaxDrivingMinutes);
    public bool IsOver => IsEnabled && DrivingMinutes >= MaxDrivingMinutes;
    public bool IsResting => IsEnabled && IsRealTime && RestMinutes > 0 && DrivingMinutes > 0;
    public int PausesLeft => Math.Max(0, PausesAllowed - PausesTaken);

    public bool IsWarning =>
        IsEnabled && !IsOver && RemainingMinutes <= WarnBeforeMinutes;

    /// <summary>
    /// The countdown restarts every interval after the limit is reached. With limit 600, interval
    /// 30 and 610 driven, 10 over gives 30 - 10 % 30 = 20 minutes; at exactly 600 it gives a full
    /// 30.
    /// </summary>
    public long? NextOffenceInMinutes => IsOver
        ? IntervalMinutes - OverMinutes % IntervalMinutes
        : null;

    /// <summary>
    /// Clamped so that overtime still reads as 1, and 0 when no positive limit is set.
    /// </summary>
    public double Fraction =>
        MaxDrivingMinutes > 0
            ? Math.Clamp((double)DrivingMinutes / MaxDrivingMinutes, 0, 1)
            : 0;
}
