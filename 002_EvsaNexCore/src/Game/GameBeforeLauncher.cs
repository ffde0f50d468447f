namespace EvsaNex.Core.Game;

/// <summary>
/// The driving-game check a launcher runs before it starts the game.
/// </summary>
public static class GameBeforeLauncher
{
    /// <summary>
    /// The driving whose start was never heard of, still open, so the warning that an outside launch would not count can appear.
    /// </summary>
    public static DrivingRun? OpenRunWithUnseenStart(IReadOnlyList<DrivingRun> runs)
    {
        // An empty list or null means nothing to warn about.
        if (runs is null || runs.Count == 0)
        {
            return null;
        }

        // Only the most recent run is looked at; earlier open runs are ignored.
        var latest = runs[runs.Count - 1];
        // Warns only for a run still open whose end was not marked unseen and whose start time was
        // never recorded.
        return latest is not null && latest.EndedAt is null && !latest.IsEndUnseen && latest.StartedAt is null ? latest : null;
    }

    /// <summary>
    /// Whether the most recent driving is still open and its start was never heard of.
    /// </summary>
    public static bool LastRunStartUnseen(IReadOnlyList<DrivingRun> runs)
    {
        return OpenRunWithUnseenStart(runs) is not null;
    }

    /// <summary>
    /// Whether the warning should show, that is an unexplained launch and not the one a player already dismissed.
    /// </summary>
    public static bool ShouldWarn(IReadOnlyList<DrivingRun> runs, string dismissedRunId)
    {
        var run = OpenRunWithUnseenStart(runs);
        // A run with no id is always warned about, since it cannot be told apart from a dismissed
        // one.
        return run is not null && (string.IsNullOrEmpty(run.Id) || run.Id != dismissedRunId);
    }
}
