using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Journal;

/// <summary>
/// One row of the speeding ladder. The highest row whose OverKmh the driver exceeded wins.
/// </summary>
public sealed record SpeedTier(double OverKmh, string Offence);

/// <summary>
/// Speeding, Week 2 deliverable 5.1.4. Speed is judged against the lower of the posted limit
/// and the truck's proven top speed, so a heavy unit is not fined for a number it can never
/// reach. Evidence comes from the journal's own lane history, not from anything the game
/// claims about its fines.
/// </summary>
public sealed record SpeedingRules(
    bool Enabled,
    double ToleranceKmh,
    double SustainSeconds,
    double MergeWithGameFineSeconds)
{
    /// <summary>
    /// Defaults to an empty list, so a rules object built without tiers matches no speeding row.
    /// Nothing here sorts the rows or checks OverKmh values for duplicates, so callers choosing the
    /// highest exceeded row cannot rely on list order.
    /// </summary>
    public IReadOnlyList<SpeedTier> Tiers { get; init; } = Array.Empty<SpeedTier>();
}

/// <summary>
/// Harsh braking, Week 2 deliverable 5.1.5.
/// </summary>
public sealed record HarshBrakingRules(
    bool Enabled,
    double DecelerationMs2,
    double MinimumSpeedKmh,
    string Offence);
