using System.Text.Json;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Settings;

/// <summary>Persists <see cref="AppSettings"/> to the settings file.</summary>
public sealed class SettingsStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>Values written by older builds and withdrawn on purpose -- never stored.</summary>
    public static readonly IReadOnlySet<string> RetiredFields =
        new HashSet<string>(StringComparer.Ordinal) { "GameRadioAdded" };

    private readonly GuardedJsonFile _file;
    public SettingsStore(AppPaths paths) => _file =
        new GuardedJsonFile(paths.SettingsFile);

    /// <summary>How the last load turned out.</summary>
    public FileRead LastRead => _file.LastRead;

    public AppSettings Load()
    {
        // Whatever the read hands back, including null, passes through the retired-field filter
        // before defaults are used.
        AppSettings? settings = _file.Read<AppSettings>(JsonOptions, s =>
            s.FormatVersion > 1);
        // A missing or unreadable file yields default settings, so callers never receive null.
        return WithoutRetiredFields(settings) ?? new AppSettings();
    }

    /// <summary>
    /// Drops the fields this build no longer writes from <see cref="AppSettings.NewerFields"/>.
    /// Without it, a value saved by an older build would be carried forward by every later
    /// save forever -- a setting withdrawn on purpose would quietly be reinstated by the next
    /// unrelated change.
    /// </summary>
    private static AppSettings? WithoutRetiredFields(AppSettings? settings)
    {
        Dictionary<string, JsonElement>? newer = settings?.NewerFields;
        // When no retired key is present the same instance is returned unchanged, so ordinary
        // loads allocate nothing.
        if (newer is null || !newer.Keys.Any(RetiredFields.Contains))
            return settings;

        Dictionary<string, JsonElement> kept = newer
            .Where(field => !RetiredFields.Contains(field.Key))
            .ToDictionary(field => field.Key, field => field.Value, StringComparer.Ordinal);
        // An emptied map becomes null rather than an empty dictionary, so a settings object with
        // nothing extra stays the same as one loaded without extras.
        return settings with { NewerFields = kept.Count == 0 ? null : kept };
    }

    /// <summary>False when the settings could not be written.</summary>
    public bool Save(AppSettings settings) => _file.TryWrite(settings, JsonOptions);
}
