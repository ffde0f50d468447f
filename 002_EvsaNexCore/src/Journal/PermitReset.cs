namespace EvsaNex.Core.Journal;

/// <summary>
/// The permit's reset unit. On the first load of a state that has not yet applied
/// <see cref="Current"/>, the permit records are cleared and the unit is recorded,
/// so <see cref="ApplyOnce"/> has nothing left to do afterwards.
/// </summary>
public static class PermitReset
{
    /// <summary>The current unit: wipe everything, then stay.</summary>
    public const int Current = 1;

    /// <summary>
    /// Applies the unit once, on the first load after an upgrade past it: clears the
    /// pre-reset state and moves it to the unit. Returns true if anything was erased.
    /// Idempotent.
    /// </summary>
    public static bool ApplyOnce(JournalState state, DateTimeOffset now)
    {
        // Using >= lets a state already at this unit or a later one pass untouched, which keeps
        // repeated loads harmless.
        if (state.PermitResetDone >= Current)
        {
            return false;
        }

        // This is measured before anything is cleared. The result only reports whether data was
        // lost; the unit is recorded either way.
        bool erased = state.Offences.Count > 0
            || state.Hours.DrivingMinutes > 0
            || state.Hours.DrivingRealSeconds > 0
            || state.Hours.OvertimeOffences > 0
            || state.CleanDeliveries > 0;

        state.Offences.Clear();
        state.Hours = new HoursState();
        state.CleanDeliveries = 0;
        // The unit and its instant are set together. ReportableOffences uses the instant to hide
        // anything earlier.
        state.PermitResetDone = Current;
        state.PermitResetAt = now;

        return erased;
    }

    /// <summary>
    /// Marks a newly created state as already at the current unit, so it is never
    /// reset on its first load.
    /// </summary>
    public static void MarkNew(JournalState state, DateTimeOffset now)
    {
        state.PermitResetDone = Current;
        state.PermitResetAt = now;
    }

    /// <summary>
    /// Reportable offences: those at or after <see cref="JournalState.PermitResetAt"/>,
    /// or all of them if no reset was recorded.
    /// </summary>
    public static IEnumerable<Offence> ReportableOffences(JournalState state)
    {
        // A state that was never reset or marked has no instant, so every offence counts.
        if (state.PermitResetAt is not { } reset)
        {
            return state.Offences;
        }

        return state.Offences.Where(offence => offence.At >= reset);
    }
}
