namespace EvsaNex.Core.Game;

/// <summary>One player's session in one game, from launch to exit.</summary>
public sealed class DrivingRun
{
    /// <summary>
    /// FinesDuring is set here, so a run built without that list still starts with an empty one.
    /// </summary>
    public DrivingRun() => FinesDuring = [];

    /// <summary>Which process.  Process ids are reused, so the start time is part of the identity.</summary>
    public string Id { get; set; } = null!;

    /// <summary>When the launcher first saw the process, if it saw it at all.</summary>
    public DateTimeOffset? FirstSeenAt { get; set; }

    /// <summary>When the process started, as Windows reports it.</summary>
    public DateTimeOffset? StartedAt { get; set; }

    /// <summary>When the process exited, as Windows reports it.</summary>
    public DateTimeOffset? EndedAt { get; set; }

    /// <summary>Whether the process ended without the launcher seeing it exit.</summary>
    public bool IsEndUnseen { get; set; }

    /// <summary>Which process.</summary>
    public string Process { get; set; } = null!;

    /// <summary>The fingerprints read when the run started, by key.</summary>
    public Dictionary<string, DrivingFingerprint> AtStart { get; set; } = [];

    /// <summary>The fingerprints read after the run ended, by key.</summary>
    public Dictionary<string, DrivingFingerprint> AfterExit { get; set; } = [];

    /// <summary>The fines readings observed during the run, in order.</summary>
    public List<FinesReading> FinesDuring { get; set; }

    /// <summary>The clock stretches observed during the run, in order.</summary>
    public List<EvsaNex.Core.Journal.ClockStretch> Clock { get; set; } = [];

    /// <summary>The keys whose fingerprint changed between the start and the exit of the run.</summary>
    public IEnumerable<string> ChangedProfiles() => AtStart.Where(pair =>
        AfterExit.TryGetValue(pair.Key, out var end) && end.Hash != pair.Value.Hash).Select(pair => pair.Key);
}
