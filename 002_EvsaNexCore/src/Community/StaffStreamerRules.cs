namespace EvsaNex.Core.Community;

/// <summary>
/// What the staff may do with a streamer listing. Pure rules, no storage, no UI: own
/// registration check, decision-to-route mapping, reason clean-up, and the visible order of
/// the queue.
/// </summary>
public static class StaffStreamerRules
{
    // ----- Raison -----

    /// <summary>Floor for the written reason.</summary>
    public const int ReasonMinLength = 3;

    /// <summary>Ceiling for the written reason.</summary>
    public const int ReasonMaxLength = 256;

    /// <summary>
    /// Shown on every button when the viewer is not staff. StaffVerificationRules repeats this text
    /// literally, so keep the two in step.
    /// </summary>
    public const string NotStaff = "Réservé au staff (modérateurs et admins).";

    public const string OwnRegistration =
        "C'est ta propre inscription : un autre membre du staff doit décider.";

    /// <summary>
    /// Route of a decision. Refusing and removing from the program both send "decline";
    /// removing from the game has its own route.
    /// </summary>
    public static string Route(StreamerDecision decision) => decision switch
    {
        StreamerDecision.Approve => "approve",
        StreamerDecision.ApproveInGame => "approve-in-game",
        StreamerDecision.Decline or StreamerDecision.RemoveFromProgram => "decline",
        StreamerDecision.RemoveInGame => "remove-in-game",
        _ => throw new ArgumentOutOfRangeException(nameof(decision), decision, null),
    };

    /// <summary>
    /// Named route to a decision, for a route arriving off a request body. Exactly the five
    /// verbs this panel offers, nothing else; "remove" means removing from the program.
    /// </summary>
    public static StreamerDecision? ParseDecision(string? name) => name?.Trim().ToLowerInvariant() switch
    {
        "approve" => StreamerDecision.Approve,
        "approve-in-game" => StreamerDecision.ApproveInGame,
        "decline" => StreamerDecision.Decline,
        "remove" => StreamerDecision.RemoveFromProgram,
        "remove-in-game" => StreamerDecision.RemoveInGame,
        _ => null,
    };

    /// <summary>
    /// The options offered next to one request. Waiting: approve, approve in game when the
    /// streamer consented to it, refuse. Approved: remove from the program, plus remove from
    /// the game when it was approved in game. Every option is disabled with the reason from
    /// <see cref="WhyNot"/> when there is one.
    /// </summary>
    public static IReadOnlyList<StreamerActionOption> ActionsFor(
        StaffStreamer streamer,
        StaffViewer viewer)
    {
        // The list order is the button order: approve, approve in game, then refuse; or remove
        // from program, then remove from game.
        var decisions = new List<StreamerDecision>();
        switch (streamer.Status)
        {
            case "pending":
                decisions.Add(StreamerDecision.Approve);
                // Approving in game is offered only when the streamer consented to it, so it can
                // never be chosen without consent.
                if (streamer.Consent.InGame) decisions.Add(StreamerDecision.ApproveInGame);
                decisions.Add(StreamerDecision.Decline);
                break;
            case "approved":
                decisions.Add(StreamerDecision.RemoveFromProgram);
                // Removing from the game is offered only for a listing already approved in game.
                if (streamer.InGameApproved) decisions.Add(StreamerDecision.RemoveInGame);
                break;
            // Any other status: a decision taken, nothing to choose.
        }

        // One reason applies to the whole request, so the options are either all enabled or all
        // disabled, each carrying the same text.
        var why = WhyNot(streamer, viewer);
        return [.. decisions
            .Select(decision => new StreamerActionOption(decision, why is null, why))];
    }

    /// <summary>Null when the viewer can decide on this registration, else the reason on its button.</summary>
    public static string? WhyNot(StaffStreamer streamer, StaffViewer viewer)
    {
        // The staff check comes first. A non-staff viewer looking at their own listing sees
        // NotStaff, not OwnRegistration.
        if (!viewer.IsStaff) return NotStaff;
        return IsOwn(streamer, viewer) ? OwnRegistration : null;
    }

    /// <summary>The viewer filed this registration. Another member of the staff must decide.</summary>
    public static bool IsOwn(StaffStreamer streamer, StaffViewer viewer)
    {
        var publicId = viewer.PublicId;
        // A null or empty PublicId never counts as the owner. The comparison is ordinal, so "Abc"
        // and "abc" are different people.
        return publicId is { Length: > 0 }
            && string.Equals(streamer.PlayerPublicId, publicId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Trims and collapses the reason before it leaves: whitespace runs to one space,
    /// controls out, and trailing space cut.
    /// </summary>
    public static string CleanReason(string? text)
    {
        // Null or blank input yields an empty string, which ReasonProblem then rejects as too
        // short.
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;

        var output = new System.Text.StringBuilder(text.Length);
        // Starting at true means leading whitespace is never written. For example, "  a \t\n b "
        // becomes "a b".
        var pendingSpace = true; // Drops leading space and collapses repeats as it reads.
        foreach (var character in text)
        {
            // Whitespace is tested before controls, so tab and newline become a space. Other
            // control characters are dropped without ending a space run.
            if (char.IsWhiteSpace(character))
            {
                if (!pendingSpace) output.Append(' ');
                pendingSpace = true;
            }
            else if (!char.IsControl(character))
            {
                output.Append(character);
                pendingSpace = false;
            }
        }

        // Cuts the single space left behind by a trailing whitespace run.
        return output.ToString().TrimEnd();
    }

    /// <summary>Null when the reason is fit to send, else what is wrong with it.</summary>
    public static string? ReasonProblem(string? text)
    {
        // Length is counted after cleaning, in UTF-16 units. "a    b" counts as 3 and passes the
        // minimum.
        var reason = CleanReason(text);
        if (reason.Length < ReasonMinLength)
            return $"Écris une raison d'au moins {ReasonMinLength} caractères.";
        return reason.Length <= ReasonMaxLength
            ? null
            : $"La raison est trop longue : {ReasonMaxLength} caractères au plus.";
    }

    /// <summary>
    /// Withdrawn rows leave the queue. Pending first, oldest submission first; then approved,
    /// then the rest, each by the newest decision (`ReviewedAt`, else `SubmittedAt`); ties by id.
    /// </summary>
    public static IReadOnlyList<StaffStreamer> Ordered(IEnumerable<StaffStreamer> streamers)
    {
        // Rows of any unknown status rank 2, after approved rows.
        var indexed = streamers
            .Where(streamer => streamer.Status is not "withdrawn")
            .Select(streamer => new
            {
                streamer,
                Rank = streamer.Status switch { "pending" => 0, "approved" => 1, _ => 2 },
                Date = streamer.Status is "pending"
                    ? streamer.SubmittedAt.UtcTicks
                    : -(streamer.ReviewedAt ?? streamer.SubmittedAt).UtcTicks,
            });
        return [.. indexed
            .OrderBy(item => item.Rank)
            .ThenBy(item => item.Date)
            .ThenBy(item => item.streamer.Id, StringComparer.Ordinal)
            .Select(item => item.streamer)];
    }
}
