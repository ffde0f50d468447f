/*
 * Decides how the last game session ended from its log facts, any crash report and whether the
 * game is still running.
 */
namespace EvsaNex.Core.Troubleshoot;

public static class GameSessionEnd
{
    private static readonly TimeSpan ClockTolerance = TimeSpan.FromSeconds(5);

    /// <summary>
    /// A crash counts when stamped no more than five seconds before the log's creation, so a
    /// 09:59:56 crash matches a 10:00:00 log.
    /// </summary>
    public static bool IsFromThisSession(CrashBlock? crash, GameLogFacts? log) =>
        crash is not null
        && log?.CreatedLocal is { } created
        && crash.CreatedLocal >= created - ClockTolerance;

    public static SessionEnd Classify(
        GameLogFacts? log,
        CrashBlock? crash,
        bool isGameRunning
    )
    {
        if (log is null)
            return SessionEnd.NoLog;
        // A running game is reported as running even if a matching crash report exists.
        if (isGameRunning)
            return SessionEnd.Running;
        if (IsFromThisSession(crash, log))
            return SessionEnd.Crash;
        if (!log.ClosedCleanly)
            return SessionEnd.Abrupt;
        return SessionEnd.Clean;
    }

    public static bool IsAbnormal(SessionEnd end) =>
        end is SessionEnd.Crash or SessionEnd.Abrupt;
}
