using System.Text.RegularExpressions;

namespace EvsaNex.Core.Manifest;

// One news entry of the manifest.
public sealed record NewsItem(string Date, string Title, string Text)
{
    /// <summary>
    /// Defaults to false when the manifest leaves it out.
    /// </summary>
    public bool Popup { get; init; }

    // Optional bundled text overlay; null when absent.
    public NewsNotes? Notes { get; init; }

    // Optional bundled picture; null when absent.
    public NewsImage? Image { get; init; }
}

// Content-pinned reference to one bundled news .txt file. The File value comes from manifest data
// and is only used once it matches the safe shape below.
public sealed record NewsNotes(string File, string Sha256, long SizeBytes)
{
    // Upper size bound for a notes file (2 MB).
    public const long MaxBytes = 2_097_152;

    /// <summary>
    /// Any change here must be matched in SafePath, which hard-codes the same folder name.
    /// </summary>
    public const string Folder = "notes";

    // One known folder, one safe name component and a .txt suffix; \z rather than $ so a trailing
    // newline cannot match.
    private static readonly Regex SafePath = new(
        @"^notes/[A-Za-z0-9][A-Za-z0-9_.-]{0,80}\.txt\z", RegexOptions.CultureInvariant);

    public static bool IsSafePath(string? file)
    {
        // A null file is rejected before matching, so an entry without a usable name is never
        // treated as safe.
        return file != null && SafePath.IsMatch(file);
    }
}

// Content-pinned reference to one bundled news picture (.png). The File value comes from manifest
// data and is only used once it matches the safe shape below.
public sealed record NewsImage(string File, string Sha256, long SizeBytes)
{
    // Upper size bound for a picture (8 MB).
    public const long MaxBytes = 8_388_608;

    /// <summary>
    /// Kept in step with the "affiches/" prefix that SafePath requires.
    /// </summary>
    public const string Folder = "affiches";

    // Same anchored safe-shape approach as NewsNotes, for the images folder.
    private static readonly Regex SafePath = new(
        @"^affiches/[A-Za-z0-9][A-Za-z0-9_.-]{0,80}\.png\z", RegexOptions.CultureInvariant);

    public static bool IsSafePath(string? file)
    {
        // The pattern needs at least one letter or digit before ".png", so a bare "affiches/.png"
        // fails.
        return file != null && SafePath.IsMatch(file);
    }
}
