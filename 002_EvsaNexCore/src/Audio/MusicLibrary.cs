using System.Net.Http;
using System.Security.Cryptography;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;

namespace EvsaNex.Core.Audio;

/// <summary>
/// The songs we keep, and how a missing one comes to be there.
/// A song is fetched from the server (/music/&lt;file&gt;) and, when that fails, from
/// a second copy of the same files (the mirror). A kept song is checked against its
/// expected size and SHA-256.
/// </summary>
public sealed class MusicLibrary
{
    private readonly VerifiedDownloader _downloader;
    private readonly string _folder;
    private readonly Uri? _mirror;

    /// <summary>The songs, beside the other pages on the server.</summary>
    public const string RemoteFolder = "music";

    /// <param name="downloader">The one downloads do: one file at a time, verified.</param>
    /// <param name="folder">Where the songs are kept.</param>
    /// <param name="mirror">A second copy of the files; null when there is none.</param>
    public MusicLibrary(VerifiedDownloader downloader, string folder, Uri? mirror = null)
    {
        _downloader = downloader;
        _folder = folder;
        _mirror = mirror;
    }

    /// <summary>Where a song's file is, whether or not it is there.</summary>
    public string PathOf(MusicDownload song) => Path.Combine(_folder, song.File);

    /// <summary>
    /// True when the song's file is there with the size and the SHA-256 it should have.
    /// An entry that cannot be downloaded is never reported as kept.
    /// </summary>
    public bool IsKept(MusicDownload song)
    {
        if (!song.CanBeDownloaded)
        {
            return false;
        }
        try
        {
            string path = PathOf(song);
            // The size check comes first so a short or oversized file is rejected without hashing
            // it.
            if (!File.Exists(path) || new FileInfo(path).Length != song.SizeBytes)
            {
                return false;
            }
            using FileStream stream = File.OpenRead(path);
            string hash = Convert.ToHexStringLower(SHA256.HashData(stream));
            // The manifest's hash may be upper or lower case; the computed one is lowercase hex.
            return string.Equals(hash, song.Sha256, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Makes sure the song's file is there and right, downloading it when it is not —
    /// from the addresses beside the manifest, then from the mirror. A song that cannot
    /// be downloaded or has no plain file name is never fetched. True exactly when the
    /// file is kept.
    /// </summary>
    public async Task<bool> EnsureAsync(MusicDownload song, Uri manifest, CancellationToken cancellation)
    {
        // A name that is not plain could reach outside the music folder through Path.Combine, so
        // it is refused before any path is built.
        if (!song.CanBeDownloaded || !AudioFileName.IsPlain(song.File))
        {
            return false;
        }
        if (IsKept(song))
        {
            return true;
        }
        try
        {
            Directory.CreateDirectory(_folder);
            // The name is escaped as one path segment; the manifest addresses come before the
            // mirror, and the mirror is left out when it is null.
            IReadOnlyList<Uri> addresses = SiteMirror.Beside(manifest,
                RemoteFolder + "/" + Uri.EscapeDataString(song.File), _mirror);
            await _downloader.DownloadFirstAsync(addresses, PathOf(song),
                song.SizeBytes, song.Sha256,
                null, cancellation).ConfigureAwait(false);
            // Checked again after the download rather than trusting it, so true always means the
            // file on disk matches size and hash.
            return IsKept(song);
        }
        catch (Exception ex) when ((ex is ModVerificationException or HttpRequestException
            or IOException or UnauthorizedAccessException or TaskCanceledException
            or InvalidOperationException) && !cancellation.IsCancellationRequested)
        {
            return false; // no playlist, so no music now; the next run tries again
        }
    }
}
