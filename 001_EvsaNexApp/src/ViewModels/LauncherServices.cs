using EvsaNex.App.Services;
using EvsaNex.Core.Api;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Telemetry;
using EvsaNex.Core.Troubleshoot;
using EvsaNex.Core.Workshop;
using System.Net.Http;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The launcher's services, gathered into one record.
/// </summary>
public sealed record LauncherServices(
    EnvironmentDetector Detector,
    ManifestLoader ManifestLoader,
    CheckRunner Checks,
    ConfigCfgService Config,
    ModInstaller Mods,
    ServerStatusProvider Servers,
    UpdateViewModel Update,
    WorkshopApi Workshop,
    SteamSignIn SignIn,
    HttpClient SteamWeb,
    ImageCache Images,
    IProcessProbe Processes,
    PluginInstaller PluginInstaller,
    byte[] Plugin,
    VerifiedDownloader Files,
    SettingsStore Settings,
    AppPaths Paths,
    ILog Log,
    IShell Shell,
    StartupOptions Options,
    TroubleshootRulesFeed TroubleshootFeed);
