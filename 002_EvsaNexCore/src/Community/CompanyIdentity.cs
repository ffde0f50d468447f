using System.Text.Json;

namespace EvsaNex.Core.Community;

/// <summary>
/// The colours and emblems a company may take (<see cref="CompanyIdentityChoices"/>), read once
/// from the copy Core carries. The server checks a choice against the same list.
/// </summary>
public static class CompanyIdentity
{
    private const string Resource = "EvsaNex.Core.company-identity.json";

    private static readonly Lazy<CompanyIdentityChoices> Loaded = new(static () =>
    {
        using var stream = typeof(CompanyIdentity).Assembly.GetManifestResourceStream(Resource)
            ?? throw new InvalidOperationException($"Embedded resource {Resource} is missing.");
        return JsonSerializer.Deserialize<CompanyIdentityChoices>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidOperationException($"Embedded resource {Resource} is empty.");
    });

    public static CompanyIdentityChoices Choices => Loaded.Value;

    public static IReadOnlyList<CompanyColour> Palette => Choices.Palette;

    public static IReadOnlyList<CompanyEmblem> Emblems => Choices.Emblems;

    /// <summary>The colour of that id; null for none or an id the list does not hold.</summary>
    public static CompanyColour? ColourOf(string? id) =>
        id is null ? null : Palette.FirstOrDefault(colour => colour.Id == id);

    /// <summary>The emblem of that id; null for none or an id the list does not hold.</summary>
    public static CompanyEmblem? EmblemOf(string? id) =>
        id is null ? null : Emblems.FirstOrDefault(emblem => emblem.Id == id);
}
