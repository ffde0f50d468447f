using EvsaNex.Core.Community;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Mods;

public static class OptionalMods
{
    /// <summary>The optional mods of <paramref name="manifest"/> that may be offered.</summary>
    /// <param name="access">To the member who is asking; see <see cref="AccessView"/>.</param>
    /// <param name="origins">The archive addresses already proven; see <see cref="ModAccess.IsMembersOnly"/>.</param>
    public static IReadOnlyList<ModEntry> Allowed(CommunityManifest? manifest, AccessView? access,
        IReadOnlyList<string>? origins = null)
    {
        // Without a manifest, or without access that is allowed and lists at least one file,
        // nothing is offered.
        if (manifest is null || access is not { Allowed: true, OptionalMods: { Count: > 0 } })
            return Array.Empty<ModEntry>();

        // A mod is offered only when the member's access lists a file with its name and its hash.
        var files = access.OptionalMods;

        var offered = new List<ModEntry>();
        // Names match exactly, while hashes match without case, as hex digests may be written in
        // either case.
        offered.AddRange(manifest.OptionalMods.Where(mod => ModAccess.IsMembersOnly(mod, manifest.ApiUrl, origins) &&
            ModAccess.WebName(mod) is { } name && mod.Sha256 is { } sha &&
            files.Any(file => string.Equals(file.Name, name, StringComparison.Ordinal) &&
                string.Equals(file.Sha256, sha, StringComparison.OrdinalIgnoreCase))));
        return offered;
    }

    /// <summary>The state of an optional mod on the disk of the client.</summary>
    /// <param name="modFolder">The mod folder of the game.</param>
    /// <returns>Absent when there is no folder, nothing to compare against, or no file.</returns>
    /// <exception cref="ArgumentException">The mod's file name is not a safe one.</exception>
    public static async Task<OptionalModState> StateAsync(ModEntry mod, string? modFolder,
        CancellationToken cancellation)
    {
        // Without a folder, a file name or a hash there is nothing to compare, so the mod counts
        // as absent.
        if (modFolder is null || mod.FileName is null || mod.Sha256 is null)
            return OptionalModState.Absent;

        var path = ModPaths.ResolveTarget(modFolder, mod.FileName);
        if (!File.Exists(path))
            return OptionalModState.Absent;

        // The size is checked first so that a file of another length is judged different without
        // hashing it.
        if (new FileInfo(path).Length != mod.SizeBytes)
            return OptionalModState.Different;

        var hash = await Sha256File.ComputeAsync(path, null, cancellation).ConfigureAwait(false);
        // Hex digests compared without case, as in Allowed.
        return string.Equals(hash, mod.Sha256, StringComparison.OrdinalIgnoreCase)
            ? OptionalModState.UpToDate
            : OptionalModState.Different;
    }
}
