using EvsaNex.Core.Game;

namespace EvsaNex.Core.Mods;

/// What the game log tells about the mods last loaded.
public sealed record ModOrderReading(DateTimeOffset LogWrittenAt, string Profile, System.Collections.Generic.IReadOnlyList<ActiveMod> Mods);

/// What the watch holds between refreshes.
public sealed record ModOrderSettings
{
    public DateTimeOffset? LogLookedAt { get; init; }
    public ModOrderReading? Last { get; init; }
}

/// Reads the game log only after it changed, and never while the game runs.
public static class ModOrderWatch
{
    public static ModOrderSettings Refresh(ModOrderSettings settings, string documentsFolder, Func<bool> isGameRunning)
    {
        DateTimeOffset? writtenAt = GameLogFile.WrittenAt(documentsFolder);
        // The stamp check comes first so an unchanged log costs no running-game probe; a missing
        // log also leaves settings untouched.
        if (writtenAt is not { } stamp || stamp == settings.LogLookedAt || isGameRunning())
        {
            return settings;
        }

        GameLogSnapshot? log = GameLogFile.Read(documentsFolder);
        return log is null ? settings : Look(settings, log);
    }

    public static ModOrderSettings Look(ModOrderSettings settings, GameLogSnapshot log)
    {
        // The stamp is recorded even when no complete block is found, so the same log is not
        // parsed again until it changes.
        ModOrderSettings looked = settings with { LogLookedAt = log.WrittenAt };
        ActiveModsBlock? block = ActiveModsBlock.ReadLast(log.Text);
        // An incomplete block keeps the previous reading rather than replacing it with a partial
        // list.
        return block is { IsComplete: true }
            ? looked with { Last = new ModOrderReading(log.WrittenAt, block.Profile, block.Mods) }
            : looked;
    }
}
