namespace EvsaNex.Core.Mods;

/// <summary>
/// Where the mods live, and whether the name that a catalogue gives to a file may be
/// one.
/// </summary>
public static class ModPaths
{
    private static readonly string[] AllowedExtensions = [".scs", ".zip"];

    /// <summary>
    /// Whether the name of a file can be that of one of ours: a single component of at
    /// most 200 characters, a <c>.scs</c> or <c>.zip</c> extension, no control or
    /// reserved character, no leading dot and no trailing blank.
    /// </summary>
    public static bool IsSafeFileName(string fileName)
    {
        var length = fileName.Length;
        if (length <= 0 || length > 200)
            return false;

        // A name that is not its own file name carries a directory part, such as "a/b.scs", and is
        // refused.
        if (fileName != Path.GetFileName(fileName))
            return false;

        // Checked by hand, because not every system counts these among its invalid characters.
        if (fileName.IndexOfAny(['\\', '/', ':', '<', '>', '"', '|', '?', '*']) >= 0)
            return false;

        if (fileName.Any(char.IsControl) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return false;

        // A leading dot would hide the file or make a name like ".scs"; a trailing blank is
        // dropped by some systems, so two names could reach one file.
        if (fileName.StartsWith('.') || fileName.EndsWith(' '))
            return false;

        return AllowedExtensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The path of the file with that name in the mod folder, if the name is a safe one.
    /// </summary>
    public static string ResolveTarget(string modFolder, string fileName)
    {
        if (!IsSafeFileName(fileName))
            throw new ArgumentException($"'{fileName}' is not a safe mod file name.", nameof(fileName));

        // The separator is trimmed so that the folder compares equal to what GetDirectoryName
        // returns for its files.
        var folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(modFolder));
        var target = Path.GetFullPath(Path.Combine(folder, fileName));

        // The resolved file must sit directly in the mod folder.
        if (!string.Equals(Path.GetDirectoryName(target), folder, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"'{fileName}' resolves outside the mod folder.", nameof(fileName));

        return target;
    }
}
