namespace EvsaNex.Core.Troubleshoot;

/// <summary>One string, in both languages. Kept on the rule so the packaged data is self-contained.</summary>
public sealed record LocalText(string Fr, string En)
{
    /// <summary>
    /// Any language code starting with "en", in any case, gets English; everything else, including
    /// an empty code, falls back to French.
    /// </summary>
    public string For(string language) => language.StartsWith("en", StringComparison.OrdinalIgnoreCase) ? En : Fr;
}

/// <summary>Ordered steps in both languages.</summary>
public sealed record LocalSteps(IReadOnlyList<string> Fr, IReadOnlyList<string> En)
{
    /// <summary>
    /// Uses the same language test as LocalText, so titles and steps never end up in different
    /// languages.
    /// </summary>
    public IReadOnlyList<string> For(string language)
        => language.StartsWith("en", StringComparison.OrdinalIgnoreCase) ? En : Fr;
}
