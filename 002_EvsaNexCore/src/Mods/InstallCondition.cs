/*
 * Decides whether a mod's install condition on a partner Workshop item can be met, by checking in
 * a fixed order and returning at the first failure. The order is: no condition means it holds;
 * then the library path and the item's download state; then the item's package folders and the
 * files the condition requires; last, whether the last game log listed the partner as active. The
 * item state comes from the caller's delegate when one is given, otherwise from local Workshop
 * data, and read errors there count as absent. PackageFolders is also public and feeds
 * MissingPath.
 */
using System.Text.RegularExpressions;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Workshop;

namespace EvsaNex.Core.Mods;

/// <summary>The partner-mod state that could make one installation unable to
/// proceed.</summary>
public static partial class InstallCondition
{
    /// <summary>
    /// Captures a quoted package_name value that contains no path separators or characters invalid
    /// in Windows file names; "." and ".." still match here and are dropped later.
    /// </summary>
    [GeneratedRegex("package_name\\s*:\\s*\"([^\"\\\\/:*?<>|]+)\"")]
    private static partial Regex PackageNamePattern();

    public static InstallConditionResult Evaluate(
        CommunityManifest manifest, ModEntry mod, string? libraryPath, ModOrderReading? lastGame,
        Func<string, WorkshopItemState>? state = null)
    {
        ModInstallCondition? condition = mod.InstallWhen;
        if (condition is null)
        {
            return new InstallConditionResult(InstallConditionState.Holds, string.Empty);
        }

        // The display name comes from the manifest's Workshop entry with the same id, or falls
        // back to "Workshop " plus the id.
        string name = manifest.Mods.FirstOrDefault(entry =>
            entry.Source == ModSource.Workshop && entry.WorkshopId == condition.WorkshopId)?.Name
            ?? $"Workshop {condition.WorkshopId}";
        // Without a library path the item folder cannot be located, so the partner is reported
        // absent.
        if (libraryPath is null)
        {
            return new InstallConditionResult(InstallConditionState.PartnerAbsent, name);
        }
        WorkshopItemState item = state?.Invoke(condition.WorkshopId)
            ?? SafeState(libraryPath, condition.WorkshopId);
        if (item is WorkshopItemState.Absent)
        {
            return new InstallConditionResult(InstallConditionState.PartnerAbsent, name);
        }
        if (item is WorkshopItemState.Downloading)
        {
            return new InstallConditionResult(InstallConditionState.PartnerDownloading, name);
        }
        string folder = Path.Combine(libraryPath, "steamapps", "workshop", "content",
            "270880", condition.WorkshopId);
        // An empty string from MissingPath means no usable package folder was found, which is
        // reported as the partner being absent rather than a missing path.
        if (MissingPath(folder, condition.Paths) is { } missing)
        {
            return missing.Length == 0
                ? new InstallConditionResult(InstallConditionState.PartnerAbsent, name)
                : new InstallConditionResult(InstallConditionState.PathMissing, name, missing);
        }
        // A null lastGame, meaning no log was read, counts as holding; otherwise the partner must
        // appear as an active Workshop entry with the same id.
        return new InstallConditionResult(
            lastGame is null || lastGame.Mods.Any(active
                => active.Source == ActiveModSource.Workshop && active.Id == condition.WorkshopId)
                ? InstallConditionState.Holds
                : InstallConditionState.PartnerInactive, name);
    }

    public static IReadOnlyList<string> PackageFolders(string item)
    {
        try
        {
            string versions = Path.Combine(item, "versions.sii");
            if (File.Exists(versions))
            {
                // Names are deduplicated case-insensitively, and empty, "." and ".." names are
                // discarded.
                List<string> names = [.. PackageNamePattern().Matches(File.ReadAllText(versions))
                    .Select(match => match.Groups[1].Value.Trim())
                    .Where(name => name.Length > 0 && name is not ("." or ".."))
                    .Distinct(StringComparer.OrdinalIgnoreCase)];
                List<string> folders = [.. names.Select(name => Path.Combine(item, name))];
                // If any listed package folder does not exist, the result is empty, which
                // MissingPath treats as no folders at all.
                return names.Count > 0 && folders.All(Directory.Exists) ? folders : [];
            }
            // Without versions.sii, the item folder itself is the single package when it holds a
            // manifest.sii.
            return File.Exists(Path.Combine(item, "manifest.sii")) ? [item] : [];
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return [];
        }
    }

    private static string? MissingPath(string item, IReadOnlyList<string> paths)
    {
        IReadOnlyList<string> folders = PackageFolders(item);
        if (folders.Count == 0)
        {
            return string.Empty;
        }
        foreach (string ordered in paths)
        {
            // Each path is '/'-separated and relative to every package folder; for example,
            // "/def/a.sii" becomes ["def","a.sii"]. An empty segment, as in "a//b", or a dot
            // segment reports the path as missing.
            string[] parts = ordered.TrimStart('/').Split('/');
            if (parts.Any(part => part.Length == 0 || part is "." or ".."))
            {
                return ordered;
            }
            try
            {
                // The file must exist in every package folder, not just one.
                if (folders.Any(folder => !File.Exists(Path.Combine([folder, .. parts]))))
                {
                    return ordered;
                }
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException)
            {
                return ordered;
            }
        }
        // Null means all required paths exist.
        return null;
    }

    private static WorkshopItemState SafeState(string libraryPath, string workshopId)
    {
        try
        {
            return WorkshopLocalState.Read(libraryPath).GetState(workshopId);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return WorkshopItemState.Absent;
        }
    }
}
