using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Mods;

/// <summary>
/// The files in the mod folder beside the mods this launcher manages: copies
/// of the community's mod under another name, and mods the manifest lists as
/// retired.
/// </summary>
public static class StrayModFiles
{
    public const string AsideFolderName = "overdrive-mis-de-cote";
    private static readonly string[] ArchiveExtensions = [".scs", ".zip"];

    public static IReadOnlyList<string> Find(string modFolder, CommunityManifest manifest)
    {
        if (modFolder is null || !Directory.Exists(modFolder))
            return [];

        // Take away the files the manifest names: those are the ones certain
        // to be ours.
        var ours = manifest.Mods
            .Concat(manifest.ModSets.SelectMany(set => set.Mods))
            .Where(mod => mod.Source == ModSource.Direct && mod.FileName is not null)
            .Select(mod => mod.FileName!)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        try
        {
            var live = Directory.EnumerateFiles(modFolder)
                .Select(Path.GetFileName).OfType<string>()
                .Where(name => ArchiveExtensions.Contains(
                    Path.GetExtension(name), StringComparer.OrdinalIgnoreCase))
                .Where(name => !ours.Contains(name))
                // A community mod under another name, or a retired mod.
                .Where(name =>
                    (IsCommunityName(Path.GetFileNameWithoutExtension(name)) &&
                     !IsKeyName(Path.GetFileNameWithoutExtension(name))) ||
                    manifest.RetiredMods.Any(retired =>
                        retired.Matches(Path.GetFileNameWithoutExtension(name))));

            // Sorted without regard to case so the list reads the same on every run.
            return live.OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An unreadable folder yields an empty list rather than an error.
            return [];
        }
    }

    /// <summary>Recognised by name alone.</summary>
    public static bool IsCommunityName(string stem) =>
        stem.StartsWith("overdrive", StringComparison.OrdinalIgnoreCase)
        && (stem.Length == "overdrive".Length
            || stem["overdrive".Length] is ' ' or '-' or '.' or '_'
            || char.IsDigit(stem["overdrive".Length]));

    /// The key file wears the mod's name with a "-cle" ending.
    public static bool IsKeyName(string stem) =>
        stem.StartsWith("overdrive-", StringComparison.OrdinalIgnoreCase)
        && stem.EndsWith("-cle", StringComparison.OrdinalIgnoreCase)
        && stem.Length > ("overdrive--cle".Length);

    /// Where the files are set aside, one folder above the mod folder.
    public static string AsideRootFor(string modFolder) =>
        Path.Combine(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(modFolder)))!,
                     AsideFolderName);

    /// Moves the named files, game closed, into a folder of their own under the set-aside root
    /// (one per move, named by its time), so nothing is deleted and nothing is overwritten. A file
    /// the manifest now names, or that is gone, stays where it is.
    public static (string Holding, IReadOnlyList<string> Moved) MoveAside(
        string modFolder, IReadOnlyList<string> fileNames, IProcessProbe processes,
        DateTimeOffset now, CommunityManifest? manifest)
    {
        if (processes.IsRunning("amtrucks"))
            throw new GameRunningException();

        var stillStray = manifest is null ? null : Find(modFolder, manifest);
        var holding = Path.Combine(AsideRootFor(modFolder),
            now.ToString("yyyy-MM-dd HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture));
        var moved = new List<string>();
        foreach (var name in fileNames)
        {
            var source = Path.Combine(modFolder, name);
            if (!File.Exists(source) || (stillStray is not null &&
                    !stillStray.Contains(name, StringComparer.OrdinalIgnoreCase)))
                continue;
            try
            {
                Directory.CreateDirectory(holding);
                File.Move(source, Path.Combine(holding, name));
                moved.Add(name);
            }
            catch (Exception ex) when (moved.Count > 0 && ex is IOException or UnauthorizedAccessException)
            {
                throw new StrayMoveIncompleteException(holding, moved, ex, CancellationToken.None);
            }
        }

        return (holding, moved);
    }
}

/// The move stopped part-way and is safe to simply retry.
public sealed class StrayMoveIncompleteException(string folder, IReadOnlyList<string> moved,
                                                 Exception cause, CancellationToken cancellation)
    : IOException("Déplacement des mods mis de côté interrompu — relance la vérification.", cause)
{
    /// The folder the files were set out of.
    public string Folder { get; } = folder;

    /// The files moved before the one that would not go, by set-aside name and in order.
    public IReadOnlyList<string> Moved { get; } = moved;
}
