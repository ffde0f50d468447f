/*
 * Freezes one telemetry snapshot, with the wall-clock time it was taken, into an immutable record.
 * Derived speed and switch views are excluded from JSON, so only the raw fields are serialized.
 */
using System.Text.Json.Serialization;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

public sealed record DutyReading(
    DateTimeOffset Wall,
    ulong Session,
    bool IsPaused,
    uint GameMinutes,
    double SpeedMs,
    double OdometerKm,
    double X,
    double Y,
    double Z,
    TruckSwitches Switches,
    double? AirPressurePsi,
    double? AirWarningPsi,
    WearSnapshot Wear,
    bool HasJob)
{
    [JsonIgnore]
    public double SpeedKmh => SpeedMs * 3.6;

    /// <summary>
    /// The sign is dropped: reversing at -5 m/s reads 18 km/h here, while SpeedKmh reads -18.
    /// </summary>
    [JsonIgnore]
    public double AbsoluteKmh => Math.Abs(SpeedMs) * 3.6;

    /// <summary>
    /// True only when every requested flag is set; passing two flags needs both, and passing no
    /// flags always yields true.
    /// </summary>
    public bool Has(TruckSwitches switches) =>
        (Switches & switches) == switches;

    [JsonIgnore]
    public bool IsEngineOn => Has(TruckSwitches.Engine);

    [JsonIgnore]
    public bool IsParkingBrakeOn => Has(TruckSwitches.ParkingBrake);

    [JsonIgnore]
    public bool IsTrailerConnected => Has(TruckSwitches.Trailer);

    /// <summary>
    /// Both air pressure values become null when the snapshot has no Details, and HasJob keeps only
    /// whether a job exists.
    /// </summary>
    public static DutyReading From(TelemetrySnapshot snapshot, DateTimeOffset wall) =>
        new(
            wall,
            snapshot.Session,
            snapshot.IsPaused,
            snapshot.GameMinutes,
            snapshot.SpeedMs,
            snapshot.OdometerKm,
            snapshot.X,
            snapshot.Y,
            snapshot.Z,
            snapshot.Switches,
            snapshot.Details?.AirPressurePsi,
            snapshot.Details?.AirWarningPsi,
            snapshot.Wear,
            snapshot.Job is not null);
}
