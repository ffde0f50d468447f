namespace EvsaNex.Core.Game;

/// <summary>
/// The "police" setting (<c>g_police</c>): in the profile's <c>config_local.cfg</c>, it turns
/// chases and fines on or off for that one profile.
/// </summary>
public static class GameFines
{
    public const string Cvar = "g_police";

    public const SettingScope Scope = SettingScope.Profile;

    /// <summary>On in the profile's own <c>config_local.cfg</c>.</summary>
    public const string OnValue = "1";
    /// <summary>Off in the profile's own <c>config_local.cfg</c>.</summary>
    public const string OffValue = "0";

    public const int ReadingsPerRunKept = 40;

    public static FinesState Of(string? value) =>
        value is null ? FinesState.Unknown
            : ConfigCfgEditor.SameValue(value.Trim(), OnValue) ? FinesState.On
            : ConfigCfgEditor.SameValue(value.Trim(), OffValue) ? FinesState.Off
            : FinesState.Unknown;

    public static string Word(FinesState state) => state switch
    {
        FinesState.On => "on",
        FinesState.Off => "off",
        _ => "unknown",
    };

    public static FinesState Read(DrivingConfigFiles files) =>
        Of(ConfigCfgService.ReadValue(DrivingPresetService.PathOf(files, SettingScope.Profile), Cvar));

    /// <summary>Brings the kept records up to date with the given readings: a reading equal to
    /// the record keeps it, a known reading starts a new record, and an unknown reading keeps
    /// the last known state as the record's earlier state. Returns true when a record changes.</summary>
    public static bool Observe(Dictionary<string, FinesRecord> kept,
                               IReadOnlyDictionary<string, DrivingFingerprint> readings,
                               DateTimeOffset now,
                               Func<string, FinesState>? readAgain = null)
    {
        var changed = false;
        foreach (var (profile, fingerprint) in readings)
        {
            changed |= Observe(kept, profile, fingerprint.Fines ?? FinesState.Unknown, now, readAgain);
        }
        return changed;
    }

    /// <summary>One profile's part of <see cref="Observe(Dictionary{string,FinesRecord},IReadOnlyDictionary{string,DrivingFingerprint},DateTimeOffset,Func{string,FinesState}?)" />.</summary>
    public static bool Observe(Dictionary<string, FinesRecord> kept,
                               string profile,
                               FinesState state,
                               DateTimeOffset now,
                               Func<string, FinesState>? readAgain = null)
    {
        // The key already kept is reused when it differs only in case, so one profile never gets
        // two records.
        var key = kept.Keys.FirstOrDefault(
            known => string.Equals(known, profile, StringComparison.OrdinalIgnoreCase)) ?? profile;
        kept.TryGetValue(key, out var previous);

        // Only a known record is worth a second read; an unknown against nothing or against
        // unknown has nothing to lose.
        if (state == FinesState.Unknown && previous is not null && previous.State != FinesState.Unknown &&
            readAgain is not null)
        {
            // An unreadable value against a known record is asked once more.
            state = readAgain(profile);
        }
        if (previous is not null && previous.State == state)
        {
            // A repeated unknown forgets the earlier known state, so a profile unreadable twice in
            // a row no longer shows its old state.
            if (state == FinesState.Unknown && previous.Before is not null)
            {
                previous.Before = null;
                previous.BeforeSince = null;
                return true;
            }
            return false;
        }

        // An unknown reading keeps the last known state and its time as Before; a known reading
        // equal to that Before restores the old Since instead of restarting the clock at now.
        kept[key] = state == FinesState.Unknown
            ? new FinesRecord
            {
                State = state,
                Before = previous?.State is FinesState.On or FinesState.Off ? previous.State : null,
                BeforeSince = previous?.State is FinesState.On or FinesState.Off ? previous.Since : null,
            }
            : previous is { State: FinesState.Unknown, Before: { } before } && before == state &&
              previous.BeforeSince is { } since
                ? new FinesRecord { State = state, Since = since }
                : new FinesRecord { State = state, Since = now };
        return true;
    }

    /// <summary>
    /// A reading taken while the game runs: kept with the run (dropping one from the middle once
    /// <see cref="ReadingsPerRunKept" /> are held) and noted in the kept records. Always returns true.
    /// </summary>
    public static bool NoteDuringRun(DrivingRun run,
                                     Dictionary<string, FinesRecord> kept,
                                     string profile,
                                     FinesState state,
                                     DateTimeOffset now,
                                     Func<string, FinesState>? readAgain = null)
    {
        // Here the second read is asked for any unknown, with or without a kept record.
        if (state == FinesState.Unknown && readAgain is not null)
        {
            state = readAgain(profile);
        }
        // Removing from the middle keeps the earliest and the latest readings: with 40 held, index
        // 20 goes and the list stays at 40.
        if (run.FinesDuring.Count >= ReadingsPerRunKept)
        {
            run.FinesDuring.RemoveAt(ReadingsPerRunKept / 2);
        }
        run.FinesDuring.Add(new FinesReading { At = now, Profile = profile, State = state });
        // No readAgain is passed here because the state was already read again above.
        Observe(kept, profile, state, now);
        return true;
    }

    /// <summary>
    /// One profile's state over a run: the reading at the start, the readings during the run and
    /// the reading after exit. OFF wins, UNKNOWN loses: one reading of off makes the whole run OFF;
    /// only an all-ON run whose endpoints were both measured is ON.
    /// </summary>
    public static FinesState Throughout(DrivingRun run, string? profile)
    {
        var states = new List<FinesState>();
        var atStart = Find(run.AtStart, profile);
        if (atStart is not null)
        {
            states.Add(atStart.Fines ?? FinesState.Unknown);
        }
        // The during-run readings count too: the game rewrites the file while it runs, so a
        // change in the window must not read as the ON each endpoint still carries.
        states.AddRange(run.FinesDuring
            .Where(reading => string.Equals(reading.Profile, profile, StringComparison.OrdinalIgnoreCase))
            .Select(reading => reading.State));
        var atEnd = Find(run.AfterExit, profile);
        if (atEnd is not null)
        {
            states.Add(atEnd.Fines ?? FinesState.Unknown);
        }

        // Any off among the collected states decides the run, whatever the endpoints show.
        if (states.Contains(FinesState.Off))
        {
            return FinesState.Off;
        }
        // A run still going with its end not unseen counts as having its end; a finished run needs
        // an after-exit reading.
        var bothEndpoints = run.StartedAt is not null && atStart is not null &&
                            (run.EndedAt is null ? !run.IsEndUnseen : atEnd is not null);
        // An empty states list would pass All, so the endpoint check is what keeps a run with no
        // readings from reading as ON.
        return bothEndpoints && states.All(state => state == FinesState.On) ? FinesState.On : FinesState.Unknown;
    }

    /// <summary>
    /// The police were turned off: the reading after says off where the reading before said
    /// something else.
    /// </summary>
    public static bool TurnedOff(FinesState? before, FinesState? after) =>
        after == FinesState.Off && before != FinesState.Off;

    /// <summary>The convoy steps that switch the police on (recognized by the normalized CVar and value).</summary>
    public static IReadOnlyList<ConvoySetting> SyncOf(IEnumerable<ConvoySetting> sync) =>
        [.. sync.Where(setting =>
            string.Equals(setting.Cvar, Cvar, StringComparison.OrdinalIgnoreCase) &&
            ConfigCfgEditor.SameValue(setting.Value, OnValue))];

    /// <summary>
    /// The profiles a run changed that should be switched back on now.
    /// </summary>
    public static IReadOnlyList<string> ToTurnBackOn(DrivingRun run, string? latestProfile)
    {
        if (run.EndedAt is null)
        {
            // Still running: the revert belongs to a finished run.
            return [];
        }

        // A profile counts as played when the run changed it, was read during it, or read
        // differently before and after.
        var played = new HashSet<string>(run.ChangedProfiles(), StringComparer.OrdinalIgnoreCase);
        played.UnionWith(run.FinesDuring.Select(reading => reading.Profile));
        played.UnionWith(
            from pair in run.AtStart
            where run.AfterExit.TryGetValue(pair.Key, out var after) && after.Fines != pair.Value.Fines
            select pair.Key);
        // The latest profile is added even when none of the readings mention it.
        if (latestProfile is not null)
        {
            played.Add(latestProfile);
        }

        // Only profiles that end the run with off are returned; an unknown after exit is never
        // switched back on.
        return
        [
            .. from pair in run.AfterExit
               where pair.Value.Fines == FinesState.Off && played.Contains(pair.Key)
               select pair.Key,
        ];
    }

    /// <summary>
    /// Dictionary lookup is by case-insensitive scan, so a differently cased key still matches;
    /// with no match the default pair yields null.
    /// </summary>
    private static DrivingFingerprint? Find(Dictionary<string, DrivingFingerprint> readings, string? profile) =>
        readings.FirstOrDefault(
            pair => string.Equals(pair.Key, profile, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>One profile's record in the kept dictionary, matched without regard to case.</summary>
    public static FinesRecord? Of(IReadOnlyDictionary<string, FinesRecord>? kept, string? profile) =>
        kept is null || profile is null ? null : kept.FirstOrDefault(
                pair => string.Equals(pair.Key, profile, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>The state a profile is shown at: an unknown record that remembers an earlier
    /// known state shows that earlier state and its time.</summary>
    public static FinesRecord? Effective(FinesRecord? record) =>
        record is { State: FinesState.Unknown, Before: { } before and not FinesState.Unknown, BeforeSince: { } since }
            ? new FinesRecord { State = before, Since = since }
            : record;

    public static FinesRecord? Shown(IReadOnlyDictionary<string, FinesRecord>? kept, string? profile) =>
        Effective(Of(kept, profile));

    /// <summary>The state a delivery carries for a profile: only a known state whose record
    /// dates from the delivery's moment or before.</summary>
    public static FinesRecord? AtDelivery(IReadOnlyDictionary<string, FinesRecord>? kept, string? profile,
                                          DateTimeOffset at)
    {
        // A delivery uses the effective state, so an unknown record with a remembered earlier
        // state still counts at that earlier time.
        var record = Effective(Of(kept, profile));
        return record is { State: not FinesState.Unknown, Since: { } since } && since <= at
            ? record
            : null;
    }
}
