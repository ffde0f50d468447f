using System.Text;

namespace EvsaNex.Core.Game;

/// <summary>
/// Where the game keeps its profiles, and how it names their folders: the profile's name in
/// UTF-8, written out as upper-case hexadecimal.
/// </summary>
public static class ProfileLocator
{
    private const string ProfileFileName = "profile.sii";

    /// <summary>Throws on bytes that are not UTF-8, so a folder that merely looks hex is kept as it is.</summary>
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>The folder name the game gives a profile of this name.</summary>
    public static string EncodeFolderName(string name) => Convert.ToHexString(Encoding.UTF8.GetBytes(name));

    /// <summary>The profile name behind a folder name; a name that does not decode is given back as it is.</summary>
    public static string DecodeFolderName(string folderName)
    {
        try
        {
            return StrictUtf8.GetString(Convert.FromHexString(folderName));
        }
        catch (Exception exception) when (exception is FormatException or ArgumentException)
        {
            return folderName;
        }
    }

    /// <summary>
    /// The one spelling a profile is stored and compared under: the game's folder name, in
    /// upper case, whether it came as a folder name in any case or as the profile's own name.
    /// </summary>
    public static string KeyOf(string profile) => EncodeFolderName(DecodeFolderName(profile));

    /// <summary>
    /// The profiles in the documents folder, then the Steam Cloud ones of every account under the
    /// Steam folder. A folder that cannot be read adds nothing.
    /// </summary>
    public static IReadOnlyList<AtsProfile> Find(string? atsDocumentsPath, string? steamPath)
    {
        var profiles = new List<AtsProfile>();
        if (atsDocumentsPath is not null)
            profiles.AddRange(In(Path.Combine(atsDocumentsPath, AtsConstants.ProfilesFolderName), ProfileStorage.Local));

        if (steamPath is not null)
        {
            foreach (var account in Folders(Path.Combine(steamPath, "userdata")))
            {
                profiles.AddRange(In(
                    Path.Combine(account, AtsConstants.SteamAppId, "remote", AtsConstants.ProfilesFolderName),
                    ProfileStorage.SteamCloud));
            }
        }

        return profiles;
    }

    /// <summary>The profile whose profile.sii (or, without one, whose folder) the game wrote last.</summary>
    public static AtsProfile? LastPlayed(IReadOnlyList<AtsProfile> profiles) =>
        profiles.MaxBy(LastWritten);

    /// <summary>
    /// The config_local.cfg that goes with a profile folder. A profile in the documents folder
    /// keeps it beside its config.cfg; a Steam Cloud profile keeps it out of the cloud, under
    /// steam_profiles in the documents folder. Without a profile folder, the documents folder's
    /// own.
    /// </summary>
    public static string LocalConfigOf(string? profileFolder, string atsDocumentsPath)
    {
        if (profileFolder is null)
            return Path.Combine(atsDocumentsPath, AtsConstants.LocalConfigFileName);

        var documents = Path.TrimEndingDirectorySeparator(Path.GetFullPath(atsDocumentsPath)) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(profileFolder).StartsWith(documents, StringComparison.OrdinalIgnoreCase)
            ? Path.Combine(profileFolder, AtsConstants.LocalConfigFileName)
            : Path.Combine(atsDocumentsPath, AtsConstants.SteamProfilesFolderName,
                Path.GetFileName(Path.TrimEndingDirectorySeparator(profileFolder)), AtsConstants.LocalConfigFileName);
    }

    private static IEnumerable<AtsProfile> In(string profilesFolder, ProfileStorage storage) =>
        Folders(profilesFolder).Select(folder =>
        {
            var folderName = Path.GetFileName(folder);
            return new AtsProfile(DecodeFolderName(folderName), folderName, folder, storage,
                FormatOf(Path.Combine(folder, ProfileFileName)));
        });

    private static List<string> Folders(string parent)
    {
        try
        {
            return Directory.Exists(parent) ? [.. Directory.EnumerateDirectories(parent)] : [];
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>Told by the file's first bytes.</summary>
    private static ProfileSiiFormat FormatOf(string path)
    {
        try
        {
            if (!File.Exists(path))
                return ProfileSiiFormat.Missing;

            Span<byte> head = stackalloc byte[8];
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var read = stream.ReadAtLeast(head, head.Length, throwOnEndOfStream: false);
            var start = head[..read];
            return start.StartsWith("ScsC"u8) ? ProfileSiiFormat.Encrypted
                : start.StartsWith("BSII"u8) ? ProfileSiiFormat.Binary
                : start.StartsWith("SiiNunit"u8) ? ProfileSiiFormat.Text
                : ProfileSiiFormat.Unknown;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return ProfileSiiFormat.Unknown;
        }
    }

    private static DateTime LastWritten(AtsProfile profile)
    {
        try
        {
            var file = Path.Combine(profile.Path, ProfileFileName);
            return File.Exists(file) ? File.GetLastWriteTimeUtc(file) : Directory.GetLastWriteTimeUtc(profile.Path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return DateTime.MinValue;
        }
    }
}
