/*
 * Immutable result of one decoded telemetry block, with speeds stored in metres per second and
 * helpers for km/h and for switch bits.
 */
using System.IO.MemoryMappedFiles;

namespace EvsaNex.Core.Telemetry;

public sealed record TelemetrySnapshot(
    ulong Session, ulong EventCount, bool IsPaused, uint GameMinutes, double TimeScale,
    double X, double Y, double Z, double Heading, double SpeedMs, double SpeedLimitMs, double CruiseMs,
    double OdometerKm, double FuelLitres, double FuelCapacityLitres, double FuelRangeKm, double FuelLitresPerKm,
    double NavigationMetres, double NavigationSeconds,
    WearSnapshot Wear, int RestStopMinutes, int MultiplayerOffsetMinutes, TruckSwitches Switches, JobSnapshot? Job,
    string GameId, uint GameVersion, uint PluginVersion, string TruckBrand, string TruckName, TruckDetails? Details = null)
{
    /// <summary>
    /// Multiplies by 3.6 to get km/h; for example, 25 m/s gives 90 km/h.
    /// </summary>
    public double SpeedKmh => SpeedMs * 3.6;
    public double SpeedLimitKmh => SpeedLimitMs * 3.6;
    /// <summary>
    /// Returns true when any bit of the given mask is set, so a combined mask matches if any one
    /// switch is on.
    /// </summary>
    public bool Has(TruckSwitches lamp) => (Switches & lamp) != 0;
}
