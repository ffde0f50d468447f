namespace EvsaNex.Core.Graphics;

/// <summary>
/// One driver feature as the graphics screen shows it: what it does, the steps to turn it on in
/// the vendor's application, what it needs, and whether the player's card has it. Advice and
/// SupportNote are empty when there is nothing to add; Link is null when no page goes with it.
/// </summary>
public sealed record DriverGuideCard(
    string Title,
    string Summary,
    IReadOnlyList<string> Steps,
    string Requirement,
    string Advice,
    string SupportNote,
    FeatureSupport Support,
    string LinkLabel,
    string? Link);
