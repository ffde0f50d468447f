using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Community
{
    /// <summary>Detail of one reward day (calendar row).</summary>
    public sealed record RewardDayView(string Day, int RollingSeconds, bool Qualified, string CandyOutcome);

    /// <summary>Discord linking state for the reward page.</summary>
    public sealed record RewardDiscordView(bool Linked, bool RoleOk);

    /// <summary>The member's own reward snapshot.</summary>
    public sealed record RewardsMe(
        bool Enabled,
        int ConsentVersion,
        int RequiredConsentVersion,
        string Today,
        DateTimeOffset DayEndsAt,
        int TodaySeconds,
        int QualifyingSeconds,
        string LastReason,
        DateTimeOffset? LastHeartbeatAt,
        int Streak,
        RewardSlot Candy,
        RewardSlot Caviar,
        RewardDiscordView Discord,
        int CandyStock,
        int CaviarStock,
        IReadOnlyList<RewardDayView> Calendar,
        IReadOnlyList<RewardDrawView> History,
        RewardFinesView? Fines = null);

    /// <summary>One-time Discord link code.</summary>
    public sealed record DiscordLinkCode(string Code, DateTimeOffset ExpiresAt);

    /// <summary>Key of a won prize.</summary>
    public sealed record PrizeKey(long DrawSeq, string GameName, string Platform, string Key);
}
