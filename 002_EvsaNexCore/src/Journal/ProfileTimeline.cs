namespace EvsaNex.Core.Journal;

using EvsaNex.Core.Game;
using EvsaNex.Core.Telemetry;

/// <summary>
///     Rebuilds which game profile held the seat from the profile selections the game's log
///     recorded, and chooses the main profile the book is written for.
/// </summary>
public static class ProfileTimeline
{
    /// <summary>The largest gap that is still one game run.</summary>
    internal static readonly TimeSpan SameRun = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Absorbs small disagreements between the game log's clock and the telemetry wall clock.
    /// </summary>
    private static readonly TimeSpan ClockSlack = TimeSpan.FromSeconds(5);

    /// <summary>For a profile nobody has chosen yet.</summary>
    public const string Unknown = "?";

    /// <summary>The number of game runs kept.</summary>
    public const int RunsKept = 40;

    /// <summary>
    ///     Records what the log says for the run it started, keyed by the run's start instant and
    ///     by each selection's instant, so a log read twice never keeps a switch twice. Returns
    ///     true if anything was added.
    /// </summary>
    public static bool Note(JournalState state, GameLogProfiles log)
    {
        ProfileRun? run = state.ProfileRuns.FirstOrDefault(known => known.Start == log.Started);
        bool changed = run is null;

        if (run is null)
        {
            run = new ProfileRun { Start = log.Started, };
            state.ProfileRuns.Add(run);
            // Runs are kept ordered by start, so trimming from the front drops the oldest.
            state.ProfileRuns.Sort((left, right) => left.Start.CompareTo(right.Start));

            if (state.ProfileRuns.Count > RunsKept)
            {
                // Only the newest RunsKept runs survive. A newly added run older than all of them
                // is removed again at once and returns with changed still true.
                state.ProfileRuns.RemoveRange(0, state.ProfileRuns.Count - RunsKept);
            }
        }

        // Switches are de-duplicated by instant alone, so a second selection at an instant already
        // held is never stored.
        foreach (ProfileSelection selection in log.Selections.Where(selection =>
            !run.Switches.Any(known => known.At == selection.At)))
        {
            // The profile is stored as its locator key, so later comparisons match keys rather
            // than raw names.
            run.Switches.Add(new ProfileSwitch { At = selection.At, Profile = ProfileLocator.KeyOf(selection.Profile), });
            changed = true;
        }

        run.Switches.Sort((left, right) => left.At.CompareTo(right.At));
        return changed;
    }

    /// <summary>The profile that held the seat at <paramref name="wall" />, or null if no log covers it.</summary>
    public static string? ProfileAt(JournalState state, ulong session, DateTimeOffset wall)
    {
        if (SessionStart(session) is not { } started)
        {
            return null;
        }

        // A game run matches if it began at most SameRun before the session and no more than
        // ClockSlack after it. Among matches, the last one in start order wins.
        ProfileRun? run = state.ProfileRuns.LastOrDefault(known => known.Start <= started + ClockSlack && started - known.Start <= SameRun);
        if (run is null)
        {
            return null;
        }

        // Returns null when the run has no switch at or before that moment.
        return run.Switches.LastOrDefault(change => change.At <= wall + ClockSlack)?.Profile;
    }

    /// <summary>
    ///     The profile behind a driving run: the last switch, up to the run's end, of the latest
    ///     game run that started between the lower bound and the run's end. The lower bound is the
    ///     run's own start less <see cref="SameRun" />, or else where the previous driving run left
    ///     off.
    /// </summary>
    public static string? DrivenIn(JournalState state, IReadOnlyList<DrivingRun> runs, DrivingRun run, DateTimeOffset now)
    {
        // A driving run that is still open counts up to now.
        DateTimeOffset end = (run.EndedAt ?? now) + ClockSlack;
        int index = IndexOf(runs, run);
        DrivingRun? before = index > 0 ? runs[index - 1] : null;
        DateTimeOffset lower = run.StartedAt - SameRun ?? before?.EndedAt ?? before?.StartedAt ?? before?.FirstSeenAt ?? DateTimeOffset.MinValue;

        return state.ProfileRuns
            .Where(known => known.Start >= lower && known.Start <= end)
            .MaxBy(known => known.Start)?
            .Switches.LastOrDefault(change => change.At <= end)?.Profile;
    }

    private static int IndexOf(IReadOnlyList<DrivingRun> runs, DrivingRun run)
    {
        for (int index = 0; index < runs.Count; index++)
        {
            // Matching is by reference, so equal-valued runs stay distinct. A run missing from the
            // list gives -1 and therefore has no predecessor.
            if (ReferenceEquals(runs[index], run))
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    ///     The instant a session began, read as a UTC filetime. Values outside the years 2000 to
    ///     2200 are not treated as filetimes and answer null.
    /// </summary>
    public static DateTimeOffset? SessionStart(ulong session)
    {
        // Session ids outside this window are never converted, which also keeps the cast to long
        // and FromFileTimeUtc in range.
        if (session is < 125911584000000000UL or > 189026496000000000UL)
        {
            return null;
        }

        return new DateTimeOffset(DateTime.FromFileTimeUtc((long)session), TimeSpan.Zero);
    }

    /// <summary>Chooses who the book is written for. Returns true if it changed.</summary>
    public static bool ChooseMain(JournalState state, string profile, DateTimeOffset now)
    {
        if (Same(profile, state.MainProfile))
        {
            return false;
        }

        state.MainProfile = profile;
        state.MainProfileSince = now;
        return true;
    }

    /// <summary>
    ///     A book with no main profile yet takes the latest known one, unless that is
    ///     <see cref="Unknown" />.
    /// </summary>
    public static bool EnsureMain(JournalState state, string? latestProfile, DateTimeOffset now)
    {
        // The && chain stops early, so an existing main profile is never replaced here; only
        // ChooseMain replaces it.
        return state.MainProfile is null && latestProfile is { } known && known != Unknown && ChooseMain(state, known, now);
    }

    /// <summary>Compares profile names by their <see cref="ProfileLocator.KeyOf" /> keys.</summary>
    public static bool Same(string? left, string? right)
    {
        // Two nulls count as the same, but null against any name never does.
        return left is not null && right is not null
            ? ProfileLocator.KeyOf(left) == ProfileLocator.KeyOf(right)
            : left is null && right is null;
    }
}
