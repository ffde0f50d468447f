using System.Text.Json.Serialization;

namespace EvsaNex.Core.Journal;

/// <summary>
/// One clock's mileage, fuel, speed and brake figures. The log keeps one for
/// the trip in hand and one per day, so both ride this one object. Everything
/// is derived from consecutive drive samples.
/// </summary>
public sealed class DriveFigures
{
    internal const double MaxPlausibleKmh = 250;
    private const double MaxPlausibleLitresPerKm = 2.0;
    private const double MinGameMinutesForAverages = 10.0;
    private const double MinSecondsForShares = 60.0;

    /// <summary>
    /// Distance the odometer moved between samples of one session, leaving out
    /// jumps no truck could have driven in the game time between them.
    /// </summary>
    public double DistanceKm { get; set; }
    /// <summary>DistanceKm over moving time only.</summary>
    public double TimedKm { get; set; }
    public double MovingMinutes { get; set; }
    /// <summary>Engine on, not moving.</summary>
    public double IdleMinutes { get; set; }
    /// <summary>The part of the moving time spent past the limit by more than the margin.</summary>
    public double OverLimitMinutes { get; set; }
    public double MaxSpeedKmh { get; set; }
    /// <summary>
    /// Fuel burned over FuelKm only. Every consumption figure reads these.
    /// </summary>
    public double FuelUsedLitres { get; set; }
    public double FuelKm { get; set; }
    /// <summary>
    /// Real seconds of gauge data while moving, read against EngineBrakeSeconds.
    /// Reported as EngineBrakeShare.
    /// </summary>
    public double GaugeSeconds { get; set; }
    public double EngineBrakeSeconds { get; set; }
    public double? MaxBrakeTemperatureC { get; set; }

    /// <summary>
    /// True once ten game minutes of moving time are in and there is
    /// something to average over.
    /// </summary>
    [JsonIgnore]
    public bool IsTimed => MovingMinutes >= MinGameMinutesForAverages;

    /// <summary>Null until at least a kilometre of fuel distance is in.</summary>
    [JsonIgnore]
    public double? LitresPer100Km => FuelKm >= 1 ? FuelUsedLitres / FuelKm * 100 : null;

    [JsonIgnore]
    public double? AverageSpeedKmh => IsTimed ? TimedKm / (MovingMinutes / 60) : null;

    /// <summary>
    /// The engine brake's seconds over the seconds of gauge data, clamped to
    /// 0..1; null under a minute of gauge data.
    /// </summary>
    [JsonIgnore]
    public double? EngineBrakeShare => GaugeSeconds >= MinSecondsForShares
        ? Math.Clamp(EngineBrakeSeconds / GaugeSeconds, 0, 1) : null;

    /// <summary>
    /// Folds in the span between two consecutive samples. <paramref name="rules"/>
    /// defines "moving", the time-skip ceiling and the over-limit margin.
    /// </summary>
    public void Add(DriveSample previous, DriveSample sample, JournalRules rules)
    {
        double gameMinutes = sample.GameMinutes - previous.GameMinutes;
        // A new session or game time running backwards starts afresh, so that span adds nothing,
        // not even top speed.
        if (sample.Session != previous.Session || gameMinutes < 0) return;

        double odometerKm = sample.OdometerKm - previous.OdometerKm;
        bool odometerIsPlausible = odometerKm >= 0
            && odometerKm <= 1.0 + gameMinutes / 60.0 * MaxPlausibleKmh;
        DistanceKm += odometerIsPlausible ? odometerKm : 0;

        TruckGauges? gauges = sample.Gauges;
        // Top speed takes the larger of the sample speed and the gauge's peak, which is in m/s and
        // scaled by 3.6.
        MaxSpeedKmh = Math.Max(MaxSpeedKmh, Math.Max(
            sample.SpeedKmh, (gauges?.SpeedMaxMs ?? 0) * 3.6));
        // Brake heat is recorded only when gauges are present, and it stays null until the first
        // gauged sample.
        if (gauges is not null) MaxBrakeTemperatureC = Math.Max(MaxBrakeTemperatureC ?? 0,
            Math.Max(gauges.BrakeTemperatureC, gauges.BrakeTemperatureMaxC));

        // A span across a pause, a long wall-clock gap or a time skip adds no
        // time, gauge data or fuel.
        double wallSeconds = (sample.Wall - previous.Wall).TotalSeconds;
        // Distance and top speed are already counted by this point, so a skipped span still adds
        // kilometres.
        if (wallSeconds <= 0 || wallSeconds > Logbook.MaxWheelGap.TotalSeconds
            || gameMinutes > rules.HoursOfService.TimeSkipMinutes) return;

        if (rules.HoursOfService.IsMoving(sample.SpeedMs))
        {
            MovingMinutes += gameMinutes;
            TimedKm += odometerIsPlausible ? odometerKm : 0;
            // Over-limit time counts only where a limit is known; a limit of zero means no limit,
            // and the margin is added before comparing.
            OverLimitMinutes += sample.LimitMs > 0
                && sample.SpeedKmh > sample.LimitKmh + rules.DayPage.OverLimitMarginKmh
                    ? gameMinutes : 0;
            if (gauges is not null)
            {
                GaugeSeconds += wallSeconds;
                // Engine-brake seconds are capped at the wall span, so a gauge figure can never
                // push the share past the time it covers.
                EngineBrakeSeconds += Math.Min(gauges.EngineBrakeSeconds, wallSeconds);
            }
        }
        else if (sample.IsEngineOn) IdleMinutes += gameMinutes;

        // Fuel counts only over a plausible distance at a plausible burn, so a
        // refuel or a tank snap stays out of the consumption figures.
        double fuelUsedLitres = previous.FuelLitres - sample.FuelLitres;
        // A burn of up to 1 L plus 2 L per km is accepted; 10 km allows 21 L, and a rise in fuel
        // from refuelling is never counted.
        if (odometerIsPlausible && fuelUsedLitres >= 0
            && fuelUsedLitres <= 1.0 + odometerKm * MaxPlausibleLitresPerKm)
        {
            FuelUsedLitres += fuelUsedLitres;
            // Fuel distance rises only alongside counted fuel, which keeps litres per 100 km drawn
            // from matching spans.
            FuelKm += odometerKm;
        }
    }
}
