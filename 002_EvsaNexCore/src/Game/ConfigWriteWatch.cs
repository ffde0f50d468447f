namespace EvsaNex.Core.Game;

/// <summary>
/// Finds the game config files that change while the game runs, one sight at a time.
/// The first sight of a file only records its last write; later sights report each change.
/// </summary>
public sealed class ConfigWriteWatch
{
    /// <summary>The config that belongs to no saved game.</summary>
    public const string GlobalProfile = "*";

    /// <summary>What the launcher tunes: the file of each saved game, whatever its folder name is.</summary>
    public const string ProfileConfig = "profile config.cfg";

    /// <summary>
    /// files and lastWrite are only called while the game runs. A closed game costs no disk access.
    /// </summary>
    public IReadOnlyList<ConfigWrite> Observe(
        DateTimeOffset now,
        bool isRunning,
        Func<IEnumerable<(string Profile, DrivingConfigFiles Files)>> files,
        Func<string, DateTime?> lastWrite)
    {
        // Nothing is watched while the game is closed; the next start takes a fresh base line.
        if (!isRunning)
        {
            _seen = null;
            return [];
        }

        var watched = Watched(files());
        if (_seen is null)
        {
            // The first sight only records each file's last write.
            _since = now;
            // Watched yields each path once, case-insensitively, so ToDictionary meets no
            // duplicate key.
            _seen = watched.ToDictionary(file => file.Path, file => lastWrite(file.Path), StringComparer.OrdinalIgnoreCase);
            return [];
        }

        var writes = new List<ConfigWrite>();
        foreach (var (profile, label, path) in watched)
        {
            var written = lastWrite(path);
            // A file first seen mid-session, such as a new profile's, is recorded as a base line
            // and not reported.
            if (!_seen.TryGetValue(path, out var before))
                _seen[path] = written;
            else
            {
                // A null sight, for a missing or unreadable file, is never reported as a write.
                if (written != before && written is not null)
                    writes.Add(new ConfigWrite(profile, label, now - _since));
                _seen[path] = written;
            }
        }

        return writes;
    }

    private static List<(string Profile, string Label, string Path)> Watched(IEnumerable<(string Profile, DrivingConfigFiles Files)> files)
    {
        var watched = new List<(string, string, string)>();
        var added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (profile, config) in files)
        {
            // Two paths to the same file are watched once.
            foreach (var (label, path, owner) in new[]
            {
                (ProfileConfig, config.ProfileConfig, profile),
                ("config.cfg", config.GlobalConfig, GlobalProfile),

                // config_local.cfg counts as the profile's own when it lies in the profile's
                // folder, else as game-wide.
                ("config_local.cfg", config.LocalConfig,
                    config.LocalConfig.StartsWith(Path.GetDirectoryName(config.ProfileConfig) ?? "\0", StringComparison.OrdinalIgnoreCase)
                        ? profile : GlobalProfile)
            })
                if (added.Add(path))
                    watched.Add((owner, label, path));
        }

        return watched;
    }

    /// <summary>The file's last write, or null when reading it is not possible right now.</summary>
    public static DateTime? LastWriteOf(string path)
    {
        try
        {
            // Without the Exists check a missing file would give a fixed early time instead of
            // null.
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : (DateTime?)null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private Dictionary<string, DateTime?>? _seen;
    private DateTimeOffset _since;
}
