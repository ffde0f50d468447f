using System.IO;
using System.Net.Http;
using EvsaNex.Core.IO;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.Services;

/// <summary>
/// Disk cache of remote images (the event covers): a file per URL, hashed, never evicted — the
/// repertoire is small. Offline reads work without the network.
/// </summary>
public sealed class ImageCache
{
    /// <summary>
    /// Cap on one download, 4 MiB; longer responses are cut off by the capped stream.
    /// </summary>
    private const int MaxBytes = 4 * 1024 * 1024;

    /// <summary>
    /// Decoded at a bounded width: a large event cover from the catalog (several hundred KB on the
    /// wire) decodes to tens of megabytes of pixels. Only the width is set, so the aspect ratio is preserved.
    /// </summary>
    private const int DecodeWidth = 360;
    private readonly HttpClient _http;
    private readonly AppPaths _paths;
    private readonly ILog _log;
    private readonly bool _isOffline;

    public ImageCache(HttpClient http, AppPaths paths, ILog log, bool isOffline)
    {
        _http = http;
        _paths = paths;
        _log = log;
        _isOffline = isOffline;
    }

    private string Folder => Path.Combine(_paths.Root, "cache", "images");

    /// <summary>Returns a cached image, downloading it first when needed; `null` when unavailable.</summary>
    public async Task<System.Windows.Media.ImageSource?> GetAsync(Uri? url)
    {
        // Only HTTPS is fetched; null or other schemes return no image without touching the cache.
        if (url is null || url.Scheme != Uri.UriSchemeHttps)
        {
            return null;
        }

        try
        {
            // First 32 hex characters of the SHA-256 of the absolute URI name the file, so the
            // same URL always maps to one file.
            var file = Path.Combine(Folder,
                Convert.ToHexStringLower(System.Security.Cryptography.SHA256
                    .HashData(System.Text.Encoding.UTF8.GetBytes(url.AbsoluteUri))).Substring(0, 32) + ".img");
            if (File.Exists(file))
            {
                try
                {
                    return Decode(await File.ReadAllBytesAsync(file).ConfigureAwait(true));
                }
                catch (Exception exception) when (IsUndecodable(exception))
                {
                    // A truncated or corrupt file must not poison the URL for the session: drop it and refetch.
                    AtomicFile.TryDelete(file);
                }
            }

            // Offline mode reads hits only; a miss returns null instead of waiting on the network.
            if (_isOffline)
            {
                return null;
            }

            var bytes = await DownloadAsync(url).ConfigureAwait(true);
            // Decode first: a host can serve bytes that are not an image, and writing them
            // would make every offline launch fail to load the image.
            var image = Decode(bytes);
            Directory.CreateDirectory(Folder);
            // Written atomically so a crash mid-write cannot leave a half file under the final
            // name.
            AtomicFile.WriteAllBytes(file, bytes);
            return image;
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException
            or UnauthorizedAccessException or TaskCanceledException || IsUndecodable(exception))
        {
            _log.Error($"Image '{url}' unavailable: {exception.Message}", null);
            return null;
        }
    }

    /// <summary>The exceptions a failed image decode raises.</summary>
    private static bool IsUndecodable(Exception exception) =>
        exception is NotSupportedException or System.FormatException or ArgumentException
        or InvalidOperationException or System.Runtime.InteropServices.COMException;

    private async Task<byte[]> DownloadAsync(Uri url)
    {
        // Headers only, so the body is streamed through the cap instead of buffered whole by
        // HttpClient.
        using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        // Read through a capped stream: Content-Length is advisory and absent on chunked responses, so
        // trusting it would buffer an uncheckable amount before any validation can run.
        await using var stream = new CappedReadStream(await response.Content.ReadAsStreamAsync()
            .ConfigureAwait(false), MaxBytes);
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer).ConfigureAwait(false);
        return buffer.ToArray();
    }

    private static System.Windows.Media.Imaging.BitmapImage Decode(byte[] bytes)
    {
        var image = new System.Windows.Media.Imaging.BitmapImage();
        image.BeginInit();
        // OnLoad decodes everything now, so the MemoryStream is not needed afterwards.
        image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        image.DecodePixelWidth = DecodeWidth;
        image.StreamSource = new MemoryStream(bytes);
        image.EndInit();
        // Frozen so the image can be used from a thread other than the one that decoded it.
        image.Freeze();
        return image;
    }
}
