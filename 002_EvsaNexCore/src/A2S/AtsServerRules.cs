using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.A2S;

/// <summary>
/// Reads the mod list a game server puts in its reply to a rules request:
/// numbered rules whose values pack one entry per mod, each a flag byte, a
/// length-prefixed base64 id and checksum, and a length-prefixed name.
/// </summary>
public static partial class AtsServerRules
{
    /// <summary>The name of a rule that carries mod entries, with its number.</summary>
    [GeneratedRegex("^M([0-9]{1,9})$")]
    private static partial Regex ModRuleName();

    // Bits of the flag byte that leads each entry.
    private const byte WorkshopFlag = 0x80;
    private const byte OptionalFlag = 0x10;

    /// <summary>
    /// The mods the server says it runs. The numbered rules carry them and are
    /// read in the order of their numbers; other rules are ignored.
    /// </summary>
    public static IReadOnlyList<AtsServerMod> ParseMods(IReadOnlyList<A2sRule> rules)
    {
        var mods = new List<AtsServerMod>();

        // Rules are sorted by number, not by name. Sorting by text would put M10 before M2.
        foreach (var rule in rules
            .Select(rule => (Rule: rule, Number: ModRuleNumber(rule.Name)))
            .Where(pair => pair.Number is not null)
            .OrderBy(pair => pair.Number))
            ReadEntries(rule.Rule.Value, mods);

        return mods;
    }

    /// <summary>
    /// The number a rule's name carries, or null when the name is not that of
    /// a mod rule. Digits only: no sign and no surrounding whitespace.
    /// </summary>
    private static int? ModRuleNumber(string name)
    {
        var match = ModRuleName().Match(name);

        // Nine digits at most always fits in an int. NumberStyles.None rejects signs and
        // whitespace.
        return match.Success && int.TryParse(match.Groups[1].ValueSpan, NumberStyles.None, CultureInfo.InvariantCulture, out var number)
            ? number
            : null;
    }

    private static void ReadEntries(ReadOnlySpan<byte> value, List<AtsServerMod> mods)
    {
        // An entry needs a flag byte and at least one length byte. Fewer bytes than that are
        // treated as padding.
        while (value.Length >= 2)
        {
            byte flags = value[0];

            // A truncated or malformed entry stops this rule's reading. Entries already added are
            // kept.
            if (!TryReadPrefixed(value[1..], out var base64, out var rest)
                || !TryReadPrefixed(rest, out var name, out value))
                return;

            if (!TryDecodeId(base64, out ulong id, out ulong checksum))
                return;

            mods.Add(new AtsServerMod(
                Encoding.UTF8.GetString(name),
                IsWorkshop: (flags & WorkshopFlag) != 0 && AtsServerMod.IsPlausibleWorkshopId(id),
                IsOptional: (flags & OptionalFlag) != 0,
                id,
                checksum));
        }
    }

    private static bool TryReadPrefixed(
        ReadOnlySpan<byte> data,
        out ReadOnlySpan<byte> content,
        out ReadOnlySpan<byte> rest)
    {
        // The length prefix is one byte, so content is 0..255 bytes long.
        if (data.IsEmpty || data.Length < 1 + data[0])
        {
            rest = content = default;
            return false;
        }

        content = data.Slice(1, data[0]);
        rest = data[(1 + data[0])..];
        return true;
    }

    private static bool TryDecodeId(ReadOnlySpan<byte> base64, out ulong id, out ulong checksum)
    {
        Span<byte> packed = stackalloc byte[16];
        id = checksum = 0;

        // The base64 must decode to exactly 16 bytes: an 8-byte id, then an 8-byte checksum, both
        // little-endian.
        if (!Convert.TryFromBase64Chars(Encoding.ASCII.GetString(base64), packed, out int written)
            || written != packed.Length)
            return false;

        id = BinaryPrimitives.ReadUInt64LittleEndian(packed);
        checksum = BinaryPrimitives.ReadUInt64LittleEndian(packed[8..]);
        return true;
    }
}
