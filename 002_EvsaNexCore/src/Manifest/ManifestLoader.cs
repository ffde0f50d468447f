using EvsaNex.Core.IO;
using EvsaNex.Core.Signing;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaNex.Core.Manifest;

/// <summary>Fetches a meet manifest and validates it; if the network fails, falls back to the last one seen.</summary>
public sealed class ManifestLoader
{
    /// <summary>The manifest address built into the assembly's metadata, if any.</summary>
    public static string? BuildManifestUrl => typeof(ManifestLoader).Assembly
        .GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
        .Cast<System.Reflection.AssemblyMetadataAttribute>()
        .FirstOrDefault(attribute => attribute.Key == "ManifestUrl")
        ?.Value is { Length: > 0 } url ? url : null;

    private readonly HttpClient _http;
    private readonly TrustedSignatures? _signatures;
    private readonly string? _cacheFolder;
    private readonly Uri? _mirror;
    private string SignatureSuffix => _signatures?.SignatureSuffix ?? ".sig";

    // The last signature seen with the manifest is what the cache keeps NEXT to it
    // (manifest.sig alongside manifest.json) — the bytes are re-verified on every read, so
    // a tamper of either file is caught.
    private const string CachedManifest = "manifest.json";
    private const string CachedSource = "manifest.source.txt";

    public ManifestLoader(HttpClient http, TrustedSignatures? signatures = null,
        string? cacheFolder = null, Uri? mirror = null)
    {
        _http = http;
        _signatures = signatures;
        _cacheFolder = cacheFolder;
        _mirror = mirror;
    }

    public async Task<CommunityManifest> LoadAsync(string location, CancellationToken cancellation) =>
        (await LoadWithCacheAsync(location, cancellation).ConfigureAwait(false)).Manifest;

    /// <summary>
    /// Loads the manifest, keeping the cached copy when the server serves one with an older
    /// serial, and falling back to it when the download fails or the manifest is refused.
    /// </summary>
    public async Task<LoadedManifest> LoadWithCacheAsync(string location, CancellationToken cancellation)
    {
        if (!IsWebAddress(location))
        {
            return await LoadLocalAsync(location, cancellation).ConfigureAwait(false);
        }

        // Computed once from the given address, not from whichever mirror actually served the
        // bytes.
        bool isSigned = TrustedUrl.TryParse(location, out var sourceUrl)
            && RequiresSignature(sourceUrl!);                            // §10.3
        // Read before the download so a failure or refusal still has a copy to fall back to; the
        // cache is only used when it was written for this same location.
        var kept = ReadCache(location);
        try
        {
            var (bytes, signature) =
                await DownloadAsync(location, cancellation).ConfigureAwait(false);
            var fresh = Parse(bytes);

            // A lower serial from the server is treated as a rollback: the cached copy wins and
            // the cache is not overwritten. An equal serial counts as fresh and replaces it.
            if (kept is not null && fresh.Serial < kept.Serial)
            {
                return new LoadedManifest(kept, ManifestOrigin.KeptOverOlder)
                { IsSigned = isSigned };
            }

            // Only reached after parsing and, when required, signature checking both passed, so
            // the cache never holds a refused manifest.
            WriteCache(location, bytes, signature);
            return new LoadedManifest(fresh, ManifestOrigin.Fresh) { IsSigned = isSigned };
        }
        catch (ManifestException ex) when (kept is not null)
        {
            return new LoadedManifest(kept,
                ex.IsUnreachable ? ManifestOrigin.KeptOffline : ManifestOrigin.KeptOverInvalid,
                ex.Message)
            { IsSigned = isSigned };
        }
    }

    /// <summary>
    /// A file given to the app rather than fetched. A build that carries its own keys wants the
    /// file signed by one of them, the same as the network does (§10.3); a build with nothing
    /// signed in is taken at its word, since there is nothing to check it against.
    /// </summary>
    private async Task<LoadedManifest> LoadLocalAsync(string location, CancellationToken cancellation)
    {
        string path = LocalPath(location);
        byte[] bytes = await ReadLocalAsync(path, location, cancellation).ConfigureAwait(false);
        var signatures = _signatures;
        // Only build-supplied keys force a signature on local files; keys from elsewhere leave
        // local files unchecked.
        bool mustBeSigned = signatures is { IsFromBuild: true };

        if (mustBeSigned)
        {
            string signaturePath = path + SignatureSuffix;
            string? signatureText = File.Exists(signaturePath)
                ? System.Text.Encoding.ASCII.GetString(
                    await ReadLocalAsync(signaturePath, signaturePath, cancellation).ConfigureAwait(false))
                : null;

            if (!_signatures!.IsSignedByTrustedKey(bytes, signatureText))
            {
                throw new ManifestException([
                    "Le fichier « " + location + " » n'est pas signé par ta communauté : il a été ignoré. " +
                    "Retire-le, ou efface l'adresse du manifeste dans Paramètres."]);
            }
        }

        return new LoadedManifest(Parse(bytes), ManifestOrigin.Fresh)
        { IsLocalFile = true, IsSigned = mustBeSigned };
    }

    // --- downloaded -----------------------------------------------------

    /// <summary>
    /// Reads the bytes as UTF-8 and parses them; a manifest with errors is raised as such.
    /// </summary>
    private static CommunityManifest Parse(byte[] bytes)
    {
        using var reader = new StreamReader(new MemoryStream(bytes), System.Text.Encoding.UTF8);
        var parsed = ManifestParser.Parse(reader.ReadToEnd());
        return parsed.Manifest ?? throw new ManifestException(parsed.Errors);
    }

    // This is the only data the app accepts from the network, so it is never trusted to be small
    // by accident; a response that passes the ceiling is never the manifest.
    public const int MaxManifestBytes = 1 << 20;

    // --- cache ----------------------------------------------------------

    private CommunityManifest? ReadCache(string location)
    {
        if (_cacheFolder is null) return null;
        try
        {
            var path = Path.Combine(_cacheFolder, CachedManifest);
            if (!File.Exists(path) ||
                File.ReadAllText(Path.Combine(_cacheFolder, CachedSource)).Trim() != location)
            {
                return null;
            }

            byte[] bytes = File.ReadAllBytes(path);
            // The same rule as downloads: a cache for an address that needs a signature is read
            // back only if its stored signature still verifies against the stored bytes.
            if (RequiresSignature(new Uri(location)))
            {
                // a cache nobody signed is no better than the fetched manifest it was cached from
                string? kept = File.Exists(path + SignatureSuffix)
                    ? File.ReadAllText(path + SignatureSuffix) : null;
                if (!_signatures!.IsSignedByTrustedKey(bytes, kept)) return null;
            }

            return Parse(bytes);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ManifestException
                                        or UriFormatException)
        {
            // Any unreadable, mismatched or unverified cache is treated as no cache at all.
            return null;
        }
    }

    private void WriteCache(string location, byte[] bytes, string? signature)
    {
        if (_cacheFolder is null) return;
        try
        {
            Directory.CreateDirectory(_cacheFolder);
            var path = Path.Combine(_cacheFolder, CachedManifest);
            AtomicFile.WriteAllBytes(path, bytes);
            // An empty signature file is written when none was required, so a stale signature from
            // an earlier manifest never sits beside new bytes.
            AtomicFile.WriteAllBytes(path + SignatureSuffix, System.Text.Encoding.ASCII.GetBytes(signature ?? string.Empty));
            // The source is written last; if writing stops partway, a later read may find a
            // mismatched location and ignore the cache.
            AtomicFile.WriteAllBytes(Path.Combine(_cacheFolder, CachedSource), System.Text.Encoding.UTF8.GetBytes(location));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The cache is an optimisation: failing to keep it must not fail the download itself.
        }
    }

    /// <summary>
    /// Loopback addresses skip the check only when the keys did not come from the build, which
    /// allows local testing with configured keys.
    /// </summary>
    private bool RequiresSignature(Uri url) => _signatures?.RequiredFor(url) == true;

    public static bool IsWebAddress(string location) =>
        location.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase)
        || location.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase);

    public static Uri SignatureUrl(Uri url, string suffix) =>
        new UriBuilder(url) { Path = url.AbsolutePath + suffix }.Uri;

    private async Task<(byte[] Bytes, string? Signature)> DownloadAsync(string location, CancellationToken cancellation)
    {
        if (!TrustedUrl.TryParse(location, out var sourceUrl))
        {
            throw new ManifestException(["L'adresse du manifeste doit commencer par https://."]);
        }

        ManifestException? first = null;
        // Candidates are tried in order; the first that downloads, verifies and parses wins, and
        // if all fail, the first failure is reported.
        foreach (var candidate in SiteMirror.Candidates(sourceUrl!, _mirror))
        {
            try
            {
                var (bytes, signature) = await DownloadFromAsync(candidate, cancellation)
                    .ConfigureAwait(false);
                // Parsing here only decides whether to try the next candidate; the result is
                // discarded and parsed again by the caller.
                Parse(bytes); // a candidate serving an unusable manifest is skipped
                return (bytes, signature);
            }
            catch (ManifestException ex)
            {
                first ??= ex;
            }
        }

        throw first!;
    }

    /// <summary>One candidate URL, all-or-nothing: manifest, and its signature when required.</summary>
    private async Task<(byte[] Bytes, string? Signature)> DownloadFromAsync(Uri url, CancellationToken cancellation)
    {
        try
        {
            byte[] bytes = await GetLimitedAsync(url, cancellation).ConfigureAwait(false);

            string? signature = RequiresSignature(url)
                ? await EnsureSignedAsync(url, bytes, cancellation).ConfigureAwait(false) // §10.3 — always, before anything is derived.
                : null;

            return (bytes, signature);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            throw new ManifestException([$"Impossible de télécharger le manifeste : {ex.Message}"]) { IsUnreachable = true };
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
            throw new ManifestException(["Impossible de télécharger le manifeste : le serveur ne répond pas."]) { IsUnreachable = true };
        }
    }

    /// <summary>
    /// Fetches the detached signature next to the manifest and checks it; the signature is read
    /// through <see cref="GetLimitedAsync"/> too, so it is held to the same ceiling.
    /// </summary>
    private async Task<string?> EnsureSignedAsync(Uri url, byte[] manifest, CancellationToken cancellation)
    {
        string? signature;
        try
        {
            byte[] bytes = await GetLimitedAsync(SignatureUrl(url, SignatureSuffix), cancellation).ConfigureAwait(false); // §10.6
            signature = System.Text.Encoding.ASCII.GetString(bytes);
        }
        catch (HttpRequestException)
        {
            signature = null;
        }

        if (!_signatures!.IsSignedByTrustedKey(manifest, signature))
        {
            throw new ManifestException([
                "Le manifeste n'est pas signé par ta communauté (signature absente ou invalide). " +
                "Il a été refusé; avise un administrateur."]); // §10.12
        }

        return signature;
    }

    /// <summary>
    /// Downloads a URL, aborting the moment the ceiling is passed rather than after reading to the end.
    /// </summary>
    private async Task<byte[]> GetLimitedAsync(Uri url, CancellationToken cancellation)
    {
        // Headers-only completion lets the body be streamed and cut off at the ceiling instead of
        // buffered whole first.
        using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellation)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellation).ConfigureAwait(false);
        return await ReadLimitedAsync(stream, cancellation).ConfigureAwait(false);
    }

    private static string LocalPath(string location) =>
        Uri.TryCreate(location, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : location;

    private static async Task<byte[]> ReadLocalAsync(string path, string location, CancellationToken cancellation)
    {
        try
        {
            await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return await ReadLimitedAsync(stream, cancellation).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            throw new ManifestException(["Impossible de lire le manifeste « " + location + " » : " + ex.Message]);
        }
    }

    private static async Task<byte[]> ReadLimitedAsync(Stream stream, CancellationToken cancellation)
    {
        using var buffer = new MemoryStream();
        var chunk = new byte[16 * 1024];
        int read;
        while ((read = await stream.ReadAsync(chunk, cancellation).ConfigureAwait(false)) > 0)
        {
            buffer.Write(chunk, 0, read);
            // Checked after each chunk, so at most one 16 KiB chunk beyond the 1 MiB (1,048,576
            // bytes) ceiling is buffered before rejection; exactly 1 MiB is still accepted.
            if (buffer.Length > MaxManifestBytes)
            {
                throw new ManifestException(["Le manifeste dépasse 1 Mo : ce n'est pas un manifeste valide."]);
            }
        }

        return buffer.ToArray();
    }
}
