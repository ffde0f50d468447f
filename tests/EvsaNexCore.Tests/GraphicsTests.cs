/*
 * Tests the graphics tooling in five parts. The first is reading the game's resolution,
 * OptiScaler's ini and log, the game log and PresentMon frame data. Next come the upscaling
 * diagnosis built from those readings, and config.cfg writes for render scale and renderer, each
 * with a kept copy for restore. Last are the DirectX 12 guard, which watches a departure until the
 * game log shows how it went, and the guide that maps a card model to a family, path, tools and
 * preset. Files live in a TempFolder with 'docs', 'game' and 'app' subfolders.
 */
using EvsaNex.Core.Game;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class GraphicsTests
{
    /// <summary>
    /// Baseline config of 1920x1080, scale 1 on both axes and the dx11 renderer; restore tests
    /// compare the file against this exact text.
    /// </summary>
    private const string Config = "uset r_mode_width \"1920\"\r\nuset r_mode_height \"1080\"\r\nuset r_scale_x \"1\"\r\nuset r_scale_y \"1\"\r\nuset r_device \"dx11\"\r\n";

    /// <summary>
    /// Fake OptiScaler log: a full-size line, an optional GPU check line, the 1280x720 Quality line
    /// that gives a 2/3 ratio, then the backend switch.
    /// </summary>
    private static string OptiLog(string backend, bool rdna4 = false) =>
        "Render Resolution: 1920x1080, Display Resolution 1920x1080\n" +
        (rdna4 ? "CheckForGPU RDNA4: true, RDNA3: false, Fsr4Update: true\n" : "") +
        "Render Resolution: 1280x720, Display Resolution 1920x1080, Quality: 1\n" +
        $"changing backend to {backend}\n";

    /// <summary>
    /// The process probe looks at the game folder unless another is given, and backups go under the
    /// app's settings-backup folder; a GameOpen probe makes scale writes throw.
    /// </summary>
    private static ConfigCfgService Service(TempFolder folder, IProcessProbe? probe = null) =>
        new(probe ?? new FolderProcessProbe(folder.Combine("game")), TimeProvider.System,
            new ConfigBackups(new AppPaths(folder.Combine("app")).SettingsBackupsFolder));

    [Fact]
    public void Diagnosis_from_the_made_install_gives_the_exact_scale_and_writing_it_makes_the_picture_fit()
    {
        using var folder = new TempFolder();
        var config = folder.Write("docs/config.cfg", Config);
        folder.Write("game/bin/win_x64/OptiScaler.ini", "[Upscalers]\r\nDx11Upscaler = fsr31 ; fsr 3.1\r\n");
        var log = folder.Write("game/bin/win_x64/OptiScaler.log", OptiLog("fsr31"));
        var scale = new RenderScaleService(Service(folder));
        // Rebuilt from disk on each call, so the second diagnosis sees the scale written in
        // between.
        Diagnosis Diagnose()
        {
            var install = UpscalingInstall.Detect(folder.Combine("game"));
            var ini = File.ReadAllText(folder.Combine("game/bin/win_x64/OptiScaler.ini"));
            return UpscalingDiagnoser.Diagnose(new DiagnosisInput(GameResolution.Read(config), install, GpuFamily.Rx6000To7000,
                OptiScalerIni.ReadValue(ini, OptiScalerIni.Dx11Upscaler), OptiScalerLogReading.Read(File.ReadAllText(log)), null));
        }

        var before = Diagnose();
        // The mode is taken from the log's Quality line, not given.
        Assert.Equal((UpscaleMode.Quality, true), (before.Mode, before.ModeFromLog));
        // Traced: the game renders 1920x1080 at scale 1, and dividing by the 1280/1920 ratio gives
        // an output of 2880x1620, larger than the display; the findings include a problem.
        Assert.Equal((new PixelSize(1920, 1080), new PixelSize(2880, 1620)), (before.Render, before.Output));
        Assert.Equal(0.75, before.MenuScale);
        Assert.Contains(before.Findings, finding => finding.Level == FindingLevel.Problem);

        // ExactScale is that ratio, written rounded to six decimals as 0.666667.
        Assert.True(scale.SetScale(config, before.ExactScale!.Value));
        Assert.Equal("0.666667", ConfigCfgService.ReadValue(config, RenderScaleCvars.ScaleY));
        var after = Diagnose();
        // Now 1920 x 0.666667 renders 1280x720 and the output matches the display, with no problem
        // or warning left.
        Assert.Equal((new PixelSize(1280, 720), new PixelSize(1920, 1080)), (after.Render, after.Output));
        Assert.DoesNotContain(after.Findings, finding => finding.Level is FindingLevel.Problem or FindingLevel.Warning);

        // Both scale cvars are restored, the text is back to the baseline, and no copy remains.
        Assert.Equal(2, scale.Restore(config).Restored.Count);
        Assert.Equal(Config, File.ReadAllText(config));
        Assert.False(scale.CanRestore(config));
    }

    /// <summary>
    /// Columns: install, scale on both axes (0 means nothing could be read), chosen mode, log
    /// backend (null for no log), family, ini upscaler, and the finding levels in order. Rx9000
    /// with fsr22 in the log at scale 1 yields two problems, while fsr31_12 at 0.666667 yields two
    /// Ok.
    /// </summary>
    [Theory]
    [InlineData("none", 0, null, null, GpuFamily.Older, null, "Info")]
    [InlineData("none", 1.5, null, null, GpuFamily.Older, null, "Info Warning")]
    [InlineData("snowy", 0.5, UpscaleMode.Performance, null, GpuFamily.Rtx40To50, null, "Info Info Ok")]
    [InlineData("snowy", 0.5, UpscaleMode.Quality, null, GpuFamily.Rtx40To50, null, "Info Info Warning")]
    [InlineData("snowy", 1, null, null, GpuFamily.Rtx40To50, null, "Info Info")]
    [InlineData("opti", 1, null, null, GpuFamily.Rtx40To50, null, "Info Info")]
    [InlineData("opti", 0.666667, null, "xess", GpuFamily.Arc, "fsr31", "Info Ok Warning Info")]
    [InlineData("opti", 1, null, "fsr22", GpuFamily.Rx9000, "fsr31_12", "Info Problem Problem")]
    [InlineData("opti", 0.666667, null, "fsr31_12", GpuFamily.Rx9000, "fsr31_12", "Info Ok Ok")]
    [InlineData("opti", 1.5, null, "fsr31", GpuFamily.Rx5000, "fsr31", "Info Problem Problem Info")]
    public void The_diagnosis_judges_the_made_facts(
        string install, double scale, UpscaleMode? chosen, string? backend, GpuFamily family, string? ini, string levels)
    {
        var diagnosis = UpscalingDiagnoser.Diagnose(new DiagnosisInput(
            scale == 0 ? new GameResolution(null, null, null, null) : new GameResolution(1920, 1080, scale, scale),
            new UpscalingInstall(install == "snowy", install == "opti"), family, ini,
            backend is null ? null : OptiScalerLogReading.Read(OptiLog(backend, rdna4: family == GpuFamily.Rx9000)), chosen));

        Assert.Equal(levels, string.Join(' ', diagnosis.Findings.Select(finding => finding.Level)));
    }

    /// <summary>
    /// The backend is the last switch in the log. An error followed by a switch to xess counts as
    /// recovered and sets neither flag. A switch to fsr22 counts as a fallback with or without an
    /// earlier error, and an error after a switch keeps both flags set.
    /// </summary>
    [Theory]
    [InlineData("changing backend to fsr31|_createContext error", "fsr31", true, true)]
    [InlineData("_createContext error|changing backend to xess", "xess", false, false)]
    [InlineData("_createContext error|changing backend to fsr22", "fsr22", true, true)]
    [InlineData("changing backend to fsr22", "fsr22", false, true)]
    [InlineData("nothing here", null, false, false)]
    public void OptiScaler_log_reading_tells_a_fallback_from_a_recovery(string lines, string? backend, bool contextError, bool fellBack)
    {
        var reading = OptiScalerLogReading.Read(lines.Replace('|', '\n'));

        Assert.Equal((backend, contextError, fellBack), (reading.Backend, reading.ContextError, reading.FellBack));
        // These logs have no render-resolution or GPU check lines, so the ratio and RDNA4 stay
        // null.
        Assert.Null(reading.Ratio);
        Assert.Null(reading.Rdna4);
    }

    /// <summary>
    /// The value after '=' is trimmed and cut at ';'; an empty value reads as '' and a
    /// commented-out key reads as null.
    /// </summary>
    [Theory]
    [InlineData("[Upscalers]\r\nDx11Upscaler = fsr31 ; fsr 3.1\r\n", "fsr31")]
    [InlineData("Dx11Upscaler=xess\n", "xess")]
    [InlineData("Dx11Upscaler =  \r\n", "")]
    [InlineData("; Dx11Upscaler = xess\n", null)]
    public void OptiScaler_ini_value_is_read_without_its_comment(string ini, string? expected) =>
        Assert.Equal(expected, OptiScalerIni.ReadValue(ini, OptiScalerIni.Dx11Upscaler));

    [Fact]
    public void Game_log_reading_takes_the_last_device_the_first_failure_and_the_last_time()
    {
        // The expected reading holds the last selected device and the override request (both dx12)
        // and the first failure line in full, not the later 'Failed to initialize' line. It also
        // holds the last timestamp, 01:02:03.456; the header line, which has no timestamp, is
        // skipped.
        var reading = GameLogReading.Read(string.Join("\r\n",
            "********** : log created on : Friday January 31 2025 @ 14:25:01",
            "00:00:01.250 : [gfx] Detected -rdevice / -r_device request for override of rendering device 'dx12'",
            "00:00:01.500 : [gfx] Selected rendering device 'dx11'",
            "00:00:01.600 : [gfx] Selected rendering device 'dx12'",
            "00:00:02.000 : [dx12] Using SM 6.6",
            "00:00:03.000 : [dx12] Unable to create swap chain",
            "00:00:04.000 : [gfx] Failed to initialize any rendering devices",
            "01:02:03.456 : [sys] Process manager shutdown.", ""));

        Assert.Equal(new GameLogReading("dx12", "dx12", true, "00:00:03.000 : [dx12] Unable to create swap chain",
            new TimeSpan(0, 1, 2, 3, 456), true), reading);
        // A log with no timestamped lines reads as all null and false.
        Assert.Equal(new GameLogReading(null, null, false, null, null, false), GameLogReading.Read("no timestamps\n"));
    }

    [Fact]
    public void FrameStats_gives_the_mean_the_one_percent_low_and_the_generated_frames()
    {
        // 99 frames of 10 ms and one of 40 ms, 1030 ms in all.
        double[] times = [.. Enumerable.Repeat(10.0, 99), 40.0];
        string?[] types = [.. Enumerable.Repeat<string?>("Application", 96), null, " ", "AMD_AFMF", "Interpolated"];

        // Traced: 100 frames over 1.03 s average 97.09 fps, and the 99th-percentile frame time is
        // still 10 ms. The one-percent low comes from the slowest frame, 1000 / 40 = 25 fps. Only
        // the two types that are neither Application nor blank count as generated.
        var stats = FrameStats.From(times, types)!;

        Assert.Equal((100, 1.03, 25.0, 10.0, 2), (stats.FrameCount, stats.Seconds, stats.OnePercentLowFps, stats.P99FrameTimeMs, stats.GeneratedFrames));
        Assert.Equal(100 / 1.03, stats.AverageFps, 6);
        // No frames, or frames adding up to zero time, give null.
        Assert.Null(FrameStats.From([], []));
        Assert.Null(FrameStats.From([0.0, 0.0], [null, null]));
    }

    [Fact]
    public void Dx12Guard_watches_a_DirectX12_departure_until_the_game_log_tells_it_started()
    {
        using var folder = new TempFolder();
        var config = folder.Write("docs/config.cfg", Config.Replace("dx11", "dx12"));
        var open = new Dx12Guard(new GameOpen(), TimeProvider.System);

        // The config says dx12, so Departure records a watch holding the config path and a start
        // time.
        var settings = open.Departure(new GraphicsSettings(), config);
        var waiting = open.Check(settings);
        GameLog(folder, "dx12|sm|close", 1);
        // A second guard with a folder probe sees the game as closed; the log's three lines are
        // one second apart, so the run time is 3 s.
        var closed = new Dx12Guard(new FolderProcessProbe(folder.Combine("game")), TimeProvider.System).Check(settings);

        Assert.Equal(config, settings.Dx12Watch?.ConfigPath);
        Assert.Equal(new Dx12GuardResult(settings, new Dx12WatchVerdict(Dx12WatchOutcome.Waiting)), waiting);
        Assert.Equal(new Dx12WatchVerdict(Dx12WatchOutcome.Started, RunTime: TimeSpan.FromSeconds(3)), closed.Verdict);
        // A started run clears the watch and stores the watch's start time in Dx12LastStartedAt.
        Assert.Equal(new GraphicsSettings { Dx12LastStartedAt = settings.Dx12Watch!.Since }, closed.Settings);
        // With no watch left, Check gives no verdict and leaves the settings unchanged.
        Assert.Equal(new Dx12GuardResult(closed.Settings, null), open.Check(closed.Settings));
        File.WriteAllText(config, Config);
        // Once the config is back on dx11, Departure drops the watch, and settings that have no
        // watch come back as the same instance.
        Assert.Null(open.Departure(settings, config).Dx12Watch);
        Assert.Same(closed.Settings, open.Departure(closed.Settings, config));
    }

    /// <summary>
    /// Columns: log keys, whether the game still runs, minutes from now to the log's write time,
    /// then the expected outcome, failure reason and detail; the departure starts with 'gl' as the
    /// remembered launch-option device. A dx12 run that closed cleanly without the SM line expires,
    /// and one that ended without a shutdown line is an early exit. A log dated before the
    /// departure expires when the game is closed and keeps waiting while it runs.
    /// </summary>
    [Theory]
    [InlineData("dx12|error|close", false, 1, Dx12WatchOutcome.Failed, Dx12FailureReason.RendererError, "00:00:02.000 : [dx12] Unable to create swap chain")]
    [InlineData("option dx11|dx11|close", false, 1, Dx12WatchOutcome.LaunchOptionOverride, null, "dx11")]
    [InlineData("option dx12|dx12|sm", true, 1, Dx12WatchOutcome.Started, null, null)]
    [InlineData("dx11|close", false, 1, Dx12WatchOutcome.Failed, Dx12FailureReason.NotUsed, "DirectX 11")]
    [InlineData("dx12", false, 1, Dx12WatchOutcome.Failed, Dx12FailureReason.EarlyExit, null)]
    [InlineData("dx12|close", false, 1, Dx12WatchOutcome.Expired, null, null)]
    [InlineData("dx12", true, 1, Dx12WatchOutcome.Waiting, null, null)]
    [InlineData("dx12|sm|close", false, -1, Dx12WatchOutcome.Expired, null, null)]
    [InlineData("dx12|sm|close", true, -1, Dx12WatchOutcome.Waiting, null, null)]
    public void Dx12Guard_judges_the_run_the_game_logged_after_the_departure(
        string lines, bool running, int minutesAfter, Dx12WatchOutcome outcome, Dx12FailureReason? reason, string? detail)
    {
        using var folder = new TempFolder();
        var config = folder.Write("docs/config.cfg", Config.Replace("dx11", "dx12"));
        IProcessProbe probe = running ? new GameOpen() : new FolderProcessProbe(folder.Combine("game"));
        var guard = new Dx12Guard(probe, TimeProvider.System);
        var settings = guard.Departure(new GraphicsSettings { LaunchOptionDevice = "gl" }, config);
        GameLog(folder, lines, minutesAfter);

        var result = guard.Check(settings);

        Assert.Equal((outcome, reason, detail), (result.Verdict!.Outcome, result.Verdict.Reason, result.Verdict.Detail));
        // The watch is kept only while waiting.
        Assert.Equal(outcome == Dx12WatchOutcome.Waiting, result.Settings.Dx12Watch is not null);
        // A failure stores a rollback with the same reason.
        Assert.Equal(reason, result.Settings.Rollback?.Reason);
        // The remembered device stays 'gl' while waiting or expired, becomes the overriding 'dx11'
        // on an override, and is cleared otherwise.
        Assert.Equal(outcome switch { Dx12WatchOutcome.Waiting or Dx12WatchOutcome.Expired => "gl", Dx12WatchOutcome.LaunchOptionOverride => "dx11", _ => null },
            result.Settings.LaunchOptionDevice);
    }

    [Fact]
    public void PresentMon_csv_of_the_game_gives_its_frame_stats()
    {
        using var folder = new TempFolder();
        // The reader skips rows of other processes, a frame time of NA and a short row. It matches
        // the executable name in any letter case and keeps an empty frame type as ''.
        var csv = folder.Write("fps/run.csv", "Application,ProcessID,FrameType,MsBetweenPresents\r\n" +
            "amtrucks.exe,42,Application,10.0\r\nexplorer.exe,7,Application,100\r\namtrucks.exe,42,AMD_AFMF,10\r\n" +
            "amtrucks.exe,42,Application,NA\r\nAMTRUCKS.EXE,42,,30\r\namtrucks.exe\r\n");

        using var reader = new StreamReader(csv);
        var (times, frames) = PresentMonCsv.Read(reader, PresentMonTool.GameExe);
        var stats = FrameStats.From(times, frames)!;
        // An older CSV with MsBetweenAppStart and no frame-type column gives times with null frame
        // types.
        var older = PresentMonCsv.Read(new StringReader("Application,MsBetweenAppStart\namtrucks.exe,12.5\n"), PresentMonTool.GameExe);

        Assert.Equal([10.0, 10.0, 30.0], times);
        Assert.Equal(["Application", "AMD_AFMF", ""], frames);
        // Traced: 10 + 10 + 30 ms is 0.05 s for 3 frames, or 60 fps on average; the 30 ms frame is
        // both the 99th percentile and the 1% low, and one frame counts as generated.
        Assert.Equal((3, 0.05, 30.0, 1), (stats.FrameCount, stats.Seconds, stats.P99FrameTimeMs, stats.GeneratedFrames));
        Assert.Equal((60.0, 1000 / 30.0), (stats.AverageFps, stats.OnePercentLowFps));
        Assert.Equal([12.5], older.Times);
        Assert.Equal([null], older.Frames);
        // A CSV with neither frame-time column gives no times, and so no stats.
        Assert.Null(FrameStats.From(PresentMonCsv.Read(new StringReader("Application,Fps\namtrucks.exe,60\n"), PresentMonTool.GameExe).Times, []));
    }

    /// <summary>
    /// From dx11 the switch writes a backup of the original text and remembers dx11; already on
    /// dx12, it writes nothing and keeps 'gl' as the renderer to return to.
    /// </summary>
    [Theory]
    [InlineData("dx11", null, true, "dx11")]
    [InlineData("dx12", "gl", false, "gl")]
    public void Switching_to_DirectX12_remembers_the_renderer_to_go_back_to(string device, string? remembered, bool changed, string before)
    {
        using var folder = new TempFolder();
        var config = folder.Write("docs/config.cfg", Config.Replace("dx11", device));
        var service = new RendererService(Service(folder));

        var result = service.EnableDirectX12(config, remembered);

        Assert.Equal((changed, before), (result.Changed, result.RendererBefore));
        Assert.Equal(changed, result.BackupPath is { } backup && File.ReadAllText(backup) == Config);
        Assert.Equal(Renderer.DirectX12, RendererService.Current(config));
    }

    /// <summary>
    /// Going back writes the remembered renderer, or dx11 when none is remembered or when the
    /// remembered one is dx12 itself.
    /// </summary>
    [Theory]
    [InlineData(null, "dx11")]
    [InlineData("gl", "gl")]
    [InlineData("dx12", "dx11")]
    public void Going_back_from_DirectX12_writes_the_remembered_renderer_never_dx12_again(string? remembered, string written)
    {
        using var folder = new TempFolder();
        var config = folder.Write("docs/config.cfg", Config.Replace("dx11", "dx12"));

        var result = new RendererService(Service(folder)).RestoreDirectX11(config, remembered);

        Assert.Equal((true, (string?)null), (result.Changed, result.RendererBefore));
        Assert.Equal(written, ConfigCfgService.ReadValue(config, RendererCvar.Name));
    }

    [Fact]
    public void The_scale_copy_keeps_the_first_state_and_a_value_the_player_changed_is_left_alone()
    {
        using var folder = new TempFolder();
        var config = folder.Write("docs/config.cfg", Config);
        var scale = new RenderScaleService(Service(folder));

        // The second write keeps the copy taken before the first, so restore aims for the original
        // value of 1.
        scale.SetScale(config, 0.5);
        scale.SetScale(config, 0.25);
        // The player changes r_scale_y after the writes; restore leaves it alone, puts r_scale_x
        // back and reports each in its own list.
        File.WriteAllText(config, File.ReadAllText(config).Replace("r_scale_y \"0.25\"", "r_scale_y \"0.75\""));
        var result = scale.Restore(config);

        Assert.Equal(new[] { "r_scale_x" }, result.Restored);
        Assert.Equal(new[] { "r_scale_y" }, result.ChangedByPlayer);
        Assert.Equal(("1", "0.75"), (ConfigCfgService.ReadValue(config, RenderScaleCvars.ScaleX), ConfigCfgService.ReadValue(config, RenderScaleCvars.ScaleY)));
        // The copy stays restorable because a value was left unrestored.
        Assert.True(scale.CanRestore(config));
    }

    /// <summary>
    /// 0, -0.5 and 4.01 are refused, and a running game refuses even a valid 0.5; in both cases the
    /// config text stays the baseline.
    /// </summary>
    [Theory]
    [InlineData(0.0)]
    [InlineData(-0.5)]
    [InlineData(4.01)]
    public void A_scale_out_of_the_game_range_or_a_running_game_leaves_config_untouched(double value)
    {
        using var folder = new TempFolder();
        var config = folder.Write("docs/config.cfg", Config);

        Assert.Throws<ArgumentOutOfRangeException>(() => new RenderScaleService(Service(folder)).SetScale(config, value));
        Assert.Throws<GameRunningException>(() => new RenderScaleService(Service(folder, new GameOpen())).SetScale(config, 0.5));
        Assert.Equal(Config, File.ReadAllText(config));
    }

    /// <summary>
    /// Files go in the game's bin/win_x64 folder. snowymoon_config.ini alone, or dxgi.dll together
    /// with dinput8.dll, marks the first install; dxgi.dll alone marks nothing, and OptiScaler.log
    /// marks the second. A folder that does not exist detects neither.
    /// </summary>
    [Theory]
    [InlineData("snowymoon_config.ini", true, false)]
    [InlineData("dxgi.dll|dinput8.dll", true, false)]
    [InlineData("dxgi.dll", false, false)]
    [InlineData("OptiScaler.log", false, true)]
    public void The_install_is_recognised_by_the_files_beside_the_game(string files, bool snowyMoon, bool optiScaler)
    {
        using var folder = new TempFolder();
        foreach (var file in files.Split('|'))
            folder.Write("game/bin/win_x64/" + file, "");

        Assert.Equal(new UpscalingInstall(snowyMoon, optiScaler), UpscalingInstall.Detect(folder.Combine("game")));
        Assert.Equal(new UpscalingInstall(false, false), UpscalingInstall.Detect(folder.Combine("absent")));
    }

    [Fact]
    public void The_upscaling_guide_from_the_build_leads_a_Radeon_RX_9070_to_its_tools_preset_and_steps()
    {
        var facts = UpscalingFacts.Load();
        var gpu = new GpuInfo(GpuVendor.Amd, "AMD Radeon RX 9070 XT", "32.0.21001.9");

        var path = UpscalingGuide.PathFor(gpu);

        Assert.Equal((UpscalingPath.Amd, GpuFamily.Rx9000), (path, UpscalingGuide.FamilyOf(gpu)));
        Assert.Equal(["snowymoon", "optiscaler", "fakenvapi"], facts.ToolsFor(path).Select(tool => tool.Id));
        Assert.Contains("OptiScaler.ini", facts.FilesToRemoveFor(path));
        Assert.DoesNotContain("nvngx_dlss.dll", facts.FilesToRemoveFor(path));
        // The RTX path's removal list is exactly these three files, and nvngx_dlss.dll is missing
        // from the AMD path's list.
        Assert.Equal(["dxgi.dll", "dinput8.dll", "nvngx_dlss.dll"], facts.FilesToRemoveFor(UpscalingPath.NvidiaRtx));
        Assert.Single(UpscalingGuide.Table, row => row.Family == GpuFamily.Rx9000);
        Assert.Contains(UpscalingStepKind.Preset, UpscalingGuide.StepsOf(path));
        Assert.DoesNotContain(UpscalingStepKind.Preset, UpscalingGuide.StepsOf(UpscalingPath.NvidiaRtx));
        // Steps(path) yields the same kinds in the same order as StepsOf(path).
        Assert.Equal(UpscalingGuide.StepsOf(path), UpscalingGuide.Steps(path).Select(step => step.Kind));
        Assert.StartsWith("https://", facts.Link("nvidia-app"));
    }

    /// <summary>
    /// Each family with a shipped preset must name the upscaler the diagnosis already expects, and
    /// the other families get no preset.
    /// </summary>
    [Theory]
    [InlineData(GpuFamily.Gtx10To16, "optiscaler-fsr31.ini", "fsr31")]
    [InlineData(GpuFamily.Rx5000, "optiscaler-fsr31.ini", "fsr31")]
    [InlineData(GpuFamily.Rx6000To7000, "optiscaler-fsr31.ini", "fsr31")]
    [InlineData(GpuFamily.Rx9000, "optiscaler-fsr4.ini", "fsr31_12")]
    [InlineData(GpuFamily.Arc, "optiscaler-xess.ini", "xess")]
    [InlineData(GpuFamily.Rtx40To50, null, null)]
    [InlineData(GpuFamily.Older, null, null)]
    public void Each_shipped_preset_sets_the_upscaler_the_diagnosis_expects_for_its_family(GpuFamily family, string? file, string? upscaler)
    {
        var preset = UpscalingFacts.Load().PresetFor(family);
        Assert.Equal(file, preset?.File);
        if (preset is null) return;

        var ini = OptiScalerIni.ReadValue(UpscalingFacts.PresetText(preset.File), OptiScalerIni.Dx11Upscaler);
        Diagnosis Diagnose(string? chosen) => UpscalingDiagnoser.Diagnose(new DiagnosisInput(
            new GameResolution(1920, 1080, 1, 1), new UpscalingInstall(true, true), family, chosen, null, null));

        Assert.Equal(upscaler, ini);
        // Giving the preset's upscaler as the ini value changes no finding compared with no ini at
        // all, while a different upscaler does change them.
        Assert.Equal(Diagnose(null).Findings, Diagnose(ini).Findings);
        Assert.NotEqual(Diagnose(null).Findings, Diagnose(upscaler == "xess" ? "fsr31" : "xess").Findings);
    }

    /// <summary>
    /// Models outside the table's families still get a path but no family, and an unknown vendor or
    /// no card at all falls to the AMD path.
    /// </summary>
    [Theory]
    [InlineData(GpuVendor.Nvidia, "NVIDIA GeForce RTX 4070 Ti", GpuFamily.Rtx40To50, UpscalingPath.NvidiaRtx)]
    [InlineData(GpuVendor.Nvidia, "NVIDIA GeForce RTX 3060 Laptop GPU", GpuFamily.Rtx20To30, UpscalingPath.NvidiaRtx)]
    [InlineData(GpuVendor.Nvidia, "NVIDIA GeForce GTX 1660 SUPER", GpuFamily.Gtx10To16, UpscalingPath.NvidiaGtx)]
    [InlineData(GpuVendor.Nvidia, "NVIDIA GeForce GTX 970", GpuFamily.Older, UpscalingPath.NvidiaGtx)]
    [InlineData(GpuVendor.Nvidia, "NVIDIA RTX A4000", null, UpscalingPath.NvidiaRtx)]
    [InlineData(GpuVendor.Amd, "AMD Radeon RX 7800 XT", GpuFamily.Rx6000To7000, UpscalingPath.Amd)]
    [InlineData(GpuVendor.Amd, "Radeon RX 580", GpuFamily.Older, UpscalingPath.Amd)]
    [InlineData(GpuVendor.Amd, "AMD Radeon(TM) Graphics", null, UpscalingPath.Amd)]
    [InlineData(GpuVendor.Intel, "Intel(R) Arc(TM) A770 Graphics", GpuFamily.Arc, UpscalingPath.Intel)]
    [InlineData(GpuVendor.Intel, "Intel(R) UHD Graphics 770", GpuFamily.Older, UpscalingPath.Intel)]
    [InlineData(GpuVendor.Other, "Microsoft Basic Render Driver", null, UpscalingPath.Amd)]
    [InlineData(null, "", null, UpscalingPath.Amd)]
    public void A_card_is_placed_in_its_family_and_path_from_its_model(GpuVendor? vendor, string model, GpuFamily? family, UpscalingPath path)
    {
        // A null vendor column stands for no card detected.
        var gpu = vendor is { } known ? new GpuInfo(known, model, "1.0") : null;

        Assert.Equal((family, path), (UpscalingGuide.FamilyOf(gpu), UpscalingGuide.PathFor(gpu)));
    }

    /// <summary>Writes game.log.txt beside config.cfg, dated that many minutes from now; keys name the game's lines.</summary>
    private static void GameLog(TempFolder folder, string keys, int minutesAfter)
    {
        // Each key becomes one line stamped 00:00:01, 00:00:02 and so on by its position; any key
        // not matched, such as 'close', writes the clean-shutdown line.
        var log = folder.Write("docs/" + GameLogFile.FileName, string.Join("\r\n", keys.Split('|').Select((key, index) =>
            $"00:00:0{index + 1}.000 : " + key switch
            {
                "dx12" or "dx11" => $"[gfx] Selected rendering device '{key}'",
                "option dx11" or "option dx12" => $"[gfx] Detected -rdevice / -r_device request for override of rendering device '{key[7..]}'",
                "sm" => "[dx12] Using SM 6.6",
                "error" => "[dx12] Unable to create swap chain",
                _ => RendererLogPatterns.CleanShutdown,
            })) + "\r\n");
        // The write time places the log relative to the departure, and -1 minute dates it before.
        File.SetLastWriteTimeUtc(log, DateTime.UtcNow.AddMinutes(minutesAfter));
    }
}
