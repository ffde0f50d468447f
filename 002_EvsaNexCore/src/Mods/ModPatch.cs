using System.Buffers.Binary;
using System.IO.Compression;
using System.Security.Cryptography;

namespace EvsaNex.Core.Mods;

/// <summary>
/// The compressed delta between two archives. The reader builds the new archive from the file it already installed,
/// takes each segment the two share from that same file, and carries over only what is genuinely new.
///
/// "odpatch1" lays out in order: a 96-byte header — magic, the length and SHA-256 of the archive it starts from, the
/// length and SHA-256 of the archive it ends up as, the number of segments, and reserved bytes. The table holds as many
/// segments as that number: one kind byte, an 8-byte source offset, and an 8-byte length (17 bytes each). Then one
/// zlib stream with all the data segments laid end to end. Producing the new archive: a data segment, copied from the
/// stream; a copy segment, copied from the archive it starts from; the sum of the lengths is the new archive's length.
/// </summary>
public static class ModPatch
{
    public const string Format = "odpatch1";
    public const string Extension = ".odpatch";
    public const int HeaderLength = 96;

    /// <summary>The most segments a patch may hold.</summary>
    public const int MaxSegments = 4_000_000;

    private const int SegmentLength = 17;

    private const byte KindCopy = 0;
    private const byte KindData = 1;
    private const byte CompressionZlib = 1;

    private const int BufferSize = 1_048_576;

    private static ReadOnlySpan<byte> Magic => "ODPATCH1"u8;

    /// <summary>The 96-byte header of a stream holding an <c>odpatch1</c> patch.</summary>
    public static ModPatchHeader ReadHeader(Stream patch)
    {
        Span<byte> header = stackalloc byte[HeaderLength];
        try
        {
            patch.ReadExactly(header);
        }
        catch (EndOfStreamException)
        {
            throw new ModPatchException("The patch is shorter than its header.");
        }

        if (!header[..8].SequenceEqual(Magic))
        {
            throw new ModPatchException("Not an odpatch1 file.");
        }

        var fromSize = BinaryPrimitives.ReadInt64LittleEndian(header.Slice(8, 8));
        var toSize = BinaryPrimitives.ReadInt64LittleEndian(header.Slice(48, 8));
        var segments = BinaryPrimitives.ReadInt32LittleEndian(header.Slice(88, 4));
        if (fromSize < 0 || toSize < 0 || segments < 0 || segments > MaxSegments
            || header[92] != CompressionZlib || header[93] != 0 || header[94] != 0 || header[95] != 0)
        {
            throw new ModPatchException("The patch's header is not one this launcher can apply.");
        }

        return new ModPatchHeader(
            fromSize, Convert.ToHexStringLower(header.Slice(16, 32)), toSize, Convert.ToHexStringLower(header.Slice(56, 32)), segments);
    }

    /// <summary>The 96-byte header of the patch in this file.</summary>
    public static ModPatchHeader ReadHeader(string patchPath)
    {
        using var patch = new FileStream(patchPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        return ReadHeader(patch);
    }

    /// <summary>
    /// Produces the new archive at <paramref name="outputPath"/> from the old one and the patch, copying its bytes as it
    /// goes, and gives its SHA-256. <paramref name="progress"/> reports the bytes produced so far.
    /// </summary>
    public static async Task<string> ApplyAsync(
        string oldPath, string patchPath, string outputPath, IProgress<long>? progress, CancellationToken cancellation)
    {
        await using var patch = new FileStream(
            patchPath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, FileOptions.SequentialScan | FileOptions.Asynchronous);
        var header = ReadHeader(patch);
        // Checked before allocating, so a header claiming up to 4,000,000 segments cannot make the
        // table array outgrow what the file actually holds; the long multiply keeps 4,000,000 × 17
        // = 68,000,000 from overflowing.
        if ((long)header.SegmentCount * SegmentLength > patch.Length - HeaderLength)
        {
            throw new ModPatchException("The patch's segment table is cut.");
        }

        var table = new byte[(long)header.SegmentCount * SegmentLength];
        try
        {
            await patch.ReadExactlyAsync(table, cancellation).ConfigureAwait(false);
        }
        catch (EndOfStreamException)
        {
            throw new ModPatchException("The patch's segment table is cut.");
        }

        // The whole table is validated before the installed file is opened or the output created,
        // so an impossible patch leaves no partial output behind.
        var segments = ReadSegments(table, header);

        await using var old = new FileStream(oldPath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, FileOptions.Asynchronous);
        // Only the length is compared here; the installed file's SHA-256 in the header is not
        // recomputed, so a same-sized but different file is caught only by the caller comparing
        // the returned hash.
        if (old.Length != header.FromSize)
        {
            throw new ModPatchException($"The installed file is {old.Length} bytes, the patch starts from {header.FromSize}.");
        }

        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        await using var payload = new ZLibStream(patch, CompressionMode.Decompress, leaveOpen: true);
        await using var output = new FileStream(
            outputPath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, FileOptions.Asynchronous);
        var buffer = new byte[BufferSize];
        long written = 0;
        foreach (var (kind, offset, length) in segments)
        {
            // Data segments read the zlib stream strictly in table order, which must match the
            // order the creator wrote them; copy segments seek freely in the installed file.
            var source = kind == KindData ? (Stream)payload : old;
            if (kind == KindCopy)
            {
                old.Position = offset;
            }

            var left = length;
            while (left > 0)
            {
                var wanted = (int)Math.Min(left, buffer.Length);
                // ReadAsync may return fewer bytes than asked, especially from the decompressor,
                // so the loop counts down by what actually arrived.
                var read = await source.ReadAsync(buffer.AsMemory(0, wanted), cancellation).ConfigureAwait(false);
                if (read == 0)
                {
                    throw new ModPatchException(kind == KindCopy ? "The installed file ended early." : "The patch's data ended early.");
                }

                // The hash covers exactly the bytes written, in order, so the returned value can
                // be compared with the header's ToSha to detect a wrong result.
                hash.AppendData(buffer, 0, read);
                await output.WriteAsync(buffer.AsMemory(0, read), cancellation).ConfigureAwait(false);
                left -= read;
                written += read;
                progress?.Report(written);
            }
        }

        // Past the last segment there is nothing: not one byte.
        if (await payload.ReadAsync(buffer.AsMemory(0, 1), cancellation).ConfigureAwait(false) != 0)
        {
            throw new ModPatchException("The patch holds more data than its segments use.");
        }

        await output.FlushAsync(cancellation).ConfigureAwait(false);
        return Convert.ToHexStringLower(hash.GetHashAndReset());
    }

    /// <summary>
    /// The segments, read and verified against the header: two kinds only, every copied source stretch
    /// inside the installed file, no offset on data, and together the lengths of the new archive.
    /// </summary>
    private static List<(byte Kind, long Offset, long Length)> ReadSegments(byte[] table, ModPatchHeader header)
    {
        var segments = new List<(byte Kind, long Offset, long Length)>(header.SegmentCount);
        long toSize = 0;
        for (var index = 0; index < header.SegmentCount; index++)
        {
            var entry = table.AsSpan(index * SegmentLength, SegmentLength);
            var kind = entry[0];
            var offset = BinaryPrimitives.ReadInt64LittleEndian(entry.Slice(1, 8));
            var length = BinaryPrimitives.ReadInt64LittleEndian(entry.Slice(9, 8));
            // Comparing against ToSize minus the running total, rather than adding, keeps a huge
            // length from overflowing the sum; likewise offset <= FromSize - length keeps a copy
            // inside the old file without computing offset + length.
            var valid = length > 0 && length <= header.ToSize - toSize && kind switch
            {
                KindCopy => offset >= 0 && offset <= header.FromSize - length,
                KindData => offset == 0,
                _ => false,
            };
            if (!valid)
            {
                throw new ModPatchException($"Segment {index} of the patch is impossible.");
            }

            toSize += length;
            segments.Add((kind, offset, length));
        }

        // Each segment was already capped, so here only a shortfall remains: segments summing to
        // less than ToSize.
        if (toSize != header.ToSize)
        {
            throw new ModPatchException($"The patch's segments make {toSize} bytes, not the {header.ToSize} it announces.");
        }

        return segments;
    }

    /// <summary>
    /// The patch carrying <paramref name="oldPath"/>'s archive forward to <paramref name="newPath"/>'s, written to
    /// <paramref name="patchPath"/>: every stored entry's bytes unchanged since the old archive are copied from an
    /// offset there and nothing of them is kept, every entry holding new bytes is kept, and so are the bytes between entries.
    /// </summary>
    public static async Task<ModPatchStats> CreateAsync(
        string oldPath, string newPath, string patchPath, CancellationToken cancellation)
    {
        var oldLayout = ZipLayout.Read(oldPath);
        var newLayout = ZipLayout.Read(newPath);

        // The first entry of a name wins; the byte comparison below keeps a copy from naming the wrong entry's bytes.
        var oldByName = new Dictionary<string, ZipRecord>(StringComparer.Ordinal);
        foreach (var record in oldLayout.Records)
        {
            oldByName.TryAdd(record.Name, record);
        }

        // What happens to every byte of the new archive: a copy of an already installed stretch, or a chunk of data.
        var segments = new List<(byte Kind, long Offset, long NewOffset, long Length)>();
        await using var oldFile = new FileStream(oldPath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, FileOptions.Asynchronous);
        await using var newFile = new FileStream(newPath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, FileOptions.Asynchronous);
        long cursor = 0;
        foreach (var record in newLayout.Records)
        {
            // Gaps before an entry, such as local headers or padding, are carried as data since
            // their bytes are not compared.
            if (record.Offset > cursor)
            {
                AddSegment(segments, KindData, 0, cursor, record.Offset - cursor);
            }

            // The metadata checks are cheap filters; only when all match is the stored data read
            // twice and compared byte for byte.
            var unchanged = oldByName.TryGetValue(record.Name, out var old)
                && old.Crc == record.Crc && old.CompressedSize == record.CompressedSize && old.Size == record.Size
                && old.Length == record.Length
                && await SameBytesAsync(oldFile, old.Offset, newFile, record.Offset, record.Length, cancellation).ConfigureAwait(false);
            // Copies refer to the old entry's offset, so adjacent unchanged entries that were also
            // adjacent in the old archive merge into one segment.
            AddSegment(segments, unchanged ? KindCopy : KindData, unchanged ? old!.Offset : 0, record.Offset, record.Length);
            // Assumes records come in ascending offset order; an overlapping record would leave
            // cursor behind and the gap check would skip.
            cursor = record.Offset + record.Length;
        }

        // Whatever follows the last entry, such as the central directory, is always carried as
        // data.
        if (newLayout.FileLength > cursor)
        {
            AddSegment(segments, KindData, 0, cursor, newLayout.FileLength - cursor);
        }

        // Enforced here too so a patch never announces a count that ReadHeader would refuse.
        if (segments.Count > MaxSegments)
        {
            throw new InvalidDataException($"{segments.Count} segments: more than a patch may hold.");
        }

        // Hashing reads each file from position 0, so it runs after all comparisons, when the
        // streams' positions no longer matter.
        var fromSha = await HashAsync(oldFile, cancellation).ConfigureAwait(false);
        var toSha = await HashAsync(newFile, cancellation).ConfigureAwait(false);

        await using var patch = new FileStream(
            patchPath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, FileOptions.Asynchronous);
        var header = new byte[HeaderLength];
        Magic.CopyTo(header);
        // Header offsets mirror ReadHeader: 8 from size, 16 from hash, 48 to size, 56 to hash, 88
        // count, 92 compression; bytes 93–95 stay zero as the reader requires.
        BinaryPrimitives.WriteInt64LittleEndian(header.AsSpan(8), oldLayout.FileLength);
        Convert.FromHexString(fromSha).CopyTo(header.AsSpan(16));
        BinaryPrimitives.WriteInt64LittleEndian(header.AsSpan(48), newLayout.FileLength);
        Convert.FromHexString(toSha).CopyTo(header.AsSpan(56));
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(88), segments.Count);
        header[92] = CompressionZlib;
        await patch.WriteAsync(header, cancellation).ConfigureAwait(false);

        // Fits in an int because segments.Count is at most 4,000,000, so 68,000,000 bytes.
        var table = new byte[segments.Count * SegmentLength];
        for (var index = 0; index < segments.Count; index++)
        {
            var entry = table.AsSpan(index * SegmentLength, SegmentLength);
            entry[0] = segments[index].Kind;
            BinaryPrimitives.WriteInt64LittleEndian(entry.Slice(1, 8), segments[index].Offset);
            BinaryPrimitives.WriteInt64LittleEndian(entry.Slice(9, 8), segments[index].Length);
        }

        await patch.WriteAsync(table, cancellation).ConfigureAwait(false);

        await using var payload = new ZLibStream(patch, CompressionLevel.Optimal, leaveOpen: true);
        var buffer = new byte[BufferSize];
        // Data bytes go into one zlib stream in table order; the applier depends on this exact
        // order.
        foreach (var segment in segments.Where(segment => segment.Kind == KindData))
        {
            // Each data segment seeks to its place in the new file, since merged runs and copies
            // sit between them.
            newFile.Position = segment.NewOffset;
            var left = segment.Length;
            while (left > 0)
            {
                var wanted = (int)Math.Min(left, buffer.Length);
                var read = await newFile.ReadAsync(buffer.AsMemory(0, wanted), cancellation).ConfigureAwait(false);
                if (read == 0)
                {
                    throw new InvalidDataException("The new file ended early.");
                }

                await payload.WriteAsync(buffer.AsMemory(0, read), cancellation).ConfigureAwait(false);
                left -= read;
            }
        }

        // The compressor writes its last block only when disposed, before the patch is flushed and measured.
        await payload.DisposeAsync().ConfigureAwait(false);
        await patch.FlushAsync(cancellation).ConfigureAwait(false);

        // patch.Length is read after the flush so it includes the compressor's final block.
        return new ModPatchStats(
            fromSha, oldLayout.FileLength, toSha, newLayout.FileLength, segments.Count,
            segments.Where(segment => segment.Kind == KindCopy).Sum(segment => segment.Length),
            segments.Where(segment => segment.Kind == KindData).Sum(segment => segment.Length),
            patch.Length);
    }

    /// <summary>A chunk goes onto the end of the run it continues: the same kind, and for a copy, adjacent in the old archive.</summary>
    private static void AddSegment(
        List<(byte Kind, long Offset, long NewOffset, long Length)> segments,
        byte kind, long offset, long newOffset, long length)
    {
        // Zero-length chunks are dropped, as the reader rejects any segment with length 0.
        if (length <= 0)
        {
            return;
        }

        if (segments.Count > 0)
        {
            var last = segments[^1];
            // Data runs merge whenever they follow each other, since their bytes sit end to end in
            // the payload; a copy merges only when it continues the previous source stretch, e.g.
            // offset 100 length 50 followed by offset 150.
            if (last.Kind == kind && (kind == KindData || last.Offset + last.Length == offset))
            {
                segments[^1] = last with { Length = last.Length + length };
                return;
            }
        }

        segments.Add((kind, offset, newOffset, length));
    }

    private static async Task<bool> SameBytesAsync(
        FileStream a, long aOffset, FileStream b, long bOffset, long length, CancellationToken cancellation)
    {
        var left = new byte[65536];
        var right = new byte[65536];
        a.Position = aOffset;
        b.Position = bOffset;
        while (length > 0)
        {
            // ReadExactlyAsync throws on a short file instead of returning false, so a layout
            // pointing past the end fails the whole creation.
            var chunk = (int)Math.Min(length, left.Length);
            await a.ReadExactlyAsync(left.AsMemory(0, chunk), cancellation).ConfigureAwait(false);
            await b.ReadExactlyAsync(right.AsMemory(0, chunk), cancellation).ConfigureAwait(false);
            if (!left.AsSpan(0, chunk).SequenceEqual(right.AsSpan(0, chunk)))
            {
                return false;
            }

            length -= chunk;
        }

        return true;
    }

    private static async Task<string> HashAsync(FileStream file, CancellationToken cancellation)
    {
        file.Position = 0;
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(file, cancellation).ConfigureAwait(false));
    }
}

/// <summary>One entry of an archive: its name, sizes, sum, and where its bytes lie.</summary>
public sealed record ZipRecord(string Name, uint Crc, long CompressedSize, long Size, long Offset, long Length);
