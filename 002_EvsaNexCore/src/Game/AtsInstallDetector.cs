using EvsaNex.Core.Settings;
using EvsaNex.Core.Steam;

namespace EvsaNex.Core.Game;

/// <summary>Finds out whether American Truck Simulator is installed and in which version.</summary>
public static class AtsInstallDetector
{
    /// <summary>Null when the game is not among the installed Steam games.</summary>
    public static AtsInstall? Detect(string steamPath, IFileVersionReader versionReader, ILog? log = null)
    {
        // Null covers both a Steam folder without the game and a game the libraries do not list;
        // the caller cannot tell them apart.
        var app = SteamLibraries.FindApp(steamPath, "270880", log);
        if (app is null)
        {
            return null;
        }

        // The executable path is built even when the game is not fully installed; the reader then
        // returns null, so Version may be null while the other fields are set.
        var exe = Path.Combine(app.InstallPath, AtsConstants.ExeRelativePath);
        return new AtsInstall(
            app.LibraryPath,
            app.InstallPath,
            app.BuildId,
            app.IsFullyInstalled,
            versionReader.GetProductVersion(exe));
    }
}
