using System.Runtime.Versioning;

namespace EvsaNex.Core.Telemetry;

/// <summary>
/// The plugin's one-way memory, read without locks. The plugin writes a
/// sequence number before and after changing its contents: odd or changed
/// means the reader must discard the attempt.
/// </summary>
[SupportedOSPlatform("windows")]
public static class SharedTelemetry
{
    private const int Attempts = 4;

    public static TelemetrySnapshot? Read() => Read("Local\\OverdriveQuebecTelemetry");

    public static TelemetrySnapshot? Read(string mappingName)
    {
        try
        {
            using var mapping = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(
                mappingName, System.IO.MemoryMappedFiles.MemoryMappedFileRights.Read);
            using var view = mapping.CreateViewAccessor(0, TelemetryBlock.MappingSize,
                System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read);
            // The block is the first 960 bytes of the 1024-byte view and includes the sequence
            // number at offset 16.
            var block = new byte[TelemetryBlock.FullSize];
            for (var attempt = 0; attempt < Attempts; attempt++)
            {
                // The sequence is read before and after the copy; an odd value means a write is in
                // progress, a changed one means the copy may mix two states.
                var before = view.ReadInt32(TelemetryBlock.SequenceOffset);
                view.ReadArray(0, block, 0, block.Length);
                if ((before & 1) == 0 && view.ReadInt32(TelemetryBlock.SequenceOffset) == before)
                    return TelemetryBlock.Parse(block);
            }
        }
        catch (Exception failure) when (failure is FileNotFoundException
            or IOException or UnauthorizedAccessException)
        {
            // game not running
        }
        // All attempts torn, or no mapping to open, both read as no block.
        return null;
    }
}
