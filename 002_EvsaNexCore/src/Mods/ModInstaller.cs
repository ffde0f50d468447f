using System.Net.Http.Headers;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Mods;

/// <summary>
/// Installs one mod: downloads its file next to the others, reads it back and
/// checks it against the hash on the manifest.
///
/// A mod that does not take reports its progress and ends with
/// <see cref="ModVerificationException"/>. Only direct-download mods can be
/// installed this way.
/// </summary>
public sealed partial class ModInstaller
{
    private readonly VerifiedDownloader downloader;
    private readonly ModFileChecker checker;
    private readonly IProcessProbe processes;

    public ModInstaller(VerifiedDownloader downloader, ModFileChecker checker, IProcessProbe processes)
    {
        this.downloader = downloader;
        this.checker = checker;
        this.processes = processes;
    }

    /// <param name="grant">
    /// The authorization for a mod reserved to its contributors; ignored for the others.
    /// </param>
    public Task InstallAsync(ModEntry mod, string modFolder, IProgress<ModInstallProgress>? progress, CancellationToken cancellation, AuthenticationHeaderValue? grant = null)
        => InstallAsync(mod, modFolder, progress, new ModInstallOptions { Grant = grant }, cancellation);

    /// <param name="options">
    /// The access the mod is granted under, its total size, and the route tried
    /// last when the others come back empty.
    /// </param>
    public async Task InstallAsync(ModEntry mod, string modFolder, IProgress<ModInstallProgress>? progress, ModInstallOptions options, CancellationToken cancellation)
    {
        // Only a mod with a direct address and an announced hash can be fetched and checked; every
        // other source is refused before anything touches the folder.
        if (mod.Source != ModSource.Direct || mod.Url is null || mod.Sha256 is null)
        {
            throw new ArgumentException("Only direct-download mods can be installed.", nameof(mod));
        }

        // The game reads the .scs while it runs; replacing one in use puts a
        // half written file in its path.
        if (processes.IsRunning("amtrucks"))
        {
            throw new GameRunningException();
        }

        // The target is resolved before the folder is created, so a file name that does not
        // resolve fails without leaving an empty folder behind.
        string target = ModPaths.ResolveTarget(modFolder, mod.FileName);
        Directory.CreateDirectory(modFolder);

        // Leftovers of an attempt that was interrupted before it could clean up.
        // The partial download and its progress survive in the resumable pair;
        // everything else goes.
        CleanUp(modFolder, mod.FileName, mod);

        try
        {
            // The patch is considered first; the full download is the fallback.
            if (!await TryPatchAsync(mod, target, progress, options, cancellation).ConfigureAwait(false))
            {
                // Byte counts from the downloader are relayed as a Downloading step; with no
                // progress sink nothing is allocated.
                var byteProgress = progress is null
                    ? null
                    : new Relay<DownloadProgress>(value => progress.Report(
                        new ModInstallProgress(ModInstallStep.Downloading, value.BytesReceived, value.TotalBytes)));

                // A members-only mod is served from the one address its grant
                // is bound to; every other mod is offered all of its addresses,
                // since the file is the same at each of them.
                IReadOnlyList<Uri> addresses = options.MembersOnly ? new[] { mod.Url } : mod.DownloadAddresses;
                // The mod's own hash and size go to the downloader, which checks the file as it
                // arrives; the read-back further down checks it again once it sits in place.
                await DownloadWithRetriesAsync(addresses, target, mod.SizeBytes, mod.Sha256, ModAccess.WebName(mod), byteProgress, options, options.Grant, cancellation).ConfigureAwait(false);
            }

            var verifyProgress = progress is null
                ? null
                : new Relay<long>(read => progress.Report(
                    new ModInstallProgress(ModInstallStep.Verifying, read, mod.SizeBytes)));

            // Both routes converge here: a patched file and a downloaded one are read back in the
            // same way before the install is reported done.
            ModFileState state = await checker.CheckAsync(mod, modFolder, verifyProgress, cancellation).ConfigureAwait(false);
            if (state != ModFileState.Ok)
            {
                // Nothing labelled with the announced hash is kept if it does
                // not read back to that hash.
                AtomicFile.TryDelete(target);
                throw new ModVerificationException(
                    ModVerificationFailure.WrongHash,
                    mod.FileName + " does not read back as it was written.");
            }
        }
        finally
        {
            // This runs on success, failure and cancellation alike, and it is given the mod, so a
            // resumable pair that still belongs to this release survives for the next attempt.
            CleanUp(modFolder, mod.FileName, mod);
        }

        // Done is reported only after the read-back has passed; every failure above throws before
        // reaching this line.
        progress?.Report(new ModInstallProgress(ModInstallStep.Done, mod.SizeBytes, mod.SizeBytes));
    }

    // The retries belong to the downloader; the installer only decides what is
    // worth asking again about.
    private async Task DownloadWithRetriesAsync(IReadOnlyList<Uri> addresses, string target, long sizeBytes, string sha256, string webName, IProgress<DownloadProgress>? progress, ModInstallOptions options, AuthenticationHeaderValue? grant, CancellationToken cancellation)
    {
        try
        {
            await downloader.DownloadAcrossAsync(
                addresses,
                target,
                sizeBytes,
                sha256,
                progress,
                Retry.Transient,
                null,
                grant: grant,
                alternateSources: options.AlternateSources,
                grants: options.Grants,
                cancellation: cancellation).ConfigureAwait(false);
        }
        catch (ModAccessDeniedException exception)
        {
            // A refused request is named by the mod it was refused for, since
            // the mod is what the owner is looking at.
            exception.WebName ??= webName;
            // The original exception is rethrown with its stack intact; only the missing name has
            // been filled in.
            throw;
        }
    }

    /// <summary>
    /// Whether a failure is worth another try: a timeout, a throttled request or
    /// a server error, and otherwise whatever the downloader judges transient.
    /// </summary>
    public static bool IsRetryable(Exception exception, CancellationToken cancellation)
        => exception is HttpRequestException { StatusCode: { } code }
            ? code == System.Net.HttpStatusCode.RequestTimeout
              || code == System.Net.HttpStatusCode.TooManyRequests
              || (int)code >= 500
            : VerifiedDownloader.IsWorthAnotherTry(exception, cancellation);

    /// <summary>
    /// Rebuilds the mod from the file already installed and the patch the
    /// manifest offers, when both can be trusted.
    /// </summary>
    /// <remarks>
    /// The result is never taken on trust: it is read back, measured and
    /// hashed, and it is only renamed into place when those are the announced
    /// ones. A patch is also left alone when less than its size is missing,
    /// since finishing the file the player is already holding is cheaper.
    /// Everything that goes wrong here falls back to the full download.
    /// </remarks>
    private async Task<bool> TryPatchAsync(ModEntry mod, string target, IProgress<ModInstallProgress>? progress, ModInstallOptions options, CancellationToken cancellation)
    {
        string name = mod.FileName;

        // With no patches offered, no folder for them, or nothing installed to start from, there
        // is no source for a rebuild.
        if (options.Deltas.Count == 0 || options.PatchFolder is null || !File.Exists(target))
        {
            return false;
        }

        long installedSize = new FileInfo(target).Length;

        // The size is compared first because it is free; the installed copy is hashed only once
        // some patch starts from that size and leads to the announced file.
        var candidates = options.Deltas
            .Where(a => a.FromSizeBytes == installedSize
                        && a.Format == "odpatch1"
                        && string.Equals(a.ToSha256, mod.Sha256, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (candidates.Count == 0)
        {
            options.Log?.Invoke($"{name}: no patch from the installed copy ({installedSize} bytes); full download.");
            return false;
        }

        string installedSha = await checker.HashOfAsync(target, null, cancellation).ConfigureAwait(false);
        ModDelta? delta = candidates.FirstOrDefault(c => string.Equals(c.FromSha256, installedSha, StringComparison.OrdinalIgnoreCase));
        // A patch whose address yields no usable name is skipped, since the name is needed for
        // both its file and its grant.
        if (delta is null || ModAccess.PatchWebName(delta.Url) is not { } patchName)
        {
            options.Log?.Invoke($"{name}: no patch from the installed copy ({installedSha[..12]}…); full download.");
            return false;
        }

        // What the last interrupted attempt already has is deducted first: when
        // what is left of it is no larger than the patch, it is finished rather
        // than replaced.
        long keptBytes = VerifiedDownloader.KeptLength(target + ".part", target + ".part.resume", mod.Sha256, mod.SizeBytes);
        // Example: a 100 MB mod with 95 MB kept leaves 5 MB to fetch, so a 6 MB patch loses and
        // the partial download is finished instead.
        if (mod.SizeBytes - keptBytes <= delta.SizeBytes)
        {
            options.Log?.Invoke($"{name}: {keptBytes} bytes of the full download are kept; finishing it instead of the patch.");
            return false;
        }

        string patchPath = Path.Combine(options.PatchFolder, patchName);
        string partial = target + ".part";
        // keepPatch is true only while the patch download is in flight, so just a download that
        // breaks off can keep its partial files for later.
        bool keepPatch = false;
        bool rebuilding = false;

        try
        {
            Directory.CreateDirectory(options.PatchFolder);

            // Only the patch being taken is kept here: it is resumable like the
            // file, so an interrupted attempt waits for the next one. Everything
            // else in the folder is a leftover.
            SweepPatchFolder(options.PatchFolder, patchName);

            // Room for the whole rebuilt file is checked before anything is fetched, so a full
            // disk falls back early.
            VerifiedDownloader.EnsureDiskSpace(target, mod.SizeBytes);

            // A members-only patch needs a grant of its own, asked for by the
            // patch's name and hash.
            AuthenticationHeaderValue? grant = null;
            if (options.MembersOnly)
            {
                grant = options.Grants is null ? null : await options.Grants(patchName, delta.Sha256, false, cancellation).ConfigureAwait(false);
                if (grant is null)
                {
                    options.Log?.Invoke(name + ": no grant for the patch; full download.");
                    return false;
                }
            }

            var byteProgress = progress is null
                ? null
                : new Relay<DownloadProgress>(value => progress.Report(
                    new ModInstallProgress(ModInstallStep.DownloadingPatch, value.BytesReceived, value.TotalBytes)));

            // The patch is downloaded the same way as the file, retries
            // included, from the one address the manifest gives it.
            keepPatch = true;
            await DownloadWithRetriesAsync(
                new[] { delta.Url },
                patchPath,
                delta.SizeBytes,
                delta.Sha256,
                patchName,
                byteProgress,
                options,
                grant,
                cancellation).ConfigureAwait(false);
            // Once the patch has fully arrived it is consumed in this attempt and removed
            // afterwards, whatever the outcome.
            keepPatch = false;

            // A patch this release cannot read says so here, not halfway through
            // the rebuild.
            ModPatchHeader header = ModPatch.ReadHeader(patchPath);
            // The header has to agree with both ends of the rebuild: the installed copy it starts
            // from and the announced file it must produce.
            if (header.FromSize != installedSize
                || !string.Equals(header.FromSha256, installedSha, StringComparison.OrdinalIgnoreCase)
                || header.ToSize != mod.SizeBytes
                || !string.Equals(header.ToSha256, mod.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new ModPatchException("The patch is not the one the manifest announces.");
            }

            // From this point on the .part file holds rebuild output rather than download bytes,
            // and the failure paths delete it.
            rebuilding = true;

            // The rebuild writes where the full download's partial file was, so
            // that download's resume state no longer applies.
            AtomicFile.TryDelete(target + ".part.resume");

            var rebuildProgress = progress is null
                ? null
                : new Relay<long>(written => progress.Report(
                    new ModInstallProgress(ModInstallStep.Rebuilding, written, mod.SizeBytes)));

            // The rebuilt copy is made next to the file it replaces, so taking
            // its place is a rename and never a copy across volumes.
            string built = await ModPatch.ApplyAsync(target, patchPath, partial, rebuildProgress, cancellation).ConfigureAwait(false);
            if (!string.Equals(built, mod.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new ModPatchException($"The rebuilt {name} is not the announced file ({built[..12]}…).");
            }

            // The rebuilt file replaces the installed copy only after its hash matches; before
            // that the installed file is never touched.
            AtomicFile.Commit(partial, target);
            options.Log?.Invoke($"{name}: rebuilt from the installed copy and a {delta.SizeBytes}-byte patch, SHA-256 checked.");
            return true;
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            // A cancellation the caller asked for propagates; one raised by a timeout inside falls
            // through to the fallback below.
            throw;
        }
        catch (Exception exception) when (exception is not GameRunningException)
        {
            // Never a hard failure: the full download is the route that always
            // works, and a patch that cannot be used is exactly like not having
            // one.
            options.Log?.Invoke($"{name}: the patch could not be used ({exception.GetType().Name}: {exception.Message}); full download.");

            // A transient failure on the patch is its own to resume, like the
            // download: the next attempt finds it where it settled rather than
            // asking again. Anything else did not leave a sound copy behind.
            keepPatch = keepPatch && IsRetryable(exception, cancellation);
            // A rebuild that failed partway has overwritten the partial download's bytes, so
            // keeping them would mix two sources.
            if (rebuilding)
            {
                // What the rebuild left behind is never trusted by the next
                // attempt; the full download starts at zero.
                AtomicFile.TryDelete(partial);
            }

            return false;
        }
        finally
        {
            if (!keepPatch)
            {
                AtomicFile.TryDelete(patchPath);
                AtomicFile.TryDelete(patchPath + ".part");
                AtomicFile.TryDelete(patchPath + ".part.resume");
            }

            // A cancelled rebuild is thrown out entirely.
            if (rebuilding && cancellation.IsCancellationRequested)
            {
                AtomicFile.TryDelete(partial);
            }
        }
    }

    /// <summary>
    /// Removes every file in the patch folder except the patch being taken and
    /// its own partial files.
    /// </summary>
    private static void SweepPatchFolder(string folder, string patchName)
    {
        // The listing is copied up front because files are deleted while it is walked.
        foreach (string path in Directory.EnumerateFiles(folder).ToList())
        {
            string file = Path.GetFileName(path);

            // The exact patch name is kept, along with its own download leftovers; any other file
            // that merely starts with the name is removed.
            bool ours = file.StartsWith(patchName, StringComparison.Ordinal)
                        && (file.Length == patchName.Length || IsLeftoverOf(file, patchName));
            if (!ours)
            {
                AtomicFile.TryDelete(path);
            }
        }
    }

    /// <summary>
    /// Removes the partial files of one mod and nothing it did not write: other
    /// mods share the folder, and the package itself never carries these
    /// suffixes.
    /// </summary>
    /// <param name="keepFor">
    /// When the resumable pair still belongs to this release of this mod, it is
    /// left in place for the next attempt to resume; without it the pair is
    /// removed too.
    /// </param>
    /// <returns>The files that were removed.</returns>
    public static IReadOnlyList<string> CleanUp(string modFolder, string fileName, ModEntry? keepFor = null)
    {
        var removed = new List<string>();
        if (!Directory.Exists(modFolder))
        {
            return removed;
        }

        // The resumable pair is kept only when it still belongs to this release
        // of the mod.
        string partial = Path.Combine(modFolder, fileName + ".part");
        // Belonging is judged by the announced hash and size; without a hash nothing can be
        // matched, so the pair is removed.
        bool keepDownload = keepFor is not null
            && keepFor.Sha256 is not null
            && VerifiedDownloader.Belongs(partial, Path.Combine(modFolder, fileName + ".part.resume"), keepFor.Sha256, keepFor.SizeBytes);

        // The wildcard only narrows the search; IsLeftoverOf below decides what may actually be
        // removed.
        foreach (string candidate in Directory.EnumerateFiles(modFolder, fileName + ".*").ToList())
        {
            string name = Path.GetFileName(candidate);

            if (!IsLeftoverOf(name, fileName))
            {
                continue;
            }

            // The staged .tmp download is always removed, even when the pair is kept, because it
            // cannot be resumed.
            if (keepDownload && IsResumable(name, fileName))
            {
                continue;
            }

            try
            {
                File.Delete(candidate);
                removed.Add(candidate);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A file still held open will be picked up by the next attempt.
            }
        }

        return removed;
    }

    /// <summary>
    /// The names this installer may take out of a mod's folder: its partial
    /// download, the resumable state next to it, and the staged download it
    /// cannot resume. Only those exact suffixes count, so a file whose name
    /// merely starts with the mod's is not swept away.
    /// </summary>
    public static bool IsLeftoverOf(string candidate, string fileName)
    {
        // The trailing dot stops a mod named "a.scs" from claiming files of "a.scsx".
        if (!candidate.StartsWith(fileName + ".", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return LeftoverSuffix().IsMatch(candidate[fileName.Length..]);
    }

    /// <summary>Everything except the staged download, which cannot be resumed.</summary>
    private static bool IsResumable(string candidate, string fileName)
    {
        // A name no longer than the mod's own has no suffix to test.
        if (candidate.Length <= fileName.Length)
        {
            return false;
        }

        string suffix = candidate[fileName.Length..];
        return suffix.Equals(".part", StringComparison.OrdinalIgnoreCase)
            || suffix.Equals(".part.resume", StringComparison.OrdinalIgnoreCase);
    }

    // The suffixes of the download's leftovers: ".part" and ".part.resume", or
    // a staged download named by a 32 digit hexadecimal identifier and ".tmp".
    [System.Text.RegularExpressions.GeneratedRegex(@"\A\.(?:part(?:\.resume)?|[0-9a-f]{32}\.tmp)\z", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex LeftoverSuffix();

    /// <summary>Forwards to a callback; for the progress types nothing else implements.</summary>
    private sealed class Relay<T> : IProgress<T>
    {
        private readonly Action<T> callback;

        public Relay(Action<T> report)
        {
            callback = report;
        }

        public void Report(T value) => callback(value);
    }
}
