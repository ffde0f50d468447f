using System.IO;
using System.Text.Json;
using EvsaNex.Core.IO;
using EvsaNex.Core.Settings;

namespace EvsaNex.Core.Overlay;

/// <summary>
/// Persistence of <see cref="OverlaySettings"/> — a <see cref="GuardedJsonFile"/>
/// (<c>overlay.json</c>) at the root of the user data. Same damage-tolerant
/// behavior as the UI file: the newer format, or the unreadable one, are left untouched.
/// </summary>
public sealed class OverlayStore
{
    public const string FileName = "overlay.json";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly GuardedJsonFile _file;

    public OverlayStore(AppPaths paths)
    {
        _file = new GuardedJsonFile(Path.Combine(paths.Root, FileName));
    }

    /// <summary>What the last reading found on disk.</summary>
    public FileRead LastRead => _file.LastRead;

    public OverlaySettings Load()
    {
        // A file whose FormatVersion is above the current one is still read, but the guard marks
        // it so that it is left untouched; an unreadable or missing file falls back to the
        // defaults.
        var settings = _file.Read<OverlaySettings>(JsonOptions, s => s.FormatVersion > OverlaySettings.CurrentFormatVersion)
                       ?? new OverlaySettings();
        // Upgrades run before Normalize, because the layout step looks for the panels as stored on
        // disk.
        return OverlayLayout.Normalize(settings.WithCurrentShortcuts().WithCurrentLayout());
    }

    public bool Save(OverlaySettings settings) =>
        _file.TryWrite(
            OverlayLayout.Normalize(settings) with
            {
                ShortcutsRevision = OverlaySettings.CurrentShortcutsRevision,
                LayoutRevision = OverlaySettings.CurrentLayoutRevision
            },
            JsonOptions);
}
