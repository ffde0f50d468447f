using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Mods;

/// <summary>
/// What the ordering check has to say.
/// </summary>
/// <remarks>
/// The notice names the first mod the check found placed dangerously above
/// another one.
/// </remarks>
public static class ModOrderNotice
{
    /// <summary>
    /// The banner for the first mod placed dangerously above another, or
    /// nothing when there is none.
    /// </summary>
    public static ModUpdateNoticeText? For(IReadOnlyList<ModOrderFinding> findings)
    {
        // Null entries are tolerated, and only a risky-above finding of danger severity produces a
        // banner; the first one in list order is the one named.
        ModOrderFinding? cannotBeKept = findings.FirstOrDefault(
            finding => finding is not null
                       && finding.Rule == ModOrderRule.RiskyAbove
                       && finding.Severity == ModOrderSeverity.Danger);

        return cannotBeKept is null
            ? null
            : new ModUpdateNoticeText(
                "Ordre des mods à corriger",
                Messages.ModOrderNoticeLine(cannotBeKept));
    }

    /// <summary>
    /// The group's mods in the order the manifest gives them, highest priority
    /// first: the order the game must be told to use.
    /// </summary>
    public static IReadOnlyList<string> WantedOrder(CommunityManifest manifest)
        => manifest.Mods.OrderByDescending(mod => mod.LoadOrder).Select(mod => mod.Name).ToList();

    /// <summary>
    /// The direct-download mods the launcher ticks for every profile, in the
    /// order they load. Mods installed only under a condition are not here.
    /// </summary>
    public static IReadOnlyList<string> OurMods(CommunityManifest manifest)
        => manifest.Mods
            .Where(mod => mod.Source == ModSource.Direct && mod.InstallWhen is null && (mod.Required || mod.InstallByDefault))
            .OrderByDescending(mod => mod.LoadOrder)
            .Select(mod => mod.Name)
            .ToList();
}
