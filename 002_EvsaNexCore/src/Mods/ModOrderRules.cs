/*
 * Checks the game's active mod list against a community manifest and returns findings sorted by
 * severity. Evaluate first finds local packages that copy one of the team's direct mods, then runs
 * each rule over the manifest and active list. Copies are reported once as duplicates and kept out
 * of the checks for unlisted mods. Manifest entries are matched to active mods only through
 * PositionOf and IsSame. The manifest's OnlyListedMods flag decides whether unlisted mods are
 * Foreign warnings or Info findings about where they sit.
 */
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Mods;

/// <summary>
/// Compares the mod list the game passes away with the one the community expects, and says what is
/// wrong, without touching the mods.
/// </summary>
public static class ModOrderRules
{
    public static IReadOnlyList<ModOrderFinding> Evaluate(CommunityManifest manifest, IReadOnlyList<ActiveMod> active)
    {
        // Entries with Source Direct are the team's own mods; the order, version, copy and stub
        // rules look only at these.
        var ours = manifest.Mods.Where(mod => mod.Source == ModSource.Direct).ToList();
        // Computed before the rules so that the copied packages can be excluded from the Foreign
        // and UnknownAbove checks below.
        var copies = Copies(manifest, ours, active);

        var findings = new List<ModOrderFinding>();
        findings.AddRange(Missing(manifest, active));
        findings.AddRange(RiskyAbove(manifest, ours, active));
        findings.AddRange(Retired(manifest, active));
        findings.AddRange(Outdated(ours, active));

        // A copy of one of the team's mods is named once here, and the lists below leave it out.
        findings.AddRange(copies.Select(copy => new ModOrderFinding(ModOrderRule.Duplicate, ModOrderSeverity.Warning, copy.Of.Name, Note: copy.Mod.Id)));
        var unexplained = copies.Select(copy => copy.Mod).ToHashSet();

        // With OnlyListedMods every unlisted active mod is a warning; otherwise an unlisted mod is
        // only reported, as Info, when it sits at a higher index than some required mod.
        findings.AddRange(manifest.OnlyListedMods
            ? Foreign(manifest, active, unexplained)
            : UnknownAbove(manifest, ours, active, unexplained));

        if (manifest.OnlyListedMods)
        {
            // Stubs are reported only in OnlyListedMods mode; otherwise an active optional mod of
            // the team's raises nothing here.
            findings.AddRange(ObsoleteStub(ours, active));
        }

        findings.AddRange(Conditional(manifest, ours, active));

        // OrderByDescending is a stable sort, so findings of equal severity keep the order in
        // which the rules above added them.
        return [.. findings.OrderByDescending(finding => finding.Severity)];
    }

    /// <summary>
    /// A mod that is installed only because something else is subscribed notices the difference:
    /// shown next to its subscriber it is optional content, shown on its own it reads as one of
    /// the team's required mods and needs an answer.
    /// </summary>
    private static IEnumerable<ModOrderFinding> Conditional(CommunityManifest manifest, List<ModEntry> ours, IReadOnlyList<ActiveMod> active)
    {
        // Each conditional mod is checked only while active; its partner is looked up among the
        // manifest's Workshop entries by WorkshopId.
        foreach (var mod in ours.Where(mine => mine.InstallWhen is not null))
        {
            var at = PositionOf(mod, active);
            if (at < 0)
            {
                continue;
            }

            var partner = manifest.Mods.FirstOrDefault(entry => entry.Source == ModSource.Workshop && entry.WorkshopId == mod.InstallWhen!.WorkshopId);
            // A partner absent from the manifest is treated like an inactive one, and the note
            // falls back to the raw Workshop id.
            if (partner is null || PositionOf(partner, active) < 0)
            {
                yield return new ModOrderFinding(ModOrderRule.PartnerInactive, ModOrderSeverity.Warning, mod.Name, Note: partner?.Name ?? $"Workshop {mod.InstallWhen!.WorkshopId}");
            }

            // Among the team's mods with a smaller LoadOrder, picks the one active at the highest
            // index past this mod. Example: this mod at index 2, mods with lower LoadOrder at
            // indexes 4 and 7, so the one at 7 is named.
            var below = ours
                .Where(mine => mine.LoadOrder < mod.LoadOrder)
                .Select(mine => (mine, position: PositionOf(mine, active)))
                .Where(pair => pair.position > at)
                .OrderByDescending(pair => pair.position)
                .FirstOrDefault();

            // With no match FirstOrDefault gives the default tuple, whose mine is null.
            if (below.mine is not null)
            {
                yield return new ModOrderFinding(ModOrderRule.BelowModule, ModOrderSeverity.Warning, mod.Name, below.mine.Name);
            }
        }
    }

    /// <summary>The most severe finding, or null when there is none.</summary>
    public static ModOrderSeverity? Worst(IReadOnlyList<ModOrderFinding> findings) => findings.Count == 0 ? null : findings.Max(finding => finding.Severity);

    /// <summary>
    /// Linear search returning the first matching index, or -1 when the entry is not active;
    /// callers test the sign.
    /// </summary>
    public static int PositionOf(ModEntry mod, IReadOnlyList<ActiveMod> active)
    {
        for (var index = 0; index < active.Count; index++)
        {
            if (IsSame(mod, active[index]))
            {
                return index;
            }
        }

        return -1;
    }

    private static bool IsSame(ModEntry mod, ActiveMod active)
    {
        // An entry without a LogId never matches. Workshop entries match only Workshop active
        // mods, and entries of any other source match only Local ones; ids compare
        // case-insensitively.
        if (mod.LogId is { } id && (mod.Source == ModSource.Workshop ? active.Source == ActiveModSource.Workshop : active.Source == ActiveModSource.Local))
        {
            return string.Equals(id, active.Id, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    /// <summary>
    /// A required mod that is not active is Danger when it is one of the team's direct mods and
    /// Warning for any other source.
    /// </summary>
    private static IEnumerable<ModOrderFinding> Missing(CommunityManifest manifest, IReadOnlyList<ActiveMod> active) =>
        manifest.Mods
            .Where(mod => mod.Required && PositionOf(mod, active) < 0)
            .Select(mod => new ModOrderFinding(
                ModOrderRule.Missing,
                mod.Source == ModSource.Direct ? ModOrderSeverity.Danger : ModOrderSeverity.Warning,
                mod.Name));

    private static IEnumerable<ModOrderFinding> RiskyAbove(CommunityManifest manifest, List<ModEntry> ours, IReadOnlyList<ActiveMod> active)
    {
        // Nothing is reported when the risky mod is inactive, since riskyAt is then -1 and fails
        // the test below.
        foreach (var risky in manifest.Mods.Where(mod => mod.OrderRisk is not null))
        {
            var riskyAt = PositionOf(risky, active);
            // Candidates are the team's mods meant to load after the risky one, limited to the
            // OrderAgainst file names when that list is not empty. Example: risky mod at index 5,
            // a candidate at index 1, so 5 > 1 and a finding is made.
            var module = ours
                .Where(mine => mine.LoadOrder > risky.LoadOrder && (risky.OrderAgainst.Count == 0 || risky.OrderAgainst.Contains(mine.FileName ?? string.Empty, StringComparer.OrdinalIgnoreCase)))
                .FirstOrDefault(mine =>
                {
                    var at = PositionOf(mine, active);
                    return riskyAt >= 0 && at >= 0 && riskyAt > at;
                });

            if (module is not null)
            {
                yield return new ModOrderFinding(ModOrderRule.RiskyAbove, risky.OrderRisk == ModOrderRisk.Crash ? ModOrderSeverity.Danger : ModOrderSeverity.Warning, risky.Name, Above: module.Name, Note: risky.OrderNote);
            }
        }
    }

    /// <summary>
    /// One finding per retired entry, however many local active mods it matches; IsTest chooses
    /// between the two rule kinds.
    /// </summary>
    private static IEnumerable<ModOrderFinding> Retired(CommunityManifest manifest, IReadOnlyList<ActiveMod> active) =>
        manifest.RetiredMods
            .Where(retired => active.Any(mod => mod.Source == ActiveModSource.Local && retired.Matches(mod.Id)))
            .Select(retired => new ModOrderFinding(retired.IsTest ? ModOrderRule.TestActive : ModOrderRule.RetiredActive, ModOrderSeverity.Warning, retired.Name, Note: retired.Note));

    private static IEnumerable<ModOrderFinding> Outdated(List<ModEntry> ours, IReadOnlyList<ActiveMod> active)
    {
        foreach (var mine in ours)
        {
            var at = PositionOf(mine, active);
            // Only active mods are compared; the loaded version comes from the active entry at the
            // found index.
            if (at >= 0 && GameVersion.IsOlder(active[at].Version, mine.Version))
            {
                yield return new ModOrderFinding(ModOrderRule.Outdated, ModOrderSeverity.Warning, mine.Name, Loaded: active[at].Version, Expected: mine.Version);
            }
        }
    }

    /// <summary>
    /// A copy of one of the team's mods, delivered as its own package, as <c>author.test-42.scs</c>.
    /// Besides a matching name, only a version suffix after the team's id counts.
    /// </summary>
    private sealed record Copy(ActiveMod Mod, ModEntry Of);

    private static List<Copy> Copies(CommunityManifest manifest, List<ModEntry> ours, IReadOnlyList<ActiveMod> active)
    {
        var copies = new List<Copy>();
        // Only local packages can be copies. Packages that already are one of the team's mods or
        // match a retired entry are skipped.
        foreach (var mod in active.Where(mod => mod.Source == ActiveModSource.Local))
        {
            if (ours.Any(mine => IsSame(mine, mod)))
            {
                continue;
            }

            if (manifest.RetiredMods.Any(retired => retired.Matches(mod.Id)))
            {
                continue;
            }

            // A case-insensitive name match or a versioned id counts, and the first such team mod
            // in manifest order becomes the original.
            var mine = ours.FirstOrDefault(mine =>
                string.Equals(mine.Name, mod.Name, StringComparison.OrdinalIgnoreCase)
                || mine.LogId is { } id && IsVersionedCopy(mod.Id, id));

            if (mine is null)
            {
                continue;
            }

            copies.Add(new Copy(mod, mine));
        }

        return copies;
    }

    /// <summary>
    /// Example: ours "author.test", package "author.test-42": the length is 14 &gt; 12, the prefix
    /// matches, position 11 is '-' and position 12 is '4', so it is a copy. "author.testing" fails
    /// the separator test.
    /// </summary>
    private static bool IsVersionedCopy(string package, string ours) =>
        package.Length > ours.Length + 1
        && package.StartsWith(ours, StringComparison.OrdinalIgnoreCase)
        && package[ours.Length] is '-' or '.' or '_' or ' '
        && char.IsDigit(package[ours.Length + 1]);

    private static IEnumerable<ModOrderFinding> UnknownAbove(CommunityManifest manifest, List<ModEntry> ours, IReadOnlyList<ActiveMod> active, HashSet<ActiveMod> copies)
    {
        var required = ours.Where(mine => mine.Required).ToList();

        for (var index = 0; index < active.Count; index++)
        {
            var mod = active[index];
            // Manifest mods, copies and retired local packages are not unknown.
            if (manifest.Mods.Any(entry => IsSame(entry, mod)) || copies.Contains(mod)
                || mod.Source == ActiveModSource.Local && manifest.RetiredMods.Any(retired => retired.Matches(mod.Id)))
            {
                continue;
            }

            // Collects required mods active at a lower index than this one; of these, the one with
            // the highest index is named. Example: required mods at 1 and 3, unknown at 4, so the
            // one at 3 is named. An unknown mod at index 0 yields nothing.
            var below = required
                .Select(mine => (mine, position: PositionOf(mine, active)))
                .Where(pair => pair.position >= 0 && pair.position < index)
                .ToList();

            if (below.Count > 0)
            {
                yield return new ModOrderFinding(ModOrderRule.UnknownAbove, ModOrderSeverity.Info, mod.Name, Above: below.MaxBy(pair => pair.position).mine.Name);
            }
        }
    }

    /// <summary>
    /// An active mod of the team's that is neither required nor installed by default.
    /// </summary>
    private static IEnumerable<ModOrderFinding> ObsoleteStub(List<ModEntry> ours, IReadOnlyList<ActiveMod> active) =>
        ours
            .Where(mine => !mine.Required && !mine.InstallByDefault && PositionOf(mine, active) >= 0)
            .Select(mine => new ModOrderFinding(ModOrderRule.ObsoleteStub, ModOrderSeverity.Warning, mine.Name, Note: mine.FileName ?? $"{mine.LogId}.scs"));

    /// <summary>
    /// Unlike UnknownAbove, position plays no part here, and local packages whose id
    /// StrayModFiles.IsKeyName accepts are also left out.
    /// </summary>
    private static IEnumerable<ModOrderFinding> Foreign(CommunityManifest manifest, IReadOnlyList<ActiveMod> active, HashSet<ActiveMod> copies) =>
        active
            .Where(mod => !manifest.Mods.Any(entry => IsSame(entry, mod))
                          && !copies.Contains(mod)
                          && !(mod.Source == ActiveModSource.Local
                               && (manifest.RetiredMods.Any(retired => retired.Matches(mod.Id)) || StrayModFiles.IsKeyName(mod.Id))))
            .Select(mod => new ModOrderFinding(ModOrderRule.Foreign, ModOrderSeverity.Warning, mod.Name));
}
