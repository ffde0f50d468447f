using System.Globalization;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>The anti-cheat arithmetic over the verified deliveries.</summary>
public static class VerificationEngine
{
    /// <summary>First violation walking the VERIFIED deliveries in time order: single facts first,
    ///  the odometer sum over the window last.</summary>
    public static VerificationFailure? FirstFailure(
        IEnumerable<VerifiedDelivery> deliveries, IEnumerable<DrivenDay> days,
        DateTimeOffset verifiedSince, VerificationRules rules)
    {
        // Best reading per day: a higher odometer is the more advanced save.
        var driven = days.GroupBy(day => day.Day).ToDictionary(group => group.Key, group => group.Max(d => d.DrivenKm));
        var accepted = new List<VerifiedDelivery>();

        // The ordinal Id tie-break makes the reported first failure the same on every run when two
        // jobs share a time.
        foreach (var item in deliveries
                     .Where(item => item.At >= verifiedSince)
                     .OrderBy(item => item.At)
                     .ThenBy(item => item.Id, StringComparer.Ordinal))
        {
            // Per-job checks run before the odometer, so a job with both faults reports its own
            // reason first.
            if (Inspect(item, rules) is { } finding)
                return new VerificationFailure(finding.Reason, item.At, item.Id, finding.Detail);

            accepted.Add(item);
            // The item is added before the check, so the window sum includes the job under test
            // and every earlier accepted one.
            if (rules.Odometer && !OdometerAgrees(item, accepted, driven, rules.OdometerWindowDays))
                return new VerificationFailure("odometer", item.At, item.Id, null);
        }
        return null;
    }

    /// <summary>First violation for this single job, to decide on the spot (live capture); the
    ///  odometer sum needs the whole period and counts at the final verify only.</summary>
    public static string? Check(VerifiedDelivery delivery, VerificationRules rules) => Inspect(delivery, rules)?.Reason;

    /// <summary>The reason and the detail for the display, Check for the decision.</summary>
    public static VerificationFinding? Inspect(VerifiedDelivery delivery, VerificationRules rules)
    {
        // A delivery with no offered income is never flagged here.
        if (rules.PaidAtMostOffered && IsPaidOverOffered(delivery))
            return new VerificationFinding("paid_over_offered", string.Create(CultureInfo.InvariantCulture,
                $"paid {delivery.Revenue} $, over the {delivery.OfferedIncome} $ offered"));

        // The pay ceiling needs an offered income and a planned distance.
        if (rules.PayCeiling && rules.Economy is { } economy
            && delivery.OfferedIncome is { } offered
            && delivery.PlannedKm is { } planned and > 0
            && economy.PayRowFor(null) is var (level, payLevel))
        {
            // Example: 500 per job plus 2.5/km over 400 planned km gives a ceiling of 1500.
            var ceiling = payLevel.SafeFixed + payLevel.SafePerKm * planned;
            if (offered > ceiling)
                return new VerificationFinding("pay_ceiling", string.Create(CultureInfo.InvariantCulture,
                    $"offered {offered} $ over the safe ceiling {ceiling:F0} $ ({payLevel.SafeFixed:F0} $ per job + {payLevel.SafePerKm:F2} $/km x {planned} planned km, level {level}, economy set {economy.Set})"));
        }

        // XP is compared with the larger of the driven and the planned distance.
        if (rules.XpCeiling && rules.Economy is { } xpEconomy && delivery.Xp is { } xp)
        {
            // Taking the larger distance means a job driven short of its plan is still judged
            // against the planned kilometers.
            var grossed = Math.Max(delivery.DistanceKm, delivery.PlannedKm ?? 0);
            var xpCeiling = xpEconomy.MaxXp(grossed);
            if (xp > xpCeiling)
                return new VerificationFinding("xp_level", string.Create(CultureInfo.InvariantCulture,
                    $"{xp} XP over the safe ceiling {xpCeiling:F0} XP ({xpEconomy.SafeFixedXpPerJob:F0} XP per job + {xpEconomy.SafeMaxXpPerKm:F4} XP/km x {grossed:F0} km, economy set {xpEconomy.Set})"));
        }

        return null;
    }

    /// <summary>The new-career proof over the verified deliveries of ONE profile: the XP earned on
    ///  it before the declaration must stay under the next level, and the first jobs at most at
    ///  the level's distance limit.</summary>
    public static VerificationFailure? FreshCareerFailure(
        IEnumerable<VerifiedDelivery> onProfile, DateTimeOffset verifiedSince,
        long? xpOfNextLevel, double? maxStartJobKm, int firstJobs)
    {
        var ordered = onProfile.OrderBy(item => item.At).ThenBy(item => item.Id, StringComparer.Ordinal).ToList();

        // Without a positive threshold the XP proof is skipped entirely; a next level of 0 or less
        // would otherwise fail every profile.
        if (xpOfNextLevel is { } threshold && threshold > 0)
        {
            var before = ordered.Where(item => item.At < verifiedSince).ToList();
            // Negative or missing XP counts as zero, so a refund cannot lower the total under the
            // threshold.
            var total = before.Sum(item => Math.Max(0L, item.Xp ?? 0));
            // This fails only when some XP exists before the declaration, so before holds at least
            // one item and before[^1] is the latest earlier job on this profile.
            if (total >= threshold)
                return new VerificationFailure("career_not_new", verifiedSince, before[^1].Id,
                    string.Create(CultureInfo.InvariantCulture,
                        $"{total} XP on this profile before the declaration, the next level starts at {threshold} XP"));
        }

        // Jobs without a planned distance pass this limit; only the first firstJobs jobs after the
        // declaration are checked, and a negative count checks none.
        if (maxStartJobKm is { } limit)
            foreach (var item in ordered.Where(item => item.At >= verifiedSince).Take(Math.Max(0, firstJobs)))
                if (item.PlannedKm is { } km && km > limit)
                    return new VerificationFailure("start_job_too_long", item.At, item.Id,
                        string.Create(CultureInfo.InvariantCulture,
                            $"first job planned over {km} km, the game's limit at that level is {limit:F0} km"));

        return null;
    }

    /// <summary>The first save switch after the declaration whose leap exceeds the tolerance.</summary>
    public static ClockBack? FirstSaveSwitch(IEnumerable<ClockBack> backs, DateTimeOffset verifiedSince, double toleranceGameMinutes)
        => backs.Where(back => back.At >= verifiedSince && back.Minutes > toleranceGameMinutes)
                .OrderBy(back => back.At)
                .FirstOrDefault();

    /// <summary>The paid amount strictly over the offered income; without an offer, false.</summary>
    public static bool IsPaidOverOffered(VerifiedDelivery delivery)
        => delivery.OfferedIncome is { } offered && delivery.Revenue > offered;

    /// <summary>Odometer axis: the km credited over the window never beat the kilometers driven on
    ///  those days and the day before, with 1 km of tolerance.</summary>
    private static bool OdometerAgrees(
        VerifiedDelivery delivery,
        IEnumerable<VerifiedDelivery> deliveries,
        IReadOnlyDictionary<DateOnly, double> driven,
        int windowDays)
    {
        // The window spans windowDays days ending on the delivery's day; a window of 0 or less
        // still covers that one day, e.g. 3 gives the day and the two before.
        var first = delivery.Day.AddDays(-(Math.Max(1, windowDays) - 1));
        var credited = deliveries
            .Where(item => item.Day >= first && item.Day <= delivery.Day)
            .Sum(item => item.DistanceKm);
        double proven = 0;
        // Driving starts one day before the window, so a delivery finished after midnight can
        // still be matched by the previous day's kilometers.
        for (var day = first.AddDays(-1); day <= delivery.Day; day = day.AddDays(1))
            proven += driven.GetValueOrDefault(day);
        // Days with no reading count as 0 km driven.
        return credited <= proven + 1.0;
    }
}
