using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Mods;

/// <summary>
/// Downloads the bytes of <see cref="ModBuild"/>s: writes them in a <c>.part</c>,
/// checks both their <b>size and their SHA-256</b>, and only then moves them onto
/// the target.
/// </summary>
/// <remarks>
/// <para>
/// Bytes that do not have exactly the advertised size or a SHA-256 that matches are never
/// installed: the <c>.part</c> is destroyed and, with several addresses, the next one is tried.
/// </para>
/// <para>
/// That hash is <b>recomputed</b>, not trusted: a persisted value would be one more thing
/// that can be replaced. An interrupted download is not the author's file: it goes into
/// <c>.part</c>, and the target remains either whole and verified or non-existent.
/// </para>
/// <para>
/// <b>Why the hashing of a resume is this slow.</b> The state of an <c>IncrementalHash</c>
/// cannot be persisted between two sessions, so the kept bytes of the <c>.part</c> are read
/// and hashed afresh before the rest comes from the network. The cost is linear in the whole
/// file, not in the slice of the download.
/// </para>
/// <para>
/// <b>What proves the bytes are the author's across an interruption is the hash of the whole
/// file, not the hashing of what was written in one session.</b> The file moved onto the target
/// is the one this client hashes itself.
/// </para>
/// </remarks>
public sealed class VerifiedDownloader
{
    /// <summary>
    /// DownloadAsync appends this to the target path to name the in-progress file.
    /// </summary>
    public const string PartialExtension = ".part";

    /// <summary>
    /// The marker sits next to the .part. Together with it, the marker is the only state a resume
    /// relies on.
    /// </summary>
    public const string ResumeExtension = ".part.resume";

    private const int BufferSize = 256 * 1024;

    /// <summary>
    /// Maximum duration without a single byte received before giving an address up.
    /// </summary>
    /// <remarks>
    /// A download that is slow but moving is not cut by it.
    /// </remarks>
    public static readonly TimeSpan DefaultIdleTimeout = TimeSpan.FromSeconds(60);

    private readonly HttpClient http;
    private readonly TimeSpan? idleTimeouts;

    public VerifiedDownloader(HttpClient http, TimeSpan? idleTimeout = null)
    {
        this.http = http;
        this.idleTimeouts = idleTimeout;
    }

    /// <summary>
    /// A null idleTimeout means the 60 second default.
    /// </summary>
    private TimeSpan IdleTimeout => this.idleTimeouts ?? DefaultIdleTimeout;

    /// <summary>
    /// Downloads the first of <paramref name="addresses"/> that delivers a size and a SHA-256
    /// matching, without touching the others once one has succeeded.
    /// </summary>
    /// <remarks>
    /// With several addresses a failure of the network — connection refused or down, a
    /// download cut or stalled — as well as a size or a hash that does not match passes to the
    /// next; a lack of local free space, which no mirror can change, stops everything.
    /// <b>Everything else</b> goes to the consumer, not to a mirror:
    /// <see cref="ModAccessDeniedException"/>, the consumer's own
    /// <see cref="OperationCanceledException"/> and the others.
    /// A grant can only be sent to <b>the address it was issued for</b>, so asking several
    /// addresses with a grant is a <see cref="ArgumentException"/>, at the very contract of
    /// the method instead of in its callers.
    /// </remarks>
    public async Task DownloadFirstAsync(
        IReadOnlyList<Uri> addresses,
        string target,
        long sizeBytes,
        string sha256,
        IProgress<DownloadProgress>? progress,
        CancellationToken cancellation,
        AuthenticationHeaderValue? authorization = null,
        bool resumable = false)
    {
        // With an empty list the loop would return without downloading anything and without an
        // error.
        if (addresses.Count == 0)
        {
            throw new ArgumentException("No address to download from.", nameof(addresses));
        }

        // This check runs before any request is made, so a grant is never sent to a mirror.
        if (authorization is not null && addresses.Count != 1)
        {
            throw new ArgumentException(
                "A grant goes to one address only.",
                nameof(addresses));
        }

        for (var index = 0; index < addresses.Count; index++)
        {
            try
            {
                // SynchronizationContext-agnostic.
                await this.DownloadAsync(
                    addresses[index], target, sizeBytes, sha256, progress, cancellation, authorization, resumable)
                    .ConfigureAwait(false);
                return;
            }
            catch (Exception exception) when (
                index < addresses.Count - 1 && IsWorthAnotherAddress(exception, cancellation))
            {
                // Another address: a kept .part is only resumed if it still belongs to this download.
            }
        }
    }

    /// <summary>
    /// Downloads, resumably, the first of <paramref name="addresses"/> that delivers the file,
    /// then the first of <paramref name="alternateSources"/>; the whole is tried again as
    /// <paramref name="retry"/> says while a failure is worth another try.
    /// </summary>
    /// <param name="worthAnotherTry">What is worth another try; null means
    /// <see cref="IsWorthAnotherTry"/>.</param>
    /// <param name="grant">Sent to the one address of <paramref name="addresses"/> only; the
    /// alternate sources never receive it.</param>
    /// <param name="grants">Asked once for a renewed grant when the held one is refused.</param>
    public async Task DownloadAcrossAsync(
        IReadOnlyList<Uri> addresses,
        string target,
        long sizeBytes,
        string sha256,
        IProgress<DownloadProgress>? progress,
        Retry retry,
        Func<Exception, CancellationToken, bool>? worthAnotherTry,
        AuthenticationHeaderValue? grant = null,
        IReadOnlyList<Uri>? alternateSources = null,
        ModGrantSource? grants = null,
        CancellationToken cancellation = default)
    {
        worthAnotherTry ??= IsWorthAnotherTry;
        var renewed = false;
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                try
                {
                    await this.DownloadFirstAsync(
                        addresses, target, sizeBytes, sha256, progress, cancellation, grant, resumable: true)
                        .ConfigureAwait(false);
                }
                catch (Exception exception) when (
                    alternateSources is { Count: > 0 } && IsWorthAnotherAddress(exception, cancellation))
                {
                    await this.DownloadFirstAsync(
                        alternateSources, target, sizeBytes, sha256, progress, cancellation, null, resumable: true)
                        .ConfigureAwait(false);
                }

                return;
            }
            catch (ModAccessDeniedException) when (grant is not null && grants is not null && !renewed)
            {
                // The grant is named by the last segment of the one address it is bound to.
                renewed = true;
                grant = await grants(addresses[0].Segments[^1], sha256, true, cancellation).ConfigureAwait(false);
                if (grant is null)
                {
                    throw;
                }
            }
            catch (Exception exception) when (attempt < retry.Attempts && worthAnotherTry(exception, cancellation))
            {
                await Task.Delay(retry.Delay, cancellation).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Is the failure of an address worth trying another one.
    /// </summary>
    /// <remarks>
    /// The network (<see cref="HttpRequestException"/>, <see cref="IOException"/>), a file of the
    /// wrong size or hash, and a cancellation that is not the consumer's are; a
    /// <see cref="ModVerificationException"/> of <b>local free space</b>, which a mirror cannot
    /// change, the consumer's cancellation and anything else — an
    /// <see cref="ModAccessDeniedException"/> of a grant among them — are not.
    /// </remarks>
    public static bool IsWorthAnotherAddress(Exception exception, CancellationToken cancellation)
        => exception is HttpRequestException or IOException || exception switch
        {
            ModVerificationException { Failure: not ModVerificationFailure.NotEnoughDiskSpace } => true,
            OperationCanceledException => !cancellation.IsCancellationRequested,
            _ => false,
        };

    /// <summary>
    /// Is the failure of an address worth <b>trying again on the same address</b>.
    /// </summary>
    /// <remarks>
    /// Everything failing with no verdict on the bytes, save the cancellation: the connection
    /// refused or down (<see cref="HttpRequestException"/>), a file that refused the disk
    /// (<see cref="IOException"/>), a cancellation that is not the consumer's. Every other
    /// verification raises a <see cref="ModVerificationException"/>, which none of the types
    /// listed is — the retried path is the part that does not end, not a refusal of the bytes.
    /// </remarks>
    public static bool IsWorthAnotherTry(Exception exception, CancellationToken cancellation)
        => exception is HttpRequestException or IOException
            || exception is OperationCanceledException && !cancellation.IsCancellationRequested;

    /// <summary>
    /// Downloads <paramref name="url"/> into <paramref name="target"/>, and only into it if <paramref name="sha256"/> and
    /// <paramref name="sizeBytes"/> both check.
    /// </summary>
    /// <param name="sizeBytes">
    /// Byte count taken from the manifest of the base or of the resources — never from an
    /// HTTP header, which is defined by the host and not by the author.
    /// </param>
    /// <param name="sha256">Expected hexadecimal SHA-256 (any case).</param>
    /// <param name="progress">
    /// Bytes received vs <paramref name="sizeBytes"/>; may be <c>null</c>.
    /// </param>
    /// <remarks>
    /// Streaming without the whole file in memory, with
    /// <c>HttpCompletionOption.ResponseHeadersRead</c>.
    /// </remarks>
    public async Task DownloadAsync(
        Uri url,
        string target,
        long sizeBytes,
        string sha256,
        IProgress<DownloadProgress>? progress,
        CancellationToken cancellation,
        AuthenticationHeaderValue? authorization = null,
        bool resumable = false)
    {
        var name = Path.GetFileName(target);
        var partial = target + PartialExtension;
        var marker = target + ResumeExtension;

        // A kept .part resumes where it was only if it is recognised as this very
        // download; otherwise it is none of its business — kept by nobody, removed here.
        // The writes go through AtomicFile and not through File.*.
        var kept = resumable ? KeptLength(partial, marker, sha256, sizeBytes) : 0L;
        if (!resumable)
        {
            // A download that is not resumable leaves no marker: the marker only serves to resume.
            AtomicFile.TryDelete(marker);
        }

        // The kept .part counts towards the need: it is that much not to write again.
        EnsureDiskSpace(target, sizeBytes - kept);

        try
        {
            // The marker is written only when starting from zero. A recognised marker already
            // describes this sha256 and size, so it stays.
            if (resumable && kept == 0)
            {
                // Only "this .part is mine" is recognised by the next download:
                // the size by the exact length, the hash by SHA-256.
                AtomicFile.WriteAllBytes(marker, JsonSerializer.SerializeToUtf8Bytes(
                    new ResumeMarker(sha256.ToLowerInvariant(), sizeBytes)));
            }

            var actualHex = await this.DownloadToAsync(
                url, partial, name, sizeBytes, kept, resumable, progress, cancellation, authorization).ConfigureAwait(false);

            if (!string.Equals(actualHex, sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new ModVerificationException(
                    ModVerificationFailure.WrongHash,
                    $"SHA-256 mismatch for {name}: expected {sha256}, got {actualHex}.");
            }

            // Commit happens only after both the size check inside DownloadToAsync and the hash
            // check above. The marker is removed afterwards, so a crash between the two leaves
            // only a marker, and the next resumable call deletes that marker because no .part
            // exists.
            AtomicFile.Commit(partial, target);
            AtomicFile.TryDelete(marker);
        }
        catch (Exception exception)
        {
            // A resumable download keeps its .part and marker through the failures it can
            // recover from — the network, a disk that was full — so that the next attempt
            // continues rather than receiving the same bytes again. A file of the wrong size
            // or hash is removed with its marker: a future attempt will start over.
            if (resumable
                && exception is not ModVerificationException { Failure: not ModVerificationFailure.NotEnoughDiskSpace }
                && File.Exists(partial))
            {
                throw;
            }

            AtomicFile.TryDelete(partial);
            AtomicFile.TryDelete(marker);

            throw;
        }
    }

    /// <summary>
    /// How many of <paramref name="partial"/>'s bytes are kept, to resume that download — and
    /// failing that, removes what it is against, returning 0.
    /// </summary>
    /// <remarks>
    /// Testable without testing a download: no byte is moved here, only recognised —
    /// or not.
    /// </remarks>
    public static long KeptLength(string partial, string marker, string sha256, long sizeBytes)
    {
        if (Belongs(partial, marker, sha256, sizeBytes))
        {
            try
            {
                return new FileInfo(partial).Length;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A .part that cannot even have its length read does not belong to itself either.
            }
        }

        // This path is also taken when the length of a recognised .part cannot be read. Neither
        // file is left behind for a later attempt.
        AtomicFile.TryDelete(partial);
        AtomicFile.TryDelete(marker);
        return 0;
    }

    /// <summary>
    /// Is <paramref name="partial"/> the kept part of the download that <paramref name="marker"/> describes — hash and size
    /// <b>exactly</b>, and no longer than the whole file.
    /// </summary>
    public static bool Belongs(string partial, string marker, string sha256, long sizeBytes)
    {
        try
        {
            return File.Exists(partial)
                && File.Exists(marker)
                && new FileInfo(marker).Length <= 1024
                && JsonSerializer.Deserialize<ResumeMarker>(File.ReadAllBytes(marker)) is { } found
                && string.Equals(found.Sha256, sha256, StringComparison.OrdinalIgnoreCase)
                && found.SizeBytes == sizeBytes
                && new FileInfo(partial).Length <= sizeBytes;
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // An unreadable marker is no marker: it designates no .part and is removed as such.
            return false;
        }
    }

    /// <summary>Goes from <paramref name="url"/> into <paramref name="partial"/>, and returns the hash of the whole file.</summary>
    private async Task<string> DownloadToAsync(
        Uri url,
        string partial,
        string name,
        long sizeBytes,
        long kept,
        bool resumable,
        IProgress<DownloadProgress>? progress,
        CancellationToken cancellation,
        AuthenticationHeaderValue? authorization)
    {
        // The idle is a linked cancellation, not a Task.WaitAsync: a ReadAsync waiting for a
        // server that stopped sending would otherwise keep the response — and the socket
        // with it. Arming it again on every read bounds the silence of each one; a
        // cancellation of the consumer remains its own.
        using var idle = CancellationTokenSource.CreateLinkedTokenSource(cancellation);

        try
        {
            return await this.ReceiveAsync(
                url, partial, name, sizeBytes, kept, resumable, progress, idle, cancellation, authorization)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (
            idle.IsCancellationRequested && !cancellation.IsCancellationRequested)
        {
            // Not the consumer's cancellation — that one stays OperationCanceledException,
            // for upstream code to tell: cancelling a download is not a failure.
            throw new IOException(
                $"The download of {name} stalled: nothing received for {this.IdleTimeout.TotalSeconds:0} s.");
        }
    }

    /// <summary>The body of <see cref="DownloadToAsync"/>, under the idle cancellation.</summary>
    private async Task<string> ReceiveAsync(
        Uri url,
        string partial,
        string name,
        long sizeBytes,
        long kept,
        bool resumable,
        IProgress<DownloadProgress>? progress,
        CancellationTokenSource idle,
        CancellationToken cancellation,
        AuthenticationHeaderValue? authorization)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        // The part of the download one already had comes first into the hash, THEN the
        // network: the SHA-256 covers the whole file as it will be installed, not the
        // session — and that is what makes a resume verifiable. Without a kept part there
        // is nothing to read again: the hash starts at 0 like the .part.
        if (kept > 0)
        {
            await HashKeptAsync(partial, kept, hash, cancellation).ConfigureAwait(false);
            progress?.Report(new DownloadProgress(kept, sizeBytes));
            // If the .part is already complete, no request is made. The hash is checked by the
            // caller, and a mismatch deletes the .part.
            if (kept == sizeBytes)
            {
                return Sha256File.ToHex(hash.GetHashAndReset());
            }
        }

        // The timer starts after the kept part is hashed again, as no server is waited for then.
        // The timer starts before SendAsync, so a server that never sends headers is also bounded.
        idle.CancelAfter(this.IdleTimeout);
        var stall = idle.Token;

        using var request = new HttpRequestMessage(HttpMethod.Get, url)
        {
            // The consumer's grant, at the request that carries the download and at no other.
            Headers = { Authorization = authorization },
        };

        if (kept > 0)
        {
            // The resume asks for the rest from the .part's length. A 200 with the whole
            // file re-hashes from 0; a 416 of a hosting that has no such range makes the
            // .part useless.
            request.Headers.Range = new RangeHeaderValue(kept, null);
        }

        using var response = await this.http.SendAsync(
            request, HttpCompletionOption.ResponseHeadersRead, stall).ConfigureAwait(false);

        // Only with a grant: a 401, 403 or 409 without one falls through to
        // EnsureSuccessStatusCode below and becomes an HttpRequestException.
        if (authorization is not null && response.StatusCode is System.Net.HttpStatusCode.Unauthorized
            or System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.Conflict)
        {
            // A grant that is refused — 401, 403 or 409 — is met as a value rather than as a
            // string to parse: the code stamped in the body of the answer, if any.
            var code = await ErrorCodeAsync(response, stall).ConfigureAwait(false);
            throw new ModAccessDeniedException($"The download of {name} was refused ({code}).", code);
        }

        var start = kept;
        if (kept > 0 && response.StatusCode == System.Net.HttpStatusCode.PartialContent)
        {
            // 206 is accepted only if it is the very range asked: one starting at the
            // .part's length, closed, of a file which has that size in fact. Following any
            // other range would append the wrong bytes onto the .part.
            var content = response.Content.Headers.ContentRange;
            // Following any other range would append bytes at the wrong offset. Example: kept 1000
            // of 5000 bytes must come back as "bytes 1000-4999/5000", so from is 1000, to is 4999
            // and total is 5000.
            if (content is not { Unit: "bytes", From: { } from, To: { } to, Length: { } total }
                || from != kept || to != sizeBytes - 1 || total != sizeBytes)
            {
                // The .part is deleted but the marker stays. The next KeptLength finds no .part
                // and deletes the marker, so that attempt starts from zero.
                AtomicFile.TryDelete(partial);
                throw new IOException($"The server answered another range of {name} than the one asked.");
            }
        }
        else if (kept > 0 && response.StatusCode == System.Net.HttpStatusCode.RequestedRangeNotSatisfiable)
        {
            // The .part is useless: given back to whoever coordinates the next attempt,
            // which starts the file over.
            AtomicFile.TryDelete(partial);
            // This IOException is worth another try. The retry finds no .part and downloads the
            // whole file.
            throw new IOException($"The server has no such range of {name}: starting again.");
        }
        else
        {
            response.EnsureSuccessStatusCode();
            if (kept > 0)
            {
                // Every other answer is the whole file, a 200: start over at zero.
                start = 0;
                // Drops the kept bytes already fed to the hash, because the 200 body restarts at
                // byte 0. Without this reset the hash would cover the kept bytes twice.
                hash.GetHashAndReset();
            }
        }

        // The advertised length of what comes now must be exactly what is missing from
        // <paramref name="sizeBytes"/> after <c>start</c>; a late excess byte is refused below even so.
        if (response.Content.Headers.ContentLength is { } advertised
            && advertised != sizeBytes - start)
        {
            // The size is rebuilt as the full file. Example: kept 1000, a 206 advertising 3000
            // against a manifest of 5000 reports 4000.
            throw WrongSize(name, sizeBytes, advertised + start);
        }

        var received = start;
        await using var source = await response.Content.ReadAsStreamAsync(stall).ConfigureAwait(false);
        await using var file = new FileStream(
            partial,
            start > 0 ? FileMode.Open : FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            BufferSize,
            FileOptions.Asynchronous);
        if (start > 0)
        {
            // The file is cut to the kept length and writing resumes right after it.
            file.SetLength(start);
            file.Position = start;
        }

        var buffer = new byte[BufferSize];
        int read;
        while ((read = await source.ReadAsync(buffer, stall).ConfigureAwait(false)) > 0)
        {
            // The idle measures the silence between two reads, not the total duration:
            // a slow link that keeps moving is not cancelled.
            idle.CancelAfter(this.IdleTimeout);
            received += read;
            // Stops at the first excess byte even when no length was advertised, before it is
            // hashed or written. An endless body therefore never fills the disk past the manifest
            // size.
            if (received > sizeBytes)
            {
                throw WrongSize(name, sizeBytes, received);
            }

            hash.AppendData(buffer, 0, read);
            // Writes take only the consumer's token. A stall is detected on the read, not on a
            // slow disk.
            await file.WriteAsync(buffer.AsMemory(0, read), cancellation).ConfigureAwait(false);
            progress?.Report(new DownloadProgress(received, sizeBytes));
        }

        await file.FlushAsync(cancellation).ConfigureAwait(false);

        if (received != sizeBytes)
        {
            // The connection completed cleanly but delivered too little: for a resumable
            // download it is met like a cut, and the .part and the marker remain — the
            // resume's material. Otherwise it is a file of the wrong size.
            throw resumable && received < sizeBytes ? new IOException(
                $"The download of {name} was cut at {received} of {sizeBytes} bytes.")
                : WrongSize(name, sizeBytes, received);
        }

        return Sha256File.ToHex(hash.GetHashAndReset());
    }

    /// <summary>
    /// Hashes the kept part of a download again: the hash of a previous session
    /// cannot be carried over, so the <c>.part</c> is read from its start.
    /// </summary>
    private static async Task HashKeptAsync(
        string partial, long kept, IncrementalHash hash, CancellationToken cancellation)
    {
        await using var stream = new FileStream(
            partial,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            1024 * 1024,
            FileOptions.SequentialScan | FileOptions.Asynchronous);

        var buffer = new byte[1024 * 1024];
        var left = kept;
        while (left > 0)
        {
            var read = await stream.ReadAsync(
                buffer.AsMemory(0, (int)Math.Min(left, buffer.Length)), cancellation).ConfigureAwait(false);
            // Reading stops at kept even if the file has grown since it was measured. Only bytes
            // it held before are hashed.
            if (read == 0)
            {
                // A .part identified by its exact length cannot come up short: external
                // modification, not truncation by the network.
                throw new IOException("The kept part of the download is shorter than it was.");
            }

            hash.AppendData(buffer, 0, read);
            left -= read;
        }
    }

    /// <summary>
    /// The code of a refused address, read from the <c>error</c> property of the JSON body of
    /// the answer; without such a stamp the refusal is <c>access_denied</c>.
    /// </summary>
    /// <remarks>
    /// Best effort, bounded: an answer too long to be a code of ours is not read in full,
    /// and an answer that says nothing is still a denied access — no mirror.
    /// </remarks>
    private static async Task<string> ErrorCodeAsync(
        HttpResponseMessage response, CancellationToken cancellation)
    {
        try
        {
            // The cap bounds how much of a large error page is read. A body cut off at the cap
            // fails to parse as JSON and gives access_denied.
            await using var stream = new CappedReadStream(
                await response.Content.ReadAsStreamAsync(cancellation).ConfigureAwait(false), MaxErrorBodyBytes);
            using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellation)
                .ConfigureAwait(false);
            if (document.RootElement.TryGetProperty("error", out var code)
                && code.GetString() is { Length: > 0 and <= 64 } found
                && found.All(character => char.IsAsciiLetterLower(character)
                    || char.IsAsciiDigit(character) || character == '_'))
            {
                return found;
            }
        }
        catch (Exception exception) when (exception is JsonException or IOException
            or HttpRequestException or InvalidOperationException)
        {
            // A body that is not JSON, or that never came: the refusal stands
            // all the same, without a code of its own.
        }

        return "access_denied";
    }

    /// <summary>
    /// Answers that say nothing (an HTML page, an error box) are read up
    /// to here — a stamped code is one line.
    /// </summary>
    private const int MaxErrorBodyBytes = 4096;

    /// <summary>
    /// A size that is not the manifest's: a <see cref="ModVerificationException"/>, worth
    /// another address but not another try on the same one.
    /// </summary>
    private static ModVerificationException WrongSize(string name, long expected, long actual)
        => new(
            ModVerificationFailure.WrongSize,
            $"Size mismatch for {name}: expected {expected} bytes, got {actual}.");

    /// <summary>
    /// Stops what could not be received from becoming a truncated file halfway through — the
    /// free-space measure done BEFORE the transfer, on the destination's volume:
    /// the target and the <c>.part</c> share the same root.
    /// No <c>DriveInfo</c> for a UNC path or without a resolvable root: the check is skipped.
    /// </summary>
    public static void EnsureDiskSpace(string path, long sizeBytes)
    {
        var root = Path.GetPathRoot(path);
        // A UNC path and a relative path with no root skip the check entirely.
        if (string.IsNullOrEmpty(root) || root.StartsWith("\\\\", StringComparison.Ordinal))
        {
            return;
        }

        var drive = new DriveInfo(root);
        // A sizeBytes of zero or less always passes, as on a fully kept .part.
        if (drive.AvailableFreeSpace < sizeBytes)
        {
            throw new ModVerificationException(
                ModVerificationFailure.NotEnoughDiskSpace,
                $"Not enough free space on {root} for {sizeBytes} bytes.");
        }
    }

    /// <summary>
    /// The resume's identity is the pair size + hash named by <paramref name="Sha256"/> and
    /// <paramref name="SizeBytes"/>.
    /// </summary>
    public sealed record ResumeMarker(string Sha256, long SizeBytes);
}
