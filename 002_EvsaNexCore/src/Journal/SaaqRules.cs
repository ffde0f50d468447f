using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using EvsaNex.Core.Game;

namespace EvsaNex.Core.Journal;

/// <summary>
/// What the SAAQ rules say about demerit points. The rules are a file, so a
/// new SAAQ table is a file change.
/// </summary>
public sealed record SaaqRules(string Source, int Threshold,
    int PointsLifetimeMonths, int RepeatWindowMonths, int GreatExcessRepeatMonths,
    int GreatExcessFourthFrom)
{
    /// <summary>The rule every other type falls back on.</summary>
    public const string GenericOffence = "generic";

    /// <summary>The rule an unmapped type falls back on when there is no generic rule.</summary>
    private static readonly SaaqOffenceRule Unmapped = new("notMapped", 0, null, null, null);

    /// <summary>The game's own scale, when the rules use one.</summary>
    public GameScaleRules? GameScale { get; init; }

    /// <summary>
    /// A scale present but disabled counts as the SAAQ scale.
    /// </summary>
    public bool IsGameScale => GameScale is { Enabled: true };

    public SaaqRevocation? Revocation { get; init; }

    public IReadOnlyDictionary<string, SaaqOffenceRule> Offences { get; init; } =
        new Dictionary<string, SaaqOffenceRule>();

    /// <summary>The speeding table, by limit zone.</summary>
    public IReadOnlyList<SpeedZone> SpeedZones { get; init; } = Array.Empty<SpeedZone>();

    /// <summary>
    /// The fine for one offence. An unmapped type falls back on the generic
    /// rule; if there is none either, on the unmapped rule.
    /// </summary>
    public SaaqOffenceRule RuleFor(string type)
    {
        if (Offences.TryGetValue(type, out var rule))
        {
            return rule;
        }

        // Lookup is exact on the type key; an unknown type never throws.
        return Offences.TryGetValue(GenericOffence, out var fallback) ? fallback : Unmapped;
    }

    /// <summary>The speeding zone a posted limit falls in; no limit, no zone.</summary>
    public SpeedZone? ZoneFor(int limitKmh)
    {
        // A limit of zero or less means no posted limit and gives no zone; otherwise the first
        // zone whose ceiling reaches the limit wins, e.g. zones 50, 90, open put 70 in the 90
        // zone.
        return limitKmh <= 0
            ? null
            : SpeedZones.FirstOrDefault(zone => zone.UpToLimitKmh == null || limitKmh <= zone.UpToLimitKmh);
    }

    /// <summary>
    /// How far back the player's record has to reach. The points run out
    /// after the lifetime; the revocation after its longer window.
    /// </summary>
    public int HistoryMonths =>
        PointsLifetimeMonths + System.Math.Max(
            System.Math.Max(GreatExcessRepeatMonths, RepeatWindowMonths),
            Revocation?.PreviousWindowMonths ?? 0);

    internal void Validate()
    {
        // GreatExcessFourthFrom must be at least 2.
        if (Threshold <= 0 || PointsLifetimeMonths <= 0
            || RepeatWindowMonths <= 0 || GreatExcessRepeatMonths <= 0
            || GreatExcessFourthFrom <= 1)
        {
            throw new JsonException(
                "saaq: a threshold, a lifetime or a window is zero or negative.");
        }

        // A fine range needs both ends, with the maximum not below the minimum; a rule with no
        // minimum passes without a maximum.
        if (Offences.Values.Any(rule => rule is null
            || !SaaqOffenceRule.Known.Contains(rule.Rule) || rule.Points < 0
            || rule.FineMin is < 0
            || rule.FineMin is not null && (rule.FineMax is null || rule.FineMax < rule.FineMin)))
        {
            throw new JsonException(
                "saaq.offences: a rule is empty, unknown, negative, or has a fine without its maximum.");
        }

        // Zones are searched in order by ZoneFor, so they must rise by limit and end with an open
        // zone; otherwise a high limit could match no zone.
        if (SpeedZones.Count == 0 || SpeedZones.Any(zone => zone is null)
            || SpeedZones[^1].UpToLimitKmh is not null
            || SpeedZones.Take(SpeedZones.Count - 1).Any(zone => zone.UpToLimitKmh is null)
            || SpeedZones.Zip(SpeedZones.Skip(1)).Any(pair => pair.Second.UpToLimitKmh <= pair.First.UpToLimitKmh))
        {
            throw new JsonException(
                "saaq.speedZones: the zones must go up by limit, the last one without a limit.");
        }

        foreach (var zone in SpeedZones)
        {
            // Rows must start at an excess of at least 1 and rise strictly, and every row needs a
            // fourth-offence fine.
            if (zone.Rows.Count == 0 || zone.Rows.Any(row => row is null)
                || zone.Rows[0].From < 1
                || zone.Rows.Zip(zone.Rows.Skip(1)).Any(pair => pair.Second.From <= pair.First.From)
                || zone.Rows.Any(row => row.Fourth is null)
                || zone.UpToExcessKmh < zone.Rows[^1].From)
            {
                throw new JsonException(
                    "saaq.speedZones: a zone's rows must go up, and only great excesses have a 4th-offence fine.");
            }
        }

        // Revocation is checked against the threshold, so it has to be validated after the
        // threshold itself.
        Revocation?.Validate(Threshold);
        GameScale?.Validate();
    }
}

/// <summary>
/// The game's own scale for the licence: the points recovered each week, a
/// bonus for perfect deliveries, and the unit a suspension is counted in.
/// </summary>
public sealed record GameScaleRules(bool Enabled, int WeeklyRecoveryPoints, string SuspensionUnit)
{
    /// <summary>The SAAQ's own scale.</summary>
    public const string Months = "months";

    /// <summary>The game's own scale, where the suspension is counted in days, not months.</summary>
    public const string Days = "days";

    public string Source { get; init; } = string.Empty;

    public GameScaleBonus Bonus { get; init; }

    public bool SuspensionInDays =>
        string.Equals(SuspensionUnit, Days, System.StringComparison.OrdinalIgnoreCase);

    internal void Validate()
    {
        // Bonus can arrive null from JSON despite its non-nullable type, so it is checked here
        // before its fields are read.
        if (WeeklyRecoveryPoints < 0 || Bonus is null || Bonus.MinDistanceKm < 0
            || Bonus.PerfectDeliveries < 1 || Bonus.PointsBack < 0
            || !SuspensionInDays && !string.Equals(SuspensionUnit, Months,
                System.StringComparison.OrdinalIgnoreCase))
        {
            throw new JsonException(
                "saaq.gameScale: the weekly recovery and the bonus cannot be negative, a bonus needs at least one delivery, and the suspension unit is \"days\" or \"months\".");
        }
    }
}

/// <summary>One delivery, as far as the permit is concerned.</summary>
public sealed record PermitDelivery(DateTimeOffset At, double DistanceKm, FinesState Fines);
