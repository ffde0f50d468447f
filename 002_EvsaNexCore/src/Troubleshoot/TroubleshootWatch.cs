/*
 * Decides from the game's last log whether the last session ended in a crash or abruptly, and
 * returns an updated copy of the settings. Refresh reads the log's facts and the newest crash
 * file, lets GameSessionEnd classify them, and records the log's write time so each log is judged
 * once.
 */
using EvsaNex.Core.Game;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>What the last look at the game's log found: a crash or an abrupt end.</summary>
public sealed record TroubleshootNotice(DateTimeOffset At, string Kind, DateTime? CrashAt)
{
    public const string Crash = "crash";
    public const string Abrupt = "abrupt";

    public bool IsCrash => Kind == Crash;
}

public sealed record TroubleshootSettings
{
    public DateTimeOffset? LogLookedAt { get; init; }
    public TroubleshootNotice? Notice { get; init; }
}

/// <summary>
/// Set when the game's last log changed: did a crash, or an abrupt end?
/// </summary>
public static class TroubleshootWatch
{
    public static TroubleshootSettings Refresh(
        TroubleshootSettings settings, string? documentsFolder,
        Func<bool> isGameRunning, TimeProvider clock)
    {
        var writtenAt = GameLogFile.WrittenAt(documentsFolder);
        // A missing log, a log already looked at, or a running game leaves the settings untouched.
        if (writtenAt is not { } at || at == settings.LogLookedAt || isGameRunning())
            return settings;
        var log = GameLogFile.Read(documentsFolder);
        if (log is null)
            return settings;

        var facts = GameLogFacts.Read(log.Text);
        var crash = GameCrashFile.ReadLastIn(documentsFolder);
        // False is passed because the check above already returned while the game ran.
        var ended = GameSessionEnd.Classify(facts, crash, isGameRunning: false);
        var updated = settings with { LogLookedAt = log.WrittenAt };
        // Any outcome other than a crash or abrupt end clears an earlier notice.
        return ended switch
        {
            SessionEnd.Crash => updated with
            {
                Notice = new TroubleshootNotice(
                    clock.GetUtcNow(), TroubleshootNotice.Crash, crash.CreatedLocal),
            },
            SessionEnd.Abrupt => updated with
            {
                Notice = new TroubleshootNotice(
                    clock.GetUtcNow(), TroubleshootNotice.Abrupt, null),
            },
            _ => updated with { Notice = null },
        };
    }
}
