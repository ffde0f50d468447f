namespace EvsaNex.Core.Community;

/// <summary>
/// A board wants to put a CREW CARD next to every name it shows. This keeps, per member,
/// her totals and her permit for the current week, so every board renders cards from the
/// same cache. It never raises; the host asks <see cref="ToAsk"/> and feeds
/// <see cref="Answered"/> back.
/// </summary>
public sealed class MemberCards
{
    /// <summary>A good card is asked again ten minutes after its answer.</summary>
    public static readonly TimeSpan RefreshAfter = TimeSpan.FromMinutes(10);

    /// <summary>The back-off: the first retry waits half a minute, each repeat doubles, to ten minutes.</summary>
    public static readonly TimeSpan FirstRetryWait = TimeSpan.FromSeconds(30);

    public static readonly TimeSpan MaxRetryWait = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Ids compare ordinally, so ids differing only by case are distinct members.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);
    private readonly HashSet<string> _asking = new(StringComparer.Ordinal);
    /// <summary>
    /// Null until the first ForWeek, so any first week counts as a new week.
    /// </summary>
    private string? _week;

    /// <summary>
    /// Failures counts consecutive failed answers and resets to 0 on any success or not-found.
    /// </summary>
    private sealed record Entry(DriverTotals? Totals, int Failures, DateTimeOffset NextAskAt, DriverPermit? Permit = null);

    /// <summary>Who to ask this pass: the given ids, in order, that are not being asked and have no entry or are due again.</summary>
    public IReadOnlyList<string> ToAsk(IEnumerable<string> wanted, DateTimeOffset now) =>
        wanted.Where(id => !_asking.Contains(id)
            && (!_entries.TryGetValue(id, out var entry) || now >= entry.NextAskAt)).ToList();

    /// <summary>
    /// Call this after ToAsk for each id asked; otherwise the same id comes back on the next pass.
    /// </summary>
    public void Asking(string id) => _asking.Add(id);

    public void Answered(string id, CommunityOutcome outcome, DriverTotals? totals, bool isNotFound, DateTimeOffset now, DriverPermit? permit = null)
    {
        // Cleared first so any outcome releases the id for a later ToAsk.
        _asking.Remove(id);
        // A not-found also waits the full refresh, with no totals and no permit, so the card
        // renders empty rather than retrying quickly.
        if (outcome == CommunityOutcome.Ok && totals is not null)
            _entries[id] = new(totals, 0, now + RefreshAfter, permit);
        else if (isNotFound)
            _entries[id] = new(null, 0, now + RefreshAfter);
        else
        {
            // Waits run 30s, 60s, 120s, 240s, 480s, then 600s from the sixth failure onward. The
            // shift stops at 10 so the tick count cannot overflow.
            var failures = (_entries.GetValueOrDefault(id)?.Failures ?? 0) + 1;
            // Every repeat doubles the wait, capped at ten minutes.
            var wait = TimeSpan.FromTicks(Math.Min(MaxRetryWait.Ticks, FirstRetryWait.Ticks << Math.Min(failures - 1, 10)));
            // A failure keeps the last good totals and permit, so a card stays shown while retries
            // back off.
            _entries[id] = new(_entries.GetValueOrDefault(id)?.Totals, failures, now + wait, _entries.GetValueOrDefault(id)?.Permit);
        }
    }

    public void ForWeek(string week)
    {
        // Only a changed week clears the entries; repeating the same week keeps them.
        if (week != _week) { _entries.Clear(); _week = week; }
    }

    /// <summary>The members whose totals are cached, by id.</summary>
    public IReadOnlyDictionary<string, DriverTotals> Weeks =>
        _entries.Where(pair => pair.Value.Totals is not null)
            .ToDictionary(pair => pair.Key, pair => pair.Value.Totals!, StringComparer.Ordinal);

    /// <summary>The members whose permit is cached, by id.</summary>
    public IReadOnlyDictionary<string, DriverPermit> Permits =>
        _entries.Where(pair => pair.Value.Permit is not null)
            .ToDictionary(pair => pair.Key, pair => pair.Value.Permit!, StringComparer.Ordinal);
}
