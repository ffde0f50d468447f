namespace EvsaNex.Core.IO;

/// <summary>
/// Reads another stream up to a cap: one byte more than <c>maxBytes</c> throws
/// <see cref="TooLargeException"/>, whatever the source declared about its length.
/// The inner stream is disposed with this one.
/// </summary>
public sealed class CappedReadStream(Stream inner, long maxBytes) : Stream
{
    private long _read;

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => _read;
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

    public override int Read(Span<byte> buffer) => Counted(inner.Read(buffer[..Allowed(buffer.Length)]));

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
        Counted(await inner.ReadAsync(buffer[..Allowed(buffer.Length)], cancellationToken).ConfigureAwait(false));

    // One byte past the cap is asked for, so content of exactly maxBytes passes and longer content is seen.
    private int Allowed(int wanted) => (int)Math.Min(wanted, Math.Max(0, maxBytes - _read) + 1);

    private int Counted(int read)
    {
        _read += read;
        if (_read > maxBytes)
            throw new TooLargeException(maxBytes);
        return read;
    }

    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    /// <summary>
    /// The body of a GET, held under <paramref name="maxBytes"/>: a declared length over it is
    /// refused before the body is read, and the capped stream still guards a body that lies about
    /// or omits its length.
    /// </summary>
    public static async Task<byte[]> ReadBodyAsync(HttpClient http, Uri address, long maxBytes,
        CancellationToken cancellation)
    {
        // ResponseHeadersRead lets the length check run before the body is buffered.
        using var response = await http.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, cancellation)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentLength is { } length && length > maxBytes)
            throw new TooLargeException(maxBytes);
        await using var stream = new CappedReadStream(
            await response.Content.ReadAsStreamAsync(cancellation).ConfigureAwait(false), maxBytes);
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer, cancellation).ConfigureAwait(false);
        return buffer.ToArray();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            inner.Dispose();
        base.Dispose(disposing);
    }
}
