using System.Diagnostics;
using System.Text.RegularExpressions;
using EvsaNex.Core.IO;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using static System.Threading.Thread;

namespace EvsaNex.Core.Update;

/// <summary>
/// The install that swaps its whole folder.
/// </summary>
public sealed partial class FolderUpdateInstaller(
    VerifiedDownloader downloader,
    string downloadFolder,
    Uri? mirror = null)
{
    /// <summary>What a staged folder is called: there is only ever one, because there is only ever one install.</summary>
    public const string NewSuffix = ".new";

    /// <summary>What the version being replaced is kept as, for the roll back.</summary>
    public const string OldSuffix = ".old";

    /// <summary>The folder of a version that would not run, kept off to the side.</summary>
    public const string FailedSuffix = ".failed";

    /// <summary>What a folder set aside for deletion is called for the length of it.</summary>
    public const string DiscardSuffix = ".deleting";

    /// <summary>Starts false: no shipped install is moved onto the swap path.</summary>
    public static bool IsEnabled => false;

    /// <summary>The name a folder set aside for deletion is given: a guid followed by <see cref="DiscardSuffix"/>.</summary>
    /// <remarks>
    /// The guid ending is what keeps a folder that was merely named alike safe: this installer only
    /// ever writes it.
    /// </remarks>
    [GeneratedRegex(@"\.[0-9a-f]{32}\.deleting\z", RegexOptions.CultureInvariant)]
    private static partial Regex DiscardName();

    public static string InstallFolderOf(string exePath) =>
        Path.GetDirectoryName(Path.GetFullPath(exePath))!;

    public static string StagedFolder(string installFolder) => Sibling(installFolder, NewSuffix);

    public static string PreviousFolder(string installFolder) => Sibling(installFolder, OldSuffix);

    public static bool IsFolderInstall(string exePath) =>
        LauncherPackage.IsPackageFolder(InstallFolderOf(exePath));

    /// <summary>Why this folder may not be swapped, or null when it may.</summary>
    public static string? RefusalReason(string installFolder)
    {
        var folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(installFolder));
        // The marker's entry list is what later tells package files from foreign ones.
        if (LauncherPackage.ReadMarker(folder) is not { } built)
            return "ce dossier n'est pas un dossier du lanceur";
        // A drive root has no parent and is refused just like a shell folder, since its siblings
        // would sit beside other roots.
        if (Path.GetDirectoryName(folder) is null || IsWellKnownFolder(folder))
            return "le lanceur est directement dans un dossier de Windows (Bureau, Documents, Téléchargements…) : mets-le dans son propre dossier";
        // At most three foreign names are shown; the rest are only implied.
        if (ForeignEntries(folder, built) is { Count: > 0 } foreign)
            return "le dossier du lanceur contient aussi d'autres fichiers (" +
                   string.Join(", ", foreign.Take(3)) + ") : déplace-les ailleurs";
        return null;
    }

    public async Task<string> DownloadAsync(
        UpdateFeed feed,
        string exePath,
        IProgress<DownloadProgress>? progress,
        CancellationToken cancellation)
    {
        var package = feed.Zip
            ?? throw new InvalidOperationException("This release publishes no zip.");
        var staged = StagedFolder(InstallFolderOf(exePath));
        Directory.CreateDirectory(downloadFolder);
        // The zip is named after the three-part version, so a second download of the same release
        // overwrites the first.
        var zipPath = Path.Combine(downloadFolder, LauncherPackage.NameOf(feed.Version.ToString(3)));

        await downloader
            .DownloadFirstAsync(
                SiteMirror.Candidates(package.Url, mirror),
                zipPath,
                package.SizeBytes,
                package.Sha256,
                progress,
                cancellation)
            .ConfigureAwait(false);

        // The archive unpacks under a fresh guid name, so a half-extracted folder never carries
        // the staged name.
        var unpacking = DiscardNameFor(staged);
        try
        {
            // Only a launcher folder or an empty one is set aside; anything else is left alone.
            if (!Discard(staged))
                throw new IOException(staged + " is in use, or is not a folder of the launcher: it is left alone.");
            // The zip is checked against its hash a second time when opened, since the file may
            // have changed since the download.
            using (var stream = UpdateInstaller.OpenVerified(zipPath, package.Sha256))
            {
                stream.Position = 0;
                LauncherPackage.Extract(stream, unpacking);
            }
            var exe = Path.Combine(unpacking, Branding.ExeFileName);
            // Both the signature check and an exact version match are required; a launcher of
            // another version is rejected as a hash failure.
            if (!UpdateInstaller.IsOurLauncher(exe) || VersionOf(exe) != feed.Version)
                throw new ModVerificationException(
                    ModVerificationFailure.WrongHash,
                    $"The unpacked launcher is not {Branding.AppName} {feed.Version.ToString(3)}.");
            // The unpacked folder sits beside the staged one, so this is a rename.
            RetryPolicy.ForSwap.Run(() => Directory.Move(unpacking, staged));
            return Path.Combine(staged, Branding.ExeFileName);
        }
        finally
        {
            // After a successful move this path no longer exists and deleting it does nothing;
            // after a failure it removes the partial extraction.
            DeleteTree(unpacking, false);
            // The zip is removed either way, so a failed download is fetched again from scratch.
            AtomicFile.TryDelete(zipPath);
        }
    }

    /// <summary>Swaps the staged folder in: the install is moved aside, the staged copy is copied into its place, and a failed copy puts the old one back.</summary>
    public static void Apply(string stagedFolder, string installFolder, RetryPolicy retry)
    {
        if (!LauncherPackage.IsPackageFolder(stagedFolder))
            throw new IOException(stagedFolder + " is not a launcher package.");
        if (RefusalReason(installFolder) is { } why)
            throw new IOException(installFolder + " is not swapped: " + why + ".");

        var previous = PreviousFolder(installFolder);
        // The roll back being replaced goes first; a .old that is not a launcher folder stops the swap.
        if (!Discard(previous))
            throw new IOException(previous + " is in use, or is not a folder of the launcher.");
        // From here on the running install is at .old; a failure of this move leaves it where it
        // was.
        retry.Run(() => Directory.Move(installFolder, previous));
        try
        {
            // The staged copy is copied rather than moved, so it stays as it was if the copy
            // fails.
            CopyFolder(stagedFolder, installFolder, retry);
        }
        catch
        {
            // The half copy is moved aside under a guid name before the old folder comes back,
            // since the install name has to be free.
            var halfCopy = DiscardNameFor(installFolder);
            retry.Run(() => Directory.Move(installFolder, halfCopy));
            retry.Run(() => Directory.Move(previous, installFolder));
            // A half copy that cannot be deleted yet is left for CleanUp, which matches the guid
            // name.
            DeleteTree(halfCopy, false);
            // The original error is rethrown after the restore; a failing restore throws its own
            // error instead.
            throw;
        }
    }

    /// <summary>Puts the previous folder back, and keeps the one that did not start.</summary>
    public static bool Rollback(string installFolder, RetryPolicy retry)
    {
        var previous = PreviousFolder(installFolder);
        // Without a package folder at .old there is nothing to go back to, and the install is left
        // untouched.
        if (!LauncherPackage.IsPackageFolder(previous))
            return false;
        var failed = Sibling(installFolder, FailedSuffix);
        // A .failed that cannot be freed is kept, and the failed version takes a guid name instead
        // so it still moves out.
        if (!Discard(failed))
            failed = DiscardNameFor(failed);
        // An install that is already gone only needs .old moved back.
        if (Directory.Exists(installFolder))
            retry.Run(() => Directory.Move(installFolder, failed));
        retry.Run(() => Directory.Move(previous, installFolder));
        return true;
    }

    /// <summary>Removes what this installer left behind: the staged copy, what was swapped out, and what was set aside before.</summary>
    public static IReadOnlyList<string> CleanUp(string installFolder, bool keepRollback)
    {
        var removed = new List<string>();
        var install = Path.TrimEndingDirectorySeparator(Path.GetFullPath(installFolder));
        // A root has no parent where siblings could sit, so nothing is removed.
        if (Path.GetDirectoryName(install) is not { } parent)
            return removed;
        // Folders set aside earlier that could not be deleted then are tried again.
        IEnumerable<string> stranded;
        try
        {
            var prefix = Path.GetFileName(install) + ".";
            // Only names that start with the install name and carry a 32-digit hex guid are taken,
            // so a look-alike folder is never deleted.
            stranded = Directory.EnumerateDirectories(parent, prefix + "*" + DiscardSuffix)
                .Where(folder => Path.GetFileName(folder).StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                                 DiscardName().IsMatch(Path.GetFileName(folder)))
                .ToList();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return removed;
        }
        // Folders still locked stay out of the returned list and are tried again next time.
        removed.AddRange(stranded.Where(folder => DeleteTree(folder, false)));
        // .old is kept while a roll back is wanted.
        var leftovers = keepRollback
            ? new[] { NewSuffix, FailedSuffix }
            : new[] { NewSuffix, FailedSuffix, OldSuffix };
        removed.AddRange(leftovers
            .Select(suffix => Sibling(install, suffix))
            .Where(folder => Directory.Exists(folder) && Discard(folder)));
        return removed;
    }

    /// <summary>Moves a folder this installer is through with out of its place, so that a damaged one never blocks the extraction.</summary>
    public static bool Discard(string folder)
    {
        if (!Directory.Exists(folder))
            return true;
        // A folder that is not this installer's own and has something in it is someone else's, and
        // its name being taken is no reason to set it aside: an empty one is safe to have it for.
        if (!LauncherPackage.IsPackageFolder(folder) && Directory.EnumerateFileSystemEntries(folder).Any())
            return false;
        var away = DiscardNameFor(folder);
        try
        {
            // The rename comes first so the name is free at once even if the delete then fails
            // part way.
            Directory.Move(folder, away);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
        // Whether the delete finished is not reported: the name is already free, and a remainder
        // is swept by CleanUp.
        DeleteTree(away, false);
        return true;
    }

    /// <summary>What the install folder holds besides the package's entries, the leftovers of an update and the shell's own files.</summary>
    public static IReadOnlyList<string> ForeignEntries(string installFolder, LauncherPackage.Marker marker)
    {
        var listed = new HashSet<string>(marker.Entries, StringComparer.OrdinalIgnoreCase);
        // Only the top level is listed; what sits inside a listed folder is never looked at.
        return Directory.EnumerateFileSystemEntries(installFolder)
            .Select(Path.GetFileName)
            .OfType<string>()
            .Where(name => !listed.Contains(name) &&
                           !UpdateInstaller.IsLeftover(name) &&
                           !ShellFiles.Contains(name, StringComparer.OrdinalIgnoreCase))
            .Order(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>The version of a launcher file: its <c>ProductVersion</c>, with what comes after the plus sign cut off.</summary>
    public static Version? VersionOf(string exePath)
    {
        // For "1.2.3+abc" the version is read from "1.2.3"; a file without version info gives
        // null.
        var raw = FileVersionInfo.GetVersionInfo(exePath).ProductVersion?.Split('+')[0];
        return UpdateFeedParser.TryParseVersion(raw, out var version) ? version : null;
    }

    private static void CopyFolder(string source, string target, RetryPolicy retry)
    {
        // Files are copied with overwrite, so rerunning over a partly copied target replaces what
        // is there.
        Directory.CreateDirectory(target);
        // Folders are made first, all of them, before a single file goes in.
        foreach (var folder in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(target, Path.GetRelativePath(source, folder)));
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(target, Path.GetRelativePath(source, file));
            retry.Run(() => File.Copy(file, copy, overwrite: true));
        }
    }

    /// <summary>Deletes a folder; with <paramref name="keepMarkerLast"/> the package marker is the last file to go.</summary>
    private static bool DeleteTree(string folder, bool keepMarkerLast)
    {
        try
        {
            if (!Directory.Exists(folder))
                return true;
            var marker = Path.Combine(folder, LauncherPackage.MarkerFileName);
            // Subfolders go before the top files, so with keepMarkerLast the marker is among the
            // last to go.
            foreach (var folderToRemove in Directory.EnumerateDirectories(folder))
                Directory.Delete(folderToRemove, true);
            foreach (var file in Directory.EnumerateFiles(folder)
                         .Where(file => !keepMarkerLast ||
                                        !string.Equals(file, marker, StringComparison.OrdinalIgnoreCase)))
            {
                // Read-only files would refuse the delete, so their attributes are cleared first.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            // What is left, the marker included, goes with the folder.
            Directory.Delete(folder, true);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The rest of this folder is behind a lock, so it is left rather than raised.
            return false;
        }
    }

    /// <summary>Whether this is the folder a shell hands the launcher when it is put straight on the desktop or in a user folder, which nobody owns.</summary>
    private static bool IsWellKnownFolder(string folder) =>
        new[]
        {
            Environment.SpecialFolder.Desktop,
            Environment.SpecialFolder.DesktopDirectory,
            Environment.SpecialFolder.MyDocuments,
            Environment.SpecialFolder.UserProfile,
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.Windows,
            Environment.SpecialFolder.CommonDesktopDirectory,
            Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolder.ApplicationData,
        }
        .Select(Environment.GetFolderPath)
        .Append(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"))
        .Append(Environment.GetEnvironmentVariable("OneDrive") ?? string.Empty)
        .Where(path => path.Length > 0)
        .Select(path => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)))
        .Any(path => string.Equals(path, folder, StringComparison.OrdinalIgnoreCase));

    private static string DiscardNameFor(string folder) =>
        $"{Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder))}.{Guid.NewGuid():N}{DiscardSuffix}";

    private static string Sibling(string installFolder, string suffix) =>
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(installFolder)) + suffix;

    /// <summary>Written into a folder by a shell rather than by this launcher, and so left out of what is foreign.</summary>
    private static readonly string[] ShellFiles = ["desktop.ini", "Thumbs.db"];
}

/// <summary>How many times an action is tried and how long is waited between the attempts, for renames another process can be holding.</summary>
public sealed record RetryPolicy(int Attempts, TimeSpan Delay)
{
    /// <summary>Half a minute: sixty tries, half a second apart.</summary>
    public static RetryPolicy ForSwap { get; } = new(Attempts: 60, Delay: TimeSpan.FromMilliseconds(500));

    public void Run(Action action)
    {
        // The last attempt's error is not caught and reaches the caller; with Attempts at one or
        // less the first error goes through.
        for (var attempt = 1;; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (Exception exception) when ((exception is IOException or UnauthorizedAccessException) &&
                                              attempt < Attempts)
            {
                Sleep(Delay);
            }
        }
    }
}
