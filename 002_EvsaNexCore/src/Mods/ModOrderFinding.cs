namespace EvsaNex.Core.Mods;

/// <summary>One definitive ordering problem, reduced to what the operator is shown.</summary>
/// <param name="Rule">The rule the placement breaks.</param>
/// <param name="Severity">How serious the problem is.</param>
/// <param name="Mod">The mod that is ending in the wrong place, by its manifest name.</param>
/// <param name="Above">The group's mod it is placed above, if that is the reason.</param>
/// <param name="Note">The manifest's own note attached to the mod, if it had one.</param>
/// <param name="Loaded">The text the game logged for the line that was matched, if the ordering came from there.</param>
/// <param name="Expected">The expected position, when the line does not say one.</param>
public sealed record ModOrderFinding(
    ModOrderRule Rule,
    ModOrderSeverity Severity,
    string Mod,
    string? Above = null,
    string? Note = null,
    string? Loaded = null,
    string? Expected = null);
