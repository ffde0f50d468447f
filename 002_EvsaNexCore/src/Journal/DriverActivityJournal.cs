/*
 * Defines the serializable data model for a driver duty journal: individual log lines, offences,
 * vehicle defects, per-day summaries and the running state of the duty day in progress.
 * DutyDayState is the aggregate that ties them together, holding the current day's counters and
 * flags next to lists of closed day summaries, lines, offences, defects and a status track. The
 * types carry no logic beyond the computed DutyDaySummary.Drove, and System.Text.Json attributes
 * shape how they are written and read.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EvsaNex.Core;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

/// <summary>
/// One journal entry, stamped with both wall-clock time and a game-minute count, plus odometer,
/// position, speed and the kind, status and reason that classify it.
/// </summary>
public sealed class DutyLine
{
    public DateTimeOffset Wall { get; set; }
    public uint GameMinutes { get; set; }
    public string Detail { get; set; } = string.Empty;
    public double OdometerKm { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public double SpeedKmh { get; set; }
    public DutyLineKind Kind { get; set; }
    public DutyStatus Status { get; set; }
    public DutyReason Reason { get; set; }
    public double Value { get; set; }
}

/// <summary>One logged offence.</summary>
public sealed class DutyOffence
{
    public string Id { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public DateTimeOffset At { get; set; }
    public string Detail { get; set; } = string.Empty;
    public DutyReason Reason { get; set; }
    public double Value { get; set; }
    public bool IsVoided { get; set; }
}

/// <summary>
/// Wear is an unconstrained double, and FoundDay and ChargedDay are separate integers, so a
/// defect's discovery day and charge day are recorded independently.
/// </summary>
public sealed class Defect
{
    public string Part { get; set; } = string.Empty;
    public DefectSeverity Severity { get; set; }
    public double Wear { get; set; }
    public DateTimeOffset FoundAt { get; set; }
    public int FoundDay { get; set; }
    public int ChargedDay { get; set; }
}

/// <summary>
/// The positional parameters after InspectionMissing are optional, so callers may omit them and get
/// false, zero, null or DutyReason.None.
/// </summary>
public sealed record DutyDaySummary(DateTimeOffset Start, DateTimeOffset End,
    bool Inspected, double DrivingSeconds, double OnDutySeconds, int HoursExceeded,
    int DefectiveVehicle, int InspectionMissing, bool ModeOff = false,
    double SleeperSeconds = 0, double OffDutySeconds = 0,
    int Inspections = 0,
    System.Nullable<uint> StartGameMinutes = default,
    System.Nullable<uint> EndGameMinutes = default,
    DutyReason EndReason = DutyReason.None,
    int Number = 0,
    bool FinesOff = false)
{
    /// <summary>
    /// Computed from DrivingSeconds and excluded from JSON, so it is never stored separately; for
    /// example, 0 seconds gives false and 0.5 seconds gives true.
    /// </summary>
    [JsonIgnore]
    public bool Drove => DrivingSeconds > 0;
}

public sealed class DutyDayState
{
    /// <summary>
    /// During deserialization, System.Text.Json gathers JSON properties that match no member into
    /// this dictionary and writes them back on serialization, so unknown fields survive a
    /// load-and-save round trip.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? NewerFields { get; set; }

    public bool IsModeOn { get; set; }
    public bool FinesOffToday { get; set; }
    public DateTimeOffset? ModeOnSince { get; set; }
    public DayPhase Phase { get; set; }
    public DayPhase ReturnPhase { get; set; }
    public int DayNumber { get; set; }
    public bool AwaitingRest { get; set; }
    public DateTimeOffset? DayStartedAt { get; set; }
    public double DrivingSeconds { get; set; }
    public double OnDutySeconds { get; set; }
    public double RestAfterDaySeconds { get; set; }
    public double StoppedSeconds { get; set; }
    public double OverSeconds { get; set; }
    public int OvertimeOffences { get; set; }
    public bool IdleOnDuty { get; set; }
    public int PausesTaken { get; set; }
    public bool HasRolled { get; set; }
    public bool InspectedBeforeRolling { get; set; }
    public double RestSeconds { get; set; }
    public bool PauseCounted { get; set; }
    public bool InspectionDone { get; set; }
    public bool InspectionMissingCharged { get; set; }
    public int HoursExceededToday { get; set; }
    public int DefectiveVehicleToday { get; set; }
    public double EngineOffSeconds { get; set; }
    public bool EngineOffDone { get; set; }
    public bool OffDutyDrivingCharged { get; set; }
    public bool AirOk { get; set; }
    public TruckSwitches LightsSeen { get; set; }
    public double YardStartKm { get; set; }
    public uint? DayStartGameMinutes { get; set; }
    public double SleeperSeconds { get; set; }
    public double OffDutySeconds { get; set; }
    public int InspectionsToday { get; set; }
    /// <summary>
    /// The four collections start empty rather than null, so a newly constructed state can be
    /// appended to at once.
    /// </summary>
    public List<DutyDaySummary> Days { get; set; } = new();
    public List<DutyLine> Lines { get; set; } = new();
    public List<DutyOffence> Offences { get; set; } = new();
    public List<Defect> Defects { get; set; } = new();
    public string PersonalUseDay { get; set; } = string.Empty;
    public double PersonalUseKm { get; set; }
    public DateTimeOffset? WeighAt { get; set; }
    public bool WasMoving { get; set; }
    public bool TrailerPending { get; set; }
    public List<DutyTrackPoint> Track { get; set; } = new();
    public DutyReading? Last { get; set; }
}

/// <summary>
/// One entry in DutyDayState.Track, pairing a wall-clock instant with the duty status.
/// </summary>
public sealed record DutyTrackPoint(DateTimeOffset Wall, DutyStatus Status);
