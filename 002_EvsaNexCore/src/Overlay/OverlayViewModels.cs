/*
 * Immutable records carry already-formatted text for overlay panels: the en-route trip, today's
 * journal with its trip lines, and today's rewards progress. Nearly every field is a string, so
 * values are formatted before a record is built.
 */
using System.Collections.Generic;

namespace EvsaNex.Core.Overlay;
public sealed record EnRouteView(
    string Status,
    string Speed,
    string SpeedLimit,
    bool IsOverLimit,
    string Cargo,
    string Destination,
    string DestinationCompany,
    string Distance,
    string Eta,
    string Fuel,
    string FuelRange,
    string TruckDamage,
    string TrailerDamage,
    string CargoDamage,
    double Progress)
{
    /// <summary>
    /// False when Progress is 0 or negative; even 0.01 counts as progress.
    /// </summary>
    public bool HasProgress => Progress > 0;
}

public sealed record OverlayTripLine(
    string Route,
    string Distance,
    string Revenue,
    bool IsCancelled);

public sealed record JournalTodayView(
    string Deliveries,
    string DeliveredKm,
    string Revenue,
    string Charges,
    IReadOnlyList<OverlayTripLine> Trips,
    string Note,
    string EmptyText);

public sealed record RewardsTodayView(
    string Played,
    string Goal,
    double Progress,
    string Line,
    bool IsReached);
