using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Mods;

/// <summary>The two lines of the bubble for a state of the mod's update.</summary>
public sealed record ModUpdateNoticeText(string Title, string Line);

/// <summary>
/// The two lines of the bubble about the mod's update.
/// </summary>
public static class ModUpdateNotice
{
    /// <summary>What to say for a state, or nothing.</summary>
    /// <param name="state">Where the computation currently is.</param>
    /// <param name="isGameRunning">The game's process is running.</param>
    /// <param name="progress">How far the installation has come, from 0 to 1.</param>
    public static ModUpdateNoticeText? For(ModUpdateState state, bool isGameRunning,
        double progress) => state switch
    {
        ModUpdateState.Available => new ModUpdateNoticeText("Mise à jour des mods Overdrive disponible",
            isGameRunning ? "Ferme le jeu, puis installe-la dans ton Logbook"
                          : "Dans ton Logbook : clique ici pour l'installer"),
        ModUpdateState.Failed => new ModUpdateNoticeText("Mise à jour des mods Overdrive disponible",
            isGameRunning ? "Ferme le jeu, puis installe-la dans ton Logbook"
                          : "Dans ton Logbook : clique ici pour réessayer"),
        ModUpdateState.Working => new ModUpdateNoticeText("Mise à jour du mod en cours",
            Messages.ModUpdateNoticeWorking(progress)),
        ModUpdateState.Locked => new ModUpdateNoticeText("Mise à jour Overdrive réservée aux membres",
            "Dans ton Logbook : Steam, Discord et conditions"),
        _ => null
    };

    /// <summary>Whether the bubble must be there at all.</summary>
    public static bool IsWaiting(ModUpdateState state) => state is
        ModUpdateState.Available or ModUpdateState.Failed or ModUpdateState.Working or ModUpdateState.Locked;
}
