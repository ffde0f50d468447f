namespace EvsaNex.Core.Community.Rankings;

using System.Text.Json.Serialization;

/// <summary>
/// <c>GET /api/rankings/me</c> — a member's own standing <b>and just why it is what it is</b>.
///
/// It returns the same <see cref="Reasons"/> profiles do, for the same reason (docs/rankings.md §3.3): a
/// point awaiting 58 minutes more looks identical to one an admin has frozen for a year until the member
/// also sees the verification being waited for and the reason it isn't there. A moderator friendly layer
/// that keeps records — everything a member shows up with is a story someone already wrote down (§5).
/// </summary>
/// <param name="Category">What the fine-and-warning count puts the member in now; absent while nothing does.</param>
/// <param name="Since">When that became true — a running number needs a starting point.</param>
/// <param name="LastChange">The record's own sentence, verbatim — why the member is in this place and who saw to it.</param>
/// <param name="Pending">Where the fines add up and how long until that is believed, when the last of them changes it.</param>
/// <param name="PendingSince">When the pending fine was recorded; null when none is pending.</param>
/// <param name="PromotesAt">The promotion for <see cref="Pending"/>; null when there is nothing pending.</param>
/// <param name="Verification">unanswered/given/denied/unknown — permission, never a requirement.</param>
/// <param name="VerifiedSince">When the member was verified, if they are — so the board can show it from when it is true and not a moment earlier.</param>
/// <param name="LostAt">When a moderator-applied restriction ended.</param>
/// <param name="LostReason">What that moderator wrote, or null when nothing was said.</param>
/// <param name="Fines">What is known about the member's fine record: linked and clean, not linked at all, or whether one could not be read just now.</param>
/// <param name="ShownFrom">When the member showed up on any board — a line on their own page, not the gate.</param>
/// <param name="Shown">Whether they are on a board right now; <see cref="ShownFrom"/> null when this is false.</param>
/// <param name="PromotionDays">The promotion clock, in whole days for the CLI; <see cref="PromotionHours"/> is the same delay to the hour.</param>
/// <param name="PromotionHours">How long a fine takes to count, in hours — what the member is waiting out while it waits, and what it drops to once they earn this record.</param>
/// <param name="ChangeDelayHours">How long a change must stay <b>agreed</b> before it is made official; null when an answer takes effect the moment someone gives it.</param>
/// <param name="Reasons">Everything keeping the member here, and the earliest date it lets up; empty — and omitted — once there is nothing in the way.</param>
public sealed record RankingView(
    bool Enabled,
    string? Category = null,
    DateTimeOffset? Since = null,
    string? LastChange = null,
    string? Pending = null,
    DateTimeOffset? PendingSince = null,
    DateTimeOffset? PromotesAt = null,
    string Verification = "unanswered",
    DateTimeOffset? VerifiedSince = null,
    DateTimeOffset? LostAt = null,
    string? LostReason = null,
    string Fines = "unknown",
    DateTimeOffset? ShownFrom = null,
    bool Shown = false,
    int? PromotionDays = null,
    string? MainProfile = null,
    DateTimeOffset? MainProfileFrom = null,
    int? PromotionHours = null,
    int? ChangeDelayHours = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    IReadOnlyList<RankingReason>? Reasons = null)
{
    /// <summary>
    /// How this member's line of the board compares with the one already known.
    ///
    /// "You're on the board" reads as a promotion to the person whose name just went up — and as either
    /// an error or a demotion to the person who watched their name leave it, which is the person most
    /// likely to be wrong and say so. A line that <b>ages</b> reads nothing at all, so what has
    /// a reason to say changes the screen and what has nothing left to say stays put.
    /// </summary>
    public static bool Same(RankingView? left, RankingView? right)
        => ReferenceEquals(left, right)
            || left is not null && right is not null
            && left with { Reasons = null } == right with { Reasons = null }
            && (left.Reasons ?? []).SequenceEqual(right.Reasons ?? []);
}

/// <summary>
/// One reason a member is still not at the next level — the code to work out, the sentence to write, and
/// the date it becomes something else.
/// </summary>
/// <param name="Code">How a screen names it; the closed set is the server's own (docs/rankings.md §3.3).</param>
/// <param name="Since">When this situation began — so a bot can say how long, not just what.</param>
/// <param name="ClearsAt">
/// The earliest date the situation count in the situation moved on; absent while that is an answer somebody
/// can pin down now rather than a promise — a club that is down, a screening that has not been asked for,
/// a fine nobody can work out. A date here is a promise, and only ever one a moderator or the record has
/// already made.
/// </param>
/// <param name="NeedHours">
/// How long a point must keep completing at this level before it's believed — <see cref="Code"/>
/// <c>waiting</c>, named alongside the instant a restriction ends. Absent everywhere else.
/// </param>
public sealed partial record RankingReason(string Code, DateTimeOffset? Since = null, DateTimeOffset? ClearsAt = null, int? NeedHours = null);

/// <summary>
/// What <c>PUT /api/rankings/me/freshstart</c> asks of the server — a member wanting to be judged on what
/// they do now rather than on what they used to do.
///
/// One switch stands behind both questions, and the answer to the consequence one is what keeps what it
/// asks the first one: a member who has only learned they were selected since leaving — a model with no
/// record at all until a verification ends it, a place that can be tried — keeps it, because it was
/// switched on by somebody else to make the <b>laws</b> better, and answering for it with the thing it
/// was switched on <em>against</em> would have unsaid inside the one call that says otherwise. Everyone
/// else starts from clean, and everything they earned is gone (docs/rankings.md §1.1).
/// </summary>
/// <param name="FreshStart">True to be judged on what they do now, forgetting what they used to do; false to take responsibility for what they did.</param>
public sealed record FreshStartRequest(bool FreshStart);

/// <summary>
/// What "the board" is asked for once it is scoped — the way records' own filters are carried.
///
/// A name that came under review suddenly, with the context the board itself gives, is not a rebuke; one
/// that has been on the board the whole time with nobody at a laptop to notice is (docs/community-rankings.md
/// §3.3), and "Montreal · verified" is the sentence that pastes. Kept deliberately small: these are the
/// questions somebody would actually ask, not a general query language.
/// </summary>
/// <param name="Category">Show one category of the board; absent when it is all of them.</param>
/// <param name="Verified">"yes" to show only names somebody trusted has said are who they claim; "no" to show the rest. Absent for both.</param>
public sealed record BoardFilter(string? Category = null, string? Verified = null)
{
    /// <summary>The whole board, unscoped — every caller's default, and what a request with no answers gets.</summary>
    public static BoardFilter All { get; } = new();

    /// <summary>Only the members somebody has had a conversation with — the nonmember's <em>yes/no</em>, kept.</summary>
    public const string VerifiedOnly = "yes";

    /// <summary>Only the members nobody has finished confirming yet.</summary>
    public const string UnverifiedOnly = "no";

    /// <summary>True when neither question is being asked — the whole board.</summary>
    public bool IsAll => Category is null && Verified is null;

    /// <summary>Is a member with this answer on a board asked this way?</summary>
    public bool AllowsVerified(bool verified)
        => Verified switch { VerifiedOnly => verified, UnverifiedOnly => !verified, _ => true };

    /// <summary>
    /// The same questions put back into a query string — what a path built later (paging the board) has
    /// to say again, because it is built from the counts rather than replayed from what was asked.
    /// </summary>
    public string Query()
    {
        // Each question is added only when it is asked, so an unscoped filter produces no
        // parameters at all and a scoped one repeats exactly what it was built from, in a fixed
        // order: category first, then verified.
        List<string> parts = [];

        // The category is escaped because it is free text that only has to pass IsCategoryWord on
        // the way in; a space or an ampersand in it would otherwise split or end the parameter.
        // "Montreal" comes out unchanged, while "New York" becomes "category=New%20York".
        if (Category is not null) parts.Add("category=" + Uri.EscapeDataString(Category));

        // Verified goes in unescaped because Parse only ever accepts "yes" or "no", neither of
        // which needs escaping. A filter built directly with some other value would still be
        // written out exactly as given.
        if (Verified is not null) parts.Add("verified=" + Verified);

        // An empty result carries no leading "?", so a caller can append this straight onto a
        // path. A filter with both questions gives "?category=Montreal&verified=yes", and All
        // gives "".
        return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts);
    }

    /// <summary>
    /// A query string put back into questions <b>only if they are questions the board can answer</b>.
    ///
    /// Anything else is <c>null</c> — a route that starts rejecting an unfamiliar question would mean a
    /// newer client asking about something an older server has never heard of, and being turned away
    /// rather than told something reasonable about the board as it is today.
    /// </summary>
    public static BoardFilter? Parse(string? category, string? verified)
    {
        // An empty parameter counts the same as one that was never sent. Either way "?category="
        // reads as the whole board instead of failing as a category with no name.
        string? parsedCategory = string.IsNullOrEmpty(category) ? null : category;
        // Verified is treated the same way, so "?verified=" asks about both verified and
        // unverified members instead of being refused as an answer outside yes and no.
        string? parsedVerified = string.IsNullOrEmpty(verified) ? null : verified;

        // The whole request fails as soon as either question is one the board cannot answer: a
        // category word RankingCategory does not recognise, or a verified value other than "yes"
        // or "no". One unknown answer discards the other, valid one too, rather than leaving part
        // of the scope in place. The comparison with VerifiedOnly and UnverifiedOnly is
        // case-sensitive, so "Yes" is refused. When nothing is asked, this returns a new empty
        // filter that is equal to All but is a different instance.
        return parsedCategory is not null && !RankingCategory.IsCategoryWord(parsedCategory)
            || parsedVerified is not null and not (VerifiedOnly or UnverifiedOnly)
            ? null
            : new BoardFilter(parsedCategory, parsedVerified);
    }

    /// <summary>A stable key for this filter — so the portal can remember a scoping of its own board and come back to it.</summary>
    public string Key => (Category ?? "*") + "|" + (Verified ?? "*");
}
