using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// Troubleshoot rules as data.
/// </summary>
/// <remarks>
/// <para>
/// What a rule is allowed to name is <see cref="Predicates"/> — a declared
/// list, read before the first rule is trusted, so a misspelt or invented one
/// stops here and not as a match that never happens.
/// </para>
/// <para>
/// The matched rules are shown by priority, a <strong>numeric</strong>
/// comparison.
/// </para>
/// </remarks>
public sealed partial record TroubleshootRules(
    int Version,
    IReadOnlyList<string> Placeholders,
    int RamMinimumMb,
    int RamRecommendedMb,
    string BugForum,
    Rule Unknown,
    IReadOnlyList<Rule> Rules)
{
    const string Resource = "EvsaNex.Core.depannage-regles.json";

    /// <summary>
    /// The bundled file is parsed on first access to BuiltIn. If that parse throws, Lazy keeps the
    /// exception and rethrows it on every later access.
    /// </summary>
    static readonly Lazy<TroubleshootRules> Loaded = new(() => Load(Resource));

    /// <summary>The rules this build carries.</summary>
    public static TroubleshootRules BuiltIn => Loaded.Value;

    /// <summary>The rules, from the highest priority to the lowest.</summary>
    public IEnumerable<Rule> ByPriority => Rules.OrderByDescending(static rule => rule.Priority);

    /// <summary>
    /// Only ASCII letters form a name. "{user_name}" or "{nom1}" is not treated as a placeholder,
    /// so it is not checked against the declared list.
    /// </summary>
    [GeneratedRegex("\\{(?<name>[A-Za-z]+)\\}", RegexOptions.CultureInvariant)]
    internal static partial Regex PlaceholderPattern();

    /// <summary>
    /// The file this build carries, unchanged.
    /// </summary>
    public static byte[] BuiltInBytes()
    {
        // Each call copies the resource into a new array. Callers get the bytes as carried, not as
        // parsed.
        using var source = typeof(TroubleshootRules).Assembly.GetManifestResourceStream(Resource)
            ?? throw new InvalidDataException("Missing resource " + Resource + ".");

        using var copy = new MemoryStream();
        source.CopyTo(copy);
        return copy.ToArray();
    }

    static TroubleshootRules Load(string resource)
    {
        using var stream = typeof(TroubleshootRules).Assembly.GetManifestResourceStream(resource)
            ?? throw new InvalidDataException("Missing resource " + resource + ".");
        // StreamReader follows a byte order mark if one is present and otherwise reads UTF-8.
        using var reader = new StreamReader(stream);

        return Parse(reader.ReadToEnd());
    }

    /// <summary>
    /// A rules file offered by the network: read the same way than the one
    /// carried, with the patterns given the safeguard of the pattern engine.
    /// </summary>
    /// <remarks>
    /// The guard's check runs first, so a file it refuses stops here before
    /// the parser reads it.
    /// </remarks>
    public static TroubleshootRules ParseDownloaded(string json)
    {
        try
        {
            // The guard reads the raw text before JsonDocument does, so a refused file is never
            // parsed.
            var anomalies = TroubleshootRulesGuard.Check(json);

            if (anomalies.Count > 0)
            {
                // Only the first eight anomalies are listed. With 11 anomalies the message holds
                // eight, then "| ... 3 more".
                throw new InvalidDataException(
                    string.Join(" | ", anomalies.Take(8))
                    + (anomalies.Count > 8 ? $" | ... {anomalies.Count - 8} more" : string.Empty));
            }

            // The downloaded rules are built with NonBacktracking added to each pattern's options,
            // so a pattern's match time cannot blow up on hostile input. NonBacktracking refuses
            // some constructs, such as backreferences, and those refusals surface as bad patterns.
            return Parse(json, RegexOptions.NonBacktracking);
        }
        catch (InvalidDataException refusal)
        {
            // The file's own text reaches here: the message is made plain
            // before it goes any further.
            throw new InvalidDataException(
                TroubleshootRulesGuard.Plain(refusal.Message), refusal);
        }
        catch (Exception shape) when (shape is not OutOfMemoryException)
        {
            // Any other failure of the parser, a depth ceiling included, is
            // reported as a file of the wrong shape.
            throw new InvalidDataException(
                "The file does not have the shape of a rules file (" + shape.GetType().Name + ").",
                shape);
        }
    }

    /// <summary>
    /// The bundled file is read without NonBacktracking, so its patterns may use the full
    /// backtracking syntax.
    /// </summary>
    public static TroubleshootRules Parse(string json)
        => Parse(json, RegexOptions.None);

    static TroubleshootRules Parse(string json, RegexOptions patternOptions)
    {
        // Comments and trailing commas are accepted. Depth is left at JsonDocument's default
        // ceiling, and exceeding it is one of the failures ParseDownloaded reports as the wrong
        // shape.
        using var document = JsonDocument.Parse(json, new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        });

        var root = document.RootElement;

        var placeholders = Strings(root.GetProperty("placeholders"));

        var thresholds = root.GetProperty("thresholds");
        var ram = thresholds.GetProperty("ramMinimumMb");

        var general = root.GetProperty("general");
        var generalUnknown = general.GetProperty("unknown");

        // The unknown case is built here and not through Read. It has no needs and no when, which
        // Read would refuse, and it never appears in Rules. Its priority 0 and Staff true are
        // fixed, whatever the file says.
        var fallback = new Rule(
            Id: "inconnu",
            Priority: 0,
            Weak: false,
            Staff: true,
            Action: null,
            Needs: Array.Empty<string>(),
            When: Array.Empty<Clause>(),
            Title: Text(generalUnknown.GetProperty("title")),
            Say: Text(generalUnknown.GetProperty("say")),
            Steps: Steps(generalUnknown.GetProperty("steps")),
            Sources: Array.Empty<RuleSource>());

        // ToList forces every rule to be read here, so the first failing rule in file order is the
        // one reported.
        var rules = root.GetProperty("rules").EnumerateArray()
            .Select(rule => Read(rule, patternOptions))
            .ToList();

        // Ids are compared ordinally, so "Mod" and "mod" count as two distinct rules.
        if (rules.GroupBy(rule => rule.Id, StringComparer.Ordinal).FirstOrDefault(static group => group.Count() > 1) is { } repeated)
        {
            throw new InvalidDataException($"Rule id '{repeated.Key}' is there twice.");
        }

        // The unknown case is checked like every rule.
        foreach (var rule in rules.Append(fallback))
        {
            CheckPlaceholders(rule, placeholders);
        }

        // Version and thresholds are read only after all rules pass, so a wrong-type version fails
        // last.
        return new TroubleshootRules(
            Version: root.GetProperty("version").GetInt32(),
            Placeholders: placeholders,
            RamMinimumMb: ram.GetProperty("value").GetInt32(),
            RamRecommendedMb: ram.GetProperty("recommendedMb").GetInt32(),
            BugForum: general.GetProperty("bugForum").GetString(),
            Unknown: fallback,
            Rules: rules);
    }

    static Rule Read(JsonElement element, RegexOptions patternOptions)
    {
        var id = element.GetProperty("id").GetString();

        // An absent needs is an empty list. Read then requires at least one of needs or when.
        var needs = element.TryGetProperty("needs", out var raw) ? Strings(raw) : new List<string>();

        if (needs.FirstOrDefault(need => !Predicates.All.Contains(need)) is { } unknownPredicate)
        {
            throw new InvalidDataException($"Rule '{id}': unknown predicate '{unknownPredicate}'.");
        }

        // An absent action stays null, and null is never checked against RuleActions.
        var action = element.TryGetProperty("action", out var act) ? act.GetString() : null;

        if (action is not null && !RuleActions.All.Contains(action))
        {
            throw new InvalidDataException($"Rule '{id}': unknown action '{action}'.");
        }

        var when = element.TryGetProperty("when", out var clauses)
            ? clauses.EnumerateArray().Select(clause => ReadClause(id, clause, patternOptions)).ToList()
            : new List<Clause>();

        if (needs.Count == 0 && when.Count == 0)
        {
            throw new InvalidDataException("Rule '" + id + "' has neither 'needs' nor 'when'.");
        }

        var sources = element.GetProperty("sources").EnumerateArray()
            .Select(source => new RuleSource(
                source.GetProperty("what").GetString(),
                source.GetProperty("url").GetString(),
                source.GetProperty("read").GetString()))
            .ToList();

        if (sources.Count == 0)
        {
            throw new InvalidDataException("Rule '" + id + "' has no source.");
        }

        return new Rule(
            Id: id,
            Priority: element.GetProperty("priority").GetInt32(),
            Weak: Flag(element, "weak"),
            Staff: Flag(element, "staff"),
            Action: action,
            Needs: needs,
            When: when,
            Title: Text(element.GetProperty("title")),
            Say: Text(element.GetProperty("say")),
            Steps: Steps(element.GetProperty("steps")),
            Sources: sources);
    }

    static Clause ReadClause(string ruleId, JsonElement clause, RegexOptions patternOptions)
    {
        var properties = clause.EnumerateObject().ToList();

        // A clause is an object with a single key. An object holding both "log" and "crashFault"
        // is refused rather than half read.
        if (properties.Count != 1)
        {
            throw new InvalidDataException("Rule '" + ruleId + "': a clause has exactly one key.");
        }

        var kind = properties[0].Name switch
        {
            "log" => ClauseKind.Log,
            "crashException" => ClauseKind.CrashException,
            "crashFault" => ClauseKind.CrashFault,
            "crashStack" => ClauseKind.CrashStack,
            "crashStackPath" => ClauseKind.CrashStackPath,
            var other => throw new InvalidDataException($"Rule '{ruleId}': unknown clause '{other}'."),
        };

        // The rules file comes with the application and is trusted, but a
        // pattern that matches badly still takes a whole run: the timeout
        // is the safeguard the language provides for that.
        var ignoreCase = kind == ClauseKind.Log ? RegexOptions.None : RegexOptions.IgnoreCase;

        // An invalid pattern throws ArgumentException. A construct the chosen engine cannot run
        // throws NotSupportedException. Both become InvalidDataException naming the rule. The
        // two-second timeout applies to each match, not to the whole set.
        try
        {
            return new Clause(
                kind,
                new Regex(
                    properties[0].Value.GetString(),
                    ignoreCase | RegexOptions.CultureInvariant | patternOptions,
                    matchTimeout: TimeSpan.FromSeconds(2)));
        }
        catch (Exception refusal) when (refusal is ArgumentException or NotSupportedException)
        {
            throw new InvalidDataException("Rule '" + ruleId + "': bad pattern: " + refusal.Message);
        }
    }

    static void CheckPlaceholders(Rule rule, IReadOnlyList<string> allowed)
    {
        foreach (var name in new[] { rule.Title.Fr, rule.Title.En, rule.Say.Fr, rule.Say.En }
                     .Concat(rule.Steps.Fr)
                     .Concat(rule.Steps.En)
                     .SelectMany(text => PlaceholderPattern().Matches(text)
                                                                    .Select(match => match.Groups["name"].Value)))
        {
            // The lookup is a case-sensitive scan of the declared list.
            if (!allowed.Contains(name))
            {
                throw new InvalidDataException($"Rule '{rule.Id}': placeholder '{{{name}}}' is not declared.");
            }
        }

        // Both languages must give at least one step and the same count: three French steps need
        // three English ones. An empty French list is refused even if the English list is also
        // empty.
        if (rule.Steps.Fr.Count == 0 || rule.Steps.Fr.Count != rule.Steps.En.Count)
        {
            throw new InvalidDataException("Rule '" + rule.Id + "': the French and English steps must be the same list length.");
        }
    }

    /// <summary>
    /// An absent flag is false. A flag present with a non-boolean value throws and is not read as
    /// false.
    /// </summary>
    static bool Flag(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.GetBoolean();

    static List<string> Strings(JsonElement array)
        => array.EnumerateArray().Select(static item => item.GetString()).ToList();

    static LocalText Text(JsonElement element)
        => new(element.GetProperty("fr").GetString(), element.GetProperty("en").GetString());

    static LocalSteps Steps(JsonElement element)
        => new(Strings(element.GetProperty("fr")), Strings(element.GetProperty("en")));
}

/// <summary>
/// The name a rule gives to a predicate.
/// </summary>
/// <remarks>
/// The names are the values a <see cref="Rule"/>'s <c>needs</c> is allowed
/// to hold: a name this build does not know stops the reading of the rules
/// file instead of becoming a match that never happens.
/// </remarks>
public static class Predicates
{
    /// <summary>The game's version is not the server's.</summary>
    public const string GameVersionNotServer = "gameVersionNotServer";

    /// <summary>A mod is outdated or missing.</summary>
    public const string ModOutdatedOrMissing = "modOutdatedOrMissing";

    /// <summary>A risky mod sits above the crash.</summary>
    public const string ModRiskyAboveCrash = "modRiskyAboveCrash";

    /// <summary>A mod is duplicated or retired.</summary>
    public const string ModDuplicateOrRetired = "modDuplicateOrRetired";

    /// <summary>The machine has less memory than the minimum.</summary>
    public const string RamBelowMinimum = "ramBelowMinimum";

    /// <summary>
    /// What this build knows. A rules file that names a predicate outside
    /// this list is refused.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(StringComparer.Ordinal)
    {
        GameVersionNotServer,
        ModOutdatedOrMissing,
        ModRiskyAboveCrash,
        ModDuplicateOrRetired,
        RamBelowMinimum,
    };
}
