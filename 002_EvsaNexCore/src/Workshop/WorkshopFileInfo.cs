namespace EvsaNex.Core.Workshop;

/// <summary>What the Workshop tells about one file: its id, shown title, size in bytes, last update
/// (null when unknown) and preview image (null when absent or not a Steam image).</summary>
public sealed record WorkshopFileInfo(
    string Id,
    string Title,
    long SizeBytes,
    DateTimeOffset? Updated,
    Uri? PreviewUrl);
