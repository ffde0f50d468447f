using EvsaNex.Core.Manifest;

namespace EvsaNex.App.ViewModels;

/// <summary>What the troubleshoot pane knows about the player's setup.</summary>
public sealed record TroubleshootContext(
    string DocumentsFolder,
    string GameInstallFolder,
    CommunityManifest Manifest,
    string LauncherVersion,
    string Language);
