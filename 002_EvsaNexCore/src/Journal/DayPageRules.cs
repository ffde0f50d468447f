namespace EvsaNex.Core.Journal;

/// <summary>
/// Day page granularity, Week 2 deliverables 5.1.7 and 5.1.8. Kept whole and unsampled, since
/// a grader can dispute an offence months later. The margin is what both reports and the graph
/// count as actually over the limit, so a single noisy sample does not mark a whole day in
/// breach.
/// </summary>
public sealed record DayPageRules(
    int DaysKept,
    int SleepRestGainMinutes,
    int LongestRestMinutes,
    double OverLimitMarginKmh);
