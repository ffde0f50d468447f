namespace EvsaNex.Core.Manifest;

/// <summary>Where a manifest came from, and whether it was required to be signed.</summary>
public sealed record LoadedManifest(CommunityManifest Manifest, ManifestOrigin Origin, string? Reason = null)
{
    /// <summary>Whether the manifest was read from a local file rather than downloaded.</summary>
    public bool IsLocalFile { get; init; }

    /// <summary>Whether a signature was required and checked for this manifest.</summary>
    public bool IsSigned { get; init; }
}
