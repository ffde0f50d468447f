using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;
using EvsaNex.Core.Saves;

namespace EvsaNex.Core.Journal;

// The latest version keeps one shape, and documents written by older ones
// are brought into it by Upgrade after they are loaded.
public sealed class JournalState
{
    public const int CurrentVersion = 1;
    public int Version { get; set; } = CurrentVersion;

    public List<Trip> Trips { get; set; } = [];
    public List<Offence> Offences { get; set; } = [];
    public List<DutySegment> Duty { get; set; } = [];
    public List<MoneyMove> Moves { get; set; } = [];
    public List<BankReading> Bank { get; set; } = [];
    public HoursState Hours { get; set; } = new();
    public LifetimeTotals Totals { get; set; } = new();

    // The profile whose jobs the journal follows, and since when. Null on a
    // first use.
    public string? MainProfile { get; set; }
    public DateTimeOffset? MainProfileSince { get; set; }

    // The job in the game's slot, the jobs parked under other profiles, and
    // the position of the last telemetry event that was read.
    public ActiveJob? Active { get; set; }
    public Dictionary<string, ActiveJob> ParkedJobs { get; set; } = [];
    public ulong CursorSession { get; set; }
    public ulong CursorNumber { get; set; }
    public DriveSample? LastSample { get; set; }
    public Dictionary<string, LifetimeTotals>? ProfileTotals { get; set; }
    public int CleanDeliveries { get; set; }
    public int PermitResetDone { get; set; }
    public DateTimeOffset? PermitResetAt { get; set; }
    public DayLogState? DayLog { get; set; }
    public Dictionary<string, DayLogState> ProfileDays { get; set; } = [];
    public string? ActiveProfile { get; set; }
    public List<ProfileRun> ProfileRuns { get; set; } = [];
    public Dictionary<string, CompanySnapshot> Companies { get; set; } = [];

    public List<LedgerDay>? Ledger { get; set; } = null;
    public DateTimeOffset? LedgerSince { get; set; }

    // Fields this version does not know land here, so they survive a save.
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? NewerFields { get; set; }

    /// <summary>
    /// Zero when a document does not carry this field.
    /// </summary>
    public int PermitModel { get; set; } = 0;

    public RealDaysState? RealDays { get; set; }
    public DutyDayState? DutyDay { get; set; } = null;
    public List<DrivingRun>? DrivingRuns { get; set; }
    public ShifterSeen? Shifter { get; set; }
    public Dictionary<string, FinesRecord>? Fines { get; set; }

    // Brings a loaded document into the shape this version carries.
    // Called by the load, so no other code has to know versions exist.
    public void Upgrade()
    {
        // Created when a loaded document lacks one, so the duty day is never null after the load.
        DutyDay ??= new DutyDayState();
        DutyDayState? open = DutyDay;
        // A day left open with a recorded start is taken to be under way and moved to the driving
        // phase; an open day with no start stays open.
        if (open is not null && open.Phase is DayPhase.OffDuty)
        {
            if (open.DayStartedAt is not null)
                DutyDay!.Phase = DayPhase.Driving;
        }
        // Only ever raises the value, so a document marked with a higher format keeps its number.
        Format = Math.Max(Format, CurrentFormat);
    }

    // Raised to at least 1 by Upgrade.
    public int Format { get; set; }
    public const int CurrentFormat = 1;
}

public sealed class ShifterSeen
{
    public string Type { get; set; } = string.Empty;
    public ulong Session { get; set; }
}

public sealed class ProfileRun
{
    public DateTimeOffset Start { get; set; }
    public List<ProfileSwitch> Switches { get; set; } = [];
}

public sealed class ProfileSwitch
{
    public DateTimeOffset At { get; set; }
    public string Profile { get; set; } = string.Empty;
}
