/*
 * ReadAsync first rejects an unsafe poster path, then chooses by where the manifest lives: a
 * non-web location is read from disk through ReadBesideLocalManifestAsync, while a web location
 * tries the cached copy and falls back to DownloadAsync. IsAnnounced is the size-and-SHA-256 test
 * used by the cache and local readings; a download leaves that test to VerifiedDownloader, which
 * writes into the same cache file that later calls look up. Every failure reaches the caller as
 * PosterUnavailableException.
 */
using System.Net.Http;
using System.Security.Cryptography;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Mods;

namespace EvsaNex.Core.Manifest;

public sealed class PosterUnavailableException(string message, Exception? inner = null)
    : Exception(message, inner);

/// <summary>
/// Retrieves the poster announced by the community.
///
/// A copy kept in the cache folder, named after its SHA-256, is used when it still matches the
/// announced size and fingerprint. Otherwise the poster is downloaded with the mod verifier:
/// first beside the manifest, then from the mirror if one is given. Beside a local manifest,
/// the file is read directly and checked the same way.
///
/// A poster failing raises <see cref="PosterUnavailableException"/>; the news themselves are
/// not affected.
/// </summary>
public sealed class NewsImageLibrary(VerifiedDownloader downloader, string cacheFolder, Uri? mirror = null)
{
    public async Task<byte[]> ReadAsync(NewsImage image, string manifestLocation,
        CancellationToken cancellation)
    {
        if (!NewsImage.IsSafePath(image.File))
        {
            throw new PosterUnavailableException(Messages.PosterMissingBesideManifest(image.File));
        }

        if (!ManifestLoader.IsWebAddress(manifestLocation))
        {
            return await ReadBesideLocalManifestAsync(image, manifestLocation, cancellation).ConfigureAwait(false);
        }

        // The cache name comes from the announced SHA-256, so a poster announced with a new
        // fingerprint never reuses an older file.
        var kept = Path.Combine(cacheFolder, image.Sha256 + ".png");
        return await ReadKeptAsync(kept, image, cancellation).ConfigureAwait(false)
               ?? await DownloadAsync(image, new Uri(manifestLocation), kept, cancellation).ConfigureAwait(false);
    }

    static bool IsAnnounced(byte[] bytes, NewsImage image)
    {
        // Size is compared first so a wrong-length file skips hashing; the announced hex is
        // lowered to match ToHexStringLower, which makes the comparison case-insensitive.
        return bytes.Length == image.SizeBytes
               && Convert.ToHexStringLower(SHA256.HashData(bytes)) == image.Sha256.ToLowerInvariant();
    }

    static async Task<byte[]?> ReadKeptAsync(string path, NewsImage image, CancellationToken cancellation)
    {
        try
        {
            if (!File.Exists(path) || new FileInfo(path).Length != image.SizeBytes)
            {
                return null;
            }

            var bytes = await File.ReadAllBytesAsync(path, cancellation).ConfigureAwait(false);
            return IsAnnounced(bytes, image) ? bytes : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // An unreadable cache counts as a miss, and the caller then downloads afresh.
            return null;
        }
    }

    async Task<byte[]> DownloadAsync(NewsImage image, Uri manifest, string kept,
        CancellationToken cancellation)
    {
        Exception? failure = null;
        var wasTampered = false;
        // SiteMirror.Beside yields the path beside the manifest, then the same path under an https
        // mirror unless the manifest already lies inside that mirror.
        foreach (var address in SiteMirror.Beside(manifest, image.File, mirror))
        {
            try
            {
                Directory.CreateDirectory(cacheFolder);
                await downloader.DownloadAsync(address, kept, image.SizeBytes, image.Sha256,
                    null, cancellation).ConfigureAwait(false);
                // The verified file now sits at the cache path, so it is read back here and later
                // calls find it through ReadKeptAsync.
                return await File.ReadAllBytesAsync(kept, cancellation).ConfigureAwait(false);
            }
            catch (ModVerificationException exception)
            {
                // Any verification failure except lack of disk space marks tampering; a later
                // network failure at the next address leaves the flag as it is.
                wasTampered = exception.Failure != ModVerificationFailure.NotEnoughDiskSpace;
                failure = exception;
            }
            catch (Exception exception) when ((exception is HttpRequestException or IOException or UnauthorizedAccessException
                                               or OperationCanceledException)
                                              && !cancellation.IsCancellationRequested)
            {
                // Reached only while the caller has not cancelled, so a timeout surfacing as
                // OperationCanceledException moves on to the next address, whereas a requested
                // cancellation propagates.
                failure = exception;
            }
        }

        throw new PosterUnavailableException(wasTampered
            ? "L'affiche reçue n'est pas celle que la communauté a publiée (taille ou empreinte SHA-256 différente) : elle n'a pas été affichée. Réessaie plus tard; si ça continue, avise un administrateur."
            : "Impossible de télécharger l'affiche : le site de la communauté ne répond pas. Vérifie ta connexion Internet, puis réessaie.", failure);
    }

    static async Task<byte[]> ReadBesideLocalManifestAsync(NewsImage image, string manifestLocation,
        CancellationToken cancellation)
    {
        var local = Uri.TryCreate(manifestLocation, UriKind.Absolute, out var uri) && uri.IsFile
            ? uri.LocalPath
            : manifestLocation;
        // A manifest at a filesystem root yields no directory name, so the file is combined with
        // an empty folder and resolved from the current directory.
        var path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(local)) ?? string.Empty, image.File);
        byte[] bytes;
        try
        {
            bytes = await File.ReadAllBytesAsync(path, cancellation).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                                          or ArgumentException or NotSupportedException)
        {
            // Invalid path characters surface as ArgumentException or NotSupportedException and
            // are reported like a missing file.
            throw new PosterUnavailableException(Messages.PosterMissingBesideManifest(image.File), exception);
        }

        if (!IsAnnounced(bytes, image))
        {
            throw new PosterUnavailableException("L'affiche reçue n'est pas celle que la communauté a publiée (taille ou empreinte SHA-256 différente) : elle n'a pas été affichée. Réessaie plus tard; si ça continue, avise un administrateur.");
        }

        return bytes;
    }
}
