namespace EvsaNex.Core.Game;

/// <summary>Steam and American Truck Simulator identifiers shared across features.</summary>
public static class AtsConstants
{
    public const string SteamAppId = "270880";
    /// <summary>
    /// Process names carry no ".exe", unlike ExeRelativePath below.
    /// </summary>
    public const string ProcessName = "amtrucks";
    public const string DocumentsFolderName = "American Truck Simulator";
    public const string ConfigFileName = "config.cfg";
    public const string LocalConfigFileName = "config_local.cfg";

    /// <summary>The profiles folder inside ATS's Documents folder.</summary>
    public const string ProfilesFolderName = "profiles";

    /// <summary>The folder that holds the Steam Cloud profiles.</summary>
    public const string SteamProfilesFolderName = "steam_profiles";

    /// <summary>The mod folder name under the ATS Documents folder.</summary>
    public const string ModFolderName = "mod";

    /// <summary>
    /// Keys as they appear in ATS config files; a typo here writes a key the game ignores.
    /// </summary>
    public const string ConvoySizeCvar = "g_max_convoy_size";
    public const string TimeZonesCvar = "g_time_zones";
    /// <summary>
    /// The value written to the time zones key to turn it on, kept as a string like every other
    /// config value.
    /// </summary>
    public const string TimeZonesOn = "2";
    public const string OnlineBillboardsCvar = "g_online_billboards";

    /// <summary>config_local.cfg key for ATS's own locked frame rate; "0" means off.</summary>
    public const string LockedFpsCvar = "t_locked_fps";
    /// <summary>
    /// Writing this value to the locked-fps key switches ATS's own frame cap off.
    /// </summary>
    public const string LockedFpsOff = "0";

    public const string SteamDownloadPage = "https://store.steampowered.com/about/";

    /// <summary>Steam's standard protocol URI to launch the game.</summary>
    public static string RunGameUri => $"steam://rungameid/{SteamAppId}";

    /// <summary>Steam's standard protocol URI to install the game.</summary>
    public static string InstallGameUri => $"steam://install/{SteamAppId}";

    /// <summary>Steam's standard protocol URI to show the game's page in the Steam library.</summary>
    public static string GameLibraryPageUri => $"steam://nav/games/details/{SteamAppId}";

    /// <summary>The steam:// URI that opens a workshop item's page in Steam.</summary>
    public static string WorkshopPageUri(string workshopId)
        => $"steam://url/CommunityFilePage/{workshopId}";

    /// <summary>Opens the player's own workshop subscriptions, where a new item can be added.</summary>
    public static string WorkshopSubscriptionsUri
        => $"steam://openurl/https://steamcommunity.com/my/myworkshopfiles/?appid={SteamAppId}&browsefilter=mysubscriptions";

    /// <summary>Main ATS executable, relative to the game installation root.</summary>
    public static readonly string ExeRelativePath = System.IO.Path.Combine("bin", "win_x64", "amtrucks.exe");
}
