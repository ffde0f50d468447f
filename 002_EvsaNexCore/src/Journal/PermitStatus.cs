using EvsaNex.Core.Game;

namespace EvsaNex.Core.Journal;

/// <summary>
/// The permit a convoy holds: notices held against the threshold, the entries on record, and any
/// revocation that follows from holding them.
///
/// <para>Notices carry absolute amounts, so <see cref="Points"/> is <c>Threshold - Held</c>: the
/// remaining headroom, not the raw notice balance.</para>
/// </summary>
public sealed record PermitStatus(
    int Held,
    int Threshold,
    bool IsInactive,
    IReadOnlyList<PermitEntry> OnRecord,
    DateTimeOffset? NextPointsBackAt,
    int NextPointsBack)
{
    /// <summary>
    /// Not read by any derived member of this record.
    /// </summary>
    public FinesState Fines { get; init; }

    /// <summary>Whether suspensions follow revocation rules rather than the held-versus-threshold rule.</summary>
    public bool HasRevocationRules { get; init; }

    /// <summary>
    /// Defaults to empty, so callers can enumerate it without a null check. The current suspension
    /// is held separately in CurrentRevocation.
    /// </summary>
    public IReadOnlyList<Revocation> Revocations { get; init; } = [];

    /// <summary>The suspension currently in force, or <c>null</c> if none.</summary>
    public Revocation? CurrentRevocation { get; init; }

    /// <summary>
    /// Not read by any derived member here. CarriedUntil gives when this level ends.
    /// </summary>
    public int Carried { get; init; }

    /// <summary>When the <see cref="Carried"/> level ends.</summary>
    public DateTimeOffset? CarriedUntil { get; init; }

    /// <summary>
    /// Not read by any derived member of this record.
    /// </summary>
    public bool IsGameScale { get; init; }

    /// <summary>The carrier's perfect-delivery run and the run at which it next earns a bonus.</summary>
    public int PerfectDeliveries { get; init; }
    /// <summary>
    /// Defaults to 0, like PerfectDeliveries, when not set.
    /// </summary>
    public int PerfectUntilBonus { get; init; }

    /// <summary>
    /// Notices charged so far, by offence id. <see cref="Losses"/> is every point removed.
    /// </summary>
    public IReadOnlyDictionary<string, int> Charged { get; init; } = new Dictionary<string, int>();
    /// <summary>
    /// Source for LostBetween. When empty, every window sums to 0.
    /// </summary>
    public IReadOnlyList<PermitLoss> Losses { get; init; } = [];

    /// <summary>How many notices were charged for this offence.</summary>
    public int ChargedOf(string offenceId) => Charged.TryGetValue(offenceId, out var n) ? n : 0;

    /// <summary>Points removed in <c>[from, to)</c>, whoever removed them.</summary>
    public int LostBetween(DateTimeOffset from, DateTimeOffset to)
        => Losses.Where(l => l.At >= from && l.At < to).Sum(l => l.Points);

    /// <summary>
    /// True while the permit is suspended. Derived from <c>Held >= Threshold</c> without revocation
    /// rules; under revocation rules it holds only while a suspension is current. Never true for an
    /// inactive permit.
    /// </summary>
    public bool IsSuspended => !IsInactive && (HasRevocationRules ? CurrentRevocation is not null : Held >= Threshold);

    /// <summary>
    /// The date the suspension runs to. Null while the permit still holds.
    /// </summary>
    public DateTimeOffset? SuspendedUntil =>
        IsSuspended ? CurrentRevocation?.End : null;

    /// <summary>Points held, for display: what credit remains until the permit is lost.</summary>
    public int Points => Math.Max(0, Threshold - Held);

    /// <summary>The most that can be held (the permit threshold), for display as <see cref="Points"/> over max.</summary>
    public int MaxPoints => Threshold;
}
