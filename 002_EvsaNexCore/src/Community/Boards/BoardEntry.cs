using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community.Boards;

/// <summary>
/// One ranked entry inside a board. <see cref="Value"/> is the metric the category ranks by;
/// <see cref="Verified"/>, <see cref="Category"/>, <see cref="Permit"/> and <see cref="Logbook"/>
/// are optional and left out of the JSON when null.
/// </summary>
public sealed record BoardEntry(
    int Rank,
    string PublicId,
    string Name,
    decimal Value,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Category = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? Verified = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Permit = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Logbook = null);
