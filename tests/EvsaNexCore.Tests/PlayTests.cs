using System.Diagnostics;
using EvsaNex.Core.Game;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class PlayTests
{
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
        var changes = new PendingProfileChanges(game.Config(processes));
        var environment = game.Detector().Detect();
        var files = DrivingConfigFiles.For(environment.LastPlayedProfile!, environment.AtsDocumentsPath!);

        Assert.False(processes.IsRunning(AtsConstants.ProcessName));
        Assert.Equal(["g_time_zones", "g_traffic"], ConvoySync.Mismatches(Wanted, files).Select(mismatch => mismatch.Setting.Cvar));
        Assert.True(changes.Convoy.Align(Wanted, files));

        Assert.Empty(ConvoySync.Mismatches(Wanted, files));
        Assert.Equal("2", ConfigCfgService.ReadValue(game.ProfileConfig, "g_time_zones"));
        Assert.Equal("3.0", ConfigCfgService.ReadValue(game.GlobalConfig, "g_traffic"));
        Assert.False(File.Exists(files.LocalConfig));
        Assert.True(changes.Convoy.HasKeptCopy(files));
        Assert.False(changes.Convoy.Align(Wanted, files));
    }

    [Theory]
    [InlineData("Game", true)]
    [InlineData("Game/", true)]
    [InlineData("Gam", false)]
    [InlineData("Game/bin", false)]
    public void Folder_probe_counts_only_a_process_started_from_inside_its_folder(string probed, bool running)
    {
        using var folder = new TempFolder();
        var name = "evsa" + Guid.NewGuid().ToString("N")[..8];
        var (program, arguments) = OperatingSystem.IsWindows()
            ? (Path.Combine(Environment.SystemDirectory, "PING.EXE"), "-n 60 127.0.0.1")
            : ("/bin/sleep", "60");
        var copy = folder.Combine("Game", name + Path.GetExtension(program));
        Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
        File.Copy(program, copy);
        using var process = Process.Start(new ProcessStartInfo(copy, arguments) { UseShellExecute = false })!;
        try
        {
            var probe = new FolderProcessProbe(folder.Combine(probed));

            Assert.Equal(running, probe.IsRunning(name));
            Assert.Equal(running, probe.IsRunningQuick(name));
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

        var asked = new PendingProfileChanges(game.Config(new GameOpen())).AlignConvoy(Wanted, game.Files, new AppSettings());

        Assert.Equal(ProfileChangeOutcome.Pending, asked.Outcome);
        Assert.Equal(before, File.ReadAllBytes(game.ProfileConfig));
        var waiting = Assert.Single(asked.Settings.PendingProfileChanges);
        Assert.Equal(["g_time_zones", "g_traffic"], waiting.Convoy!.Select(setting => setting.Cvar));
        Assert.Equal("1", waiting.Seen!["g_traffic"]);

        if (trafficChanged)
            game.Config().SetValue(game.GlobalConfig, "g_traffic", "4");
        var departure = new PendingProfileChanges(game.Config()).ApplyPending(asked.Settings, game.Documents);

        Assert.Empty(departure.Settings.PendingProfileChanges);
        Assert.Empty(departure.Failures);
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
        config.SetValue(game.GlobalConfig, "g_traffic", "5");

        var result = convoy.Restore(game.Files, []);

        Assert.Equal(["g_time_zones"], result.Restored);
        Assert.Equal(["g_traffic"], result.ChangedByPlayer);
        Assert.Equal("0", ConfigCfgService.ReadValue(game.ProfileConfig, "g_time_zones"));
        Assert.Equal("5", ConfigCfgService.ReadValue(game.GlobalConfig, "g_traffic"));
        Assert.Equal([config.Backups.PathOf(game.GlobalConfig, ConvoySyncService.KeptCopySuffix)], result.CopiesKept);
        Assert.False(config.HasKeptCopy(game.ProfileConfig, ConvoySyncService.KeptCopySuffix));
        Assert.Throws<GameRunningException>(() => new ConvoySyncService(game.Config(new GameOpen())).Restore(game.Files, []));
    }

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
}
