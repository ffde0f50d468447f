namespace EvsaNex.Core.Telemetry;

/// <summary>
/// Immutable snapshot of vehicle wear/damage.
/// </summary>
public sealed record WearSnapshot(
    double Engine,
    double Transmission,
    double Cabin,
    double Chassis,
    double Wheels,
    double TrailerBody,
    double TrailerChassis,
    double TrailerWheels,
    double Cargo)
{
    /// <summary>Worst truck-side wear = max(engine, transmission, cabin, chassis, wheels).</summary>
    public double WorstTruck => Math.Max(Math.Max(Math.Max(Engine, Transmission), Math.Max(Cabin, Chassis)), Wheels);

    /// <summary>Worst trailer-side wear = max(body, chassis, wheels).</summary>
    public double WorstTrailer => Math.Max(TrailerBody, Math.Max(TrailerChassis, TrailerWheels));
}
