namespace EvsaNex.Core.Manifest;

/// <summary>Music track.</summary>
public sealed record MusicTrack(
    string File,
    string Title,
    string Credit,
    string Licence,
    double TitleHitSeconds,
    /// <summary>Absent (null) = loop from start.</summary>
    double? LoopStartSeconds,
    double? LoopEndSeconds,
    /// <summary>Gain offset applied on top of the cue's configured gain.</summary>
    double GainDb
)
{
    /// <summary>
    /// HTTPS URL where this entry's file can be downloaded: the public 
    /// <c>url</c> field in the R2 index. Null for entries without it. This is possible when the
    /// source is already present on disk.
    /// </summary>
    public Uri? Url { get; init; }

    /// <summary>
    /// Integrity metadata. Required on entries that could be downloaded.
    /// </summary>
    public string? Sha256 { get; init; }

    /// <summary>
    /// Download size, in bytes.
    /// </summary>
    public long SizeBytes { get; init; }

    /// <summary>True if this track can be downloaded: it has a URL and it has a verifiable size + hash.</summary>
    public bool CanBeDownloaded => Url is not null && Sha256 is not null && SizeBytes > 0;
}

/// <summary>
/// Download entry with a required hash; every parameter here is non-nullable, unlike the optional
/// Url and Sha256 on MusicTrack.
/// </summary>
public sealed record MusicDownload(string File, string Title, string Sha256, long SizeBytes)
{
    /// <summary>
    /// True only when the size is positive; a zero or negative size marks the entry as not
    /// downloadable.
    /// </summary>
    public bool CanBeDownloaded => Sha256 is not null && SizeBytes > 0;
}
