using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>Reasons the verification step carries.</summary>
public static class VerificationReasons
{
    /// <summary>
    /// These strings are the reason ids the verification step carries, so renaming one changes what
    /// it matches.
    /// </summary>
    public const string PaidOverOffered = "paid_over_offered";
    public const string PayCeiling = "pay_ceiling";
    public const string Odometer = "odometer";
    public const string TimeScale = "time_scale";
    public const string ExperienceLevel = "xp_level";
    public const string Staff = "staff";
    public const string CareerNotNew = "career_not_new";
    public const string StartJobTooLong = "start_job_too_long";
    public const string SaveSwitch = "save_switch";

    /// <summary>Every verification reason.</summary>
    public static IReadOnlyList<string> All { get; } =
    [
        PaidOverOffered, PayCeiling, Odometer, TimeScale, ExperienceLevel, Staff, CareerNotNew,
        StartJobTooLong, SaveSwitch,
    ];
}

/// <summary>A clock setback: when it happened and by how many minutes.</summary>
public sealed record ClockBack(DateTimeOffset At, int Minutes);

/// <summary>
/// The settings the verification step applies, with their defaults.
/// </summary>
public sealed record VerificationRules(
    bool PaidAtMostOffered = false,
    bool Odometer = true,
    bool PayCeiling = false,
    bool XpCeiling = false,
    int OdometerWindowDays = 15,
    EconomyChecks? Economy = null);
