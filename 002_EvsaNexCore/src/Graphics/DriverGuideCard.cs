namespace EvsaNex.Core.Graphics;

/// <summary>
/// One driver feature explained for the player's card: what it does, how to turn it on, what it
/// needs, whether this card can use it, and the vendor page that tells more (none when Link is null).
/// </summary>
public sealed record DriverGuideCard(
    string Title,
    string Summary,
    IReadOnlyList<string> Steps,
    string Requirement,
    string Advice,
    string SupportNote,
    FeatureSupport Support,
    string? Link,
    string LinkLabel);
