using EvsaNex.Core.Checks;

namespace EvsaNex.Core.Mods;

/// <summary>
/// The mods that have to be fetched, and their progression between them.
/// </summary>
/// <param name="Fixes">The mods to fetch.</param>
public sealed record ModUpdateSet(IReadOnlyList<FixAction.DownloadMod> Fixes)
{
    /// <summary>How many mods there are in <see cref="Fixes"/>.</summary>
    public int Count => Fixes.Count;

    /// <summary>The size of all those mods.</summary>
    public long TotalBytes => Fixes.Sum(fix => fix.Mod.SizeBytes);

    /// <summary>
    /// The version of these mods, if they all share one.
    /// </summary>
    public string? SharedVersion
    {
        get
        {
            var versions = Fixes.Select(fix => fix.Mod.Version).Distinct().ToList();
            // Distinct compares versions ordinally; an empty set gives no shared version.
            return versions.Count == 1 ? Fixes[0].Mod.Version : null;
        }
    }

    /// <summary>
    /// What these mods have in common in their name, or nothing.
    /// </summary>
    public string? FamilyName
    {
        get
        {
            var names = Fixes.Select(fix => FamilyOf(fix.Mod.Name)).Distinct().ToList();
            // Each name is cut at the first " — ", so "Pack — Trucks" and "Pack — Trailers" share
            // the family "Pack".
            return names.Count == 1 ? names[0] : null;
        }
    }

    /// <summary>
    /// The mods that remain once the first <paramref name="installed"/> ones are done,
    /// or nothing when none remain.
    /// </summary>
    public ModUpdateSet? Rest(int installed) => installed >= Count
        ? null
        : new ModUpdateSet(Fixes.Skip(installed).ToList());

    /// <summary>The size of the mods that are before this one.</summary>
    public long BytesBefore(int index) => Fixes.Take(index).Sum(fix => fix.Mod.SizeBytes);

    /// <summary>
    /// The progression of the whole, according to that of one mod.
    /// </summary>
    public double Fraction(int index, ModInstallProgress step) => TotalBytes > 0
        ? Math.Clamp((BytesBefore(index) + step.Fraction * Fixes[index].Mod.SizeBytes) / TotalBytes, 0, 1)
        : (index + step.Fraction) / Count;

    /// <summary>Whether every mod of this set is also in <paramref name="other"/>.</summary>
    public bool IsWithin(ModUpdateSet? other) =>
        other is not null && Fixes.All(fix => other.Fixes.Any(known => known.Mod == fix.Mod));

    /// <summary>What separates the family of a mod from the rest of its name.</summary>
    private const string FamilySeparator = " — ";

    /// <summary>The family part of a mod's name, or its whole name.</summary>
    private static string FamilyOf(string name)
    {
        var at = name.IndexOf(FamilySeparator, StringComparison.Ordinal);
        return at >= 0 ? name[..at] : name;
    }
}
