using System.Diagnostics;

namespace EvsaNex.Core.Game;

/// <summary>Where American Truck Simulator is installed and by which version.</summary>
/// <param name="LibraryPath">Root of the Steam library holding the game.</param>
/// <param name="InstallPath">Installation folder.</param>
/// <param name="BuildId">Build number reported by Steam.</param>
/// <param name="IsFullyInstalled">False while Steam is still downloading the game.</param>
/// <param name="Version">Product version read from the executable, when there is one.</param>
public sealed record AtsInstall(
    string LibraryPath,
    string InstallPath,
    string BuildId,
    bool IsFullyInstalled,
    string? Version)
{
    /// <summary>Folder Steam uses for the content of its Workshop items.</summary>
    public string WorkshopContentPath =>
        Path.Combine(LibraryPath, "steamapps", "workshop", "content", "270880");
}

/// <summary>Reads the version of a game executable.</summary>
public interface IFileVersionReader
{
    /// <summary>The product version of the executable, or null when it has none.</summary>
    string? GetProductVersion(string exePath);
}

/// <summary>Reads the version through the operating system.</summary>
public sealed class WindowsFileVersionReader : IFileVersionReader
{
    public string? GetProductVersion(string exePath)
    {
        // A missing executable, as during a partial download, yields null rather than an exception
        // from the version lookup.
        if (!File.Exists(exePath))
        {
            return null;
        }

        var info = FileVersionInfo.GetVersionInfo(exePath);
        // Some executables carry only a file version, so a blank product version falls back to it;
        // both may be null, which reaches the caller as no version.
        return string.IsNullOrWhiteSpace(info.ProductVersion) ? info.FileVersion : info.ProductVersion;
    }
}
