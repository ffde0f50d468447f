/*
 * Tracks game process starts and exits across successive polls and keeps a rolling list of
 * DrivingRun records. Each record holds the fingerprints read for each profile at the start and
 * after the exit. Each Observe call compares the running state with the one from the previous
 * call. A transition opens or closes the last run. A changed process identity while the game is
 * running marks the open run's end as unseen and opens a new run. Add caps the list at RunsKept
 * and calls Compact, which drops values from readings that repeat the previous hash for the same
 * profile. ValuesOf recovers those values by hash.
 */
using System.Security.Cryptography;

namespace EvsaNex.Core.Game;

public sealed class GameRunWatch
{
    public const int RunsKept = 30;

    /// <summary>
    /// This is null until the first Observe call, which separates the first poll from a real
    /// transition.
    /// </summary>
    private bool? _wasRunning;

    public int ProbeFailures { get; private set; }

    public bool Observe(
        DateTimeOffset now,
        Func<(bool running, string identity)> probe,
        Func<Dictionary<string, DrivingFingerprint>> readAll,
        List<DrivingRun> runs)
    {
        (bool running, string identity) probed;
        try
        {
            probed = probe();
        }
        catch (Exception exception)
            when (exception is InvalidOperationException
                  or System.ComponentModel.Win32Exception
                  or UnauthorizedAccessException)
        {
            // A failed probe leaves _wasRunning unchanged, so the next successful poll still
            // compares against the last known state.
            ProbeFailures++;
            return false;
        }

        return Observe(now, probed.running, readAll, runs, probed.identity);
    }

    public bool Observe(
        DateTimeOffset now,
        bool isRunning,
        Func<Dictionary<string, DrivingFingerprint>> readAll,
        List<DrivingRun> runs,
        string? identity = null)
    {
        var wasRunning = _wasRunning;
        _wasRunning = isRunning;

        // Only the last run can be open, and only while it has no EndedAt and has not been marked
        // IsEndUnseen.
        var open = runs.Count > 0
                   && runs[^1] is { EndedAt: null, IsEndUnseen: false }
            ? runs[^1]
            : null;

        if (wasRunning == isRunning)
        {
            // The state did not change, but a different process identity means the game restarted
            // between polls.
            if (isRunning && open is { Process: { } opened }
                          && identity is not null && opened != identity)
                return StartUnseen(open, identity, runs, now);
            return false;
        }

        if (isRunning)
        {
            // This is the first poll and the game is running with an open run. The same identity
            // means that run simply continues. Anything else means its end was missed.
            if (wasRunning is null && open is not null)
            {
                if (identity is not null && open.Process == identity)
                    return false;
                return StartUnseen(open, identity, runs, now);
            }

            // The game started while a run was still open, so that run's exit was missed.
            if (open is not null)
                open.IsEndUnseen = true;

            // When the game is already running at the first poll, its real start time is unknown,
            // so StartedAt stays null and no start readings are taken.
            var seen = wasRunning is not null;
            Add(new DrivingRun
                {
                    StartedAt = seen ? now : null,
                    FirstSeenAt = now,
                    AtStart = seen ? readAll() : new Dictionary<string, DrivingFingerprint>(),
                    Process = identity
                },
                runs);
            return true;
        }

        // A stop seen at the first poll, or with no open run, records nothing.
        if (wasRunning is null || open is null)
            return false;

        open.EndedAt = now;
        open.AfterExit = readAll();
        // No runs are dropped here, but the new after-exit readings still lose their values when
        // they repeat a profile's previous hash.
        Compact(runs, []);
        return true;
    }

    private static bool StartUnseen(
        DrivingRun open,
        string? identity,
        List<DrivingRun> runs,
        DateTimeOffset now)
    {
        // The new run gets no StartedAt or AtStart, because its start happened between polls.
        open.IsEndUnseen = true;
        Add(new DrivingRun { FirstSeenAt = now, Process = identity }, runs);
        return true;
    }

    /// <summary>
    /// Backfills runs that lack an Id or FirstSeenAt. FirstSeenAt falls back to the start, then the
    /// end, then now. Returns whether any run changed.
    /// </summary>
    public static bool EnsureIds(List<DrivingRun> runs, DateTimeOffset now)
    {
        var changed = false;
        foreach (var run in runs.Where(
                     run => string.IsNullOrEmpty(run.Id) || run.FirstSeenAt is null))
        {
            run.Id = string.IsNullOrEmpty(run.Id) ? NewId() : run.Id;
            run.FirstSeenAt ??= run.StartedAt ?? run.EndedAt ?? now;
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// 16 random bytes give a 32-character lowercase hex id.
    /// </summary>
    private static string NewId() =>
        Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));

    private static void Add(DrivingRun run, List<DrivingRun> runs)
    {
        run.Id ??= NewId();
        runs.Add(run);
        var dropped = new List<DrivingRun>();
        // With 31 runs, the oldest one is removed. It is still passed to Compact so its values can
        // move onto kept readings with the same hash.
        if (runs.Count > RunsKept)
        {
            dropped = runs.GetRange(0, runs.Count - RunsKept);
            runs.RemoveRange(0, runs.Count - RunsKept);
        }

        Compact(runs, dropped);
    }

    public static void Compact(List<DrivingRun> runs, IEnumerable<DrivingRun> dropped)
    {
        // The pool holds the first non-empty values seen for each hash, taking dropped runs first
        // and then kept runs.
        var pool = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        foreach (var reading in
                 dropped.Concat(runs).SelectMany(Readings))
        {
            if (reading.Value.Values.Count > 0)
                pool.TryAdd(reading.Value.Hash, reading.Value.Values);
        }

        var latest = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (profile, fingerprint) in runs.SelectMany(Readings))
        {
            // Runs are walked oldest first, and each profile is matched case-insensitively. If a
            // profile's hashes go X, X, Y, the second X is emptied and Y keeps its values. An
            // emptied reading that starts a new hash gets its values back from the pool.
            var retained = !latest.TryGetValue(profile, out var hash) ||
                           hash != fingerprint.Hash;
            if (!retained)
                fingerprint.Values = [];
            else if (fingerprint.Values.Count == 0 &&
                     pool.TryGetValue(fingerprint.Hash, out var values))
                fingerprint.Values = new Dictionary<string, string>(values, StringComparer.Ordinal);
            latest[profile] = fingerprint.Hash;
        }
    }

    /// <summary>
    /// Returns the first non-empty values stored for the hash, or an empty dictionary when no
    /// reading has any.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ValuesOf(IEnumerable<DrivingRun> runs, string hash) =>
        runs.SelectMany(Readings)
            .Select(reading => reading.Value)
            .FirstOrDefault(fingerprint =>
                fingerprint.Hash == hash && fingerprint.Values.Count > 0)?.Values
        ?? new Dictionary<string, string>();

    /// <summary>
    /// Within each run, AtStart comes before AfterExit, so readings appear in time order.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, DrivingFingerprint>> Readings(DrivingRun run) =>
        run.AtStart.Concat(run.AfterExit);

    public static Dictionary<string, DrivingFingerprint> ReadAll(
        IEnumerable<AtsProfile> profiles,
        string atsDocumentsPath)
    {
        var all = new Dictionary<string, DrivingFingerprint>(StringComparer.OrdinalIgnoreCase);
        foreach (var profile in profiles)
        {
            try
            {
                var files = DrivingConfigFiles.For(profile, atsDocumentsPath);
                // Results are keyed by folder name, ignoring case, so a later profile with the
                // same folder overwrites an earlier one.
                all[profile.FolderName] = DrivingFingerprint.Read(files);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // Facultatif: une lecture manquée ne rompt pas l'observation.
            }
        }

        return all;
    }
}
