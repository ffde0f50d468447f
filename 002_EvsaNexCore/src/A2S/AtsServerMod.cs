using System.Globalization;
using System.Text;

namespace EvsaNex.Core.A2S;

/// <summary>
/// A mod a server reports having loaded. A name at the limit may have been
/// cut, so <see cref="DisplayName"/> marks it rather than presenting it as
/// written.
/// </summary>
/// <param name="Name">The name the server reports, at most <see cref="NameLimit"/> bytes of UTF-8.</param>
/// <param name="IsWorkshop">The mod comes from Steam Workshop.</param>
/// <param name="IsOptional">The server runs without it for clients that lack it.</param>
/// <param name="Id">The mod's id; the Workshop file when <see cref="IsWorkshop"/> is set.</param>
/// <param name="Checksum">The checksum the server reports for the mod.</param>
public sealed record AtsServerMod(
    string Name,
    bool IsWorkshop,
    bool IsOptional,
    ulong Id,
    ulong Checksum)
{
    /// <summary>The longest name a rule carries; longer ones are cut to it.</summary>
    public const int NameLimit = 24;

    /// <summary>Above this an id is a cut-off or garbled reading, whatever bit it carries.</summary>
    public const ulong MaxWorkshopId = 99_999_999_999;

    /// <summary>
    /// The name, marked with an ellipsis when it reaches the limit and may
    /// have been cut.
    /// </summary>
    public string DisplayName => Name.Length < NameLimit ? Name : Name.TrimEnd() + "…";

    /// <summary>
    /// The Workshop file to point at, or null when the mod is not from the
    /// Workshop.
    /// </summary>
    public string? WorkshopId => IsWorkshop ? Id.ToString(CultureInfo.InvariantCulture) : null;

    /// <summary>
    /// Whether an id lies in the range a Workshop id can have: above zero and
    /// no larger than <see cref="MaxWorkshopId"/>.
    /// </summary>
    public static bool IsPlausibleWorkshopId(ulong id) => id is > 0 and <= MaxWorkshopId;

    /// <summary>
    /// The full name behind a name the server may have cut off, when exactly
    /// one known name matches it: either the same text, or a longer name whose
    /// cut-off form equals what was sent. Otherwise null.
    /// </summary>
    public static string? FullNameFrom(string sent, IEnumerable<string> known)
    {
        // Replacement characters come from a multi-byte character split at the cut. They and
        // trailing spaces are dropped before comparing.
        string cut = sent.TrimEnd('�').TrimEnd();
        if (cut.Length == 0)
            return null;

        // Names are made distinct first, so a duplicate in the known list does not count as two
        // matches. Take(2) is enough to tell one match from many.
        var matches = known.Distinct(StringComparer.Ordinal)
            .Where(name => name == sent
                || Encoding.UTF8.GetByteCount(name) > NameLimit && Truncate(name).TrimEnd() == cut)
            .Take(2)
            .ToList();

        // Exactly one match returns that name. None or several returns null.
        return matches is [{ } full] ? full : null;
    }

    /// <summary>The first bytes a name reads from a rule, stopped before a multi-byte character could run past them.</summary>
    private static string Truncate(string name)
    {
        byte[] raw = Encoding.UTF8.GetBytes(name);
        int length = Math.Min(raw.Length, NameLimit);

        // If the byte at the cut is a continuation byte (10xxxxxx), the cut would split a
        // character, so it moves back to the character's start.
        while (length > 0 && length < raw.Length && (raw[length] & 0xC0) == 0x80)
            length--;

        return Encoding.UTF8.GetString(raw, 0, length);
    }
}
