/*
 * Holds an immutable snapshot of one delivery job's cargo, route, pay, deadline and load state.
 */
namespace EvsaNex.Core.Telemetry;

/// <summary>
/// The cargo id and unit figures are optional and may be omitted.
/// </summary>
public sealed record JobSnapshot(
    string Cargo,
    double MassKg,
    string SourceCity,
    string SourceCompany,
    string DestinationCity,
    string DestinationCompany,
    long Income,
    int PlannedKm,
    uint DeadlineGameMinutes,
    string Market,
    bool IsCargoLoaded,
    bool IsSpecial,
    string CargoId = "",
    double UnitMassKg = 0,
    int UnitCount = 0);
