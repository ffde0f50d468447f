/*
 * Tests the checks run before play: finding the game, the convoy size and convoy settings checks
 * with their fixes, editing and comparing config.cfg values, keeping backups, and installing or
 * removing the telemetry plugin. MadeGame builds a fake install, and its Detector().Detect() gives
 * the environment that CheckRunner reads. Each check result can carry a FixAction record. The
 * tests apply that fix through ConfigCfgService, PendingProfileChanges or PluginInstaller, then
 * run the check again to see its result turn over.
 */
using System.Text;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Telemetry;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class ChecksTests
{
    /// <summary>
    /// Builds a manifest that requires version 1.53 and a convoy size of 128; `sync` is pasted raw
    /// inside the game object, so a non-empty value must begin with a comma, and the `!` relies on
    /// the parse succeeding.
    /// </summary>
    private static CommunityManifest Manifest(string sync = "") => ManifestParser.Parse($$"""
        {
          "schemaVersion": 1,
          "communityName": "Convoi du Nord",
          "game": { "requiredVersion": "1.53", "maxConvoySize": 128 {{sync}} },
          "mods": []
        }
        """).Manifest!;

    [Fact]
    public async Task Checks_find_the_game_report_a_wrong_convoy_size_and_fix_it_with_a_backup()
    {
        using var game = new MadeGame();
        var config = game.Config();
        var runner = new CheckRunner(config, new ModFileChecker());
        var manifest = Manifest();

        var environment = game.Detector().Detect();
        Assert.Equal(game.GamePath, environment.Ats?.InstallPath);
        Assert.Equal(MadeGame.ProfileName, environment.LastPlayedProfile?.Name);
        Assert.Equal(game.GlobalConfig, environment.ConfigPath);

        var items = await runner.RunAsync(environment, manifest, CancellationToken.None);
        Assert.Equal(CheckStatus.Ok, items.Single(item => item.Id == "game.installed").Status);
        Assert.Equal(CheckStatus.Ok, items.Single(item => item.Id == "game.version").Status);
        var convoy = items.Single(item => item.Id == "config.convoy");
        Assert.True(convoy.BlocksPlay);
        var fix = Assert.IsType<FixAction.SetConvoySize>(convoy.Fix);

        // The bytes before the fix are kept so the backup can be compared byte for byte.
        var before = File.ReadAllBytes(game.GlobalConfig);
        // The fix record carries both the file to edit and the value to write, so the test applies
        // exactly what the check proposed.
        var result = config.SetConvoySize(fix.ConfigPath, fix.Value);

        Assert.Equal("128", ConfigCfgService.ReadValue(game.GlobalConfig, "g_max_convoy_size"));
        Assert.StartsWith(game.Paths.SettingsBackupsFolder, result.BackupPath);
        Assert.Equal(before, File.ReadAllBytes(result.BackupPath!));
        // Running the single check again on the same environment shows that the written value is
        // now read back as correct.
        Assert.Equal(CheckStatus.Ok, runner.CheckConvoySize(environment, manifest.Game).Status);
        // A second identical fix reports no change, so applying a fix twice is harmless.
        Assert.False(config.SetConvoySize(fix.ConfigPath, fix.Value).Changed);
    }

    [Fact]
    public async Task Convoy_settings_fix_keeps_a_copy_and_the_restore_puts_the_old_file_back()
    {
        // Both profile cvars differ from the manifest's sync values ("2" and "3"), so the
        // alignment fix has two values to change and later two to restore.
        using var game = new MadeGame(profileConfig: "uset g_time_zones \"0\"\r\nuset g_traffic 1\r\n");
        var config = game.Config();
        var runner = new CheckRunner(config, new ModFileChecker());
        var changes = new PendingProfileChanges(config);
        var manifest = Manifest(""", "sync": [ { "cvar": "g_time_zones", "value": "2" }, { "cvar": "g_traffic", "value": "3" } ]""");
        var environment = game.Detector().Detect();
        // Kept so the restore can be shown to bring back the exact original bytes.
        var before = File.ReadAllBytes(game.ProfileConfig);

        var items = await runner.RunAsync(environment, manifest, CancellationToken.None);
        var align = Assert.IsType<FixAction.AlignConvoySettings>(items.Single(item => item.Id == "sync.convoy").Fix);
        var files = DrivingConfigFiles.For(align.ProfileConfig, environment.AtsDocumentsPath!);
        // Aligning goes through PendingProfileChanges, which is built on the same ConfigCfgService
        // the runner uses.
        Assert.Equal(ProfileChangeOutcome.Applied, changes.AlignConvoy(manifest.Game.Sync, files, new AppSettings()).Outcome);
        Assert.Equal("3", ConfigCfgService.ReadValue(game.ProfileConfig, "g_traffic"));

        // After aligning, the check passes but offers a restore fix in place of an align fix.
        var check = runner.CheckConvoySettings(environment, manifest.Game.Sync, []);
        Assert.Equal(CheckStatus.Ok, check?.Status);
        var restore = Assert.IsType<FixAction.RestoreConvoySettings>(check?.Fix);
        var restored = changes.Convoy.Restore(DrivingConfigFiles.For(restore.ProfileConfig, game.Documents), []);

        // Both aligned cvars are reported as restored; they are sorted because the order of the
        // result is not asserted.
        Assert.Equal(["g_time_zones", "g_traffic"], restored.Restored.Order());
        Assert.Equal(before, File.ReadAllBytes(game.ProfileConfig));
        // Restoring uses up the kept copy, so the pair of fixes can run again from the start.
        Assert.False(changes.Convoy.HasKeptCopy(files));
        Assert.IsType<FixAction.AlignConvoySettings>(runner.CheckConvoySettings(environment, manifest.Game.Sync, [])?.Fix);
    }

    /// <summary>
    /// A missing file fails with no fix, because there is nothing to edit. A file without the cvar,
    /// or with the wrong value, fails and offers the fix. An unquoted "128" passes. When the cvar
    /// appears twice, the last line ("8") is the value that counts, so the file fails.
    /// </summary>
    [Theory]
    [InlineData(null, CheckStatus.Fail, false)]
    [InlineData("uset g_other \"1\"\r\n", CheckStatus.Fail, true)]
    [InlineData("uset g_max_convoy_size \"64\"\r\n", CheckStatus.Fail, true)]
    [InlineData("uset g_max_convoy_size 128\r\n", CheckStatus.Ok, false)]
    [InlineData("uset g_max_convoy_size \"128\"\r\nuset g_max_convoy_size \"8\"\r\n", CheckStatus.Fail, true)]
    public void Convoy_size_check_reads_the_effective_value(string? content, CheckStatus status, bool offersFix)
    {
        using var game = new MadeGame();
        // A null case deletes the global config instead of writing it.
        if (content is null)
            File.Delete(game.GlobalConfig);
        else
            File.WriteAllText(game.GlobalConfig, content);

        var item = new CheckRunner(game.Config(), new ModFileChecker()).CheckConvoySize(game.Detector().Detect(), Manifest().Game);

        Assert.Equal(status, item.Status);
        Assert.Equal(offersFix, item.Fix is FixAction.SetConvoySize);
    }

    [Theory]
    [InlineData("4", "1.53.2.0", CheckStatus.Ok, CheckStatus.Ok)]
    [InlineData("1030", "1.53", CheckStatus.Ok, CheckStatus.Ok)]
    [InlineData("6", "1.54.0.1", CheckStatus.Ok, CheckStatus.Fail)]
    [InlineData("4", "1.5.3", CheckStatus.Ok, CheckStatus.Fail)]
    [InlineData("4", null, CheckStatus.Ok, CheckStatus.Fail)]
    [InlineData("2", "1.53.2.0", CheckStatus.Fail, CheckStatus.Ok)]
    public void Install_and_version_checks_follow_the_app_manifest_and_the_exe(
        string stateFlags, string? version, CheckStatus install, CheckStatus versionStatus)
    {
        using var game = new MadeGame();
        // The app manifest is rewritten with the case's state flags before detection, so
        // CheckInstall sees only them.
        game.WriteAppManifest(stateFlags);

        var environment = game.Detector(version).Detect();

        Assert.Equal(install, CheckRunner.CheckInstall(environment).Status);
        Assert.Equal(versionStatus, CheckRunner.CheckVersion(environment, Manifest().Game).Status);
    }

    [Fact]
    public void Detector_applies_the_game_folder_override_and_reads_cloud_profiles_from_the_sandbox_in_a_dry_run()
    {
        using var game = new MadeGame();
        // Builds the path of a cloud profile under a Steam folder, with the profile name encoded
        // into its folder name the same way the locator encodes it.
        static string Cloud(string steam, string name) =>
            Path.Combine(steam, "userdata", "42", "270880", "remote", "profiles", ProfileLocator.EncodeFolderName(name), "profile.sii");
        // The real Steam folder gets a plain-text profile, while the sandbox gets one whose header
        // the detector reports as Encrypted.
        var nuage = game.Folder.Write(Cloud("Steam", "Nuage"), "SiiNunit");
        game.Folder.Write(Cloud("Sandbox", "Bac"), "ScsC....");
        // A write time one day ahead makes "Nuage" the newest profile, so it becomes the last
        // played one in the real run.
        File.SetLastWriteTimeUtc(nuage, DateTime.UtcNow.AddDays(1));

        // The folder override replaces the detected install path, even though that folder is never
        // created.
        var real = game.Detector(gameFolder: game.Folder.Combine("Ailleurs")).Detect();
        // In the dry run, profiles are read from the sandbox Steam folder, while SteamPath still
        // reports the real one.
        var dry = game.Detector(sandboxSteam: game.Folder.Combine("Sandbox")).Detect();

        Assert.Equal(game.Folder.Combine("Ailleurs"), real.Ats?.InstallPath);
        Assert.Equal(["Routière Élodie", "Nuage"], real.Profiles.Select(profile => profile.Name));
        Assert.Equal(ProfileStorage.SteamCloud, real.LastPlayedProfile?.Storage);
        Assert.Equal("Nuage", real.LastPlayedProfile?.Name);
        Assert.Equal(["Routière Élodie", "Bac"], dry.Profiles.Select(profile => profile.Name));
        Assert.Equal(ProfileSiiFormat.Encrypted, dry.Profiles[1].Format);
        Assert.Equal(game.SteamPath, dry.SteamPath);
    }

    [Theory]
    [InlineData("Jo", "4A6F")]
    [InlineData("4a6f", "4A6F")]
    [InlineData("4A6F", "4A6F")]
    [InlineData("Élodie", "C3896C6F646965")]
    [InlineData("FF", "4646")]
    [InlineData("", "")]
    public void Profile_keys_are_the_game_folder_name_in_upper_case(string profile, string key)
    {
        // A name becomes the upper-case hex of its UTF-8 bytes ("Jo" gives "4A6F"). "4a6f" is
        // taken as a key already and only upper-cased, but "FF" is encoded ("4646").
        Assert.Equal(key, ProfileLocator.KeyOf(profile));
        // Passing a key back in returns it unchanged, so KeyOf can be called on names and keys
        // alike.
        Assert.Equal(key, ProfileLocator.KeyOf(key));
    }

    /// <summary>
    /// Each case shows a rule of the editor. An unquoted value comes back quoted. Spacing and tabs
    /// stay as they were. Every duplicate line is rewritten. An equal value is left alone. "g_ab"
    /// does not match "g_a", so a new line is added with the file's own "\n". A file with no line
    /// end, or an empty file, gets "\r\n".
    /// </summary>
    [Theory]
    [InlineData("uset g_a 1\r\n", "uset g_a \"2\"\r\n", CvarEditKind.Replaced)]
    [InlineData("  uset  g_a\t\"1\"  \n", "  uset  g_a\t\"2\"  \n", CvarEditKind.Replaced)]
    [InlineData("uset g_a \"1\"\nuset g_a \"3\"\n", "uset g_a \"2\"\nuset g_a \"2\"\n", CvarEditKind.Replaced)]
    [InlineData("uset g_a \"2\"\n", "uset g_a \"2\"\n", CvarEditKind.AlreadySet)]
    [InlineData("uset g_ab \"1\"\n", "uset g_ab \"1\"\nuset g_a \"2\"\n", CvarEditKind.Appended)]
    [InlineData("uset g_b \"1\"", "uset g_b \"1\"\r\nuset g_a \"2\"\r\n", CvarEditKind.Appended)]
    [InlineData("", "uset g_a \"2\"\r\n", CvarEditKind.Appended)]
    public void Config_editor_rewrites_only_the_value_and_follows_the_file_line_ends(string content, string expected, CvarEditKind kind)
    {
        var result = ConfigCfgEditor.SetValue(Encoding.Latin1.GetBytes(content), "g_a", "2");

        Assert.Equal(expected, Encoding.Latin1.GetString(result.Content));
        Assert.Equal(kind, result.Kind);
        // Reading the edited bytes back gives the new value, whichever way the edit was made.
        Assert.Equal("2", ConfigCfgEditor.ReadValue(result.Content, "g_a"));
    }

    [Fact]
    public void Config_editor_keeps_every_other_byte_and_removes_whole_lines()
    {
        // The raw 0xE9 and 0xFF bytes are not valid UTF-8, so the test shows the editor works on
        // bytes and leaves such lines untouched.
        byte[] content = [.. "uset g_name \"Andr\""u8, 0xE9, 0xFF, .. "\"\r\nuset g_a \"1\"\r\nuset g_b \"5\"\r\n"u8];

        // A null value removes the whole g_a line, and g_b is rewritten in place.
        var edited = ConfigCfgEditor.SetValues(content, [new("g_b", "6"), new("g_a", null)]);

        Assert.Equal([.. "uset g_name \"Andr\""u8, 0xE9, 0xFF, .. "\"\r\nuset g_b \"6\"\r\n"u8], edited);
        // A value holding a quote and a line break would write a second cvar line, so it is
        // refused.
        Assert.Throws<ArgumentException>(() => ConfigCfgEditor.SetValue(content, "g_a", "1\"\r\nuset g_c \"2"));
    }

    /// <summary>
    /// Values that parse as numbers compare by their numeric value ("0.50" equals ".5", "1e0"
    /// equals "1"). Text compares exactly, so "abc" differs from "ABC". Two nulls are equal, but
    /// null never equals a value.
    /// </summary>
    [Theory]
    [InlineData("1.0", "1", true)]
    [InlineData("0.50", ".5", true)]
    [InlineData("1e0", "1", true)]
    [InlineData("0.07", "0.071", false)]
    [InlineData("abc", "ABC", false)]
    [InlineData(null, null, true)]
    [InlineData(null, "0", false)]
    public void Config_values_compare_as_numbers_when_both_are(string? left, string? right, bool same)
    {
        Assert.Equal(same, ConfigCfgEditor.SameValue(left, right));
        // Each case is also checked with its arguments swapped, so the comparison must give the
        // same answer both ways.
        Assert.Equal(same, ConfigCfgEditor.SameValue(right, left));
    }

    /// <summary>
    /// The folder name comes from where the config lives: a documents profile, a Steam cloud
    /// profile, a Steam local profile, or the shared documents folder. Characters such as the space
    /// and "é" in "Jo é" each become an underscore. Eight lower-case hex digits follow.
    /// </summary>
    [Theory]
    [InlineData("Docs/profiles/4A6F", "profil-4A6F-")]
    [InlineData("Steam/userdata/1/270880/remote/profiles/4A6F", "steam-cloud-4A6F-")]
    [InlineData("Docs/steam_profiles/4A6F", "steam-local-4A6F-")]
    [InlineData("Docs/profiles/Jo é", "profil-Jo__-")]
    [InlineData("Docs", "commun-")]
    public void Backups_are_kept_in_one_folder_per_config_named_after_its_place(string configFolder, string label)
    {
        using var folder = new TempFolder();
        var backups = new ConfigBackups(folder.Combine("sauvegardes-reglages"));
        var config = folder.Combine(configFolder, "config.cfg");

        var kept = backups.FolderOf(config);

        Assert.Equal(backups.Root, Path.GetDirectoryName(kept));
        Assert.Matches("^" + label + "[0-9a-f]{8}$", Path.GetFileName(kept));
        // The same relative layout under another parent gives another folder, so the hex suffix
        // depends on the full path.
        Assert.NotEqual(kept, backups.FolderOf(folder.Combine("Other", configFolder, "config.cfg")));
        // An upper-cased path maps to the same folder, so paths are matched without regard to
        // case.
        Assert.Equal(kept, backups.FolderOf(Path.Combine(folder.Path.ToUpperInvariant(), configFolder, "config.cfg")));
    }

    [Fact]
    public void Backups_taken_within_one_second_never_overwrite_each_other()
    {
        using var game = new MadeGame();
        // The fixed clock gives both backups the same second, which forces the name clash this
        // test needs.
        var config = new ConfigCfgService(new FolderProcessProbe(game.GamePath), new FixedClock(),
            new ConfigBackups(game.Paths.SettingsBackupsFolder));

        var first = config.BackUp(game.GlobalConfig);
        File.AppendAllText(game.GlobalConfig, "uset g_a 1\r\n");
        // The config is changed between the two backups, so the second copy holds different bytes.
        var second = config.BackUp(game.GlobalConfig);

        Assert.EndsWith(".bak", first);
        // The clashing name gets "-2" before ".bak" instead of replacing the first copy.
        Assert.Equal(first[..^4] + "-2.bak", second);
        Assert.NotEqual(File.ReadAllBytes(first), File.ReadAllBytes(second));
        // Taking a backup also writes the origin file into that config's backup folder.
        Assert.True(File.Exists(Path.Combine(config.Backups.FolderOf(game.GlobalConfig), ConfigBackups.OriginFileName)));
        // With the game open, taking a backup throws instead of copying.
        Assert.Throws<GameRunningException>(() =>
            new ConfigCfgService(new GameOpen(), new FixedClock(), config.Backups).BackUp(game.GlobalConfig));
    }

    /// <summary>
    /// With no copy kept yet, or with a kept copy of the same content, only one copy is left. When
    /// the kept copy has other content, the old file is kept too, under a suffix taken from its own
    /// write time.
    /// </summary>
    [Theory]
    [InlineData(null, new[] { "config.cfg.overdrive-avant" })]
    [InlineData("ancienne", new[] { "config.cfg.overdrive-avant" })]
    [InlineData("autre", new[] { "config.cfg.overdrive-avant", "config.cfg.overdrive-avant.retrouvee-20240102-030405" })]
    public void Copies_left_beside_the_config_by_older_builds_move_into_the_backups_folder(string? alreadyKept, string[] keptFiles)
    {
        using var game = new MadeGame();
        var config = game.Config();
        var legacy = game.GlobalConfig + ".overdrive-avant";
        File.WriteAllText(legacy, "ancienne");
        // This write time is what produces the "retrouvee-20240102-030405" suffix in the third
        // case.
        File.SetLastWriteTime(legacy, new DateTime(2024, 1, 2, 3, 4, 5));
        // A timestamped backup left in the documents folder is moved as well.
        var stamped = game.Folder.Write(Path.Combine(game.Documents, "config.cfg.evsanex-20240101-000000.bak"), "x");
        if (alreadyKept is not null)
            game.Folder.Write(config.Backups.PathOf(game.GlobalConfig, ".overdrive-avant"), alreadyKept);

        // While the game runs, the move does nothing and the old copy stays beside the config.
        Assert.Empty(new ConfigCfgService(new GameOpen(), TimeProvider.System, config.Backups).MoveBackupsOut([game.GlobalConfig]));
        Assert.True(File.Exists(legacy));
        // The same config given twice, differing only in case, is handled as one file.
        Assert.Empty(config.MoveBackupsOut([game.GlobalConfig, game.GlobalConfig.ToUpperInvariant()]));

        var folder = config.Backups.FolderOf(game.GlobalConfig);
        Assert.False(File.Exists(legacy));
        Assert.False(File.Exists(stamped));
        Assert.Equal(["config.cfg.evsanex-20240101-000000.bak", .. keptFiles, ConfigBackups.OriginFileName],
            Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        Assert.True(config.HasKeptCopy(game.GlobalConfig, ".overdrive-avant"));
    }

    /// <summary>
    /// Bytes the tests install as the current plugin; a plugin file with any other content counts
    /// as outdated.
    /// </summary>
    private static readonly byte[] Plugin = [0x4D, 0x5A, 0x90, 1, 2, 3];

    [Fact]
    public async Task Plugin_fixes_put_the_plugin_in_the_game_folder_and_take_it_out_never_while_the_game_runs()
    {
        using var game = new MadeGame();
        var processes = new FolderProcessProbe(game.GamePath);
        var installer = new PluginInstaller(processes);
        var environment = game.Detector().Detect();
        var items = await new CheckRunner(game.Config(processes), new ModFileChecker(), Plugin).RunAsync(environment, Manifest(), CancellationToken.None);
        var install = Assert.IsType<FixAction.InstallPlugin>(items.Single(item => item.Id == "journal.plugin").Fix);

        // A refused install must not even create the plugins folder.
        Assert.Throws<GameRunningException>(() => new PluginInstaller(new GameOpen()).Install(install.GameInstallPath, Plugin));
        Assert.False(Directory.Exists(Path.Combine(game.GamePath, "bin", "win_x64", "plugins")));
        // The installer creates the bin/win_x64/plugins folder itself.
        installer.Install(install.GameInstallPath, Plugin);

        var file = Path.Combine(game.GamePath, "bin", "win_x64", "plugins", PluginInstaller.FileName);
        Assert.Equal(Plugin, File.ReadAllBytes(file));
        var installed = CheckRunner.CheckPlugin(environment, Plugin);
        Assert.Equal(CheckStatus.Ok, installed.Status);
        // Once installed, the check passes and offers removal as its fix.
        var remove = Assert.IsType<FixAction.RemovePlugin>(installed.Fix);
        Assert.Throws<GameRunningException>(() => new PluginInstaller(new GameOpen()).Remove(remove.GameInstallPath));
        Assert.True(File.Exists(file));
        installer.Remove(remove.GameInstallPath);
        // Removing twice does not throw, so removal works when the file is already gone.
        installer.Remove(remove.GameInstallPath);
        Assert.False(File.Exists(file));
        Assert.IsType<FixAction.InstallPlugin>(CheckRunner.CheckPlugin(environment, Plugin).Fix);
    }

    /// <summary>
    /// A null list points the game folder at a place that doesn't exist, which gives GameMissing
    /// and no fix. An empty list creates an empty plugins folder. Known plugin files are reported
    /// by display name, while any other .dll is reported by its file name and "notes.txt" is
    /// ignored. A file with other content counts as outdated and gives a warning.
    /// </summary>
    [Theory]
    [InlineData(null, PluginState.GameMissing, CheckStatus.Info, null, "")]
    [InlineData("", PluginState.Absent, CheckStatus.Info, "InstallPlugin", "")]
    [InlineData("TruckyTelemetry.dll ets2-ats-telemetry-plugin.dll scs-telemetry.dll autre.dll notes.txt",
        PluginState.Absent, CheckStatus.Info, "InstallPlugin", "autre.dll|SCS Telemetry (RenCloud)|Trucky")]
    [InlineData("overdrive_telemetry.dll=ancien SimHub.dll", PluginState.Outdated, CheckStatus.Warning, "InstallPlugin", "SimHub")]
    [InlineData("overdrive_telemetry.dll", PluginState.Installed, CheckStatus.Ok, "RemovePlugin", "")]
    public void Plugin_check_tells_our_file_from_an_old_one_and_names_the_other_plugins(
        string? files, PluginState state, CheckStatus status, string? fix, string others)
    {
        using var game = new MadeGame();
        var folder = Path.Combine(game.GamePath, "bin", "win_x64", "plugins");
        if (files == "")
            Directory.CreateDirectory(folder);
        // Entries written as "name=text" get that text as their content; the others get the
        // current plugin bytes.
        foreach (var file in files?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? [])
            game.Folder.Write(Path.Combine(folder, file.Split('=')[0]), file.Contains('=') ? Encoding.UTF8.GetBytes(file.Split('=')[1]) : Plugin);
        var environment = game.Detector(gameFolder: files is null ? game.Folder.Combine("Ailleurs") : null).Detect();

        var check = PluginInstaller.Check(environment.Ats?.InstallPath, Plugin);
        var item = CheckRunner.CheckPlugin(environment, Plugin);

        Assert.Equal(state, check.State);
        Assert.Equal(others, string.Join("|", check.OtherPlugins));
        // The fix is compared by type name, so a null fix becomes a null name.
        Assert.Equal((status, fix), (item.Status, item.Fix?.GetType().Name));
    }

    /// <summary>
    /// Always returns the same instant, so backups taken in one test share a timestamp.
    /// </summary>
    private sealed class FixedClock : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => new(2025, 1, 31, 14, 25, 1, TimeSpan.Zero);
    }
}
