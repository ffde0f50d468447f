using System.Globalization;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// Answers "why does the game crash?" by following the symptom rules in order. The first match
/// decides the main cause; the others before the catch-all are listed as related. The catch-all
/// is always there, so there is always an answer and always a way to get help.
/// </summary>
public static class Troubleshooter
{
    /// <summary>At most three causes are shown besides the main one, so the page stays readable.</summary>
    public const int MaxOthers = 3;

    private const int EvidenceLimit = 220;

    /// <summary>Diagnoses the last session. The rules are the built-in ones unless an updated set is given.</summary>
    public static Diagnosis Diagnose(TroubleshootInput input, string language, TroubleshootRules? rules = null)
    {
        rules ??= TroubleshootRules.BuiltIn;
        GameLogFacts? log = input.LogText is null ? null : GameLogFacts.Read(input.LogText);
        SessionEnd session = GameSessionEnd.Classify(log, input.Crash, input.IsGameRunning);
        // Decided on the raw input, before any crash is dropped, so the diagnosis still reports
        // the crash report it was given and whether it belonged to this session.
        bool crashIsThisSession = GameSessionEnd.IsFromThisSession(input.Crash, log);

        // A leftover CrashDump* folder from an earlier game must not be blamed on this session.
        TroubleshootInput considered = crashIsThisSession || session == SessionEnd.Running
            ? input
            : input with { Crash = null };

        bool abnormal = GameSessionEnd.IsAbnormal(session);
        Facts facts = new(considered, log, rules, language);

        List<Cause> matched = [];
        foreach (Rule rule in rules.ByPriority)
        {
            // A catch-all only means something when the game actually crashed.
            if (rule.Weak && !abnormal) continue;
            if (Match(rule, considered, facts, rules, language) is { } cause) matched.Add(cause);
        }

        // The catch-all only becomes the main cause when nothing specific matched it.
        List<Cause> specific = matched.Where(cause => !rules.Rules.First(rule => rule.Id == cause.RuleId).Weak).ToList();
        List<Cause> weak = matched.Except(specific).ToList();

        // When nothing specific matched, the main cause is the catch-all, even if a weak rule
        // matched; that weak cause then still appears among the others.
        Cause main = specific.FirstOrDefault() ?? Unknown(rules, language);
        // Specific causes after the main one come before weak ones, and the whole list is cut at
        // MaxOthers. With five specific and one weak match, the main cause is the first and the
        // next three specific ones are shown, so the weak one is dropped.
        var others = specific.Skip(1).Concat(weak).Take(MaxOthers).ToList();

        return new Diagnosis(session, log, input.Crash, crashIsThisSession, main, others);
    }

    /// <summary>The catch-all answer: the generic procedure, with the forum as the way to get help.</summary>
    public static Cause Unknown(TroubleshootRules rules, string language) => new(
        rules.Unknown.Id,
        rules.Unknown.Title.For(language),
        rules.Unknown.Say.For(language),
        [.. rules.Unknown.Steps.For(language).Select(step => Fill(step, new Dictionary<string, string>
        {
            ["bugForum"] = rules.BugForum,
        }))],
        Array.Empty<string>(),
        true,
        null,
        false);

    private static Cause? Match(
        Rule rule,
        TroubleshootInput input,
        Facts facts,
        TroubleshootRules rules,
        string language)
    {
        // Each rule gets a fresh set of values and evidence, so names captured while trying one
        // rule never leak into another rule's text.
        Dictionary<string, string> values = new(StringComparer.Ordinal)
        {
            ["bugForum"] = rules.BugForum,
            ["ramMinGb"] = Gigabytes(rules.RamMinimumMb, language),
            ["ramRecommendedGb"] = Gigabytes(rules.RamRecommendedMb, language),
        };
        List<string> evidence = new();

        foreach (string predicate in rule.Needs)
        {
            // Predicates are all required, in order; the first one that fails stops the rule,
            // though values written by earlier ones are simply discarded with it.
            if (!facts.Holds(predicate, values, evidence)) return null;
        }

        // A rule with no clauses matches on its predicates alone; otherwise at least one clause
        // must hit.
        if (rule.When.Count > 0 && !AnyClause(rule, input, values, evidence)) return null;

        return new Cause(
            rule.Id,
            Fill(rule.Title.For(language), values),
            Fill(rule.Say.For(language), values),
            [.. rule.Steps.For(language).Select(step => Fill(step, values))],
            [.. evidence.Select(Short).Distinct()],
            rule.Staff,
            rule.Action,
            true);
    }

    private static bool AnyClause(
        Rule rule,
        TroubleshootInput input,
        Dictionary<string, string> values,
        List<string> evidence)
    {
        // Clauses are tried in order and only the first hit counts, so only its groups fill the
        // placeholders and only its line becomes evidence.
        foreach (Clause clause in rule.When)
        {
            Hit? hit = clause.Kind switch
            {
                ClauseKind.Log => FirstLine(input.LogLines, clause.Pattern),
                ClauseKind.CrashException => input.Crash?.ExceptionCode is { } code
                    ? FromMatch(
                          Safe(clause.Pattern, code),
                          $"Exception code: {code} {input.Crash.ExceptionName}")
                    : null,
                ClauseKind.CrashFault => input.Crash?.FaultModule is { } module
                    ? FromMatch(Safe(clause.Pattern, module), $"Fault: {module}")
                    : null,
                ClauseKind.CrashStack => FirstModule(input.Crash?.StackModules, clause.Pattern, "Stack"),
                ClauseKind.CrashStackPath => FirstModule(input.Crash?.StackModulePaths, clause.Pattern, "Stack"),
                _ => null,
            };

            if (hit is { } found)
            {
                // Named groups overwrite values of the same name, including those set by
                // predicates or the built-in ones such as ramMinGb.
                foreach ((string name, string value) in found.Groups) values[name] = value;
                evidence.Add(found.Line);
                return true;
            }
        }

        return false;
    }

    private static Hit? FromMatch(Match? match, string line)
        => match is not null && match.Success ? new Hit(line, GroupsOf(match)) : null;

    private static Hit? FirstLine(IReadOnlyList<string> lines, Regex pattern)
    {
        foreach (string line in lines)
        {
            Match? match = Safe(pattern, line);
            if (match is not null && match.Success) return new Hit(line.Trim(), GroupsOf(match));
        }

        return null;
    }

    private static Hit? FirstModule(IReadOnlyList<string>? modules, Regex pattern, string label)
    {
        foreach (string module in modules ?? [])
        {
            Match? match = Safe(pattern, module);
            if (match is not null && match.Success) return new Hit($"{label}: {module}", GroupsOf(match));
        }

        return null;
    }

    /// <summary>A pattern that times out fails its one line, not the page.</summary>
    private static Match? Safe(Regex pattern, string text)
    {
        try
        {
            return pattern.Match(text);
        }
        catch (RegexMatchTimeoutException)
        {
            return null;
        }
    }

    private static List<KeyValuePair<string, string>> GroupsOf(Match match)
        => [.. match.Groups.Cast<Group>()
            .Where(group => group.Success && !int.TryParse(group.Name, out _))
            .Select(group => KeyValuePair.Create(group.Name, group.Value))];

    /// <summary>
    /// Replaces each named placeholder with its value. A file or module is shown by its file
    /// name only; a placeholder without a value becomes an ellipsis.
    /// </summary>
    internal static string Fill(string template, IReadOnlyDictionary<string, string> values)
        => TroubleshootRules.PlaceholderPattern().Replace(
            template,
            match => values.TryGetValue(match.Groups["name"].Value, out string? value)
                ? match.Groups["name"].Value is "file" or "module" ? CrashBlock.FileNameOf(value) : value
                : "…");

    /// <summary>
    /// For example, a 300-character line keeps its first 220 characters and gains an ellipsis.
    /// </summary>
    private static string Short(string line) => line.Length > EvidenceLimit
        ? line[..EvidenceLimit] + "…"
        : line;

    /// <summary>
    /// For example, 3072 MB gives "3" and 6144.5 MB gives "6", while 2560 MB gives "2.5" in English
    /// and "2,5" in French.
    /// </summary>
    private static string Gigabytes(long megabytes, string language)
        => (megabytes / 1024.0).ToString("0.#", language.StartsWith("en", StringComparison.OrdinalIgnoreCase)
            ? CultureInfo.InvariantCulture
            : new CultureInfo("fr-CA"));

    /// <summary>One piece of evidence: the line that was read, and the named parts of it.</summary>
    private sealed record Hit(string Line, IReadOnlyList<KeyValuePair<string, string>> Groups);

    /// <summary>
    /// The predicates a rule may require. A required predicate that does not hold rejects the
    /// rule; an unknown one simply does not hold either.
    /// </summary>
    private sealed class Facts(
        TroubleshootInput input,
        GameLogFacts? log,
        TroubleshootRules rules,
        string language)
    {
        private IReadOnlyList<Mods.ModOrderFinding>? _findings;

        /// <summary>
        /// Empty when there is nothing to judge the order by: no manifest to say what it needs,
        /// or no complete active list to judge.
        /// </summary>
        private IReadOnlyList<Mods.ModOrderFinding> Findings
        {
            get
            {
                if (_findings is not null) return _findings;

                // The result is cached on first use, so the order rules run at most once per
                // diagnosis however many predicates ask; a partial active mod list yields no
                // findings rather than guesses from missing entries.
                _findings = input.Manifest is { } manifest && log?.Mods is { IsComplete: true } mods
                    ? Mods.ModOrderRules.Evaluate(manifest, mods.Mods)
                    : [];
                return _findings;
            }
        }

        public bool Holds(string predicate, Dictionary<string, string> values, List<string> evidence)
            => predicate switch
            {
                "gameVersionNotServer" => GameVersionNotServer(values, evidence),
                "modOutdatedOrMissing" => Names(
                    values,
                    evidence,
                    finding => finding.Rule is Mods.ModOrderRule.Outdated or Mods.ModOrderRule.Missing
                               && IsOurs(finding)),
                "modRiskyAboveCrash" => Names(
                    values,
                    evidence,
                    finding => finding.Rule == Mods.ModOrderRule.RiskyAbove
                               && finding.Severity == Mods.ModOrderSeverity.Danger),
                "modDuplicateOrRetired" => Names(
                    values,
                    evidence,
                    finding => finding.Rule is Mods.ModOrderRule.RetiredActive or Mods.ModOrderRule.UnknownAbove
                               or Mods.ModOrderRule.Duplicate),
                "ramBelowMinimum" => RamBelowMinimum(values, evidence),
                _ => false,
            };

        private bool GameVersionNotServer(Dictionary<string, string> values, List<string> evidence)
        {
            string? version = log?.GameVersion;
            string? required = input.Manifest?.Game.RequiredVersion;
            // Without a game version in the log or a required version in the manifest, there is
            // nothing to compare, so the predicate does not hold.
            if (version is null || required is null || Game.GameVersion.Satisfies(version, required)) return false;

            values["gameVersion"] = version;
            values["serverVersion"] = required;
            evidence.Add($"American Truck Simulator init ver.{version}");
            return true;
        }

        /// <summary>Lists the chosen findings, both in the text and as evidence.</summary>
        private bool Names(
            Dictionary<string, string> values,
            List<string> evidence,
            Func<Mods.ModOrderFinding, bool> pick)
        {
            List<Mods.ModOrderFinding> chosen = [.. Findings.Where(pick)];
            if (chosen.Count == 0) return false;

            bool isEnglish = language.StartsWith("en", StringComparison.OrdinalIgnoreCase);
            values["mods"] = string.Join(", ", chosen.Select(finding => Describe(finding, isEnglish)));
            evidence.AddRange(chosen.Select(finding => Describe(finding, isEnglish)));
            return true;
        }

        /// <summary>A mod the manifest lists as a direct download.</summary>
        private bool IsOurs(Mods.ModOrderFinding finding)
            => input.Manifest is not null
                && input.Manifest.Mods.Any(mod => mod.Source == Manifest.ModSource.Direct && mod.Name == finding.Mod);

        private static string Describe(Mods.ModOrderFinding finding, bool isEnglish) => finding.Rule switch
        {
            Mods.ModOrderRule.Missing => $"{finding.Mod} ({(isEnglish ? "missing" : "absent")})",
            Mods.ModOrderRule.Outdated => $"{finding.Mod} ({finding.Loaded} → {finding.Expected})",
            _ => finding.Mod,
        };

        private bool RamBelowMinimum(Dictionary<string, string> values, List<string> evidence)
        {
            // Without a memory line in the log, the predicate does not hold, so low RAM is never
            // assumed.
            if (log?.PhysicalTotalMb is not { } megabytes || megabytes >= rules.RamMinimumMb) return false;

            values["ramGb"] = Gigabytes(megabytes, language);
            evidence.Add($"[mem] physical total: {megabytes}M");
            return true;
        }
    }
}
