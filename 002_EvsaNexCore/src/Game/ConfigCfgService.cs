using System.Globalization;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Game;

/// <summary>
/// config.cfg in the ATS save folder. Read shared, edited in memory and written back whole,
/// with copies kept to go back to.
/// </summary>
public sealed class ConfigCfgService
{
    public ConfigCfgService(IProcessProbe processes, TimeProvider clock, ConfigBackups backups)
    {
        _processes = processes;
        _clock = clock;
        Backups = backups;
    }

    /// <summary>The kept copies, one per purpose and per profile.</summary>
    public ConfigBackups Backups { get; }

    /// <summary>
    /// A file that exists but has no such cvar is NotSet, not Different. The raw text is passed on
    /// so the caller can show what the file holds.
    /// </summary>
    public ConvoySizeCheck CheckConvoySize(string configPath, int required)
    {
        if (!File.Exists(configPath))
            return new ConvoySizeCheck(ConvoySizeState.ConfigMissing, null);

        var raw = ConfigCfgEditor.ReadValue(ReadShared(configPath), "g_max_convoy_size");
        if (raw is null)
            return new ConvoySizeCheck(ConvoySizeState.NotSet, null);

        // NumberStyles.None takes digits only, so a value with a sign, spaces or a decimal point
        // counts as Different even when it reads as the same number.
        var applied = int.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out var parsed) && parsed == required
            ? ConvoySizeState.Ok
            : ConvoySizeState.Different;
        return new ConvoySizeCheck(applied, raw);
    }

    /// <summary>Sets the convoy size, backing the file up first.</summary>
    public ConfigFixResult SetConvoySize(string configPath, int required) =>
        SetValue(configPath, "g_max_convoy_size", required.ToString(CultureInfo.InvariantCulture));

    /// <summary>The value as the file holds it now, or null when the file or the cvar is not there.</summary>
    public static string? ReadValue(string configPath, string cvar) =>
        File.Exists(configPath) ? ConfigCfgEditor.ReadValue(ReadShared(configPath), cvar) : null;

    public bool HasKeptCopy(string configPath, string keptCopySuffix) => Backups.Exists(configPath, keptCopySuffix);

    /// <summary>Sets one value, backing the file up first. Nothing is written when it already holds it.</summary>
    public ConfigFixResult SetValue(string configPath, string cvar, string value)
    {
        // ReadForEdit fails first when the game runs or the file is missing. AlreadySet leaves the
        // file, and the backups, untouched.
        var result = ConfigCfgEditor.SetValue(ReadForEdit(configPath), cvar, value);
        if (result.Kind == CvarEditKind.AlreadySet)
            return new ConfigFixResult(false, null);

        // The backup is taken before the write, so it holds the file as it was before this change.
        var backup = BackUp(configPath);
        Write(configPath, result.Content);
        return new ConfigFixResult(true, backup);
    }

    /// <summary>A backup of whatever the file holds now, named with the time.</summary>
    public string BackUp(string configPath)
    {
        EnsureGameClosed();
        if (!File.Exists(configPath))
            throw new FileNotFoundException("config.cfg was not found.", configPath);

        Backups.Prepare(configPath);
        var path = Backups.NewBackupPath(configPath, _clock.GetLocalNow().ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture));
        ConfigBackups.CopyWhole(configPath, path);
        return path;
    }

    /// <summary>
    /// Sets several values together. The first state this profile had keeps its place as
    /// the copy to go back to, and the values written are recorded beside it.
    /// </summary>
    public ConfigFixResult SetValues(string configPath, IReadOnlyCollection<KeyValuePair<string, string>> values, string keptCopySuffix)
    {
        var current = ReadForEdit(configPath);
        var edited = ConfigCfgEditor.SetValues(current, values);
        // The comparison is byte for byte. When nothing would change, no copy or record is made
        // and nothing is written.
        if (edited.AsSpan().SequenceEqual(current))
            return new ConfigFixResult(false, null);

        Backups.Prepare(configPath);
        var path = Backups.PathOf(configPath, keptCopySuffix);
        // A copy is made only when none exists, so every later call keeps the earliest state as
        // the one to go back to. firstTime is passed on to the record.
        var firstTime = !File.Exists(path);
        if (firstTime)
            ConfigBackups.CopyWhole(configPath, path);
        // The copy and the record are made before config.cfg is changed.
        LauncherWrites.Save(path, values, firstTime);

        Write(configPath, edited);
        return new ConfigFixResult(true, path);
    }

    /// <summary>
    /// Sets each changed value back to the copy's value, in the file as it is now. Values the
    /// launcher did not provably write are kept, and so is the copy while any remain.
    /// </summary>
    public RestoreResult RestoreValues(string configPath, IReadOnlyCollection<string> cvars, string keptCopySuffix)
    {
        EnsureGameClosed();
        if (!HasKeptCopy(configPath, keptCopySuffix))
            return RestoreResult.NoCopy;

        var current = ReadForEdit(configPath);
        Backups.Prepare(configPath);
        var path = Backups.PathOf(configPath, keptCopySuffix);
        var kept = File.ReadAllBytes(path);
        var record = LauncherWrites.Load(path);
        var returned = new List<string>();
        var changedByPlayer = new List<string>();
        var unproven = new List<string>();
        // Only cvars whose value differs from the copy's are sorted; the others need nothing.
        foreach (var cvar in cvars.Where(cvar => !ConfigCfgEditor.SameValue(ConfigCfgEditor.ReadValue(current, cvar), ConfigCfgEditor.ReadValue(kept, cvar))))
            (Origin(record, cvar, ConfigCfgEditor.ReadValue(current, cvar)) switch
            {
                ValueOrigin.Launcher => returned,
                ValueOrigin.Player => changedByPlayer,
                _ => unproven
            }).Add(cvar);

        // The whole file goes back only when every differing cvar is provably the launcher's.
        // Otherwise only those cvars are set back and the rest of the player's file stays.
        var wholeFile = changedByPlayer.Count == 0 && unproven.Count == 0;
        // With nothing returned, the file is not rewritten.
        if (returned.Count > 0)
            Write(configPath, wholeFile ? Restore(current, kept, cvars) : ConfigCfgEditor.SetValues(current, returned.Select(cvar => new KeyValuePair<string, string>(cvar, ConfigCfgEditor.ReadValue(kept, cvar)))));

        if (wholeFile)
        {
            File.Delete(path);
            LauncherWrites.Delete(path);
            return new RestoreResult(true, returned, [], [], []);
        }

        // Returned cvars leave the record, so a later restore does not take them for the
        // launcher's again.
        if (record is not null && returned.Count > 0)
            LauncherWrites.Forget(path, record, returned);
        return new RestoreResult(true, returned, changedByPlayer, unproven, [path]);
    }

    /// <summary>
    /// Clears what interrupted writes left beside each config.cfg and moves copies left by an
    /// older launcher into the launcher's own folder. Does nothing while the game runs; returns
    /// the failures.
    /// </summary>
    public IReadOnlyList<string> MoveBackupsOut(IEnumerable<string> configPaths)
    {
        // While the game runs nothing is touched and no failures are reported.
        if (_processes.IsRunning("amtrucks"))
            return [];

        var failures = new List<string>();
        // Paths differing only in case are one file here. A failure on one file does not stop the
        // others.
        foreach (var configPath in configPaths.Distinct(StringComparer.OrdinalIgnoreCase))
            try
            {
                DeleteLeftoversOf(configPath);
                // Prepare is called only when legacy copies are there.
                if (ConfigBackups.HasLegacyCopies(configPath))
                    Backups.Prepare(configPath);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                failures.Add($"{configPath}: {ex.Message}");
            }

        return failures;
    }

    public void EnsureGameClosed()
    {
        if (_processes.IsRunning("amtrucks"))
            throw new GameRunningException();
    }

    /// <summary>What made each cvar start holding what it holds now.</summary>
    private enum ValueOrigin
    {
        /// <summary>The launcher's, and the file still holds what it wrote.</summary>
        Launcher,

        /// <summary>The player's: changed since the launcher wrote it, or since the copy.</summary>
        Player,

        /// <summary>No record tells the two apart.</summary>
        Unknown
    }

    private static ValueOrigin Origin(LauncherWrites? record, string cvar, string now)
    {
        if (record is null)
            return ValueOrigin.Unknown;

        if (record.Written.TryGetValue(cvar, out var written))
            return ConfigCfgEditor.SameValue(now, written) ? ValueOrigin.Launcher : ValueOrigin.Player;

        // Not among the launcher's writes: when the record dates from the copy, the change is
        // the player's; otherwise there is no telling.
        return record.SinceTheCopy ? ValueOrigin.Player : ValueOrigin.Unknown;
    }

    /// <summary>
    /// Example: the copy holds a=1 and b=2 and the file holds a=5 and b=2, with all other lines the
    /// same. Setting a=5 in the copy gives the file, so the copy's bytes come back as they are. Any
    /// other edit keeps the file and sets back only the listed cvars.
    /// </summary>
    private static byte[] Restore(byte[] current, byte[] kept, IReadOnlyCollection<string> cvars)
    {
        // When the copy with today's values of these cvars is the file as it is, the copy goes back whole.
        var back = cvars
            .Select(cvar => KeyValuePair.Create(cvar, ConfigCfgEditor.ReadValue(current, cvar)))
            .ToList();
        if (ConfigCfgEditor.SetValues(kept, back).AsSpan().SequenceEqual(current))
            return kept;

        var correction = cvars.Select(cvar => KeyValuePair.Create(cvar, ConfigCfgEditor.ReadValue(kept, cvar)));
        return ConfigCfgEditor.SetValues(current, correction);
    }

    private static void Write(string configPath, ReadOnlySpan<byte> content)
    {
        // Leftovers of an interrupted write go first.
        DeleteLeftoversOf(configPath);
        AtomicFile.WriteAllBytes(configPath, content);
    }

    private static void DeleteLeftoversOf(string configPath) =>
        AtomicFile.DeleteLeftovers(Path.GetDirectoryName(Path.GetFullPath(configPath)), Path.GetFileName(configPath) + ".");

    private byte[] ReadForEdit(string configPath)
    {
        EnsureGameClosed();
        if (!File.Exists(configPath))
            throw new FileNotFoundException("config.cfg was not found.", configPath);

        return ReadShared(configPath);
    }

    // Shared with the game, which may hold the file open while writing it.
    private static byte[] ReadShared(string path)
    {
        // Sharing ReadWrite and Delete lets the open succeed while the game holds the file. The
        // length is taken once, and ReadExactly throws if the file ends before that.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        var bytes = new byte[stream.Length];
        stream.ReadExactly(bytes);
        return bytes;
    }

    private readonly IProcessProbe _processes;
    private readonly TimeProvider _clock;
}
