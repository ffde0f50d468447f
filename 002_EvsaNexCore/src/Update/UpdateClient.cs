using System.Net.Http;
using System.Text.Json;
using EvsaNex.Core.IO;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Signing;

namespace EvsaNex.Core.Update;

/// <summary>
/// Reads the update feed: the JSON that names the newest launcher, its download pinned by size and
/// SHA-256, and the version below which updating is required.
/// </summary>
/// <remarks>
/// The feed's hash is what the downloaded launcher is checked against, so the feed itself is held
/// to the manifest's rule: when there are keys, a detached signature beside it must verify.
/// </remarks>
public sealed class UpdateClient
{
    /// <summary>The feed is a few hundred bytes; anything past this is not the feed.</summary>
    private const int MaxFeedBytes = 64 * 1024;

    private readonly HttpClient _http;
    private readonly TrustedSignatures? _signatures;

    public UpdateClient(HttpClient http, TrustedSignatures? signatures = null)
    {
        _http = http;
        _signatures = signatures;
    }

    /// <summary>
    /// Downloads and reads the feed; every failure is raised as an <see cref="UpdateFeedException"/>.
    /// </summary>
    public async Task<UpdateFeed> GetFeedAsync(string feedUrl)
    {
        if (!TrustedUrl.TryParse(feedUrl, out var url))
            throw new UpdateFeedException("L'adresse de mise à jour doit commencer par https://.");

        try
        {
            var bytes = await GetLimitedAsync(url!).ConfigureAwait(false);
            if (RequiresSignature(url!))
                await EnsureSignedAsync(url!, bytes).ConfigureAwait(false);
            return Parse(bytes);
        }
        catch (TooLargeException exception)
        {
            throw new UpdateFeedException("La réponse du serveur de mise à jour est trop grande : ce n'est pas une annonce de version.", exception);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException)
        {
            throw new UpdateFeedException("Impossible de joindre le serveur de mise à jour : " + exception.Message, exception);
        }
        catch (OperationCanceledException exception)
        {
            // Nothing cancels the check but the client's own timeout.
            throw new UpdateFeedException("Impossible de joindre le serveur de mise à jour : le serveur ne répond pas.", exception);
        }
    }

    /// <summary>
    /// The feed's fields: <c>version</c>, <c>url</c>, <c>sizeBytes</c>, <c>sha256</c>, and the optional
    /// <c>notes</c>, <c>minimumVersion</c> and <c>zip</c> (<c>url</c>, <c>sizeBytes</c>, <c>sha256</c>).
    /// </summary>
    private static UpdateFeed Parse(byte[] bytes)
    {
        try
        {
            using var document = JsonDocument.Parse(bytes);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
                throw Invalid("ce n'est pas un objet JSON");

            if (!UpdateFeedParser.TryParseVersion(Text(root, "version"), out var version))
                throw Invalid("version illisible");
            var file = ReadPackage(root);

            Version? minimum = null;
            if (Text(root, "minimumVersion") is { } rawMinimum && !UpdateFeedParser.TryParseVersion(rawMinimum, out minimum))
                throw Invalid("version minimale illisible");

            UpdateFeed.Package? zip = null;
            if (root.TryGetProperty("zip", out var zipElement) && zipElement.ValueKind != JsonValueKind.Null)
                zip = zipElement.ValueKind == JsonValueKind.Object ? ReadPackage(zipElement) : throw Invalid("« zip » n'est pas un objet");

            return new UpdateFeed(version, file.Url, file.SizeBytes, file.Sha256, Text(root, "notes"))
            {
                MinimumVersion = minimum,
                Zip = zip,
            };
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException or FormatException)
        {
            throw new UpdateFeedException("L'annonce de mise à jour est illisible : " + exception.Message, exception);
        }
    }

    private static UpdateFeed.Package ReadPackage(JsonElement item)
    {
        if (Text(item, "url") is not { } rawUrl || !TrustedUrl.TryParse(rawUrl, out var url))
            throw Invalid("l'adresse du fichier doit commencer par https://");
        if (!item.TryGetProperty("sizeBytes", out var size) || !size.TryGetInt64(out var sizeBytes) || sizeBytes <= 0)
            throw Invalid("taille du fichier illisible");
        if (Text(item, "sha256") is not { Length: 64 } sha256 || !sha256.All(char.IsAsciiHexDigit))
            throw Invalid("empreinte SHA-256 illisible");
        return new UpdateFeed.Package(url!, sizeBytes, sha256.ToLowerInvariant());
    }

    /// <summary>A string property, null when absent or null; any other kind throws.</summary>
    private static string? Text(JsonElement item, string name) =>
        item.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null ? value.GetString() : null;

    private static UpdateFeedException Invalid(string detail) =>
        new("L'annonce de mise à jour est illisible : " + detail + ".");

    /// <summary>The manifest's rule: loopback skips the check only for keys that did not come from the build.</summary>
    private bool RequiresSignature(Uri url) => _signatures?.RequiredFor(url) == true;

    private async Task EnsureSignedAsync(Uri url, byte[] feed)
    {
        string? signature;
        try
        {
            var bytes = await GetLimitedAsync(ManifestLoader.SignatureUrl(url, _signatures!.SignatureSuffix))
                .ConfigureAwait(false);
            signature = System.Text.Encoding.ASCII.GetString(bytes);
        }
        catch (HttpRequestException)
        {
            signature = null;
        }

        if (!_signatures!.IsSignedByTrustedKey(feed, signature))
            throw new UpdateFeedException(
                "L'annonce de mise à jour n'est pas signée par ta communauté (signature absente ou invalide). Elle a été refusée.");
    }

    private Task<byte[]> GetLimitedAsync(Uri url) =>
        CappedReadStream.ReadBodyAsync(_http, url, MaxFeedBytes, CancellationToken.None);
}
