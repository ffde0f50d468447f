using System.Text.Json;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// The strict structural reading of a troubleshooting rules file before the text is taken in : an
/// unknown key, a kind of value or a shape out of the bounds is a problem, never an ignored value;
/// every displayed text is at most <see cref="MaxTextLength"/> and points nowhere but an address of our
/// own or an official one (<see cref="TroubleshootLinks"/>), with no address of another kind, no
/// network path, and at most <see cref="MaxPatternLength"/> characters per pattern.
/// </summary>
public static partial class TroubleshootRulesGuard
{
    /// <summary>Ceiling on the file itself.</summary>
    public const int MaxBytes = 262_144;

    /// <summary>Ceiling on the version.</summary>
    public const int MaxVersion = 9_999;

    /// <summary>Ceiling on the number of rules.</summary>
    public const int MaxRules = 100;

    /// <summary>Ceiling on the number of clauses of a single rule.</summary>
    public const int MaxClausesPerRule = 20;

    /// <summary>Ceiling on the length of a pattern.</summary>
    public const int MaxPatternLength = 500;

    /// <summary>Ceiling on the length of a displayed text.</summary>
    public const int MaxTextLength = 1_500;

    /// <summary>Ceiling on the number of steps of a single rule, per language.</summary>
    public const int MaxSteps = 20;

    /// <summary>Ceiling on the number of sources of a single rule.</summary>
    public const int MaxSources = 10;

    /// <summary>Finds the addresses with a scheme in a text.</summary>
    [GeneratedRegex(@"[A-Za-z][A-Za-z0-9+.\-]*://\S+", RegexOptions.CultureInvariant)]
    private static partial Regex AddressPattern();

    /// <summary>
    /// An address written from 'www.' without a scheme. A 'www.' right after a letter, a digit, a dot,
    /// a hyphen, a slash or an '@' belongs to another address and is not matched here.
    /// </summary>
    [GeneratedRegex(@"(?<![A-Za-z0-9.\-/@])www\.\S+", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex WwwPattern();

    /// <summary>
    /// The schemes a text may not hold. A letter, digit or hyphen right before the scheme makes it part
    /// of another word, never the beginning of this one.
    /// </summary>
    [GeneratedRegex(@"(?<![A-Za-z0-9\-])(?:javascript|vbscript|data|mailto|tel|ms-[a-z\-]+|search-ms|shell|file):", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SchemePattern();

    /// <summary>A network path ('\\server\…').</summary>
    [GeneratedRegex(@"(?:^|\s)\\\\[A-Za-z0-9$.\-]", RegexOptions.CultureInvariant)]
    private static partial Regex UncPattern();

    /// <summary>Shape of a rule's identifier.</summary>
    [GeneratedRegex(@"^[a-z0-9][a-z0-9\-]{0,59}$", RegexOptions.CultureInvariant)]
    private static partial Regex RuleIdPattern();

    /// <summary>Every problem found, none when the text may be taken in (empty list).</summary>
    public static IReadOnlyList<string> Check(string json)
    {
        var problems = new List<string>();
        // This compares characters, not bytes: text of up to MaxBytes bytes can only reach this
        // length if each byte is a character, so a multi-byte file is measured loosely.
        if (json.Length > MaxBytes)
        {
            problems.Add($"The file is larger than {MaxBytes} characters.");
            return problems;
        }

        JsonDocument document;
        try
        {
            // Comments and trailing commas are accepted; MaxDepth 16 bounds nesting so a deeply
            // nested file fails as invalid JSON instead of deep recursion in CheckTexts.
            document = JsonDocument.Parse(json, new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true, MaxDepth = 16,
            });
        }
        catch (JsonException failure)
        {
            problems.Add($"Not valid JSON: {Plain(failure.Message)}");
            return problems;
        }

        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                problems.Add("The file is not a JSON object.");
                return problems;
            }

            // Checks run on and collect every problem instead of stopping at the first, so one
            // report lists all faults of the file.
            OnlyKeys(root, RootKeys, "the file", problems);

            if (!root.TryGetProperty("version", out var version)
                || version.ValueKind != JsonValueKind.Number
                || !version.TryGetInt32(out var number)
                || number < 1 || number > MaxVersion)
                problems.Add($"'version' must be a whole number from 1 to {MaxVersion}.");

            CheckSections(root, problems);
            CheckShapes(root, problems);

            if (!root.TryGetProperty("rules", out var rules) || rules.ValueKind != JsonValueKind.Array)
                problems.Add("'rules' must be a list.");
            else
            {
                if (rules.GetArrayLength() > MaxRules)
                    problems.Add($"More than {MaxRules} rules.");
                // Only the first MaxRules rules are inspected; the excess is already reported once
                // above, so a huge list costs no more work.
                foreach (var rule in rules.EnumerateArray().Take(MaxRules))
                    CheckRule(rule, problems);
            }

            // Every text of the file, and every null, wherever it sits.
            CheckTexts(root, problems);
        }

        return problems;
    }

    private static void CheckSections(JsonElement root, List<string> problems)
    {
        if (root.TryGetProperty("thresholds", out var thresholds) && thresholds.ValueKind == JsonValueKind.Object)
        {
            OnlyKeys(thresholds, ["ramMinimumMb"], "'thresholds'", problems);
            if (thresholds.TryGetProperty("ramMinimumMb", out var basis) && basis.ValueKind == JsonValueKind.Object)
                OnlyKeys(basis, ["value", "recommendedMb", "source"], "'thresholds.ramMinimumMb'", problems);
        }

        if (root.TryGetProperty("general", out var general) && general.ValueKind == JsonValueKind.Object)
        {
            OnlyKeys(general, ["bugForum", "unknown"], "'general'", problems);
            if (general.TryGetProperty("unknown", out var unknown) && unknown.ValueKind == JsonValueKind.Object)
            {
                OnlyKeys(unknown, ["title", "say", "steps"], "'general.unknown'", problems);
                OnlyLanguages(unknown, "general.unknown", problems);
            }
        }
    }

    private static void OnlyLanguages(JsonElement owner, string where, List<string> problems)
    {
        foreach (var name in new[] { "title", "say", "steps" })
            if (owner.TryGetProperty(name, out var text) && text.ValueKind == JsonValueKind.Object)
                OnlyKeys(text, ["fr", "en"], $"'{name}' of {where}", problems);
    }

    private static void CheckRule(JsonElement rule, List<string> problems)
    {
        if (rule.ValueKind != JsonValueKind.Object)
        {
            problems.Add("A rule is not an object.");
            return;
        }

        var id = rule.TryGetProperty("id", out var identifier) && identifier.ValueKind == JsonValueKind.String
            ? identifier.GetString() ?? "?"
            : "?";
        if (!RuleIdPattern().IsMatch(id))
            problems.Add($"Rule id '{Clip(id)}': an id is lowercase letters, digits and hyphens, at most 60 characters.");

        OnlyKeys(rule, RuleKeys, $"rule '{Clip(id)}'", problems);
        OnlyLanguages(rule, $"rule '{Clip(id)}'", problems);

        if (rule.TryGetProperty("when", out var when) && when.ValueKind == JsonValueKind.Array)
        {
            if (when.GetArrayLength() > MaxClausesPerRule)
                problems.Add($"Rule '{Clip(id)}': more than {MaxClausesPerRule} clauses.");
            // Unlike rules, clauses past the cap are still inspected, so each may add its own
            // problems after the count problem.
            foreach (var clause in when.EnumerateArray())
            {
                if (clause.ValueKind != JsonValueKind.Object)
                {
                    problems.Add($"Rule '{Clip(id)}': a clause is not an object.");
                    continue;
                }

                OnlyKeys(clause, ClauseKeys, $"a clause of rule '{Clip(id)}'", problems);
                foreach (var property in clause.EnumerateObject())
                    if (property.Value.ValueKind != JsonValueKind.String || property.Value.GetString()!.Length > MaxPatternLength)
                        problems.Add($"Rule '{Clip(id)}': a pattern must be a text of at most {MaxPatternLength} characters.");
            }
        }

        if (rule.TryGetProperty("steps", out var steps) && steps.ValueKind == JsonValueKind.Object)
            foreach (var language in steps.EnumerateObject().Where(property => property.Value.ValueKind == JsonValueKind.Array))
                if (language.Value.GetArrayLength() > MaxSteps)
                    problems.Add($"Rule '{Clip(id)}': more than {MaxSteps} steps in '{language.Name}'.");

        if (!rule.TryGetProperty("sources", out var sources) || sources.ValueKind != JsonValueKind.Array)
            return;

        if (sources.GetArrayLength() > MaxSources)
            problems.Add($"Rule '{Clip(id)}': more than {MaxSources} sources.");

        // Non-object sources are skipped here because CheckShapes already reports them; reporting
        // them here too would duplicate the problem.
        foreach (var source in sources.EnumerateArray().Where(item => item.ValueKind == JsonValueKind.Object))
        {
            OnlyKeys(source, SourceKeys, $"a source of rule '{Clip(id)}'", problems);
            var address = source.TryGetProperty("url", out var url) && url.ValueKind == JsonValueKind.String ? url.GetString() : null;
            // An empty url passes this check; a url that is not a string is reported by
            // CheckShapes.
            if (!string.IsNullOrEmpty(address) && !TroubleshootLinks.IsAllowed(address))
                problems.Add($"Rule '{Clip(id)}': the source address '{Clip(address ?? string.Empty)}' is not an https address of our site or of an official site (TroubleshootLinks).");
        }
    }

    /// <summary>
    /// isPattern is inherited downward, so every string under a clause key at any depth is exempt
    /// from the text checks, while nulls there are still refused.
    /// </summary>
    private static void CheckTexts(JsonElement element, List<string> problems, bool isPattern = false)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Null:
                problems.Add("A null value: a rules file holds texts, numbers and lists only.");
                return;
            case JsonValueKind.String:
                if (!isPattern)
                    CheckText(element.GetString()!, problems);
                return;
            case JsonValueKind.Array:
                foreach (var item in element.EnumerateArray())
                    CheckTexts(item, problems, isPattern);
                return;
            case JsonValueKind.Object:
                // A key repeated in the same block is refused.
                var seen = new HashSet<string>(StringComparer.Ordinal);
                foreach (var property in element.EnumerateObject())
                {
                    if (!seen.Add(property.Name))
                        problems.Add($"The key '{Clip(property.Name)}' is there twice in the same block.");
                    CheckTexts(property.Value, problems, isPattern || ClauseKeys.Contains(property.Name, StringComparer.Ordinal));
                }
                return;
        }
    }

    private static void CheckText(string text, List<string> problems)
    {
        if (text.Length > MaxTextLength)
            problems.Add($"A text of {text.Length} characters (the limit is {MaxTextLength}): « {Clip(text)} ».");
        foreach (var address in AddressPattern().Matches(text).Select(match => match.Value.TrimEnd(')', ']', '»', '"', '\'', ',', ';', '.', ':')))
            if (!TroubleshootLinks.IsAllowed(address))
                problems.Add($"An address that is not an https address of our site or of an official site: {Clip(address)}");
        // Any www address without a scheme is refused, even for an allowed host, since it would
        // not go through the https check.
        foreach (var address in WwwPattern().Matches(text).Select(match => match.Value))
            problems.Add($"An address without https://: {Clip(address)}");
        // Only the first forbidden scheme is reported per text; one problem is enough to refuse
        // the file.
        if (SchemePattern().Match(text) is { Success: true } scheme)
            problems.Add($"A kind of address a rule may not carry: {Clip(scheme.Value)}");
        if (UncPattern().IsMatch(text))
            problems.Add($"A network path a rule may not carry: {Clip(text)}");
    }

    private static void OnlyKeys(JsonElement element, string[] allowed, string where, List<string> problems)
    {
        foreach (var unknown in element.EnumerateObject().Where(property => !allowed.Contains(property.Name, StringComparer.Ordinal)))
            problems.Add($"Unknown key '{Clip(unknown.Name)}' in {where}: a rule is data only, a new field needs a new launcher.");
    }

    /// <summary>
    /// Clipping to 80 characters and replacing control characters keeps one problem per line when
    /// messages are displayed or logged.
    /// </summary>
    private static string Clip(string text)
        => Plain(text.Length <= 80 ? text : text[..80] + "…");

    /// <summary>
    /// The text with every control character (<see cref="char.IsControl(char)"/>, including tab and
    /// newline) replaced by a blank.
    /// </summary>
    public static string Plain(string text) => text.Any(char.IsControl)
        ? new string(text.Select(letter => char.IsControl(letter) ? ' ' : letter).ToArray())
        : text;

    private static readonly string[] RootKeys = ["version", "note", "placeholders", "thresholds", "general", "rules"];
    private static readonly string[] RuleKeys = ["id", "priority", "weak", "staff", "action", "needs", "when", "title", "say", "steps", "sources"];
    private static readonly string[] SourceKeys = ["what", "url", "read"];
    private static readonly string[] ClauseKeys = ["log", "crashException", "crashFault", "crashStack", "crashStackPath"];

    /// <summary>
    /// The kinds of values the file's texts and lists must have : placeholders, the general section and
    /// each rule's texts, languages and sources.
    /// </summary>
    private static void CheckShapes(JsonElement root, List<string> problems)
    {
        // Placeholders, from the root

        TextList(root, "placeholders", "the file", problems);

        // The general section of the file
        if (root.TryGetProperty("general", out var general) && general.ValueKind == JsonValueKind.Object)
        {
            Text(general, "bugForum", "'general'", problems);
            if (general.TryGetProperty("unknown", out var unknown))
                Languages(unknown, "'general.unknown'", problems);
        }

        // Each rule's titles, sentences and source
        if (!root.TryGetProperty("rules", out var rules) || rules.ValueKind != JsonValueKind.Array)
            return;

        // Non-object rules are skipped here because CheckRule reports them.
        foreach (var rule in rules.EnumerateArray().Take(MaxRules).Where(item => item.ValueKind == JsonValueKind.Object))
        {
            // The id is clipped but not checked here; its shape is reported by CheckRule, so a bad
            // id only changes the label of these messages.
            var where = "rule '" + (rule.TryGetProperty("id", out var id) && id.ValueKind == JsonValueKind.String ? Clip(id.GetString()!) : "?") + "'";
            Text(rule, "id", where, problems);
            Text(rule, "action", where, problems);
            TextList(rule, "needs", where, problems);
            Languages(rule, where, problems);
            if (rule.TryGetProperty("sources", out var sources) && sources.ValueKind == JsonValueKind.Array)
                foreach (var source in sources.EnumerateArray().Take(MaxSources))
                {
                    if (source.ValueKind != JsonValueKind.Object)
                    {
                        problems.Add($"A source of {where} is not an object.");
                        continue;
                    }

                    // Every source key is expected to be a text, including 'read'.
                    foreach (var name in SourceKeys)
                        Text(source, name, "a source of " + where, problems);
                }
        }
    }

    /// <summary>A title ('title', 'unknown.title'), a sentence ('say', 'unknown.say') or a step list ('steps'), in two languages</summary>
    private static void Languages(JsonElement owner, string where, List<string> problems)
    {
        if (owner.ValueKind != JsonValueKind.Object)
        {
            problems.Add($"{where} must be an object.");
            return;
        }

        foreach (var name in new[] { "title", "say", "steps" })
            if (owner.TryGetProperty(name, out var field))
            {
                if (field.ValueKind != JsonValueKind.Object)
                {
                    // A language field of the wrong kind is reported once and its languages are
                    // not inspected.
                    problems.Add($"'{name}' of {where} must be an object with the two languages (found {Kind(field)}).");
                    continue;
                }

                foreach (var language in new[] { "fr", "en" })
                    if (name == "steps")
                        TextList(field, language, $"'steps' of {where}", problems);
                    else
                        Text(field, language, $"'{name}' of {where}", problems);
            }
    }

    /// <summary>A text ('id', 'title', 'say'), said as soon as it is not one</summary>
    private static void Text(JsonElement owner, string name, string where, List<string> problems)
    {
        // An absent key is accepted; only a present value of another kind is a problem.
        if (owner.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.String)
            problems.Add($"'{name}' of {where} must be a text (found {Kind(value)}).");
    }

    /// <summary>A list, each item of it a text ('steps' of a language of a rule or of the unknown, 'needs' of a rule)</summary>
    private static void TextList(JsonElement owner, string name, string where, List<string> problems)
    {
        if (!owner.TryGetProperty(name, out var value))
            return;
        if (value.ValueKind != JsonValueKind.Array)
        {
            problems.Add($"'{name}' of {where} must be a list of texts (found {Kind(value)}).");
            return;
        }

        // A single problem is added for the list however many items are wrong.
        if (value.EnumerateArray().Any(item => item.ValueKind != JsonValueKind.String))
            problems.Add($"'{name}' of {where} must hold texts only (a null or another kind of value is there).");
    }

    private static string Kind(JsonElement value) => value.ValueKind.ToString().ToLowerInvariant();
}
