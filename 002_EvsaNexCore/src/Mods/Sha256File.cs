using System.Security.Cryptography;

namespace EvsaNex.Core.Mods;

/// <summary>
/// Streaming SHA-256 for a file on disk. This never reads a file whole.
/// </summary>
public static class Sha256File
{
    private const int BufferSize = 1024 * 1024;

    /// <param name="progress">Bytes read so far. May be null.</param>
    public static async Task<string> ComputeAsync(string path, IProgress<long>? progress,
                                                  CancellationToken cancellation)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        // Sharing Read lets other readers open the archive while it is hashed, but no writer.
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
            FileShare.Read, BufferSize, FileOptions.Asynchronous | FileOptions.SequentialScan);

        byte[] buffer = new byte[BufferSize];
        long total = 0;
        int read;
        // Each pass appends only the bytes actually read, since the last chunk is usually shorter
        // than the buffer.
        while ((read = await stream.ReadAsync(buffer, cancellation).ConfigureAwait(false)) > 0)
        {
            hash.AppendData(buffer, 0, read);
            total += read;
            // Reports the running total, not the chunk size: a 3 MiB file reports 1048576,
            // 2097152, then 3145728.
            progress?.Report(total);
        }

        return ToHex(hash.GetHashAndReset());
    }

    /// <summary>
    /// Lowercase hex, 64 characters for a SHA-256 digest.
    /// </summary>
    public static string ToHex(byte[] hash) => Convert.ToHexStringLower(hash);
}
