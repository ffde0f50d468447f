namespace EvsaNex.Core.Api;

/// <summary>
/// One in-game profile as the service found it across a session: its settings
/// at the start and after exit, the fines run, and how far and when its
/// clock was seen set back.
/// </summary>
public sealed record ProfileSettingsReport(
    string ProfileKey,
    SettingsReading AtStart,
    SettingsReading AfterExit,
    string? FinesRun = null,
    int? ClockBackMinutes = null,
    DateTimeOffset? ClockBackAt = null);
