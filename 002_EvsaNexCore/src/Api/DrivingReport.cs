namespace EvsaNex.Core.Api;

/// <summary>
/// The driving report: its wording, the days driven, the sessions
/// behind those days, the per-profile fines, and the startup
/// profile the player chose.
/// </summary>
public sealed record DrivingReport(
    string Wording,
    IReadOnlyList<DrivingDayReport> Days,
    IReadOnlyList<DrivingSessionReport> Sessions,
    IReadOnlyList<FinesReport>? Fines = null,
    MainProfileReport? MainProfile = null);
