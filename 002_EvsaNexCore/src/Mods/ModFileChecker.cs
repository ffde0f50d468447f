/*
 * Checks a downloaded mod file against its manifest entry and returns Missing, WrongSize,
 * WrongHash or Ok. SHA-256 results are cached by full path, case-insensitively. A cached entry is
 * reused only while the file's length and UTC write time are unchanged. The cache is a concurrent
 * dictionary, so one instance can serve parallel checks. HashOfAsync hashes any path through the
 * same cache.
 */
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Mods;

/// <summary>Compares a downloaded mod file against the manifest entry.
/// Size first, then SHA-256; the hash of a given length, date and name is
/// remembered, so repeated checks of an already seen file do not reread it.</summary>
public sealed class ModFileChecker
{
    private readonly System.Collections.Concurrent.ConcurrentDictionary<
        string, (long Size, DateTime Modified, string Sha256)> _hashes
        = new(StringComparer.OrdinalIgnoreCase);

    public Task<ModFileState> CheckAsync(ModEntry mod, string modFolder, CancellationToken cancellation)
        => CheckAsync(mod, modFolder, null, cancellation);

    public async Task<ModFileState> CheckAsync(
        ModEntry mod, string modFolder, IProgress<long>? progress, CancellationToken cancellation)
    {
        var file = new FileInfo(ModPaths.ResolveTarget(modFolder, mod.FileName));
        if (!file.Exists)
        {
            return ModFileState.Missing;
        }
        // Size is compared first, so a file of the wrong length is rejected without being read.
        if (file.Length != mod.SizeBytes)
        {
            return ModFileState.WrongSize;
        }

        string sha256 = await GetHashAsync(file, progress, cancellation).ConfigureAwait(false);
        // The hex digests are compared case-insensitively.
        return string.Equals(sha256, mod.Sha256, StringComparison.OrdinalIgnoreCase)
            ? ModFileState.Ok
            : ModFileState.WrongHash;
    }

    public Task<string> HashOfAsync(string path, IProgress<long>? progress, CancellationToken cancellation)
        => GetHashAsync(new FileInfo(path), progress, cancellation);

    private async Task<string> GetHashAsync(
        FileInfo file, IProgress<long>? progress, CancellationToken cancellation)
    {
        if (_hashes.TryGetValue(file.FullName, out var known)
            && known.Size == file.Length && known.Modified == file.LastWriteTimeUtc)
        {
            return known.Sha256;
        }

        string sha256 = await Sha256File.ComputeAsync(file.FullName, progress, cancellation)
            .ConfigureAwait(false);
        // On a cache miss, the new entry replaces any older one; two concurrent misses for the
        // same path may both hash the file, and the last one stored wins.
        _hashes[file.FullName] = (file.Length, file.LastWriteTimeUtc, sha256);
        return sha256;
    }
}
