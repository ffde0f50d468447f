using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvsaNex.App.Services;
using EvsaNex.App.ViewModels;
using EvsaNex.Core;
using EvsaNex.Core.A2S;
using EvsaNex.Core.Api;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Signing;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Telemetry;
using EvsaNex.Core.Troubleshoot;
using EvsaNex.Core.Update;
using EvsaNex.Core.Workshop;

namespace EvsaNex.App;

/// <summary>
/// The program's start: reads the command line, builds the launcher's services, then the main
/// screen and its window. A copy started to apply an update does only that, then exits.
/// </summary>
public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        StartupOptions options = StartupOptions.Parse(e.Args);
        AppPaths paths = options.DataFolder is { } dataFolder ? new AppPaths(dataFolder) : AppPaths.Default();
        var log = new FileLogger(paths.LogFolder, TimeProvider.System);
        log.DeleteOldFiles();
        Version version = typeof(App).Assembly.GetName().Version ?? new Version(0, 0, 0);
        log.Info($"{Branding.AppName} {version.ToString(3)} starting.");

        if (options.ApplyUpdateTarget is { } target)
        {
            UpdateHandOff.Apply(target, options.WaitForProcessId, options.UpdatedFrom, log);
            Shutdown();
            return;
        }

        if (options.SoftwareRendering)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
        }

        LauncherServices services = CreateServices(options, paths, log, version);
        var main = new MainViewModel(services);
        main.LoadSettings();
        main.RefreshSeason();

        var window = new MainWindow { DataContext = main };
        if (options.WindowSize is { } size)
        {
            window.Width = size.width;
            window.Height = size.height;
        }

        if (options.StartInBackground)
        {
            window.ShowActivated = false;
        }

        MainWindow = window;
        if (options.Offscreen)
        {
            window.OpenOffscreen(options.OffscreenMotion);
        }
        else
        {
            window.Show();
        }

        await main.InitializeAsync();

        if (options.ScreenshotPath is { } screenshotPath)
        {
            await CaptureAsync(window, options, screenshotPath);
            log.Info($"Capture written: {screenshotPath} ({options.ScreenshotFrames} frame(s)).");
        }

        if (options.SmokeReport is { } smokeReport)
        {
            await SmokeProbe.RunAsync(main, Dispatcher, smokeReport, log);
        }

        // A capture run, which a smoke report is part of, ends once its files are written.
        if (options.ScreenshotPath is not null)
        {
            Shutdown();
        }
    }

    /// <summary>
    /// The capture <c>--screenshot</c> asks for: after its delay (and the still that
    /// <c>--motion-still</c> names), the window's content as PNG, numbered when several frames
    /// are taken.
    /// </summary>
    private static async Task CaptureAsync(MainWindow window, StartupOptions options, string path)
    {
        var content = (FrameworkElement)window.Content;
        LayOut();
        await Task.Delay(options.ScreenshotDelayMs);
        if (options.MotionStill is { } still)
        {
            await Task.Delay(window.StartMotionStill(still));
        }

        // GetFullPath gives a bare file name the working folder, so there is always a folder.
        string folder = Path.GetDirectoryName(Path.GetFullPath(path))!;
        Directory.CreateDirectory(folder);
        for (var frame = 1; frame <= options.ScreenshotFrames; frame++)
        {
            if (frame > 1)
            {
                await Task.Delay(options.ScreenshotEveryMs);
            }

            LayOut();
            var target = new RenderTargetBitmap((int)content.ActualWidth, (int)content.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            target.Render(content);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));
            string file = options.ScreenshotFrames == 1
                ? path
                : Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(path)}-{frame:000}{Path.GetExtension(path)}");
            using var output = File.Create(file);
            encoder.Save(output);
        }

        // A window opened offscreen is never shown, so nothing but this lays its content out.
        void LayOut()
        {
            if (!window.IsVisible)
            {
                var size = new Size(window.Width, window.Height);
                content.Measure(size);
                content.Arrange(new Rect(size));
            }

            content.UpdateLayout();
        }
    }

    /// <summary>
    /// The Core services over the real machine: Steam, the game, its Documents folder (or the
    /// one <c>--documents-dir</c> names for a trial run), the network and the settings.
    /// </summary>
    private LauncherServices CreateServices(StartupOptions options, AppPaths paths, ILog log, Version version)
    {
        IKnownFolders documents = options.DocumentsFolder is { } documentsFolder
            ? new FixedDocuments(documentsFolder)
            : new WindowsKnownFolders();
        var detector = new EnvironmentDetector(
            new WindowsSteamRegistry(),
            documents,
            new WindowsFileVersionReader(),
            options.GameFolder,
            isDryRun: options.DocumentsFolder is not null,
            options.SteamFolder,
            log);

        // A game named on the command line is the only one that counts as running.
        IProcessProbe processes = options.GameFolder is { } gameFolder
            ? new FolderProcessProbe(gameFolder)
            : new WindowsProcessProbe();

        // The Logbook plugin ships beside the launcher; a copy without it has no plugin check.
        string pluginFile = Path.Combine(AppContext.BaseDirectory, PluginInstaller.FileName);
        byte[] plugin = File.Exists(pluginFile) ? File.ReadAllBytes(pluginFile) : [];

        var config = new ConfigCfgService(processes, TimeProvider.System, new ConfigBackups(paths.SettingsBackupsFolder));
        var modFiles = new ModFileChecker();
        // Downloads have no overall time limit: the downloader gives an address up once it stalls.
        var files = new VerifiedDownloader(LauncherHttp.Create(Timeout.InfiniteTimeSpan));

        var manifests = new ManifestLoader(
            LauncherHttp.Create(TimeSpan.FromSeconds(30)),
            TrustedSignatures.ForContent(),
            Path.Combine(paths.Root, "cache", "manifest"),
            SiteMirror.BuildMirror);

        var servers = new ServerStatusProvider(
            new ApiStatusClient(LauncherHttp.Create(TimeSpan.FromSeconds(10))),
            new ServerStatusService(
                new A2sClient(TimeSpan.FromSeconds(2)),
                async (host, port, cancellation) => await UdpA2sTransport.ConnectAsync(host, port, cancellation),
                log));

        // Only a published launcher replaces itself: a build without keys (unless a development
        // update key is given) or a file that is not the launcher has nothing to replace.
        LauncherInstall? install = Environment.ProcessPath is { } exe
            && UpdateInstaller.IsOurLauncher(exe)
            && (TrustedSignatures.BuildHasKeys || options.DevUpdateKey is not null)
                ? new LauncherInstall(exe, FolderUpdateInstaller.IsFolderInstall(exe))
                : null;
        string feedUrl = options.UpdateFeedUrl ?? new SettingsStore(paths).Load().UpdateFeedUrl;
        var update = new UpdateViewModel(
            new UpdateClient(
                LauncherHttp.Create(TimeSpan.FromSeconds(15)),
                options.DevUpdateKey is { } key ? TrustedSignatures.ForUpdates(key) : TrustedSignatures.ForUpdates()),
            new UpdateInstaller(files, SiteMirror.BuildMirror),
            new FolderUpdateInstaller(files, Path.Combine(paths.Root, "cache", "updates"), SiteMirror.BuildMirror),
            feedUrl,
            version,
            install,
            log,
            (handoffPath, sha256, fromVersion) =>
            {
                HandOverResult result = UpdateHandOff.Start(install!, handoffPath, sha256, fromVersion, log);
                // The staged copy takes over once this process is gone.
                if (result == HandOverResult.Started)
                {
                    Dispatcher.BeginInvoke(() => Shutdown());
                }

                return result;
            });

        return new LauncherServices(
            detector,
            manifests,
            new CheckRunner(config, modFiles, plugin.Length > 0 ? plugin : null),
            config,
            new ModInstaller(files, modFiles, processes),
            servers,
            update,
            new WorkshopApi(LauncherHttp.Create(TimeSpan.FromSeconds(20))),
            new SteamSignIn(LauncherHttp.Create(TimeSpan.FromSeconds(30)), TimeProvider.System),
            LauncherHttp.Create(TimeSpan.FromSeconds(15)),
            new ImageCache(LauncherHttp.Create(TimeSpan.FromSeconds(20)), paths, log, options.OfflineArt),
            processes,
            new PluginInstaller(processes),
            plugin,
            files,
            new SettingsStore(paths),
            paths,
            log,
            new WindowsShell(options.NoClipboard),
            options,
            new TroubleshootRulesFeed(
                LauncherHttp.Create(TimeSpan.FromSeconds(10)),
                paths.Root,
                TimeProvider.System,
                version.ToString(3)));
    }

    /// <summary>The Documents folder a trial run names instead of the user's own.</summary>
    private sealed class FixedDocuments(string path) : IKnownFolders
    {
        public string? GetDocumentsPath() => path;
    }
}
