using System.Text.Json.Serialization;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>One sample of the truck's state, taken from a telemetry tick.</summary>
public sealed record DriveSample(
    DateTimeOffset Wall,
    ulong Session,
    uint GameMinutes,
    bool IsPaused,
    double SpeedMs,
    double LimitMs,
    double OdometerKm,
    bool IsEngineOn,
    double FuelLitres,
    int RestMinutes = 0,
    TruckGauges? Gauges = null)
{
    /// <summary>
    /// IsPaused is always false here; only bit 0 of "truck" is read as the engine state. The rest
    /// value is clamped before the cast so that an out-of-range long saturates instead of wrapping.
    /// </summary>
    public static DriveSample FromTick(TelemetryEvent tick) => new(
        tick.Wall, tick.Session, tick.GameMinutes, IsPaused: false,
        tick.Number64("speed"), tick.Number64("limit"),
        tick.OdometerKm,
        (tick.Whole("truck") & 1L) != 0,
        tick.Number64("fuel"),
        RestMinutes: (int)Math.Clamp(tick.Whole("rest"), int.MinValue, int.MaxValue),
        Gauges: TruckGauges.FromTick(tick));

    /// <summary>Metres per second as km/h — saves callers the conversion.</summary>
    [JsonIgnore]
    public double SpeedKmh => SpeedMs * 3.6;

    /// <summary>The speed limit in km/h.</summary>
    [JsonIgnore]
    public double LimitKmh => LimitMs * 3.6;
}

/// <summary>The gauges riding on a tick; null when the tick carries none.</summary>
public sealed record TruckGauges(
    double Rpm,
    int Gear,
    bool IsEngineBrakeOn,
    int RetarderLevel,
    double BrakeTemperatureC,
    double CruiseMs,
    double FuelAverageLitresPerKm,
    double EngineBrakeSeconds,
    double BrakeTemperatureMaxC,
    double SpeedMaxMs)
{
    /// <summary>
    /// The presence of "rpm" alone decides whether a tick has gauges; without it every other gauge
    /// field is ignored and the result is null.
    /// </summary>
    public static TruckGauges? FromTick(TelemetryEvent tick) => !tick.Has("rpm") ? null : new TruckGauges(
        tick.Number64("rpm"),
        (int)Math.Clamp(tick.Whole("gear"), -99, 99),
        tick.Whole("engineBrake") != 0,
        (int)Math.Clamp(tick.Whole("retarder"), 0, 99),
        tick.Number64("brakeTemp"),
        tick.Number64("cruise"),
        tick.Number64("fuelAvg"),
        Math.Max(0, tick.Number64("engineBrakeSeconds")),
        tick.Number64("brakeTempMax"),
        Math.Abs(tick.Number64("speedMax")));
}

/// <summary>One stretch of a driving day. Start and End are game minutes.</summary>
public sealed class DutySegment
{
    public long Start { get; set; }
    public long End { get; set; }
    public DutyStatus Status { get; set; }

    /// <summary>Appends a stretch, joining it onto the previous one when the status is unchanged and they meet.</summary>
    public static void Append(List<DutySegment> log, long start, long end, DutyStatus status)
    {
        // Zero-length and reversed stretches are dropped, so every stored stretch has End greater
        // than Start.
        if (end <= start) return;
        if (log.Count > 0)
        {
            var last = log[^1];
            // Extends the last stretch in place only when it has the same status and its End
            // equals this start exactly; a gap or overlap of even one minute starts a new stretch.
            // E.g. Driving 100–160 then Driving 160–200 becomes one stretch 100–200.
            if (last is not null && last.Status == status && last.End == start) { last.End = end; return; }
        }
        log.Add(new DutySegment { Start = start, End = end, Status = status });
    }

    /// <summary>The stretches inside one game day, as minutes from that day's midnight.</summary>
    public static List<DutySegment> OfDay(IEnumerable<DutySegment> log, long day)
    {
        // A game day is 1440 minutes; day 2 covers game minutes 2880 up to but not including 4320.
        var dayStart = day * Logbook.MinutesPerDay;
        var dayEnd = dayStart + Logbook.MinutesPerDay;
        // The bounds are half-open, so a stretch that ends exactly at midnight is left out of the
        // next day. Stretches that cross midnight are clipped to the day, e.g. 1400–1500 on day 0
        // gives 1400–1440 and on day 1 gives 0–60. The results are new objects, so the stored log
        // is never shifted.
        return log.Where(segment => segment.End > dayStart && segment.Start < dayEnd)
            .Select(segment => new DutySegment
            {
                Start = Math.Max(segment.Start, dayStart) - dayStart,
                End = Math.Min(segment.End, dayEnd) - dayStart,
                Status = segment.Status
            }).ToList();
    }
}

/// <summary>What is currently being carried.</summary>
public sealed class ActiveJob
{
    public string Cargo { get; set; } = string.Empty;

    public double MassKg { get; set; }

    public string SourceCity { get; set; } = string.Empty;
    public string SourceCompany { get; set; } = string.Empty;
    public string DestinationCity { get; set; } = string.Empty;
    public string DestinationCompany { get; set; } = string.Empty;

    public long Income { get; set; }
    public int PlannedKm { get; set; }
    public long DeadlineGameMinutes { get; set; }

    /// <summary>Which market offered the job.</summary>
    public string Market { get; set; } = string.Empty;

    public string TrailerBody { get; set; } = string.Empty;
    public string CargoId { get; set; } = string.Empty;

    /// <summary>Where the run began: the wall time and the odometer at the start, and the real time spent since.</summary>
    public DateTimeOffset StartedAt { get; set; }
    /// <summary>
    /// The distance driven on this job is derived later by comparing the current odometer with this
    /// reading.
    /// </summary>
    public double StartedOdometerKm { get; set; }
    public double RealSeconds { get; set; }

    /// <summary>Identifies the job by its cargo, both ends and income.</summary>
    public string Key => $"{Cargo}|{SourceCity}|{SourceCompany}|{DestinationCity}|{DestinationCompany}|{Income}";

    public static ActiveJob From(TelemetryEvent started) => new()
    {
        Cargo = started.Text("cargo"),
        MassKg = started.Number64("massKg"),
        SourceCity = started.Text("sourceCity"),
        SourceCompany = started.Text("sourceCompany"),
        DestinationCity = started.Text("destinationCity"),
        DestinationCompany = started.Text("destinationCompany"),
        Income = started.Whole("income"),
        PlannedKm = (int)Math.Clamp(started.Whole("plannedKm"), 0, int.MaxValue),
        DeadlineGameMinutes = started.Whole("deadline"),
        Market = started.Text("market"),
        TrailerBody = started.Text("trailerBody"),
        CargoId = started.Text("cargoId"),
        StartedAt = started.Wall,
        StartedOdometerKm = started.OdometerKm
    };
}

/// <summary>One finished run. Archive content; new fields default when absent from older lines.</summary>
public sealed class Trip
{
    public DateTimeOffset At { get; set; }
    public TripOutcome Outcome { get; set; }
    public string Id { get; set; } = string.Empty;
    public string Cargo { get; set; } = string.Empty;
    public double MassKg { get; set; }
    public int PlannedKm { get; set; }
    public double DistanceKm { get; set; }
    public long Revenue { get; set; }
    public long Xp { get; set; }
    public double CargoDamage { get; set; }
    public double TruckWear { get; set; }
    public long GameMinutes { get; set; }
    public double RealSeconds { get; set; }
    public bool IsLate { get; set; }
    public bool UsedAutoPark { get; set; }

    public string SourceCity { get; set; } = string.Empty;
    public string SourceCompany { get; set; } = string.Empty;
    public string DestinationCity { get; set; } = string.Empty;
    public string DestinationCompany { get; set; } = string.Empty;
    public string Market { get; set; } = string.Empty;
    public string TrailerBody { get; set; } = string.Empty;

    /// <summary>The game minute at each end of the run.</summary>
    public long? StartGameMinute { get; set; }
    public long? EndGameMinute { get; set; }

    public double? TrailerWear { get; set; }
    public string? Truck { get; set; }
    public DriveFigures? Figures { get; set; }

    /// <summary>
    /// A route needs both cities; the company names are not checked.
    /// </summary>
    public bool HasRoute => SourceCity.Length > 0 && DestinationCity.Length > 0;

    /// <summary>The driver profile for this delivery; null where it is unknown.</summary>
    public string? Profile { get; set; }

    public string? CargoId { get; set; }

    public long? OfferedIncome { get; set; }
    public string? Shifter { get; set; }
}

/// <summary>One offence, as recorded when it was taxed.</summary>
public sealed class Offence
{
    public string Id { get; set; } = string.Empty;

    public string Type { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    public DateTimeOffset At { get; set; }
    public int Points { get; set; }
    public long Fine { get; set; }

    public long GameFine { get; set; }

    public bool IsFromGame { get; set; }

    /// <summary>Who was booked for it; null where it is unknown.</summary>
    public string? Profile { get; set; }

    /// <summary>How many occurrences were charged; null while no ruling has come back.</summary>
    public int? Charged { get; set; }

    /// <summary>True once this episode has been set aside.</summary>
    public bool IsVoided { get; set; }

    /// <summary>The points it carried before it was set aside.</summary>
    public int? PointsBeforeVoid { get; set; }

    public bool IsBeforeOpening { get; set; }

    /// <summary>
    /// A shallow copy; every field is a value type or an immutable string, so the copy shares no
    /// mutable state with the original.
    /// </summary>
    public Offence Copy() => (Offence)MemberwiseClone();
}

/// <summary>One movement of money shown in the finance panels.</summary>
public sealed class MoneyMove
{
    public string Id { get; set; } = string.Empty;

    /// <summary>The profile it belongs to; null on ledgers written before profiles existed.</summary>
    public string? Profile { get; set; }
    public DateTimeOffset At { get; set; }
    public MoneyKind Kind { get; set; }
    public string Label { get; set; } = string.Empty;
    public long Amount { get; set; }
}

/// <summary>One reading of the game's money balance.</summary>
public sealed class BankReading
{
    public DateTimeOffset At { get; set; }
    public long Balance { get; set; }

    /// <summary>
    /// Empty rather than null when there is no profile, unlike the nullable Profile fields on the
    /// other records.
    /// </summary>
    public string Profile { get; set; } = string.Empty;
}

/// <summary>What is on the driver's board: how long they have been driving, and how long they have rested.</summary>
public sealed class HoursState
{
    public string? Basis { get; set; }
    public long DrivingMinutes { get; set; }
    public double DrivingRealSeconds { get; set; }
    public bool HasMovedSinceBreak { get; set; }
    public long RestGameMinutes { get; set; }
    public double RestRealSeconds { get; set; }
    public int OvertimeOffences { get; set; }
    public int PausesTaken { get; set; }
    public bool PauseCounted { get; set; }
}

/// <summary>Career totals, in both game and real time.</summary>
public sealed class LifetimeTotals
{
    public int Deliveries { get; set; }
    public double DistanceKm { get; set; }
    public double TonnesKm { get; set; }
    public double Tonnes { get; set; }
    public long Revenue { get; set; }
    public long GameMinutes { get; set; }
    public double RealSeconds { get; set; }
    public long DrivingGameMinutes { get; set; }
    public double DrivingRealSeconds { get; set; }
    public double RefuelLitres { get; set; }

    /// <summary>
    /// A shallow copy, which is enough because every field is a value type.
    /// </summary>
    public LifetimeTotals Copy() => (LifetimeTotals)MemberwiseClone();

    /// <summary>
    /// Adds each field of other into this one and leaves other unchanged. The long fields use
    /// unchecked addition, so an overflow wraps around silently.
    /// </summary>
    public void Add(LifetimeTotals other)
    {
        Deliveries += other.Deliveries;
        DistanceKm += other.DistanceKm;
        TonnesKm += other.TonnesKm;
        Tonnes += other.Tonnes;
        Revenue += other.Revenue;
        GameMinutes += other.GameMinutes;
        RealSeconds += other.RealSeconds;
        DrivingGameMinutes += other.DrivingGameMinutes;
        DrivingRealSeconds += other.DrivingRealSeconds;
        RefuelLitres += other.RefuelLitres;
    }
}
