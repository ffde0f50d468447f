using System;
using System.Collections.Generic;
using System.Linq;
using EvsaNex.Core.Journal;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// Picks the tone of the badge that shows a logbook ride's verdict.
///
/// A ride is green or red. It is orange when it is not green and every reason holding it back
/// is a recency hold, which expires on its own.
/// </summary>
public static class LogbookBadges
{
    /// <summary>Counts toward the ladder, no action needed.</summary>
    public const string Green = "green";

    /// <summary>The ride does not count.</summary>
    public const string Red = "red";

    /// <summary>Held back only by recency holds.</summary>
    public const string Orange = "orange";

    /// <summary>
    /// Only a ride that is not green can turn orange, and only when every reason is a recency hold.
    /// Any other reason makes it red.
    /// </summary>
    public static string Of(BadgeResult badge)
    {
        if (badge.IsGreen) return Green;
        return IsOnlyWaiting(badge) ? Orange : Red;
    }

    /// <summary>
    /// True when the only things holding an otherwise clean ride back are recency holds, which
    /// expire on their own.
    /// </summary>
    public static bool IsOnlyWaiting(BadgeResult badge)
    {
        // The count check matters because All is true on an empty list, so without it a non-green
        // ride with no reasons would show orange instead of red.
        return !badge.IsGreen && badge.Reasons.Count > 0
            && badge.Reasons.All(static reason => reason is BadgeReason.ModeTooRecent or BadgeReason.FinesTooRecent);
    }
}

/// <summary>
/// The nudge above the badges: the reason that leads, the others, and an optional countdown.
/// </summary>
public sealed record RankingNotice(
    RankingReason Lead,
    IReadOnlyList<RankingReason> Others,
    DateTimeOffset? CountdownTo,
    bool LastRunUnseen)
{
    /// <summary>True once a countdown has run out, which is the cue to ask again.</summary>
    public bool IsDue(DateTimeOffset now)
        => CountdownTo is { } at && at <= now;
}

/// <summary>
/// Chooses and arranges the notice. Everything the member can fix outranks anything that only
/// needs waiting, and among the waits the one that clears last leads with a countdown.
/// </summary>
public static class RankingNotices
{
    /// <summary>No notice when the ranking is off, already shown, or nothing holds it back.</summary>
    public static RankingNotice? Of(RankingView? ranking, bool lastRunUnseen)
    {
        // A null ranking, a disabled or already shown one, or an empty reason list all give no
        // notice, so callers must handle null.
        if (ranking is not { Enabled: true, Shown: false, Reasons: { Count: > 0 } reasons })
        {
            return null;
        }

        // Reasons the member can act on lead ahead of any wait and carry no countdown. The first
        // one in input order leads.
        var gestures = reasons.Where(static reason => !reason.IsWait).ToList();
        if (gestures.Count > 0)
        {
            // The lead is removed by record equality, so a duplicate of the lead reason is dropped
            // from the others as well.
            return new RankingNotice(gestures[0], [.. reasons.Where(reason => reason != gestures[0])], null, lastRunUnseen);
        }

        // Among waits, the reason that clears last leads, because the notice is not done until it
        // clears. If a ClearsAt is null, it sorts below any set time.
        var lead = reasons.OrderByDescending(static reason => reason.ClearsAt).First();
        return new RankingNotice(lead, [.. reasons.Where(reason => reason != lead)], lead.ClearsAt, lastRunUnseen);
    }

    /// <summary>
    /// The countdown in hours, minutes and seconds, omitting the larger groups when they are zero.
    /// Never negative: it clamps at zero.
    /// </summary>
    public static string Countdown(TimeSpan left)
    {
        // Rounding up means a countdown of 0.2 s shows as 1 s, not 0. A negative TimeSpan clamps
        // to 0 s.
        var total = (long)Math.Ceiling(Math.Max(0.0, left.TotalSeconds));
        var hours = total / 3600;
        // For example, 3725 s gives 1 h 02 min 05 s, and 65 s gives 1 min 05 s.
        var minutes = total % 3600 / 60;
        var seconds = total % 60;
        return hours > 0 ? $"{hours}\u00A0h {minutes:00}\u00A0min {seconds:00}\u00A0s"
            : minutes > 0 ? $"{minutes}\u00A0min {seconds:00}\u00A0s"
            : $"{seconds}\u00A0s";
    }

    /// <summary>The longest spacing between asks.</summary>
    public static readonly TimeSpan ReaskCeiling = TimeSpan.FromMinutes(15);

    /// <summary>
    /// The spacing to the <c>asked</c>-th time, starting at zero before the first: 30 s, 1 min,
    /// 2 min, 5 min, then the ceiling.
    /// </summary>
    public static TimeSpan ReaskAfter(int asked) => asked switch
    {
        <= 0 => TimeSpan.Zero,
        1 => TimeSpan.FromSeconds(30),
        2 => TimeSpan.FromMinutes(1),
        3 => TimeSpan.FromMinutes(2),
        4 => TimeSpan.FromMinutes(5),
        _ => ReaskCeiling,
    };

    /// <summary>
    /// The member's elapsed hours, floored and clamped between zero and the hours the step needs.
    /// </summary>
    public static int ElapsedHours(RankingReason wait, DateTimeOffset now)
    {
        // With no start time the elapsed time is zero. A missing NeedHours leaves no upper bound.
        var from = wait.Since ?? now;
        return Math.Clamp((int)Math.Floor((now - from).TotalHours), 0, wait.NeedHours ?? int.MaxValue);
    }
}

/// <summary>
/// Which reasons hold a member back. A pure function of its inputs.
/// </summary>
public static class RankingReasonRule
{
    /// <summary>
    /// The reasons holding a member back, each waiting one carrying the window that will clear it.
    /// What needs an action of the member's own comes before what only needs waiting. No clock of
    /// its own; the caller passes the moment of the ask and the delay.
    /// </summary>
    public static IReadOnlyList<RankingReason> Explain(
        bool shown,
        bool sharing,
        bool drivingConsent,
        string? fines,
        DateTimeOffset? finesFrom,
        bool hasMainProfile,
        DateTimeOffset? mainFrom,
        DateTimeOffset now,
        TimeSpan delay,
        bool graceNow)
    {
        // A member who is already shown has nothing to explain, whatever the other inputs are.
        if (shown)
        {
            return Array.Empty<RankingReason>();
        }

        var at = new List<RankingReason>();
        if (!sharing)
        {
            at.Add(new RankingReason("sharing_off"));
        }

        if (!drivingConsent)
        {
            at.Add(new RankingReason("driving_consent"));
            // Without driving consent, no other check is reported beyond sharing.
            return at;
        }

        // For example, a delay of 2.5 h rounds to 2 h and 3.5 h rounds to 4 h, because Math.Round
        // rounds half to even.
        var hours = (int)Math.Round(delay.TotalHours);
        // During grace the missing settings need no waiting hours.
        var need = graceNow ? 0 : hours;
        if (fines == "off")
        {
            at.Add(new RankingReason("fines_off", NeedHours: need));
        }
        else if (fines != "on" || finesFrom is null)
        {
            // Any value other than "on", or "on" with no start time, counts as unknown.
            at.Add(new RankingReason("fines_unknown", NeedHours: need));
        }

        if (!hasMainProfile || mainFrom is null)
        {
            at.Add(new RankingReason("main_none", NeedHours: need));
        }

        // During grace the recency holds are skipped entirely.
        if (graceNow)
        {
            return at;
        }

        // The window opens one delay before the time the setting takes effect. For example, a
        // start 1 h from now with a 24 h delay began 23 h ago.
        if (finesFrom is { } finesFrom_ && finesFrom_ > now)
        {
            at.Add(new RankingReason("fines_waiting", finesFrom_ - delay, finesFrom_, hours));
        }

        // A main-profile time with no main profile adds no wait, because "main_none" already
        // covers that case.
        if (hasMainProfile && mainFrom is { } mainFrom_ && mainFrom_ > now)
        {
            at.Add(new RankingReason("main_waiting", mainFrom_ - delay, mainFrom_, hours));
        }

        return at;
    }
}
