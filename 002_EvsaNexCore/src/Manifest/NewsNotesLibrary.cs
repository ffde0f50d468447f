using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Mods;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// Raised for any failure of the notes; the news bulletin itself stays usable.
/// </summary>
public sealed class NotesUnavailableException(string message, Exception? inner = null)
    : Exception(message, inner);

/// <summary>
/// Retrieves the notes announced by the community, beside the manifest.
///
/// A copy kept in the cache folder, named after its SHA-256, is used when it still matches the
/// announced size and fingerprint. Otherwise the notes are downloaded through the same
/// <see cref="VerifiedDownloader"/> as the mods and the poster: first beside the manifest,
/// then from the mirror if one is given. Beside a local manifest, the file is read directly
/// and checked the same way. The bytes are then decoded as text.
///
/// Failing notes raise <see cref="NotesUnavailableException"/>; the news themselves stay
/// available.
/// </summary>
public sealed class NewsNotesLibrary(VerifiedDownloader downloader, string cacheFolder, Uri? mirror = null)
{
    public async Task<string> ReadAsync(NewsNotes notes, string manifestLocation,
        CancellationToken cancellation)
    {
        if (!NewsNotes.IsSafePath(notes.File))
        {
            throw new NotesUnavailableException(Messages.NotesMissingBesideManifest(notes.File));
        }

        byte[] bytes;
        if (!ManifestLoader.IsWebAddress(manifestLocation))
        {
            bytes = await ReadBesideLocalManifestAsync(notes, manifestLocation, cancellation).ConfigureAwait(false);
        }
        else
        {
            // The cache name comes from the announced SHA-256, so changed notes are never served
            // from an older copy.
            var kept = Path.Combine(cacheFolder, notes.Sha256 + ".txt");
            bytes = await ReadKeptAsync(kept, notes, cancellation).ConfigureAwait(false)
                    ?? await DownloadAsync(notes, new Uri(manifestLocation), kept, cancellation)
                        .ConfigureAwait(false);
        }

        // Decoding happens only after the bytes have passed the size and SHA-256 check.
        return Decode(bytes);
    }

    /// Read as UTF-8 (a byte order mark is honoured), with line endings made "\n", so the
    /// blank lines are the same whether the editor wrote Windows, Unix or classic Mac line endings.
    public static string Decode(byte[] bytes)
    {
        // Passing UTF8 is the fallback only: a UTF-16 or UTF-32 byte order mark still switches the
        // decoding.
        using var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8);
        // For example "a\r\n\r\nb" and "a\r\rb" both become "a\n\nb", so blank lines split the
        // same way.
        return reader.ReadToEnd().ReplaceLineEndings("\n");
    }

    static bool IsAnnounced(byte[] bytes, NewsNotes notes)
    {
        // The comparison lowercases the announced fingerprint, so a manifest may write it in
        // either case.
        return bytes.Length == notes.SizeBytes
               && Convert.ToHexStringLower(SHA256.HashData(bytes)) == notes.Sha256.ToLowerInvariant();
    }

    static async Task<byte[]?> ReadKeptAsync(string path, NewsNotes notes, CancellationToken cancellation)
    {
        try
        {
            // The size is checked from the file metadata first, so a wrong-sized copy is never
            // read or hashed.
            if (!File.Exists(path) || new FileInfo(path).Length != notes.SizeBytes)
            {
                return null;
            }

            var bytes = await File.ReadAllBytesAsync(path, cancellation).ConfigureAwait(false);
            return IsAnnounced(bytes, notes) ? bytes : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A cache that cannot be read is simply a miss: the notes are downloaded afresh.
            return null;
        }
    }

    /// <summary>
    /// On success the verified copy left at the cache path is read back and returned.
    /// </summary>
    async Task<byte[]> DownloadAsync(NewsNotes notes, Uri manifest, string kept,
        CancellationToken cancellation)
    {
        Exception? failure = null;
        var wasTampered = false;
        // The announced address first, then the mirror, unless the manifest already comes from it.
        foreach (var address in SiteMirror.Beside(manifest, notes.File, mirror))
        {
            try
            {
                // Created again on each attempt, in case the folder was removed since the cache
                // was read.
                Directory.CreateDirectory(cacheFolder);
                await downloader.DownloadAsync(address, kept, notes.SizeBytes, notes.Sha256,
                    null, cancellation).ConfigureAwait(false);
                return await File.ReadAllBytesAsync(kept, cancellation).ConfigureAwait(false);
            }
            catch (ModVerificationException exception)
            {
                // The download verifies size and SHA-256: a different file is not an
                // outage but a tampering, so the message says it.
                wasTampered = exception.Failure != ModVerificationFailure.NotEnoughDiskSpace;
                failure = exception;
            }
            catch (Exception exception) when ((exception is HttpRequestException or IOException or UnauthorizedAccessException
                                               or OperationCanceledException)
                                              && !cancellation.IsCancellationRequested)
            {
                failure = exception;
                // The next address is tried.
            }
        }

        // Only the last attempt decides between the tampering and outage messages.
        throw new NotesUnavailableException(wasTampered
            ? "Les notes reçues ne sont pas celles que la communauté a publiées (taille ou empreinte SHA-256 différente) : elles n'ont pas été affichées. Réessaie plus tard; si ça continue, avise un administrateur."
            : "Impossible de télécharger les notes : le site de la communauté ne répond pas. Vérifie ta connexion Internet, puis réessaie.", failure);
    }

    /// Beside a local manifest, the file itself is read — it is not downloaded, it is already
    /// beside the manifest.
    static async Task<byte[]> ReadBesideLocalManifestAsync(NewsNotes notes, string manifestLocation,
        CancellationToken cancellation)
    {
        // A file: URI is turned into its local path; any other text is taken as a path as it is.
        var local = Uri.TryCreate(manifestLocation, UriKind.Absolute, out var uri) && uri.IsFile
            ? uri.LocalPath
            : manifestLocation;
        // A manifest path with no directory part combines with the empty string, so the notes are
        // looked up relative to the current directory.
        var path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(local)) ?? string.Empty, notes.File);
        byte[] bytes;
        try
        {
            bytes = await File.ReadAllBytesAsync(path, cancellation).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                                          or ArgumentException or NotSupportedException)
        {
            throw new NotesUnavailableException(Messages.NotesMissingBesideManifest(notes.File), exception);
        }

        // The local file is held to the same size and SHA-256 as a downloaded one.
        if (!IsAnnounced(bytes, notes))
        {
            throw new NotesUnavailableException("Les notes reçues ne sont pas celles que la communauté a publiées (taille ou empreinte SHA-256 différente) : elles n'ont pas été affichées. Réessaie plus tard; si ça continue, avise un administrateur.");
        }

        return bytes;
    }
}
