/*
 * Holds a named, typed unit with raw string attributes. Whole accepts only optionally signed
 * integer digits and returns null for absent, fractional or hex-encoded values.
 */
using System.Globalization;

namespace EvsaNex.Core.Saves;

public sealed record SiiUnit(string Type, string Name, IReadOnlyDictionary<string, string> Attributes)
{
    public string? Text(string attribute)
    {
        return Attributes.GetValueOrDefault(attribute);
    }

    public long? Whole(string attribute)
    {
        return long.TryParse(Text(attribute), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value) ? value : null;
    }
}
