/*
 * Decodes a fixed-layout, little-endian byte block into a TelemetrySnapshot, or returns null when
 * the block is invalid or inactive. Parse first checks the header, then reads each field at a
 * fixed offset through the U32, F32, F64 and Text helpers. It builds a JobSnapshot only when the
 * job flag is set. When the optional extension region at offset 656 is present, it also reads the
 * extra job fields and calls Details for TruckDetails. The helpers turn non-finite floats into
 * zero and read NUL-terminated UTF-8 strings.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace EvsaNex.Core.Telemetry;

public static class TelemetryBlock
{
    public const string MappingName = "Local\\OverdriveQuebecTelemetry";
    public const string HarnessMappingName = "Local\\OverdriveQuebecTelemetryTestHarness";
    public const int MappingSize = 1024;
    public const int Size = 656;
    public const uint LayoutVersion = 1;
    public const int SequenceOffset = 16;

    public const int ExtensionOffset = 656;
    public const uint ExtensionLayout = 2;
    public const int ExtensionSize = 304;
    /// <summary>
    /// The base block plus the extension is 656 + 304 = 960 bytes, which fits within MappingSize.
    /// </summary>
    public const int FullSize = ExtensionOffset + ExtensionSize;

    const uint ExtMandatoryBreak = 1 << 0;
    /// <summary>
    /// Bits 24-26 belong to the flags word at offset 20; bits 27-28 belong to the game flags word
    /// at offset 180.
    /// </summary>
    const uint FlagActive = 1 << 0;
    const uint FlagPaused = 1 << 1;
    const uint FlagHasJob = 1 << 2;
    const uint JobCargoLoaded = 1 << 0;
    const uint JobSpecial = 1 << 1;

    static readonly byte[] Magic = "OVQTELE1"u8.ToArray();

    public static TelemetrySnapshot? Parse(ReadOnlySpan<byte> block)
    {
        // Returns null instead of throwing when the span is shorter than 656 bytes, the first 8
        // bytes differ from Magic, the version at 8 is not 1, or the declared size at 12 is not
        // 656.
        if (block.Length < Size || !block[..8].SequenceEqual(Magic) ||
            U32(block, 8) != LayoutVersion || U32(block, 12) != Size)
            return null;
        uint flags = U32(block, 20);
        if ((flags & FlagActive) == 0) return null;
        // A bare 656-byte span never has the extension, because it needs 960 bytes plus an
        // extension header at 656 that reports layout at least 2 and size at least 304.
        var hasExtension = block.Length >= FullSize && U32(block, ExtensionOffset) >= ExtensionLayout && U32(block, ExtensionOffset + 4) >= ExtensionSize;
        uint gameFlags = U32(block, 180);
        // The unsigned values at 184 and 172 are clamped before the casts so they cannot wrap; for
        // example, 0xFFFFFFFF becomes 2147483647. Without the extension, the extension fields fall
        // back to an empty string and zeros.
        var job = (flags & FlagHasJob) == 0 ? null : new JobSnapshot(
            Text(block, 200, 64), F32(block, 156), Text(block, 264, 64), Text(block, 328, 64),
            Text(block, 392, 64), Text(block, 456, 64),
            (long)Math.Min(BinaryPrimitives.ReadUInt64LittleEndian(block[184..]), long.MaxValue),
            (int)Math.Min(U32(block, 172), int.MaxValue), U32(block, 176), Text(block, 520, 32),
            (gameFlags & JobCargoLoaded) != 0, (gameFlags & JobSpecial) != 0,
            hasExtension ? Text(block, 720, 64) : "",
            hasExtension ? Math.Max(0, F32(block, 696)) : 0,
            hasExtension ? (int)Math.Min(U32(block, 700), int.MaxValue) : 0);
        var details = hasExtension ? Details(block) : null;
        // Arguments are positional, so their order must match the TelemetrySnapshot parameter list
        // exactly.
        return new TelemetrySnapshot(
            BinaryPrimitives.ReadUInt64LittleEndian(block[24..]), BinaryPrimitives.ReadUInt64LittleEndian(block[32..]),
            (flags & FlagPaused) != 0, U32(block, 40), F32(block, 44),
            F64(block, 48), F64(block, 56), F64(block, 64), F64(block, 72),
            F32(block, 80), F32(block, 84), F32(block, 88), F32(block, 92), F32(block, 96), F32(block, 100), F32(block, 104),
            F32(block, 108), F32(block, 112), F32(block, 116),
            new WearSnapshot(F32(block, 120), F32(block, 124), F32(block, 128), F32(block, 132), F32(block, 136),
                F32(block, 140), F32(block, 144), F32(block, 148), F32(block, 152)),
            BinaryPrimitives.ReadInt32LittleEndian(block[160..]), BinaryPrimitives.ReadInt32LittleEndian(block[164..]),
            (TruckSwitches)U32(block, 168), job, Text(block, 552, 16), U32(block, 192), U32(block, 196),
            Text(block, 568, 32), Text(block, 600, 56), details);
    }

    /// <summary>
    /// Only called once the extension checks have passed, so every read up to byte 960 is in range.
    /// Bit 0 of the word at 664 decides whether the colour is present.
    /// </summary>
    static TruckDetails Details(ReadOnlySpan<byte> block)
    {
        uint flags = U32(block, 664);
        var make = Text(block, 704, 16);
        double fuel = Clamp01(F32(block, 672)), damage = Clamp01(F32(block, 676));
        uint axles = U32(block, 680);
        double width = F32(block, 684), length = F32(block, 688), mass = F32(block, 692);
        int? color = (flags & 1) == 0 ? null : BinaryPrimitives.ReadInt32LittleEndian(block[668..]);
        return new TruckDetails(make, fuel, damage, axles, width, length, mass, color, Text(block, 784, 32), Text(block, 816, 64),
            PlateKeyOf(Text(block, 928, 32), Text(block, 880, 48)), Text(block, 928, 32));
    }

    /// <summary>
    /// When no key is given, the shared IO.PseudonymKey.Process is used.
    /// </summary>
    public static string PlateKeyOf(string country, string plate, IO.PseudonymKey? key = null) => (key ?? IO.PseudonymKey.Process).Plate(country, plate);

    static double Clamp01(double value) => Math.Clamp(value, 0, 1);
    /// <summary>
    /// Reads the counter at offset 16 without checking the header, and throws if the span has fewer
    /// than 20 bytes.
    /// </summary>
    public static int Sequence(ReadOnlySpan<byte> block) => BinaryPrimitives.ReadInt32LittleEndian(block[SequenceOffset..]);
    static uint U32(ReadOnlySpan<byte> block, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(block[offset..]);
    static double F32(ReadOnlySpan<byte> block, int offset)
    {
        float v = BinaryPrimitives.ReadSingleLittleEndian(block[offset..]);
        // NaN and infinities become 0, so later arithmetic always sees finite values.
        return float.IsFinite(v) ? v : 0f;
    }
    static double F64(ReadOnlySpan<byte> block, int offset)
    {
        double v = BinaryPrimitives.ReadDoubleLittleEndian(block[offset..]);
        return double.IsFinite(v) ? v : 0;
    }
    /// <summary>
    /// Takes bytes up to the first NUL, or the whole field when there is none; the 32-byte field at
    /// 928 ends exactly at byte 960.
    /// </summary>
    static string Text(ReadOnlySpan<byte> block, int offset, int capacity)
    {
        var slice = block.Slice(offset, capacity);
        int n = slice.IndexOf((byte)0);
        return Encoding.UTF8.GetString(n < 0 ? slice : slice[..n]);
    }
}
