using System.Net.Http.Headers;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Workshop;

namespace EvsaNex.Core.Mods;

/// <summary>The authorisations and settings one download accepts, as given by
/// the caller.</summary>
public sealed record ModInstallOptions
{
    /// <summary>The signed-in user's grant, with the Bearer scheme.</summary>
    public AuthenticationHeaderValue? Grant { get; init; }

    /// <summary>Another source of grants. Optional.</summary>
    public ModGrantSource? Grants { get; init; }

    /// <summary>The patches on the way to the target build. Empty: a full
    /// file.</summary>
    public IReadOnlyList<ModDelta> Deltas { get; init; } = Array.Empty<ModDelta>();

    /// <summary>Where a patch is fetched and applied.</summary>
    public string PatchFolder { get; init; } = "";

    /// <summary>Other addresses of the same file, tried last, without a grant,
    /// when the given ones fail. Empty: none.</summary>
    public IReadOnlyList<Uri> AlternateSources { get; init; } = Array.Empty<Uri>();

    /// <summary>How many times the whole operation is tried, with a pause in
    /// between.</summary>
    public int Attempts { get; init; } = 3;
    /// <summary>
    /// The pause between two attempts of the whole operation.
    /// </summary>
    public TimeSpan RetryDelay { get; init; } = TimeSpan.FromSeconds(3);

    /// <summary>The diagnostic channel.</summary>
    public Action<string>? Log { get; init; }

    /// <summary>Whether a managed grant was given.</summary>
    internal bool MembersOnly => Grant is not null;
}
