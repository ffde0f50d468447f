using System.Net.Http.Json;
using System.Text.Json;

namespace EvsaNex.Core.Community;

/// <summary>
/// What `GET /v1/rewards/me` carries: the reward rules as the cloud reports them.
/// Qualifying seconds are only read back here.
/// </summary>
public sealed record RewardRulesView(
    bool Enabled,
    string DayZone,
    int QualifyingSeconds,
    int CandyBasePpm,
    int CandyStepPpm,
    int CandyCapPpm,
    int CaviarPpm,
    bool DiscordRequired,
    bool OneWinnerPerDevice,
    string ServerId,
    int CandyStock,
    int CaviarStock,
    int ConsentVersion,
    // reward-eligibility thresholds. Defaulted (not required), so a payload without them
    // keeps these values.
    int HoldHours = 24,           // hold length, in hours
    int NewAccountDays = 7,       // account-age floor, in days
    int NameStableDays = 7,       // display-name stability floor, in days
    int MinimumAge = 16,          // minimum age
    string Residence = "CA",      // residence the age rule applies to
    int LinkCodeMinutes = 10,     // link-code TTL, in minutes
    int DiscordReuseDays = 90,    // an unlinked Discord identity's reward re-entry cooldown
    int DiscordAccountMinDays = 30, // Discord-account-age floor
    int DiscordMemberMinDays = 7)   // Discord-server-member-age floor
{
    /// <summary>
    /// Used when we've never reached the cloud: rewards disabled (`Enabled` false) and no
    /// assumed stock.
    /// </summary>
    public static RewardRulesView Fallback { get; } = new(
        Enabled: false,
        DayZone: "America/Toronto",
        QualifyingSeconds: 5400,
        CandyBasePpm: 10_000,
        CandyStepPpm: 5_000,
        CandyCapPpm: 100_000,
        CaviarPpm: 10_000,
        DiscordRequired: true,
        OneWinnerPerDevice: true,
        ServerId: "",
        CandyStock: 0,
        CaviarStock: 0,
        ConsentVersion: 3);

    /// <summary>
    /// Re-fetch when nothing is known yet, or when the qualifying seconds or the required
    /// consent version changed — never on stock drift.
    /// </summary>
    public static bool NeedsFetch(RewardRulesView? known, RewardsMe? me) =>
        known is null || (me is not null &&
            (me.QualifyingSeconds != known.QualifyingSeconds ||
             me.RequiredConsentVersion != known.ConsentVersion));
}

/// <summary>
/// A day's public reward seed: its sha256 commitment and the seed itself.
/// </summary>
public sealed record RewardSeedView(string Day, string Commitment, string Seed, DateTimeOffset CreatedAt = default);
