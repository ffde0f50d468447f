using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Saves;

/// <summary>
/// Reads the game's saves: finds the newest one, tells its format apart, unwraps the
/// encrypted form and parses the text form into units.
/// </summary>
public static class SaveReader
{
    /// <summary>The cvar that selects the save format.</summary>
    public const string SaveFormatCvar = "g_save_format";

    /// <summary>
    /// Value 2, the plaintext format.
    /// </summary>
    public const string TextSaveFormat = "2";

    /// <summary>The encrypted wrapper's header; the IV sits at offset 36.</summary>
    private const int WrapperHeaderSize = 56;

    /// <summary>
    /// The IV is the 16 bytes at this offset, inside the header; the ciphertext starts after the
    /// full header.
    /// </summary>
    private const int WrapperIvOffset = 36;

    /// <summary>The cap on a save's unwrapped content: 256 MiB.</summary>
    public const int MaxContentBytes = 256 * 1024 * 1024;

    /// <summary>
    /// The newest game.sii across the profiles' save folders that has not been written in the
    /// last three seconds, or <c>null</c> when there is none.
    /// </summary>
    public static SaveFile FindLatest(IEnumerable<AtsProfile> profiles, DateTimeOffset now)
    {
        SaveFile? latest = null;
        foreach (AtsProfile profile in profiles)
        {
            string savesPath = Path.Combine(profile.Path, "save");
            if (!Directory.Exists(savesPath))
            {
                continue;
            }

            foreach (string directory in Directory.EnumerateDirectories(savesPath))
            {
                FileInfo info = new FileInfo(Path.Combine(directory, "game.sii"));
                // A save written within the last three seconds may still be mid-write, so it is
                // passed over until it settles.
                if (!info.Exists || now - info.LastWriteTimeUtc < StableFor)
                {
                    continue;
                }
                // A strictly newer time wins, so on a tie the first folder enumerated stays.
                if (latest is null || info.LastWriteTimeUtc > latest.WrittenAt)
                {
                    // LastWriteTimeUtc is already UTC, so a zero offset keeps the instant
                    // unchanged.
                    latest = new SaveFile(profile, info.FullName, new DateTimeOffset(info.LastWriteTimeUtc, TimeSpan.Zero));
                }
            }
        }
        return latest;
    }

    private static readonly byte[] Wrapped = [.. "ScsC"u8];
    private static readonly byte[] PlainText = [.. "SiiN"u8];
    private static readonly byte[] BinaryContent = [.. "BSII"u8];
    private static readonly TimeSpan StableFor = TimeSpan.FromSeconds(3);

    /// <summary>
    /// The wrapper's AES key.
    /// </summary>
    private static readonly byte[] WrapperKey =
    [
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
    ];

    /// <summary>
    /// Tells the save's format and, for a text save, hands back its text within the cap.
    /// </summary>
    /// <remarks>
    /// A file that cannot be unwrapped, or whose content runs past the cap, comes back as
    /// <see cref="SaveContent.Unknown"/>.
    /// </remarks>
    public static (SaveContent Format, string? Text) Open(ReadOnlySpan<byte> file) =>
        Open(file, MaxContentBytes);

    /// <summary>The same, with an explicit cap on the unwrapped content.</summary>
    internal static (SaveContent Format, string? Text) Open(ReadOnlySpan<byte> file, int maxContentBytes)
    {
        try
        {
            // An unwrapped file is copied as is; only the wrapped form is decrypted and inflated
            // before the magic check.
            byte[] content = file.StartsWith(Wrapped) ? Unwrap(file, maxContentBytes) : file.ToArray();
            Span<byte> bytes = content.AsSpan();

            // The format is told by the inner content's magic, so a wrapped text save and a bare
            // one both come back as text.
            if (bytes.StartsWith(PlainText))
            {
                return (SaveContent.Text, Encoding.UTF8.GetString(content));
            }
            return (bytes.StartsWith(BinaryContent) ? SaveContent.Binary : SaveContent.Unknown, null);
        }
        catch (Exception ex) when (ex is CryptographicException or InvalidDataException or ArgumentException or TooLargeException)
        {
            // Only failures of decryption, inflation, slicing or the cap are swallowed; anything
            // else still propagates.
            return (SaveContent.Unknown, null);
        }
    }

    private static byte[] Unwrap(ReadOnlySpan<byte> file, int maxContentBytes)
    {
        // A file no longer than the header has no ciphertext, and the IV slice would run past a
        // file shorter than 52 bytes.
        if (file.Length <= WrapperHeaderSize)
        {
            throw new InvalidDataException("Save wrapper too short.");
        }

        using Aes aes = Aes.Create();
        aes.Key = WrapperKey;
        // The ciphertext must be a whole number of AES blocks with valid PKCS7 padding, or this
        // throws a CryptographicException that Open turns into Unknown.
        byte[] plain = aes.DecryptCbc(
            file[WrapperHeaderSize..],
            file.Slice(WrapperIvOffset, 16),
            PaddingMode.PKCS7);
        using CappedReadStream capped = new CappedReadStream(new ZLibStream(new MemoryStream(plain), CompressionMode.Decompress), maxContentBytes);
        using MemoryStream output = new MemoryStream();
        capped.CopyTo(output);
        return output.ToArray();
    }

    /// <summary>
    /// Every top-level unit, in file order.
    /// </summary>
    /// <remarks>
    /// A unit opens with <c>Type : name {</c> and closes with a lone <c>}</c>. Between the
    /// two, each line with a colon is a field, split at its first colon, its value stripped
    /// of surrounding quotes. Within a unit, later writes of the same key win.
    /// </remarks>
    public static IReadOnlyList<SiiUnit> Parse(string text)
    {
        List<SiiUnit> units = new List<SiiUnit>();
        Dictionary<string, string>? fields = null;
        string type = string.Empty;
        string name = string.Empty;
        // Splitting on the line feed alone leaves a carriage return on Windows line ends; Trim
        // removes it.
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (fields is null)
            {
                // Only a line with " : " and a trailing brace opens a unit; anything else between
                // units is ignored.
                int colon = line.IndexOf(" : ", StringComparison.Ordinal);
                if (colon > 0 && line.EndsWith('{'))
                {
                    type = line[..colon].Trim();
                    // For "bank : _nameless.1 {" the type is "bank" and the name "_nameless.1",
                    // the brace and spaces dropped.
                    name = line[(colon + 3)..^1].Trim();
                    fields = new Dictionary<string, string>(StringComparer.Ordinal);
                }
            }
            else if (line == "}")
            {
                // A unit still open when the text ends is never closed, so it is dropped.
                units.Add(new SiiUnit(type, name, fields));
                fields = null;
            }
            else if (line.IndexOf(':') is > 0 and var colon)
            {
                fields[line[..colon].Trim()] = line[(colon + 1)..].Trim().Trim('"');
            }
        }
        return units;
    }

    /// <summary>
    /// The first unit of the given type, or <c>null</c>.
    /// </summary>
    private static SiiUnit? Unit(string type, IReadOnlyList<SiiUnit> units) =>
        units.FirstOrDefault(unit => unit.Type == type);

    /// <summary>
    /// The career save's vital signs; a missing bank, economy or player unit leaves its
    /// figures <c>null</c>.
    /// </summary>
    public static SaveSummary Summarise(IReadOnlyList<SiiUnit> units)
    {
        SiiUnit? bank = Unit("bank", units);
        SiiUnit? economy = Unit("economy", units);
        SiiUnit? player = Unit("player", units);

        // The bank's own account, else the first unit that carries one.
        long? balance = bank?.Whole("money_account")
            ?? units.Select(unit => unit.Whole("money_account")).FirstOrDefault(value => value is not null);
        IReadOnlyList<SiiUnit> loans = units.Where(unit => unit.Type == "bank_loan").ToList();
        IReadOnlyList<SiiUnit> garages = units.Where(unit => unit.Type == "garage").ToList();
        return new SaveSummary(
            balance,
            economy?.Whole("experience_points"),
            economy?.Whole("game_time"),
            player?.Whole("trucks") is { } trucks ? (int?)trucks : null,
            // Garages whose status is above zero.
            garages.Count == 0 ? null : garages.Count(garage => (garage.Whole("status") ?? 0) > 0),
            player?.Whole("drivers") is { } drivers ? (int?)drivers : null,
            loans.Count,
            loans.Sum(loan => loan.Whole("amount") ?? 0));
    }
}
