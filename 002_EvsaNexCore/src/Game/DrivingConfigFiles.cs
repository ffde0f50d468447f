namespace EvsaNex.Core.Game;

/// <summary>
/// The config files a profile's driving settings live in.
/// </summary>
public sealed record DrivingConfigFiles(string ProfileConfig, string GlobalConfig, string LocalConfig)
{
    /// <summary>
    /// Every config file, profile first.
    /// </summary>
    public IReadOnlyList<string> All => [ProfileConfig, GlobalConfig, LocalConfig];

    /// <summary>
    /// The config files of a profile.
    /// </summary>
    public static DrivingConfigFiles For(AtsProfile profile, string atsDocumentsPath)
    {
        // The profile's own config.cfg sits directly inside the profile folder.
        return For(Path.Combine(profile.Path, "config.cfg"), atsDocumentsPath);
    }

    /// <summary>
    /// The config files that go with a profile's config.cfg.
    /// </summary>
    public static DrivingConfigFiles For(string profileConfig, string atsDocumentsPath)
    {
        // The global config.cfg always sits at the top of the documents folder, shared by every
        // profile; the local one is found from the profile's folder.
        return new DrivingConfigFiles(
            profileConfig,
            Path.Combine(atsDocumentsPath, "config.cfg"),
            ProfileLocator.LocalConfigOf(Path.GetDirectoryName(profileConfig), atsDocumentsPath));
    }
}
