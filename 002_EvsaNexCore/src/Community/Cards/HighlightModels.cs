using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community.Cards;

/// <summary>One week's published Best/Worst lists, split by category.</summary>
/// <param name="Closed">False for the week in progress.</param>
/// <param name="PodiumSize">How many entries a podium holds.</param>
public sealed record WeekHighlights(
    string Week,
    DateTimeOffset Start,
    DateTimeOffset End,
    DateTimeOffset BuiltAt,
    bool Closed,
    double MinimumKm,
    IReadOnlyList<CategoryHighlights> Categories,
    int PodiumSize = 3,
    bool NeedsGreenBook = true);

/// <summary>One category's podium and its worst.</summary>
public sealed record CategoryHighlights(
    string Category,
    bool Verified,
    IReadOnlyList<HighlightEntry> Best,
    HighlightEntry Worst);

/// <summary>One driver on a podium, or the worst one.</summary>
/// <param name="Logbook">Left out of the JSON when null.</param>
public sealed record HighlightEntry(
    int Rank,
    string PublicId,
    string Name,
    string CompanyTag,
    int Deliveries,
    double DistanceKm,
    int Offences,
    int PointsLost,
    double OffencesPer1000Km,
    string? Permit,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Logbook = null);
