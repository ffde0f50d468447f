using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using EvsaNex.Core.IO;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;

namespace EvsaNex.Core.Update;

/// <summary>
/// Replaces the program from a feed entry (spec §4.8). Windows does not let a program overwrite
/// the exe it is running from, but it allows renaming one: the installed copy becomes
/// <c>.old</c>, the new one takes its place, and the <c>.old</c> is deleted on its next start.
/// </summary>
/// <remarks>
/// The swap is two renames, so it is also reversible: if the new version does not come up, the
/// installer puts the old one back and buries the new one under <c>.failed</c> (<see cref="Rollback"/>).
/// Everything here is deterministic over plain paths - no I/O framework, no UI.
/// </remarks>
public sealed class UpdateInstaller
{
    private readonly VerifiedDownloader m_downloader;
    private readonly Uri? m_mirror;

    /// <summary>The update waits next to the running program under this suffix.</summary>
    public const string StagedSuffix = ".update.exe";

    /// <summary>What Windows leaves of the replaced program; the next start deletes it.</summary>
    public const string OldSuffix = ".old";

    /// <summary>A new program that came up and never confirmed is buried under this suffix.</summary>
    public const string FailedSuffix = ".failed";

    /// <summary>Holds the id of the process that proved the new build works.</summary>
    public const string HealthySuffix = ".healthy";

    private static readonly Regex LeftoverName = BuildLeftoverName();

    public UpdateInstaller(VerifiedDownloader downloader, Uri? mirror = null)
    {
        m_downloader = downloader;
        m_mirror = mirror;
    }

    /// <summary>The staged copy sits next to the running program; <see cref="CleanUp"/> deletes it.</summary>
    public static string StagedPath(string exePath) =>
        Path.Combine(FolderOf(exePath), Path.GetFileNameWithoutExtension(exePath) + StagedSuffix);

    /// <summary>
    /// The file the update will leave behind: the installed copy under the brand's file name,
    /// or the running program itself when that name is taken by a program that is not ours.
    /// </summary>
    public static string InstalledPath(string exePath)
    {
        var installed = Path.Combine(FolderOf(exePath), Branding.ExeFileName);
        // The running program itself never counts as a stranger, even if its version info does not
        // match.
        if (!IsSamePath(installed, exePath) && File.Exists(installed) && !IsOurLauncher(installed))
        {
            // A program of that name that is not us: never rename or replace what is not ours.
            return exePath;
        }

        return installed;
    }

    /// <summary>Is this program ours - as opposed to a stranger that happens to share the name?</summary>
    public static bool IsOurLauncher(string path)
    {
        try
        {
            var version = FileVersionInfo.GetVersionInfo(path);
            // Both fields must match; a missing company name is treated as empty and fails the
            // check.
            return string.Equals(version.ProductName, Branding.AppName, StringComparison.Ordinal) &&
                   (version.CompanyName ?? string.Empty).StartsWith(Branding.Name, StringComparison.Ordinal);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Opens the staged download denying writers, then re-reads and re-checks its identity.</summary>
    public static FileStream OpenVerified(string path, string sha256)
    {
        // FileShare.Read lets others read but not write, so the bytes hashed are the bytes later
        // run while this stream stays open; the caller owns and disposes the returned stream.
        var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        try
        {
            // Hashing reads to the end; a caller that needs the content must seek back to 0.
            var actual = Convert.ToHexStringLower(SHA256.HashData(stream));
            if (!string.Equals(actual, sha256, StringComparison.OrdinalIgnoreCase))
                throw new ModVerificationException(ModVerificationFailure.WrongHash,
                    Path.GetFileName(path) + " changed after it was checked.");
            return stream;
        }
        catch
        {
            // On a hash mismatch or read error the stream is closed here, since the caller never
            // receives it.
            stream.Dispose();
            throw;
        }
    }

    /// <summary>Records that this very build came up and works; the watchdog needs nothing else.</summary>
    public static void MarkHealthy(string exePath, int processId) =>
        AtomicFile.WriteAllBytes(exePath + HealthySuffix, Encoding.ASCII.GetBytes(processId.ToString(System.Globalization.CultureInfo.InvariantCulture)));

    public static bool IsMarkedHealthy(string exePath, int processId)
    {
        try
        {
            // Health is per process: a marker left by an earlier run holds another id, so a new
            // build that crashes before writing its own is never taken as healthy.
            return File.Exists(exePath + HealthySuffix) &&
                   File.ReadAllText(exePath + HealthySuffix).Trim() == processId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Downloads the staged copy next to the running program and verifies it; only then does the
    /// user's click on "restart" commit to the swap.
    /// </summary>
    public async Task<string> DownloadAsync(UpdateFeed feed, string exePath,
        IProgress<DownloadProgress>? progress, CancellationToken cancellation)
    {
        var staged = StagedPath(exePath);
        // Candidates tries the feed URL and the mirror; size and hash are checked by the
        // downloader before this returns.
        await m_downloader.DownloadFirstAsync(SiteMirror.Candidates(feed.Url, m_mirror), staged,
            feed.SizeBytes, feed.Sha256, progress, cancellation).ConfigureAwait(false);
        // The pins prove the download is the file named; this proves it is a program at all,
        // so a feed that names a non-executable cannot turn into a doomed swap and a rollback.
        if (!LooksLikeWindowsProgram(staged))
        {
            AtomicFile.TryDelete(staged);
            throw new ModVerificationException(ModVerificationFailure.WrongHash,
                "The downloaded update is not a Windows program.");
        }
        return staged;
    }

    /// <summary>Windows programs open with "MZ"; anything else in the update is refused.</summary>
    private static bool LooksLikeWindowsProgram(string path)
    {
        Span<byte> magic = stackalloc byte[2];
        using var stream = File.OpenRead(path);
        // A file shorter than two bytes is refused rather than throwing.
        return stream.ReadAtLeast(magic, 2, throwOnEndOfStream: false) == 2 &&
               magic[0] == (byte)'M' && magic[1] == (byte)'Z';
    }

    /// <summary>
    /// The swap: the running copy waits under <c>.old</c> (Windows allows a running exe to be
    /// renamed, not overwritten) while the staged copy takes its place.
    /// </summary>
    public static void Apply(string stagedPath, string installPath, string? replacedPath = null)
    {
        if (!File.Exists(stagedPath))
            throw new FileNotFoundException("No staged update to install.", stagedPath);

        // The installed copy may sit under another name than the running program.
        replacedPath ??= installPath;
        // When the running program has another name, an installed copy under the brand name is
        // ours only if its version info says so; anything else makes the whole swap throw before
        // any rename.
        if (!IsSamePath(installPath, replacedPath) && File.Exists(installPath))
        {
            // A program of another name that is not us is not ours to delete.
            if (!IsOurLauncher(installPath))
                throw new IOException(installPath + " is another program: it is left alone.");
            File.Delete(installPath);
        }

        var old = installPath + OldSuffix;
        // A previous .old would make the move throw; it is deleted first, and a missing one is not
        // an error for File.Delete.
        File.Delete(old);
        // Order matters: the running copy must leave the name before the new one can take it, and
        // Windows allows only a rename of a running exe.
        File.Move(replacedPath, old); // the running copy keeps its handle; renaming is allowed
        try
        {
            // A copy, not a move: the staged file stays until CleanUp, so a failed copy can be
            // retried from it.
            File.Copy(stagedPath, installPath);
        }
        catch
        {
            // The name must not be left empty.
            AtomicFile.TryDelete(installPath);
            // Restores the running copy under its own name, so a failed copy leaves the folder
            // with the program it started with.
            File.Move(old, replacedPath); // put back what is running now
            throw;
        }
    }

    /// <summary>
    /// Undoes the swap of a new program that came up and never confirmed (spec §4.8: rollback):
    /// the displaced copy comes back, the new one is kept under <c>.failed</c>. Returns false
    /// when there is no <c>.old</c> to roll back to.
    /// </summary>
    public static bool Rollback(string installPath, string? replacedPath = null)
    {
        var old = installPath + OldSuffix;
        if (!File.Exists(old))
            return false;

        var failed = installPath + FailedSuffix;
        // Only the latest failed build is kept; an earlier .failed would block the move.
        File.Delete(failed);
        // The new copy may already be gone; rollback then only brings the old one back.
        if (File.Exists(installPath))
            File.Move(installPath, failed);
        // The old copy returns to the name the running program had, which may differ from
        // installPath.
        File.Move(old, replacedPath ?? installPath);
        return true;
    }

    /// <summary>
    /// Deletes the leftovers of an update: the staged copy and the replaced one, plus every
    /// failed build the updater buried under another name. Nothing else is touched - the folder
    /// holds the user's data, placed mods and every other program.
    /// </summary>
    /// <param name="keepRollback">Keeps the replaced copy, the rollback, until <see cref="MarkHealthy"/>
    /// proves the new build: a program that crashes before then must not leave the folder with
    /// no program at all.</param>
    public static IReadOnlyList<string> CleanUp(string exePath, bool keepRollback = false)
    {
        var removed = new List<string>();
        IEnumerable<string> entries;
        try
        {
            // Enumerated into a list first so deleting does not disturb the walk; an unreadable
            // folder yields an empty result.
            entries = Directory.EnumerateFiles(FolderOf(exePath)).ToList();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return removed;
        }

        foreach (var path in entries)
        {
            // The running program, its health marker and, while asked, the rollback copy are never
            // deleted, even though their names match the leftover pattern.
            if (!IsLeftover(Path.GetFileName(path)) || IsSamePath(path, exePath)
                || IsSamePath(path, exePath + HealthySuffix)
                || (keepRollback && IsSamePath(path, exePath + OldSuffix)))
                continue;
            try
            {
                File.Delete(path);
                removed.Add(path);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // A locked leftover (still running) is cleaned up on its next start.
            }
        }

        return removed;
    }

    /// <summary>Whether a file in the folder is one the updater left behind.</summary>
    public static bool IsLeftover(string fileName) => LeftoverName.IsMatch(fileName);

    private static Regex BuildLeftoverName()
    {
        // Every name this program ever answered to: the leftovers of an update made under the
        // old name must be cleaned up too, or every move leaves a copy behind.
        var names = string.Join('|', ((string[])[Branding.AppName, .. Branding.FormerAppNames])
            .Select(Regex.Escape));
        // Case-insensitive and anchored on both ends: names need a brand or former brand at the
        // start and an updater suffix at the end; path separators cannot appear in the middle
        // part. The probe files of CanWriteBeside match too, with 32 lower hex digits from Guid
        // "N".
        return new Regex(
            "\\A(?:(?:" + names + ")[^\\\\/]*?(?:\\.update\\.exe(?:\\.part)?|\\.exe\\.old|\\.exe\\.failed|\\.exe\\.healthy)|\\.[0-9a-f]{32}\\.probe)\\z",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Whether the folder of the running program is writable, so an update can be staged beside
    /// it (spec §1.6).
    /// </summary>
    public static bool CanWriteBeside(string exePath)
    {
        try
        {
            // A random name so two probes never collide and a crash leaves only a file CleanUp
            // recognises.
            var probe = Path.Combine(FolderOf(exePath), "." + Guid.NewGuid().ToString("N") + ".probe");
            File.WriteAllBytes(probe, []);
            File.Delete(probe);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Whether a Windows error from starting the staged program means an application control
    /// policy is blocking it (spec §1.6): 4551, an Application Control policy blocked the file;
    /// 1260, a policy blocks the program.
    /// </summary>
    public static bool IsBlockedByApplicationControl(int nativeErrorCode) =>
        nativeErrorCode is 1260 or 4551;

    /// <summary>Do two paths point at the same file, whatever their spelling?</summary>
    public static bool IsSamePath(string first, string second) =>
        string.Equals(Path.GetFullPath(first), Path.GetFullPath(second), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Full path first, so a bare file name resolves against the current directory instead of
    /// giving a null folder.
    /// </summary>
    private static string FolderOf(string exePath) => Path.GetDirectoryName(Path.GetFullPath(exePath))!;
}
