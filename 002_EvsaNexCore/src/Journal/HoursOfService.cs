using System;
using System.Diagnostics.CodeAnalysis;

namespace EvsaNex.Core.Journal;

/// <summary>The rest rule as the operator states it, kept as data.</summary>
public sealed record HoursOfServiceRules(
    bool Enabled,
    int MaxDrivingMinutes,
    int BreakMinutes,
    int WarnBeforeMinutes,
    string OvertimeOffence,
    int OvertimeIntervalMinutes,
    double MovingSpeedKmh,
    int TimeSkipMinutes,
    int BreakRealMinutes,
    string ClockBasis,
    string DayTimeZone,
    int PauseRealMinutes,
    int PauseExtendsMinutes,
    int PausesPerBreak,
    int MaxOnDutyMinutes,
    int WindowMinutes,
    int CycleOnDutyMinutes,
    int CycleDays,
    bool EnforceCycle,
    double PersonalUseKmPerDay,
    double YardMaxKmh,
    double YardMaxKm,
    double ActionMaxKmh,
    double WeighMaxKmh,
    int WeighFineWindowMinutes,
    int BadgeDays,
    int IdleOnDutyMinutes)
{
    /// <summary>
    /// Value of ClockBasis that selects the real clock, but only GameClock is tested, so any other
    /// string, including empty or misspelt ones, also means real time.
    /// </summary>
    public const string RealClock = "real";

    /// <summary>
    /// Matched ignoring case; it is the only value that switches the rules to the in-game clock.
    /// </summary>
    public const string GameClock = "game";

    /// <summary>Anything but the game clock is read as the real clock.</summary>
    public bool IsRealTime => !string.Equals(ClockBasis, GameClock, StringComparison.OrdinalIgnoreCase);

    /// <summary>A pause only does anything when it is shorter than the break it is spared from and at least one is allowed per break.</summary>
    public bool HasPauses => IsRealTime && PauseRealMinutes > 0 && PauseRealMinutes < BreakRealMinutes && PauseExtendsMinutes > 0 && PausesPerBreak > 0;

    /// <summary>How many minutes of driving are on the books once a run of breaks has been taken short.</summary>
    public long LimitAfter(int pausesTaken) =>
        MaxDrivingMinutes + (HasPauses ? (long)Math.Clamp(pausesTaken, 0, PausesPerBreak) * PauseExtendsMinutes : 0);

    /// <summary>A truck on a dock creeps. Only that counts in minutes driven; the clock still counts the day.</summary>
    public bool IsMoving(double speedMs) => speedMs * 3.6 > MovingSpeedKmh;
}

/// <summary>What an inspection records and what a repair costs.</summary>
public sealed record InspectionRules(
    int EngineOffSeconds,
    double MinorWear,
    double MajorWear,
    int MinorRepairDays);
