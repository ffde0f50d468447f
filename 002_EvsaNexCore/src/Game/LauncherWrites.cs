using System.Text.Json;
using System.Text.Json.Serialization;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Game;

/// <summary>
/// What the launcher has written in the kept settings copy, record by record.
///
/// It exists because the launcher no longer writes the player's real
/// configuration: it hands the game a settings copy and reconciles afterwards.
/// To reconcile, it has to know EXACTLY which values it put where. What it can
/// never know is which value was there before: having written one, it knows only
/// what it wrote, not what it replaced.
///
/// Hence this record, written BEFORE the copy's values, for the one reason that
/// there is no other: the launcher dies without warning — the window can be closed
/// at any moment, the process stopped from the task manager. After either, the
/// copy still holds the launcher's values, and the migration of the change —
/// which runs on the launcher's next start — is the only one that can still put
/// them back where they belong.
/// </summary>
public sealed record LauncherWrites
{
    public const int CurrentFormatVersion = 1;
    public const string FileSuffix = ".ecrit.json";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// The version of the format: always <see cref="CurrentFormatVersion"/> here.
    /// Stored anyway so that a later, broader record can be told apart from this
    /// one — which is what we would do if the mechanism ever has to hold more.
    /// </summary>
    public int FormatVersion { get; init; } = CurrentFormatVersion;

    /// <summary>
    /// True when this record was started AFTER the copy: the kept values are
    /// then absent, all of them by the launcher's doing, and the mere presence
    /// of a record proves it — there is no other way to come to have one.
    /// False for a record found standing: it may have been started with a copy
    /// that still left the original values in the kept settings.
    /// </summary>
    public bool SinceTheCopy { get; init; }

    /// <summary>
    /// What the launcher wrote, by cvar, each value exactly as it was right after
    /// having been written: the launcher's values are neither read from the file
    /// nor modified — only this record is.
    /// </summary>
    public Dictionary<string, string> Written { get; init; } = new();

    /// <summary>The file for the copy of an experience's settings.</summary>
    public static string PathOf(string keptCopyPath) => keptCopyPath + FileSuffix;

    /// <summary>A copy of this record recording these values on top of those already there.</summary>
    public LauncherWrites With(IEnumerable<KeyValuePair<string, string>> values)
    {
        // The dictionary is copied before changing it, so the record this was called on, possibly
        // still held by a caller, keeps its own values.
        var written = new Dictionary<string, string>(Written);
        foreach (var (cvar, value) in values)
            written[cvar] = value;
        // A later write of the same cvar replaces the earlier one: only the last value the
        // launcher put there counts.
        return this with { Written = written };
    }

    /// <summary>A copy of this record where these values are forgotten: the player's own again.</summary>
    public LauncherWrites Without(IEnumerable<string> cvars)
    {
        // Removing a cvar that was never recorded is not an error; the copy simply lacks it.
        var written = new Dictionary<string, string>(Written);
        foreach (string cvar in cvars)
            written.Remove(cvar);
        return this with { Written = written };
    }

    /// <summary>The record in the file of an experience, or null if it could not be loaded.</summary>
    public static LauncherWrites? Load(string keptCopyPath)
    {
        var file = new GuardedJsonFile(PathOf(keptCopyPath));
        // A record written by a newer format version is treated as unreadable rather than loaded,
        // so its extra content is never lost by being read as this narrower format.
        var record = file.Read<LauncherWrites>(JsonOptions, record => record.FormatVersion > CurrentFormatVersion);
        // Anything short of a clean load, whether missing, corrupt or newer, yields null, and the
        // caller cannot tell those cases apart from here.
        return file.LastRead.Outcome == FileReadOutcome.Loaded ? record : null;
    }

    /// <summary>
    /// Records these values in the file of an experience, on top of those already there.
    /// When <paramref name="startsWithTheCopy"/>, the record is started afresh instead:
    /// the settings copy has just been made, no value is from the player any more, and
    /// the record says so.
    /// </summary>
    public static void Save(string keptCopyPath, IEnumerable<KeyValuePair<string, string>> values,
                            bool startsWithTheCopy = false)
    {
        var file = new GuardedJsonFile(PathOf(keptCopyPath));
        // Starting afresh discards whatever record stood before: after a new copy, no earlier
        // written value can still be the launcher's.
        var current = startsWithTheCopy
            ? new LauncherWrites { SinceTheCopy = true }
            : file.Read<LauncherWrites>(JsonOptions, record => record.FormatVersion > CurrentFormatVersion)
              ?? new LauncherWrites();
        Write(file, current.With(values));
    }

    /// <summary>
    /// Leaves these values out of the file of an experience: the launcher has put
    /// its own back where the player's were. The rest is kept — the launcher still
    /// has to remind of it if it dies again.
    /// </summary>
    public static void Forget(string keptCopyPath, LauncherWrites record, IEnumerable<string> cvars)
    {
        var file = new GuardedJsonFile(PathOf(keptCopyPath));
        // Forget writes from the record passed in, not from the file, so anything saved to the
        // file since that record was loaded is overwritten.
        Write(file, record.Without(cvars));
    }

    /// <summary>
    /// Removes the file of an experience: the player's values are where the
    /// launcher found them — given back, or taken over — and there is nothing
    /// left to put back.
    /// </summary>
    public static void Delete(string keptCopyPath) => AtomicFile.TryDelete(PathOf(keptCopyPath));

    private static void Write(GuardedJsonFile file, LauncherWrites record)
    {
        // A failed write throws rather than returning, because a launcher that goes on without its
        // record could not put the player's values back after a crash.
        if (!file.TryWrite(record, JsonOptions))
            throw new IOException($"The record '{file.Path}' could not be written: it is locked or from a newer launcher.");
    }
}
