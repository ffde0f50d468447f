namespace EvsaNex.Core.Update;

/// <summary>
/// The release the update feed publishes: the launcher as a single file, pinned by size and
/// SHA-256, and, for folder installs, the whole folder as a zip.
/// </summary>
public sealed record UpdateFeed(Version Version, Uri Url, long SizeBytes, string Sha256, string? Notes = null)
{
    /// <summary>A running version below this one must update before anything else.</summary>
    public Version? MinimumVersion { get; init; }

    /// <summary>The folder package of the release, when one is published.</summary>
    public Package? Zip { get; init; }

    /// <summary>One downloadable file of a release, pinned by size and SHA-256.</summary>
    public sealed record Package(Uri Url, long SizeBytes, string Sha256);
}
