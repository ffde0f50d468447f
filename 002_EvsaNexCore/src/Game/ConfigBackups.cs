using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using EvsaNex.Core.IO;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Game;

/// <summary>
/// Keeps the copies of <c>config.cfg</c> beside one another in a folder, rather than scattered
/// among the game's own files, so that nobody has to go and fish them out to stop one spreading.
/// Each original configuration has its own subfolder, and each holds a single note describing
/// what the copies are.
/// </summary>
public sealed class ConfigBackups
{
    /// <summary>Name of the folder holding the backup copies.</summary>
    public const string FolderName = "sauvegardes-reglages";
    public const string OriginFileName = "origine.txt";

    private const string BackupMarker = ".evsanex-";
    private const string BackupExtension = ".bak";

    /// <summary>
    /// Added to the existing backup copy when the latest configuration cannot replace it.
    /// </summary>
    public const string FoundMarker = ".retrouvee-";

    public ConfigBackups(string root)
    {
        Root = root;
    }

    /// <summary>Where every folder created here lives.</summary>
    public string Root { get; }

    /// <summary>
    /// Each original <c>config.cfg</c> has its own folder, named after the folder holding that
    /// configuration. This keeps fixes for two profiles or two accounts completely separate.
    /// The suffix guarantees that two folders with the same name in different places cannot mix.
    /// </summary>
    public string FolderOf(string configPath)
    {
        var source = SourceFolder(configPath);
        // The label is readable but may collide, as it is cut to 48 characters and reduced to a
        // few letters; the hash of the full path keeps folders apart, for example two "profil-abc"
        // folders in different places.
        return Path.Combine(Root, $"{Label(source)}-{Fingerprint(source)}");
    }

    /// <summary>Where a copy of the configuration that carries the fix would be kept.</summary>
    public string PathOf(string configPath, string suffix)
    {
        return Path.Combine(FolderOf(configPath), Path.GetFileName(configPath) + suffix);
    }

    /// <summary>True when a copy with this suffix exists, new or left over from an older version.</summary>
    public bool Exists(string configPath, string suffix)
    {
        // Legacy copies sat beside the configuration under the bare suffix, so both places are
        // checked until Prepare moves them in.
        return File.Exists(PathOf(configPath, suffix)) || File.Exists(configPath + suffix);
    }

    /// <summary>
    /// A fresh copy of the configuration the game is about to overwrite. It has its own name so
    /// the folder keeps a record of every version through which the settings passed.
    /// </summary>
    public string NewBackupPath(string configPath, string stamp)
    {
        var name = Path.GetFileName(configPath) + BackupMarker + stamp;
        var path = Path.Combine(FolderOf(configPath), name + BackupExtension);
        // A second backup within the same stamp gets "-2", then "-3", so no earlier copy is ever
        // overwritten.
        var counter = 2;
        while (File.Exists(path))
        {
            path = Path.Combine(FolderOf(configPath), $"{name}-{counter}{BackupExtension}");
            counter++;
        }

        return path;
    }

    /// <summary>True when an older version of the fix left its copies beside the configuration.</summary>
    public static bool HasLegacyCopies(string configPath)
    {
        return LegacyCopies(configPath).Count > 0;
    }

    /// <summary>
    /// Creates the folder and, when not done already, the file explaining what the copies are.
    /// Copies from an older version, which sat beside the configuration itself, are moved in
    /// here: their files stay where the game would never see them.
    /// </summary>
    public string Prepare(string configPath)
    {
        var folder = FolderOf(configPath);
        Directory.CreateDirectory(folder);

        // An interrupted maintenance might have left an unfinished copy among the backups.
        AtomicFile.DeleteLeftovers(folder, "");

        var note = Path.Combine(folder, OriginFileName);
        // The note is written once; later runs leave any existing note untouched.
        if (!File.Exists(note))
        {
            AtomicFile.WriteAllBytes(note, Encoding.UTF8.GetBytes(Messages.BackupsOrigin(SourceFolder(configPath))));
        }

        // Runs after the folder exists, since every move targets it.
        foreach (var copy in LegacyCopies(configPath))
        {
            MoveIn(copy, Path.Combine(folder, Path.GetFileName(copy)));
        }

        return folder;
    }

    /// <summary>
    /// Puts the whole file in its place in one step: a reader arriving meanwhile finds either
    /// the old file or the new one, never one still being written.
    /// </summary>
    public static void CopyWhole(string source, string destination)
    {
        var temporary = $"{destination}.{Guid.NewGuid():N}.tmp";
        try
        {
            File.Copy(source, temporary);
            // The move refuses to overwrite, so an existing destination makes this throw rather
            // than replace; callers choose a free name first.
            File.Move(temporary, destination, overwrite: false);
        }
        catch
        {
            // The temporary file is removed whether the copy or the move failed, then the error
            // goes on to the caller.
            AtomicFile.TryDelete(temporary);
            throw;
        }
    }

    /// <summary>
    /// Copies from an older version, whose backups sat beside the configuration itself.
    /// </summary>
    private static List<string> LegacyCopies(string configPath)
    {
        var files = LegacyKeptSuffixes
            .Select(suffix => configPath + suffix)
            .Where(File.Exists);

        var folder = SourceFolder(configPath);
        // The pattern lists every stamped backup of this configuration; the extension is checked
        // apart because a search pattern may also match longer extensions.
        var backups = !Directory.Exists(folder)
            ? []
            : Directory.EnumerateFiles(folder, Path.GetFileName(configPath) + BackupMarker + "*")
                .Where(path => path.EndsWith(BackupExtension, StringComparison.OrdinalIgnoreCase));
        return [.. files.Concat(backups)];
    }

    /// <summary>
    /// Keeps an existing copy apart: a differing one moves under a new name rather than being
    /// overwritten, since it is the only record of its moment.
    /// </summary>
    private static void MoveIn(string source, string destination)
    {
        if (File.Exists(destination))
        {
            // An identical copy is already kept, so the source only needs removing.
            if (File.ReadAllBytes(destination).AsSpan().SequenceEqual(File.ReadAllBytes(source)))
            {
                File.Delete(source);
                return;
            }

            // The source's own write time names the copy, e.g.
            // "config.cfg.bak.retrouvee-20240102-030405", and FreeName adds "-2" and onward if
            // even that is taken.
            destination = FreeName(destination + FoundMarker +
                File.GetLastWriteTime(source).ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture));
        }

        // Whole-file replace, then a delete: a reader that is already holding the original
        // (managed readers, including our own) may block the delete; the original then
        // remains as an extra legacy copy — safe, never touched by maintenance.
        CopyWhole(source, destination);
        // The copy would otherwise carry the time of this move, losing the moment the backup
        // records.
        File.SetLastWriteTimeUtc(destination, File.GetLastWriteTimeUtc(source));
        File.Delete(source);
    }

    private static string FreeName(string path)
    {
        var name = path;
        var counter = 2;
        while (File.Exists(name))
        {
            name = path + "-" + counter;
            counter++;
        }

        return name;
    }

    /// <summary>
    /// The folder holding the configuration, as a full path without a trailing separator.
    /// </summary>
    private static string SourceFolder(string configPath)
    {
        return Path.TrimEndingDirectorySeparator(Path.GetDirectoryName(Path.GetFullPath(configPath))!);
    }

    private static string Label(string folder)
    {
        var leaf = SafeName(Path.GetFileName(folder));
        var profilesFolder = Path.GetDirectoryName(folder) ?? string.Empty;
        var hostFolder = Path.GetDirectoryName(profilesFolder) ?? string.Empty;
        // Profile folders are told apart by their parents: profiles under "remote" are cloud ones,
        // other "profiles" are local, and "steam_profiles" holds Steam local ones; anything else
        // shares "commun".
        var inProfilesFolder = Path.GetFileName(profilesFolder).Equals("profiles", StringComparison.OrdinalIgnoreCase);

        if (inProfilesFolder && Path.GetFileName(hostFolder).Equals("remote", StringComparison.OrdinalIgnoreCase))
        {
            return "steam-cloud-" + leaf;
        }

        if (inProfilesFolder)
        {
            return "profil-" + leaf;
        }

        return Path.GetFileName(profilesFolder).Equals("steam_profiles", StringComparison.OrdinalIgnoreCase)
            ? "steam-local-" + leaf
            : "commun";
    }

    private static string Fingerprint(string folder)
    {
        // Upper-casing first makes paths differing only in case share a folder, matching
        // case-insensitive file systems; SourceFolder already trimmed the trailing separator, so
        // "C:\x\" and "C:\x" hash alike.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(folder.ToUpperInvariant()));
        // Eight hex characters, the first four bytes of the hash, are enough to separate a handful
        // of folders while keeping the name short.
        return Convert.ToHexString(hash)[..8].ToLowerInvariant();
    }

    private static string SafeName(string name)
    {
        // Any character outside letters, digits, "_" and "-" becomes "_", so the label is always a
        // valid folder name.
        var safe = Regex.Replace(name, "[^A-Za-z0-9_-]", "_");
        return safe.Length <= 48 ? safe : safe[..48];
    }

    /// <summary>Suffixes of the copies older versions kept beside the configuration.</summary>
    private static readonly string[] LegacyKeptSuffixes = [".overdrive-avant", ".overdrive-echelle"];
}
