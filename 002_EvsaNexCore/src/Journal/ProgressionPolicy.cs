/*
 * Immutable records that group configurable limits: fuel price, plausibility caps, ranking
 * timings, economy percentages, and fresh-career and save-switch thresholds.
 */
namespace EvsaNex.Core.Journal;

public sealed record FuelRules(double EstimatedPricePerLitre, string Source);

public sealed record PlausibilityRules(
    double MaxRevenuePerKm,
    double MaxDistanceKm,
    long MaxRevenue,
    double MaxMassKg);

public sealed record RankingRules(
    int PromotionHours,
    int ChangeDelayHours,
    FreshCareerRules FreshCareer,
    SaveSwitchRules SaveSwitch)
{
    /// <summary>
    /// Clamped to at least one hour, so a PromotionHours of 0 or -5 still gives 1 hour.
    /// </summary>
    public TimeSpan Promotion => TimeSpan.FromHours(Math.Max(1, PromotionHours));
    /// <summary>
    /// Clamped only at zero, so a negative value means no delay.
    /// </summary>
    public TimeSpan ChangeDelay => TimeSpan.FromHours(Math.Max(0, ChangeDelayHours));

    public Community.Rankings.OpeningGrace OpeningGrace { get; init; }
}

public sealed record EconomyRules(string Source, int QuickJobsLessPct, int OwnTrailerMorePct);

public sealed record FreshCareerRules(int MaxLevel, int FirstJobs);

public sealed record SaveSwitchRules(double AutosaveRealMinutes);
