/*
 * Records driving, convoy and time-zone choices against a profile's config file and writes them
 * either at once or, when the game is running, at departure. ChoosePreset, ChooseOption and
 * AlignConvoy first try the write through the preset and convoy services. A GameRunningException
 * turns the choice into a pending entry in AppSettings, along with a snapshot of the current
 * values of the cvars it touches. ApplyPending later passes each entry through StillWanted and
 * writes what survives. AppSettings is never changed in place: each method returns a new one built
 * with record copies, mostly through Update.
 */
using EvsaNex.Core.Settings;

namespace EvsaNex.Core.Game;

// Driving choices made while the game was still running. A choice is
// kept as a pending intent aimed at one profile: when the convoy departs,
// the cvars are written to that profile's files.
//
// A choice is final for the departure only while nothing else has
// changed the value on the profile since it was made: the last value a
// choice has seen is recorded (PendingProfileChange.Seen), and a value
// since changed somewhere else voids the choice when the convoy departs,
// instead of overwriting the change.
public sealed class PendingProfileChanges
{
    /// <summary>
    /// The same config service backs both services and the direct g_time_zones write in Apply.
    /// </summary>
    private ConfigCfgService cfa;

    public PendingProfileChanges(ConfigCfgService config)
    {
        cfa = config;
        Presets = new DrivingPresetService(cfa);
        Convoy  = new ConvoySyncService(cfa);
    }

    public DrivingPresetService Presets { get; }

    /// <summary>
    /// Paths are matched case-insensitively; the first match wins, and null means nothing is
    /// pending for that profile.
    /// </summary>
    public static PendingProfileChange? PendingFor(AppSettings settings, string profileConfig) =>
        settings.PendingProfileChanges.FirstOrDefault(change => SameFile(change.ProfileConfig, profileConfig));

    /// <summary>
    /// Convoy and time-zone parts and the Seen snapshot are kept; if nothing else remains, Update
    /// removes the entry.
    /// </summary>
    public static AppSettings WithoutDrivingChoices(AppSettings settings, string profileConfig) =>
        Update(settings, profileConfig, change => change with
        {
            Preset               = null,
            SteeringWheel        = null,
            NonSynchronizedGearbox = null
        });

    public ProfileChangeResult ChoosePreset(DrivingPreset preset, DrivingConfigFiles files, AppSettings settings)
    {
        try
        {
            // True when Apply wrote something, false when the files already held the preset.
            var applied = Presets.Apply(preset, files);

            return new(
                applied ? ProfileChangeOutcome.Applied : ProfileChangeOutcome.AlreadyInPlace,
                Update(settings, files.ProfileConfig, change => change with { Preset = null }));
        }
        catch (GameRunningException)
        {
            // Every preset cvar is read from the file of its scope, so a later edit to any of them
            // voids the pending preset.
            var seen = Read(from setting in DrivingPresets.Settings
                            select (DrivingPresetService.PathOf(files, setting.Scope), setting.Cvar));

            return new(ProfileChangeOutcome.Pending,
                       Update(settings, files.ProfileConfig,
                              change => change with { Preset = preset }, seen));
        }
    }

    public ProfileChangeResult ChooseOption(
        DrivingOption     option,
        bool              isOn,
        DrivingConfigFiles files,
        AppSettings        settings)
    {
        try
        {
            var applied = Presets.SetOption(option, isOn, files);

            return new(
                applied ? ProfileChangeOutcome.Applied : ProfileChangeOutcome.AlreadyInPlace,
                Update(settings, files.ProfileConfig,
                       change => change.WithOption(option, null)));
        }
        catch (GameRunningException)
        {
            // A wanted state is stored only if it differs from the file now; for example, file on
            // and choice on gives null, which clears an earlier pending choice for this option.
            var waiting = DrivingPresetService.IsOn(option, files) != isOn ? (bool?)isOn : null;
            // Only this option's own cvar is snapshotted, from the file of its scope.
            var driving = DrivingOptions.Of(option);

            return new(ProfileChangeOutcome.Pending,
                       Update(settings, files.ProfileConfig,
                              change => change.WithOption(option, waiting),
                              Read([(DrivingPresetService.PathOf(files, driving.Scope), driving.Cvar)])));
        }
    }

    public ConvoySyncService Convoy { get; }

    public ProfileChangeResult AlignConvoy(
        IReadOnlyList<ConvoySetting> wanted,
        DrivingConfigFiles           files,
        AppSettings                  settings)
    {
        try
        {
            var changed = Convoy.Align(wanted, files);

            return new(
                changed ? ProfileChangeOutcome.Applied : ProfileChangeOutcome.AlreadyInPlace,
                Update(settings, files.ProfileConfig,
                       change => change with { TimeZones = false, Convoy = null }));
        }
        catch (GameRunningException)
        {
            // Only settings whose file value differs from the wanted one stay pending, and only
            // their cvars are snapshotted.
            var waiting = ConvoySync.Mismatches(wanted, files)
                .Select(mismatch => mismatch.Setting)
                .ToList();
            var seen    = Read(from setting in waiting
                               select (DrivingPresetService.PathOf(files, setting.File), setting.Cvar));

            // With no mismatch, the convoy part and time-zone flag are cleared and nothing is
            // reported as pending.
            return new(waiting.Count == 0 ? ProfileChangeOutcome.AlreadyInPlace : ProfileChangeOutcome.Pending,
                       Update(settings, files.ProfileConfig,
                              change => change with
                              {
                                  TimeZones = false,
                                  Convoy    = waiting.Count == 0 ? null : waiting
                              },
                              seen));
        }
    }

    /// <summary>
    /// Entries are handled one by one. Only those stopped by a running game stay in the returned
    /// settings. IO or access failures, including FileNotFoundException from a missing documents
    /// folder, are reported and dropped. Any other exception propagates.
    /// </summary>
    public DepartureChanges ApplyPending(AppSettings settings, string? atsDocumentsPath)
    {
        var applied  = new List<PendingProfileChange>();
        var adjusted = new List<PendingProfileChange>();
        var failures = new List<DepartureFailure>();
        var waiting  = new List<PendingProfileChange>();

        foreach (var change in settings.PendingProfileChanges)
        {
            try
            {
                var still = Apply(change, atsDocumentsPath);

                // StillWanted returns the same instance when it dropped nothing, so a different
                // instance is reported as overridden.
                if (!ReferenceEquals(still, change))
                {
                    adjusted.Add(change);
                }

                // A choice voided in every part is not listed as applied.
                if (!still.IsEmpty)
                {
                    applied.Add(still);
                }
            }
            catch (GameRunningException exception)
            {
                // The original entry is kept, with its Seen, so the next departure checks it
                // again.
                waiting.Add(change);
                failures.Add(new(change, exception.Message));
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                failures.Add(new(change, exception.Message));
            }
        }

        return new(settings with { PendingProfileChanges = waiting }, applied, failures)
        {
            Overridden = adjusted
        };
    }

    private PendingProfileChange Apply(PendingProfileChange change, string? atsDocumentsPath)
    {
        // Without a documents path, only changes that need driving files fail; cvars outside the
        // driving lists are read from the profile config itself.
        var files   = atsDocumentsPath is null ? null : DrivingConfigFiles.For(change.ProfileConfig, atsDocumentsPath);
        // The first reader finds a cvar's file through FileOf; the second reads a convoy setting
        // from the file that setting names.
        var wanted  = StillWanted(change, cvar => ConfigCfgService.ReadValue(FileOf(cvar, change.ProfileConfig, files), cvar), setting => ConfigCfgService.ReadValue(DrivingPresetService.PathOf(files ?? throw new FileNotFoundException("The game's documents folder was not found."), setting.File), setting.Cvar));

        if (wanted.Convoy is { Count: > 0 } convoy)
        {
            Convoy.Align(convoy, files ?? throw new FileNotFoundException("The game's documents folder was not found."));
        }

        // Options are written after the preset, so where both touch a cvar, the option's value is
        // the one left in the file.
        if (wanted.Preset is not null ||
            wanted.Options().Count > 0)
        {
            var driving = files ?? throw new FileNotFoundException("The game's documents folder was not found.");

            if (wanted.Preset is { } preset)
            {
                Presets.Apply(preset, driving);
            }

            foreach (var (option, isOn) in wanted.Options())
            {
                Presets.SetOption(option, isOn, driving);
            }
        }

        if (wanted.TimeZones)
        {
            // The time-zone cvar is written as "2" directly into the profile config.
            cfa.SetValue(change.ProfileConfig, "g_time_zones", "2");
        }

        return wanted;
    }

    // A choice stays only while every setting it touches still holds the
    // value it saw when it was made (PendingProfileChange.Seen); a value
    // changed since, or a choice without such a record, drops the choice.
    private static PendingProfileChange StillWanted(
        PendingProfileChange change,
        Func<string, string>  current,
        Func<ConvoySetting, string> currentConvoy)
    {
        var wanted = change;

        // The preset survives only if every preset cvar still equals its snapshot.
        if (change.Preset is not null &&
            !AllUnchanged(from setting in DrivingPresets.Settings select setting.Cvar))
        {
            wanted = wanted with { Preset = null };
        }

        // Each pending option is checked against its own cvar alone.
        foreach (var (option, _) in change.Options()
                     .Where(option => !AllUnchanged(new[] { DrivingOptions.Of(option.Key).Cvar })))
        {
            wanted = wanted.WithOption(option, null);
        }

        if (change.Convoy is { Count: > 0 } convoy)
        {
            // Convoy settings are kept one by one. For example, with three pending and one edited
            // since, two remain. With all edited, or no Seen at all, Convoy becomes null.
            var still = convoy
                .Where(setting =>
                    change.Seen is { } seen &&
                    seen.TryGetValue(setting.Cvar, out var was) &&
                    was == currentConvoy(setting))
                .ToList();

            if (still.Count != convoy.Count)
            {
                wanted = wanted with { Convoy = still.Count == 0 ? null : still };
            }
        }

        // An entry without a time-zone flag returns here with whatever was kept above.
        if (!change.TimeZones || AllUnchanged(new[] { "g_time_zones" }))
        {
            return wanted;
        }

        return wanted with { TimeZones = false };

        // With no Seen record this is false, so an unrecorded choice is dropped; a cvar missing
        // from Seen counts as changed.
        bool AllUnchanged(IEnumerable<string> cvars) =>
            change.Seen is { } seen &&
            cvars.All(cvar => seen.TryGetValue(cvar, out var was) && was == current(cvar));
    }

    private static string FileOf(string cvar, string profileConfig, DrivingConfigFiles? files)
    {
        // The preset list is searched before the option list. A cvar in neither belongs to the
        // profile config.
        var driving = DrivingPresets.Settings.FirstOrDefault(setting => setting.Cvar == cvar)?.Scope ??
                      DrivingOptions.All.FirstOrDefault(setting => setting.Cvar == cvar)?.Scope;

        return driving is { } scope
            ? DrivingPresetService.PathOf(files ?? throw new FileNotFoundException("The game's documents folder was not found."), scope)
            : profileConfig;
    }

    /// <summary>
    /// Keyed by cvar, so the same cvar listed twice throws, as ToDictionary does on duplicate keys.
    /// </summary>
    private static Dictionary<string, string> Read(IEnumerable<(string File, string Cvar)> settings) =>
        settings.ToDictionary(setting => setting.Cvar,
                              setting => ConfigCfgService.ReadValue(setting.File, setting.Cvar));

    private static AppSettings Update(
        AppSettings settings,
        string profileConfig,
        Func<PendingProfileChange, PendingProfileChange> change,
        IReadOnlyDictionary<string, string>?     seenNow = null)
    {
        // A profile with nothing pending starts from a blank entry with every part unset.
        var current = PendingFor(settings, profileConfig) ?? new(profileConfig, null, false, null, null);
        var updated = change(current);

        if (seenNow is not null)
        {
            // New reads overwrite the old snapshot cvar by cvar. For example, {a:1, b:2} merged
            // with {b:3} gives {a:1, b:3}. The old dictionary is copied, not edited.
            var seen = new Dictionary<string, string>(current.Seen ?? new Dictionary<string, string>());

            foreach (var (cvar, value) in seenNow)
            {
                seen[cvar] = value;
            }

            updated = updated with { Seen = seen };
        }

        // Every entry for this file is removed and the updated one is appended at the end, so at
        // most one remains per profile.
        var others = settings.PendingProfileChanges.Where(item => !SameFile(item.ProfileConfig, profileConfig));

        return settings with
        {
            PendingProfileChanges = updated.IsEmpty
                ? others.ToList()
                : [.. others, updated]
        };
    }

    /// <summary>
    /// Only letter case is ignored; separators and relative forms are compared exactly as given.
    /// </summary>
    private static bool SameFile(string left, string right) =>
        string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
}
