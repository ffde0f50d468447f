/*
 * Exercises how convoy settings are written into the game's config files and given back, and how
 * the game process is detected and followed. MadeGame builds a throwaway install whose global and
 * profile config files start with set values. Changes are either applied at once when the probe
 * sees the game closed, or kept pending in the settings and applied at departure. Restore and the
 * winter-weather release keep any value the player changed after alignment. GameRunWatch turns
 * successive process looks into runs with start and end times.
 */
using System.Diagnostics;
using EvsaNex.Core.Game;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class PlayTests
{
    /// <summary>
    /// Against the Game() files: g_police already matches and g_time_zones and g_traffic differ.
    /// The Local-scope g_hud_scale is not reported as a mismatch, and no local config file is
    /// created for it.
    /// </summary>
    private static readonly ConvoySetting[] Wanted =
    [
        new("g_time_zones", "2", SettingScope.Profile),
        new("g_traffic", "3.0", SettingScope.Global),
        new("g_police", "1", SettingScope.Profile),
        new("g_hud_scale", "2", SettingScope.Local),
    ];

    private static MadeGame Game() => new(
        globalConfig: "uset g_traffic \"1\"\r\n",
        profileConfig: "uset g_time_zones \"0\"\r\nuset g_police \"1\"\r\n");

    [Fact]
    public void Departure_aligns_the_convoy_settings_in_the_last_played_profile()
    {
        using var game = Game();
        var processes = new FolderProcessProbe(game.GamePath);
        // The probe only sees processes started from the game folder, so alignment here applies at
        // once.
        var changes = new PendingProfileChanges(game.Config(processes));
        var environment = game.Detector().Detect();
        var files = DrivingConfigFiles.For(environment.LastPlayedProfile!, environment.AtsDocumentsPath!);

        Assert.False(processes.IsRunning(AtsConstants.ProcessName));
        Assert.Equal(["g_time_zones", "g_traffic"], ConvoySync.Mismatches(Wanted, files).Select(mismatch => mismatch.Setting.Cvar));
        // Align returns true when it changed a file. The repeat call below returns false because
        // nothing is left to change.
        Assert.True(changes.Convoy.Align(Wanted, files));

        Assert.Empty(ConvoySync.Mismatches(Wanted, files));
        Assert.Equal("2", ConfigCfgService.ReadValue(game.ProfileConfig, "g_time_zones"));
        Assert.Equal("3.0", ConfigCfgService.ReadValue(game.GlobalConfig, "g_traffic"));
        Assert.False(File.Exists(files.LocalConfig));
        Assert.True(changes.Convoy.HasKeptCopy(files));
        Assert.False(changes.Convoy.Align(Wanted, files));
    }

    /// <summary>
    /// A process counts only if it was started from the probed folder itself. A trailing separator
    /// still matches, while a prefix that is not a whole folder ("Gam") or a subfolder ("Game/bin")
    /// does not.
    /// </summary>
    [Theory]
    [InlineData("Game", true)]
    [InlineData("Game/", true)]
    [InlineData("Gam", false)]
    [InlineData("Game/bin", false)]
    public void Folder_probe_counts_only_a_process_started_from_inside_its_folder(string probed, bool running)
    {
        using var folder = new TempFolder();
        // A random name so no other process, or other test, can match it.
        var name = "evsa" + Guid.NewGuid().ToString("N")[..8];
        using var process = StartCopy(folder.Combine("Game"), name);
        try
        {
            var probe = new FolderProcessProbe(folder.Combine(probed));

            Assert.Equal(running, probe.IsRunning(name));
            Assert.Equal(running, probe.IsRunningQuick(name));
            // The identity begins with the process id followed by '@'.
            Assert.Equal(running, probe.IdentityOf(name)?.StartsWith(process.Id + "@", StringComparison.Ordinal) ?? false);
            Assert.False(probe.IsRunning(AtsConstants.ProcessName));
        }
        finally
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    [Theory]
    [InlineData(false, new[] { "g_time_zones", "g_traffic" })]
    [InlineData(true, new[] { "g_time_zones" })]
    public void Alignment_asked_while_the_game_runs_waits_for_departure_unless_changed_meanwhile(bool trafficChanged, string[] applied)
    {
        using var game = Game();
        var before = File.ReadAllBytes(game.ProfileConfig);

        // GameOpen makes the game look running, so the request is stored as pending and the
        // profile file stays byte for byte the same.
        var asked = new PendingProfileChanges(game.Config(new GameOpen())).AlignConvoy(Wanted, game.Files, new AppSettings());

        Assert.Equal(ProfileChangeOutcome.Pending, asked.Outcome);
        Assert.Equal(before, File.ReadAllBytes(game.ProfileConfig));
        var waiting = Assert.Single(asked.Settings.PendingProfileChanges);
        Assert.Equal(["g_time_zones", "g_traffic"], waiting.Convoy!.Select(setting => setting.Cvar));
        // The value seen when the request was made, used at departure to tell whether the player
        // changed it meanwhile.
        Assert.Equal("1", waiting.Seen!["g_traffic"]);

        if (trafficChanged)
            game.Config().SetValue(game.GlobalConfig, "g_traffic", "4");
        var departure = new PendingProfileChanges(game.Config()).ApplyPending(asked.Settings, game.Documents);

        Assert.Empty(departure.Settings.PendingProfileChanges);
        Assert.Empty(departure.Failures);
        // When g_traffic was changed to 4 before departure, only g_time_zones is applied and the
        // player's 4 survives.
        Assert.Equal(applied, Assert.Single(departure.Applied).Convoy!.Select(setting => setting.Cvar));
        Assert.Equal("2", ConfigCfgService.ReadValue(game.ProfileConfig, "g_time_zones"));
        Assert.Equal(trafficChanged ? "4" : "3.0", ConfigCfgService.ReadValue(game.GlobalConfig, "g_traffic"));
    }

    [Fact]
    public void Restore_gives_back_the_launcher_values_and_keeps_what_the_player_changed_since()
    {
        using var game = Game();
        var config = game.Config();
        var convoy = new ConvoySyncService(config);
        Assert.True(convoy.Align(Wanted, game.Files));
        // The player changes g_traffic after alignment, so Restore must leave it alone.
        config.SetValue(game.GlobalConfig, "g_traffic", "5");

        var result = convoy.Restore(game.Files, []);

        Assert.Equal(["g_time_zones"], result.Restored);
        Assert.Equal(["g_traffic"], result.ChangedByPlayer);
        Assert.Equal("0", ConfigCfgService.ReadValue(game.ProfileConfig, "g_time_zones"));
        Assert.Equal("5", ConfigCfgService.ReadValue(game.GlobalConfig, "g_traffic"));
        // A kept copy remains only for the global file, where a value changed by the player was
        // not restored.
        Assert.Equal([config.Backups.PathOf(game.GlobalConfig, ConvoySyncService.KeptCopySuffix)], result.CopiesKept);
        Assert.False(config.HasKeptCopy(game.ProfileConfig, ConvoySyncService.KeptCopySuffix));
        // Restore refuses to run while the game is open.
        Assert.Throws<GameRunningException>(() => new ConvoySyncService(game.Config(new GameOpen())).Restore(game.Files, []));
    }

    /// <summary>
    /// Rows: the player's 0.2 comes back. With no value beforehand, release writes 0.07. A value
    /// changed to 0.9 after alignment stays and release returns false. A value already at 0.5 was
    /// not changed by alignment, so there is nothing to release.
    /// </summary>
    [Theory]
    [InlineData("uset g_bad_weather_factor \"0.2\"\r\n", null, true, "0.2")]
    [InlineData("", null, true, "0.07")]
    [InlineData("uset g_bad_weather_factor \"0.2\"\r\n", "0.9", false, "0.9")]
    [InlineData("uset g_bad_weather_factor \"0.5\"\r\n", null, false, "0.5")]
    public void Winter_weather_goes_back_to_the_player_value_unless_changed_since(
        string profileConfig, string? playerValue, bool released, string after)
    {
        using var game = new MadeGame(profileConfig: profileConfig);
        var config = game.Config();
        var convoy = new ConvoySyncService(config);
        convoy.Align([new(WinterWeather.Cvar, "0.5", SettingScope.Profile)], game.Files);
        if (playerValue is not null)
            config.SetValue(game.ProfileConfig, WinterWeather.Cvar, playerValue);

        Assert.Equal(released, convoy.ReleaseWinterWeather(game.Files));
        Assert.Equal(after, ConfigCfgService.ReadValue(game.ProfileConfig, WinterWeather.Cvar));
    }

    // A long-running program copied under the given name into the folder, then started.
    private static Process StartCopy(string folder, string name)
    {
        // Both programs simply wait about sixty seconds. Copying them gives the process a unique
        // name and an image path inside the folder.
        var (program, arguments) = OperatingSystem.IsWindows()
            ? (Path.Combine(Environment.SystemDirectory, "PING.EXE"), "-n 60 127.0.0.1")
            : ("/bin/sleep", "60");
        // Keeps the original extension, ".EXE" on Windows and none elsewhere.
        var copy = Path.Combine(folder, name + Path.GetExtension(program));
        Directory.CreateDirectory(folder);
        File.Copy(program, copy);
        return Process.Start(new ProcessStartInfo(copy, arguments) { UseShellExecute = false })!;
    }

    private static readonly DateTimeOffset T0 = new(2025, 3, 1, 20, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Game_run_watch_follows_the_game_from_launch_to_exit_and_sees_the_profile_settings_changed_meanwhile()
    {
        using var game = Game();
        var processes = new FolderProcessProbe(game.GamePath);
        var environment = game.Detector().Detect();
        var watch = new GameRunWatch();
        var runs = new List<DrivingRun>();
        // The game's own process name would be seen by the other tests' probes, which count a closing process as running.
        var name = "evsa" + Guid.NewGuid().ToString("N")[..8];
        // Each look uses the quick probe and, when the game is up, its identity. Profile configs
        // are read at every look so that changes made during a run show after exit.
        bool Look(int minute) => watch.Observe(T0.AddMinutes(minute),
            () =>
            {
                var up = processes.IsRunningQuick(name);
                return (up, up ? processes.IdentityOfQuick(name)! : null!);
            },
            () => GameRunWatch.ReadAll(environment.Profiles, environment.AtsDocumentsPath!), runs);

        // Nothing runs yet, so no run is opened and nothing changes.
        Assert.False(Look(0));
        string identity;
        using (var process = StartCopy(Path.Combine(game.GamePath, "bin"), name))
        {
            try
            {
                identity = process.Id + "@";
                // The process started between the looks, so a run opens with a start time.
                Assert.True(Look(1));
                File.AppendAllText(game.ProfileConfig, "uset g_truck_stability \"0.0\"\r\n");
                // A profile edit during the run changes nothing in the run list yet.
                Assert.False(Look(2));
            }
            finally
            {
                process.Kill();
                process.WaitForExit();
            }
        }
        // The exit closes the run, and the profile difference is recorded against the last played
        // profile.
        Assert.True(Look(3));

        var run = Assert.Single(runs);
        Assert.Equal((T0.AddMinutes(1), T0.AddMinutes(3)), (run.StartedAt, run.EndedAt));
        Assert.StartsWith(identity, run.Process);
        Assert.Equal([environment.LastPlayedProfile!.FolderName], run.ChangedProfiles());
        Assert.Equal("0.0", run.AfterExit[environment.LastPlayedProfile.FolderName].Values["g_truck_stability"]);
    }

    // Looks: "-" game closed, a letter the game running under that identity, "!" the process list unreadable.
    // Runs: S (start seen) or F (only first seen), the identity, then .E ended or .U end unseen.
    [Theory]
    [InlineData("", "- a -", "Sa.E", 2)]
    [InlineData("", "a -", "Fa.E", 2)]
    [InlineData("", "- a a b", "Sa.U Fb", 2)]
    [InlineData("", "- a - - a", "Sa.E Sa", 3)]
    [InlineData("", "- ! a", "Sa", 1)]
    [InlineData("x", "x", "Fx", 0)]
    [InlineData("x", "a", "Fx.U Fa", 1)]
    [InlineData("x", "-", "Fx", 0)]
    public void Game_run_watch_opens_and_closes_runs_by_what_each_look_sees(string before, string looks, string expected, int changes)
    {
        var watch = new GameRunWatch();
        // With "x", a run that was only first seen, with no start time, already exists before the
        // watch's first look.
        var runs = before.Length == 0 ? new List<DrivingRun>() : [new() { Id = "0", FirstSeenAt = T0, Process = before }];
        var minute = 0;

        // Counts the looks for which Observe reported a change to the runs.
        var changed = looks.Split(' ').Count(look => watch.Observe(T0.AddMinutes(++minute),
            () => look == "!" ? throw new InvalidOperationException() : (look != "-", look),
            () => new Dictionary<string, DrivingFingerprint>(), runs));

        // Per the rows: a new identity while another is open ends the old run as unseen, and a run
        // first seen without a closed look before it has no start time. A run carried over from
        // before the watch stays open when the first look sees the game closed.
        Assert.Equal(expected, string.Join(" ", runs.Select(run =>
            (run.StartedAt is null ? "F" : "S") + run.Process + (run.EndedAt is not null ? ".E" : run.IsEndUnseen ? ".U" : ""))));
        Assert.Equal(changes, changed);
        Assert.Equal(looks.Count(look => look == '!'), watch.ProbeFailures);
    }
}
