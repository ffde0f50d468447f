using System.Buffers.Binary;

namespace EvsaNex.Core.Mods;

/// <summary>
/// The layout of a zip archive.
/// </summary>
/// <param name="Records">
/// The entries of the central directory, sorted by the offset of their headers, each
/// spanning up to the header of the next entry, or up to the central directory for the
/// last one.
/// </param>
/// <param name="CentralDirectoryOffset">The offset of the directory -- the end of the data.</param>
/// <param name="FileLength">The length of the file.</param>
public sealed record ZipLayout(IReadOnlyList<ZipRecord> Records, long CentralDirectoryOffset,
    long FileLength)
{
    /// <summary>Signature of the end of the central directory.</summary>
    private const uint EndSignature = 0x06054B50;

    /// <summary>Signature of the end of a zip64 central directory.</summary>
    private const uint Zip64EndSignature = 0x06064B50;

    /// <summary>Signature of the locator of the end of a zip64 central directory.</summary>
    private const uint Zip64LocatorSignature = 0x07064B50;

    /// <summary>Signature of an entry of the central directory.</summary>
    private const uint EntrySignature = 0x02014B50;

    /// <summary>Reads the layout of a zip archive.</summary>
    /// <exception cref="InvalidDataException">It is not one that we can read.</exception>
    public static ZipLayout Read(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        var length = stream.Length;

        // The end of the directory: 22 bytes and a comment of at most 64 kilobytes,
        // and the zip64 locator in front of it.
        var window = (int)Math.Min(length, 22 + 65535 + 20);
        // The window is the end record, the longest possible comment and the 20-byte zip64
        // locator: 22 + 65535 + 20 = 65577 bytes, or the whole file when it is shorter.
        var tail = new byte[window];
        stream.Position = length - window;
        stream.ReadExactly(tail);

        var end = -1;
        // Searched backwards from the last place a 22-byte record can start, so the record nearest
        // the end wins over a signature inside the comment.
        for (var at = window - 22; at >= 0; at--)
            if (BinaryPrimitives.ReadUInt32LittleEndian(tail.AsSpan(at)) == EndSignature)
            {
                end = at;
                break;
            }

        if (end < 0)
            throw new InvalidDataException("No end of central directory: not a zip archive.");

        // In the end record, bytes 4 and 6 hold disk numbers, 10 the entry count, 12 the directory
        // size and 16 its offset.
        var span = tail.AsSpan(end);
        long entries = BinaryPrimitives.ReadUInt16LittleEndian(span[10..]);
        long size = BinaryPrimitives.ReadUInt32LittleEndian(span[12..]);
        long offset = BinaryPrimitives.ReadUInt32LittleEndian(span[16..]);

        if (BinaryPrimitives.ReadUInt16LittleEndian(span[4..]) != 0 ||
            BinaryPrimitives.ReadUInt16LittleEndian(span[6..]) != 0)
            throw new InvalidDataException("A split zip archive.");

        // Any of these fields at its all-ones value means the true value lives in the zip64 end
        // record.
        if (entries == 0xFFFF || size == 0xFFFFFFFF || offset == 0xFFFFFFFF)
        {
            // A zip64 archive.
            if (end < 20 || BinaryPrimitives.ReadUInt32LittleEndian(tail.AsSpan(end - 20)) != Zip64LocatorSignature)
                throw new InvalidDataException("A ZIP64 archive without its locator.");

            var at = BinaryPrimitives.ReadInt64LittleEndian(tail.AsSpan(end - 20 + 8));
            var record = new byte[56];
            stream.Position = at;
            stream.ReadExactly(record);
            if (BinaryPrimitives.ReadUInt32LittleEndian(record) != Zip64EndSignature)
                throw new InvalidDataException("A ZIP64 end record that is not one.");

            // The zip64 end record holds the entry count at 32, the directory size at 40 and its
            // offset at 48.
            entries = BinaryPrimitives.ReadInt64LittleEndian(record.AsSpan(32));
            size = BinaryPrimitives.ReadInt64LittleEndian(record.AsSpan(40));
            offset = BinaryPrimitives.ReadInt64LittleEndian(record.AsSpan(48));
        }

        // Written as offset > length - size so that a huge size cannot overflow the sum; size must
        // also fit one array.
        if (offset < 0 || size < 0 || offset > length - size || size > int.MaxValue ||
            entries > size / 46) // Each entry takes at least 46 bytes.
            throw new InvalidDataException("The central directory does not fit in the file.");

        var directory = new byte[size];
        stream.Position = offset;
        stream.ReadExactly(directory);

        // Safe to cast: entries is at most size / 46, and size is within int range.
        var raw = new List<(string, uint, long, long, long)>((int)entries);
        var entryAt = 0;
        for (long no = 0; no < entries; no++)
        {
            var entry = directory.AsSpan(entryAt);
            if (entry.Length < 46 || BinaryPrimitives.ReadUInt32LittleEndian(entry) != EntrySignature)
                throw new InvalidDataException($"Central directory entry {no} is not one.");

            var crc = BinaryPrimitives.ReadUInt32LittleEndian(entry[16..]);
            long compressed = BinaryPrimitives.ReadUInt32LittleEndian(entry[20..]);
            long uncompressed = BinaryPrimitives.ReadUInt32LittleEndian(entry[24..]);
            var nameBytes = BinaryPrimitives.ReadUInt16LittleEndian(entry[28..]);
            var extra = BinaryPrimitives.ReadUInt16LittleEndian(entry[30..]);
            var comment = BinaryPrimitives.ReadUInt16LittleEndian(entry[32..]);
            long position = BinaryPrimitives.ReadUInt32LittleEndian(entry[42..]);

            // Each entry is 46 fixed bytes followed by its name, extra field and comment, in that
            // order.
            if (entry.Length < 46 + nameBytes + extra + comment)
                throw new InvalidDataException($"Central directory entry {no} is cut.");

            var name = System.Text.Encoding.Latin1.GetString(entry.Slice(46, nameBytes));
            var extras = entry.Slice(46 + nameBytes, extra);

            // The zip64 extra field, which carries what does not fit in 32 bits.
            while (extras.Length >= 4)
            {
                var signature = BinaryPrimitives.ReadUInt16LittleEndian(extras);
                var fieldLength = BinaryPrimitives.ReadUInt16LittleEndian(extras[2..]);
                // A field that claims more than remains is cut to what remains, so a bad length
                // never reads past the entry.
                var field = extras.Slice(4, Math.Min(fieldLength, extras.Length - 4));

                if (signature == 0x0001)
                {
                    // The zip64 field holds only the values whose 32-bit slot is all ones, in the
                    // order uncompressed, compressed, offset; a field with all three takes 24
                    // bytes.
                    var needed = (uncompressed == 4294967295 ? 1 : 0) +
                                 (compressed == 4294967295 ? 1 : 0) +
                                 (position == 4294967295 ? 1 : 0);
                    if (field.Length < needed * 8)
                        throw new InvalidDataException($"The ZIP64 field of entry {no} is cut.");

                    var fieldAt = 0;
                    if (uncompressed == 4294967295) { uncompressed = BinaryPrimitives.ReadInt64LittleEndian(field[fieldAt..]); fieldAt += 8; }
                    if (compressed == 4294967295) { compressed = BinaryPrimitives.ReadInt64LittleEndian(field[fieldAt..]); fieldAt += 8; }
                    if (position == 4294967295) position = BinaryPrimitives.ReadInt64LittleEndian(field[fieldAt..]);
                }

                // Clamped so that an overlong field ends the loop instead of slicing out of range.
                extras = extras.Slice(Math.Min(extras.Length, 4 + fieldLength));
            }

            // Every header must start before the central directory, which is where the data ends.
            if (position < 0 || position >= offset)
                throw new InvalidDataException($"Entry {no} starts outside the archive's data.");

            raw.Add((name, crc, compressed, uncompressed, position));
            entryAt += 46 + nameBytes + extra + comment;
        }

        // Sorted by their position, each entry spanning up to the start of the next one,
        // or up to the central directory for the last one.
        var ordered = raw.OrderBy(entry => entry.Item5).ToList();
        var records = new List<ZipRecord>(ordered.Count);
        for (var no = 0; no < ordered.Count; no++)
        {
            // The span of an entry runs to the next header, so entries sharing a position would
            // give a zero span and are refused.
            long entryEnd = no + 1 < ordered.Count ? ordered[no + 1].Item5 : offset;
            var (name, crc, compressed, uncompressed, position) = ordered[no];

            if (entryEnd <= position)
                throw new InvalidDataException($"Two entries of the archive start at {position}.");

            records.Add(new ZipRecord(name, crc, compressed, uncompressed, position, entryEnd - position));
        }

        return new ZipLayout(records, offset, length);
    }
}
