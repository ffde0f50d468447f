namespace EvsaNex.Core.Troubleshoot;

/// <summary>
///     A clause of a <see cref="Rule" />: one collected value the rule
///     expects to find in the evidence, and the pattern that finds it --
///     the same patterns the classifier reads them with.
/// </summary>
public sealed record Clause(ClauseKind Kind, System.Text.RegularExpressions.Regex Pattern);

/// <summary>
///     One quotable source for a rule: the page, and where in the page the
///     rule's advice is described.
/// </summary>
public sealed record RuleSource(string What, string Url, string Read);

/// <summary>
///     The actions a rule can take. A rule never gets to run code; it names
///     one of these, and the Play wizard presents it -- the player stays the
///     one who clicks (see the doctor doc, "Usage externe autorise").
///     Values are the wire form in the ruleset JSON too, so they never
///     change.
/// </summary>
public static class RuleActions {
    /// <summary>Ask Steam to run a game (the player's own Steam installed it).</summary>
    public const string OpenSteamGame = "openSteamGame";

    /// <summary>Collect the evidence again.</summary>
    public const string Recheck = "recheck";

    /// <summary>Point at help for the mod load order.</summary>
    public const string ModOrderHelp = "modOrderHelp";

    /// <summary>Every known action; the validator refuses any other.</summary>
    public static readonly System.Collections.Generic.IReadOnlySet<string> All =
        new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal) {
            OpenSteamGame, Recheck, ModOrderHelp
        };
}

/// <summary>
///     One rule of the ruleset: when its clauses hold in a snapshot, its
///     message is what the player sees. Nothing is hardcoded in Player code
///     -- the rules ride with the app and the API can feed versions of them
///     (see the doctor doc, "Base locale des regles").
/// </summary>
public sealed record Rule(
    /// <summary>Stable code, for tracking resolved cases.</summary>
    string Id,
    /// <summary>Higher wins among firing rules; ties go to the specific rule.</summary>
    int Priority,
    /// <summary>
    ///     A catch-all: fires only when no specific rule does, and never
    ///     reports <see cref="Health.Ok" />.
    /// </summary>
    bool Weak,
    /// <summary>
    ///     The finding is for staff (Offering / AdminPlus), never the
    ///     player's own fault (see the doctor doc, "Ne jamais blamer a
    ///     tort").
    /// </summary>
    bool Staff,
    /// <summary>See <see cref="RuleActions" />.</summary>
    string Action,
    /// <summary>
    ///     Evidence this rule leaves uncollected; the engine then tells the
    ///     player something could not be checked.
    /// </summary>
    System.Collections.Generic.IReadOnlyList<string> Needs,
    /// <summary>Must all hold for the rule to fire.</summary>
    System.Collections.Generic.IReadOnlyList<Clause> When,
    /// <summary>What the player sees (stored under "diag.rules" in the lang files).</summary>
    LocalText Title,
    LocalText Say,
    /// <summary>
    ///     Optional checklist to fix it; a button then walks it out at speed
    ///     (see the doctor doc, "Fiche de boutons").
    /// </summary>
    LocalSteps? Steps,
    /// <summary>
    ///     Where the knowledge comes from -- every rule explains, and every
    ///     explanation links back (see the doctor doc, "Chaque explication").
    /// </summary>
    System.Collections.Generic.IReadOnlyList<RuleSource> Sources);
