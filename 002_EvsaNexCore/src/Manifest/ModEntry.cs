using System.Linq;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// A mod in the pack manifest. Url, FileName and WorkshopId are each nullable, so a caller checks
/// the one its Source uses before relying on it.
/// </summary>
public sealed record ModEntry(
    string Name,
    string Version,
    ModSource Source,
    bool Required,
    int LoadOrder,
    string? WorkshopId,
    string? FileName,
    Uri? Url,
    string? Sha256,
    long SizeBytes
)
{
    /// <summary>
    /// Upper bound on Mirrors; nothing in this record enforces it, so the manifest loader or its
    /// validation is where it has to hold.
    /// </summary>
    public const int MaxMirrors = 3;

    /// <summary>
    /// Additional download addresses for the same payload, tried after <see cref="Url"/> when it is
    /// unreachable. Every mirror must carry the same <see cref="Sha256"/> as the primary address.
    /// </summary>
    public IReadOnlyList<Uri> Mirrors { get; init; } = Array.Empty<Uri>();

    /// <summary>The primary address, then each mirror, in the order they should be tried.</summary>
    public IReadOnlyList<Uri> DownloadAddresses =>
        Url is null
            ? Array.Empty<Uri>()
            : new[] { Url }.Concat(Mirrors).ToArray();

    /// <summary>
    /// Null means no ordering risk is recorded for this entry.
    /// </summary>
    public ModOrderRisk? OrderRisk { get; init; }

    /// <summary>
    /// Free text shown beside the order hint; null when there is nothing to say.
    /// </summary>
    public string? OrderNote { get; init; }

    /// <summary>
    /// Names the mods this entry sits above when both are installed. Empty by default, so callers
    /// can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<string> OrderAgainst { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Describes what a chosen mod is; whether it installs on its own is decided by
    /// InstallByDefault, not by this.
    /// </summary>
    public string? Role { get; init; }

    /// <summary>
    /// How this entry defaults when it is not declined, decoupled from <see cref="Required"/>:
    /// a REQUIRED entry always installs and never consults this field, so
    /// <c>Required</c> and <c>InstallByDefault</c> deliberately carry two different meanings.
    ///
    /// * <c>InstallByDefault = true</c> on an OPTIONAL entry — installs unless the player opts out.
    /// * <c>InstallByDefault = false</c> on an OPTIONAL entry (the default) — only installed when
    ///   explicitly asked for.
    ///
    /// * <c>Role</c> says WHAT a chosen mod is; this says WHETHER it arrives on its own.
    /// </summary>
    public bool InstallByDefault { get; init; }

    /// <summary>
    /// The condition under which this entry is installed as a companion of another mod.
    /// <see cref="OrderAgainst"/> says which mods it sits above when both are installed, which is
    /// ordering; this says whether it is installed at all.
    /// </summary>
    public ModInstallCondition? InstallWhen { get; init; }

    /// <summary>
    /// Whether this entry is installed absent an explicit choice — the single question the whole
    /// selection pipeline turns on, here so every caller asks it the same way rather than
    /// re-deriving it differently.
    /// </summary>
    public bool IsWantedBy(IReadOnlyCollection<string> declined) =>
        Required ||
        (InstallByDefault &&
            (FileName is null || declined?.Contains(FileName, StringComparer.OrdinalIgnoreCase) != true));

    /// <summary>
    /// <c>IsWantedBy(declined)</c>, ALSO honouring a companion's availability condition. Separate
    /// so every caller that ignores <see cref="InstallWhen"/> keeps meaning exactly what it always
    /// did. An entry with an <see cref="InstallWhen"/> whose condition did not hold is NOT wanted.
    /// </summary>
    public bool IsWantedBy(IReadOnlyCollection<string> declined, InstallConditionResult? condition) =>
        IsWantedBy(declined) && (InstallWhen is null || (condition?.Holds ?? false));

    /// <summary>
    /// A stable handle for logs and progress lines, since a FileName entry has no WorkshopId. One
    /// definition so a selection line and the matching install line cannot disagree about which
    /// mod they mean.
    /// </summary>
    public string? LogId =>
        Source != ModSource.Workshop
            ? (FileName is not null ? Path.GetFileNameWithoutExtension(FileName) : null)
            : WorkshopId;
}

/// <summary>
/// The workshop folders whose presence decides a companion mod, plus the id of the parent those
/// folders belong to.
/// </summary>
public sealed record ModInstallCondition(string WorkshopId, IReadOnlyList<string> Paths);

/// <summary>
/// The outcome of <see cref="EvsaNex.Core.ModsetCatalog.EvaluateInstallCondition"/>, carried
/// rather than a bare bool because the text printed beside the result depends on WHY it did not
/// hold, and a caller wants to act on that too.
/// </summary>
public sealed record InstallConditionResult(
    InstallConditionState State, string Partner, string? Detail = null)
{
    /// <summary>
    /// Only the Holds state counts; every other state, including any added later, means the
    /// companion is not installed.
    /// </summary>
    public bool Holds => State == InstallConditionState.Holds;
}
