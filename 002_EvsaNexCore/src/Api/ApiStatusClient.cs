/*
 * Fetches the API's status from v1/status under the given base and deserializes it into ApiStatus,
 * reading at most MaxBytes of body. Transport, parse and IO failures and timeouts all surface as
 * ApiUnavailableException, while cancellation requested by the caller propagates unchanged.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Api;

public sealed class ApiStatusClient
{
    /// <summary>
    /// 1 &lt;&lt; 20 is 1,048,576 bytes.
    /// </summary>
    private const int MaxBytes = 1 << 20;
    private readonly HttpClient _http;

    public ApiStatusClient(HttpClient http) => _http = http;

    public async Task<ApiStatus> GetAsync(Uri apiBase, CancellationToken cancellation)
    {
        try
        {
            // Reading only the headers first lets the length check run before the body is pulled.
            using var response = await _http
                .GetAsync(new Uri(apiBase, "v1/status"),
                          HttpCompletionOption.ResponseHeadersRead,
                          cancellation)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // Rejects early on a declared oversize length; a response without Content-Length skips
            // this check.
            if (response.Content.Headers.ContentLength is > MaxBytes)
                throw new ApiUnavailableException("status answer too large");
            var stream = await response.Content
                .ReadAsStreamAsync(cancellation)
                .ConfigureAwait(false);
            await using var capped = new CappedReadStream(stream, MaxBytes);
            return await JsonSerializer.DeserializeAsync<ApiStatus>(
                       capped, ApiJson.Options, cancellation)
                       .ConfigureAwait(false)
                   ?? throw new ApiUnavailableException("empty status answer");
        }
        catch (Exception e) when (e is HttpRequestException or JsonException or System.IO.IOException)
        {
            throw new ApiUnavailableException(e.Message);
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
            // Cancellation the caller did not request, such as an HttpClient timeout, is reported
            // as unavailability.
            throw new ApiUnavailableException("the API did not answer in time");
        }
    }
}
