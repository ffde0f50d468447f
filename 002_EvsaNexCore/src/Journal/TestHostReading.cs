namespace EvsaNex.Core.Journal;

/// <summary>
/// The last reading a journal kept, when it came from the telemetry plugin's test host rather than
/// from the game. The game numbers its sessions by the moment they began (a filetime, see
/// <see cref="ProfileTimeline.SessionStart"/>); a session number that is no such moment was made up
/// by the test host.
/// </summary>
public static class TestHostReading
{
    /// <summary>Drops the journal's last reading if it came from the test host; returns it, or null
    /// when the last reading is the game's or there is none.</summary>
    public static DriveSample? Remove(JournalState journal)
    {
        if (journal.LastSample is not { } reading || ProfileTimeline.SessionStart(reading.Session) is not null)
            return null;
        journal.LastSample = null;
        return reading;
    }
}
