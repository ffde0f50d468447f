/*
 * Tests the driving preset and option writers against a made game whose global and profile configs
 * are generated from the preset table itself. Each file also gets one unrelated line, so the tests
 * can check that untouched lines survive. A change is followed through PendingProfileChanges,
 * preset detection and the kept-copy restore, including the cases where the game is running or a
 * file is missing.
 */
using EvsaNex.Core.Game;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class DrivingTests
{
    /// <summary>
    /// One CRLF-ended uset line per setting of the scope, in table order; the value is the
    /// preset's, or for the named cvar the given override, and a null override writes an empty
    /// quoted value.
    /// </summary>
    private static string Lines(DrivingPreset preset, SettingScope scope, string? cvar = null, string? value = null) =>
        string.Concat(DrivingPresets.In(scope).Select(setting =>
            $"uset {setting.Cvar} \"{(setting.Cvar == cvar ? value : setting.ValueFor(preset))}\"\r\n"));

    private static MadeGame Game(DrivingPreset preset = DrivingPreset.Normal, string? cvar = null, string? value = null) => new(
        globalConfig: "uset g_max_convoy_size \"128\"\r\n" + Lines(preset, SettingScope.Global, cvar, value),
        profileConfig: "uset g_time_zones \"2\"\r\n" + Lines(preset, SettingScope.Profile, cvar, value));

    /// <summary>
    /// Finds which config holds the cvar, from its scope in the table.
    /// </summary>
    private static string FileOf(MadeGame game, string cvar) =>
        DrivingPresets.Settings.Single(setting => setting.Cvar == cvar).Scope == SettingScope.Global ? game.GlobalConfig : game.ProfileConfig;

    /// <summary>
    /// Full cvar-to-value map of a preset with one value replaced, in the form Hardest and Missing
    /// take.
    /// </summary>
    private static Dictionary<string, string> Values(DrivingPreset preset, string cvar, string value) =>
        DrivingPresets.Settings.ToDictionary(setting => setting.Cvar, setting => setting.Cvar == cvar ? value : setting.ValueFor(preset));

    [Fact]
    public void Choosing_a_preset_writes_the_profile_and_global_configs_and_restore_puts_them_back()
    {
        using var game = Game();
        var changes = new PendingProfileChanges(game.Config());
        var environment = game.Detector().Detect();
        var files = DrivingConfigFiles.For(environment.LastPlayedProfile!, environment.AtsDocumentsPath!);
        var profileBefore = File.ReadAllBytes(game.ProfileConfig);
        var globalBefore = File.ReadAllBytes(game.GlobalConfig);
        Assert.Equal(DrivingPreset.Normal, DrivingPresetService.Detect(files));

        var chosen = changes.ChoosePreset(DrivingPreset.Realistic, files, new AppSettings());

        Assert.Equal(ProfileChangeOutcome.Applied, chosen.Outcome);
        Assert.Empty(chosen.Settings.PendingProfileChanges);
        Assert.Equal(DrivingPreset.Realistic, DrivingPresetService.Detect(files));
        // The preset value is written while the unrelated g_max_convoy_size line keeps its value.
        Assert.Equal("1.25", ConfigCfgService.ReadValue(game.GlobalConfig, "g_bumps"));
        Assert.Equal("128", ConfigCfgService.ReadValue(game.GlobalConfig, "g_max_convoy_size"));
        // A copy of the profile config is kept at the write; choosing the same preset again finds
        // nothing to do.
        Assert.True(File.Exists(changes.Presets.KeptCopyOf(game.ProfileConfig)));
        Assert.Equal(ProfileChangeOutcome.AlreadyInPlace, changes.ChoosePreset(DrivingPreset.Realistic, files, chosen.Settings).Outcome);

        // Restore puts both files back byte for byte and removes the kept copy.
        var restored = changes.Presets.Restore(files);

        Assert.True(restored.HadCopy);
        Assert.Equal(profileBefore, File.ReadAllBytes(game.ProfileConfig));
        Assert.Equal(globalBefore, File.ReadAllBytes(game.GlobalConfig));
        Assert.False(changes.Presets.HasKeptCopy(files));
    }

    [Fact]
    public void A_preset_is_written_nowhere_when_one_of_its_files_is_missing()
    {
        using var game = Game();
        File.Delete(game.GlobalConfig);
        var before = File.ReadAllBytes(game.ProfileConfig);

        // With the global file gone, the call throws and names that file, and the profile file
        // stays byte-identical.
        var missing = Assert.Throws<FileNotFoundException>(() =>
            new PendingProfileChanges(game.Config()).ChoosePreset(DrivingPreset.Arcade, game.Files, new AppSettings()));

        Assert.Equal(game.GlobalConfig, missing.FileName);
        Assert.Equal(before, File.ReadAllBytes(game.ProfileConfig));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("g_truck_stability")]
    [InlineData("g_rain_sensor")]
    public void A_preset_chosen_while_the_game_runs_is_dropped_at_departure_when_a_setting_changed_meanwhile(string? changedCvar)
    {
        using var game = Game();
        var before = File.ReadAllBytes(game.ProfileConfig);

        // With the game open, the preset is only recorded as pending and no file changes.
        var chosen = new PendingProfileChanges(game.Config(new GameOpen())).ChoosePreset(DrivingPreset.Realistic, game.Files, new AppSettings());

        Assert.Equal(ProfileChangeOutcome.Pending, chosen.Outcome);
        Assert.Equal(before, File.ReadAllBytes(game.ProfileConfig));
        Assert.Equal(DrivingPreset.Realistic, Assert.Single(chosen.Settings.PendingProfileChanges).Preset);

        var config = game.Config();
        if (changedCvar is not null)
            config.SetValue(FileOf(game, changedCvar), changedCvar, "0.9");
        // At departure the pending entry is cleared either way; a changed setting is reported as
        // overridden and the preset is no longer detected, while with no change the preset is
        // applied in full.
        var departure = new PendingProfileChanges(config).ApplyPending(chosen.Settings, game.Documents);

        Assert.Empty(departure.Settings.PendingProfileChanges);
        Assert.Equal(changedCvar is null ? 0 : 1, departure.Overridden.Count);
        Assert.Equal(changedCvar is null ? DrivingPreset.Realistic : null, DrivingPresetService.Detect(game.Files));
    }

    /// <summary>
    /// Detect names a preset only when every file matches it; changing g_lane_assistant or removing
    /// g_abs leaves no preset, while the other rows still detect.
    /// </summary>
    [Theory]
    [InlineData(DrivingPreset.Arcade, "g_truck_stability", "0.50", DrivingPreset.Arcade)]
    [InlineData(DrivingPreset.SemiRealistic, "g_bumps", "1", DrivingPreset.SemiRealistic)]
    [InlineData(DrivingPreset.Normal, "g_lane_assistant", "0", null)]
    [InlineData(DrivingPreset.Realistic, "g_abs", null, null)]
    public void Detect_names_the_preset_every_file_matches_exactly(DrivingPreset preset, string cvar, string? value, DrivingPreset? detected)
    {
        using var game = Game(preset);
        var path = FileOf(game, cvar);
        File.WriteAllBytes(path, value is null
            ? ConfigCfgEditor.RemoveValue(File.ReadAllBytes(path), cvar)
            : ConfigCfgEditor.SetValue(File.ReadAllBytes(path), cvar, value).Content);

        Assert.Equal(detected, DrivingPresetService.Detect(game.Files));
    }

    /// <summary>
    /// A looser stability or driveshaft value drops Realistic to SemiRealistic, and hardcore
    /// simulation off drops it to Normal. A higher g_bumps or abs off keeps Realistic, while a
    /// non-numeric lane value or a looser Arcade value gives null.
    /// </summary>
    [Theory]
    [InlineData(DrivingPreset.Realistic, "g_truck_stability", "0.1", DrivingPreset.SemiRealistic)]
    [InlineData(DrivingPreset.Realistic, "g_driveshaft_torque", "0.5", DrivingPreset.SemiRealistic)]
    [InlineData(DrivingPreset.Realistic, "g_bumps", "2.0", DrivingPreset.Realistic)]
    [InlineData(DrivingPreset.Realistic, "g_hardcore_simulation", "0", DrivingPreset.Normal)]
    [InlineData(DrivingPreset.Realistic, "g_abs", "0", DrivingPreset.Realistic)]
    [InlineData(DrivingPreset.Realistic, "g_lane_assistant", "off", null)]
    [InlineData(DrivingPreset.Arcade, "g_truck_stability", "0.6", null)]
    public void Hardest_is_the_strictest_preset_every_value_is_at_least_as_realistic_as(
        DrivingPreset preset, string cvar, string value, DrivingPreset? hardest)
    {
        var values = Values(preset, cvar, value);

        Assert.Equal(hardest, DrivingPresets.Hardest(values));
        // Missing is empty exactly when the values still reach the preset they started from.
        Assert.Equal(hardest == preset, DrivingPresets.Missing(preset, values).Count == 0);
    }

    [Fact]
    public void An_option_is_written_to_the_local_config_and_undone_by_the_restore()
    {
        using var game = Game();
        var changes = new PendingProfileChanges(game.Config());
        // Options go to the local config, and a missing local config throws instead of being
        // created.
        Assert.Throws<FileNotFoundException>(() =>
            changes.ChooseOption(DrivingOption.SteeringWheel, false, game.Files, new AppSettings()));
        game.Folder.Write(game.Files.LocalConfig, "uset r_fullscreen \"1\"\n");
        // A local config without r_steering_wheel reads as on.
        Assert.True(DrivingPresetService.IsOn(DrivingOption.SteeringWheel, game.Files));

        var chosen = changes.ChooseOption(DrivingOption.SteeringWheel, false, game.Files, new AppSettings());
        Assert.False(DrivingPresetService.IsOn(DrivingOption.SteeringWheel, game.Files));

        Assert.Equal(ProfileChangeOutcome.Applied, chosen.Outcome);
        // The new line is appended after the existing content with a bare LF ending, and the
        // restore removes only that line.
        Assert.Equal("uset r_fullscreen \"1\"\nuset r_steering_wheel \"0\"\n", File.ReadAllText(game.Files.LocalConfig));
        Assert.Equal(["r_steering_wheel"], changes.Presets.Restore(game.Files).Restored);
        Assert.Equal("uset r_fullscreen \"1\"\n", File.ReadAllText(game.Files.LocalConfig));
    }
}
