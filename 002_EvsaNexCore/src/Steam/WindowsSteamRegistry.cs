/*
 * Reads the Steam install folder and the active account id from the Windows registry. GetSteamPath
 * tries the per-user SteamPath first, then the machine-wide InstallPath in the 32-bit and 64-bit
 * views. It returns the first value naming an existing folder, normalised the same way as library
 * paths, or null.
 */
#nullable disable
namespace EvsaNex.Core.Steam;

using Microsoft.Win32;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class WindowsSteamRegistry : ISteamRegistry
{
    private static readonly (RegistryHive Hive, RegistryView View, string Key, string Value)[] Locations =
    {
        (RegistryHive.CurrentUser, RegistryView.Default, @"Software\Valve\Steam", "SteamPath"),
        (RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Valve\Steam", "InstallPath"),
        (RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Valve\Steam", "InstallPath"),
    };

    public string GetSteamPath()
    {
        foreach (var (hive, view, key, value) in Locations)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            using var subKey = baseKey.OpenSubKey(key);
            if (subKey?.GetValue(value) is string path && Directory.Exists(path))
            {
                return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
            }
        }

        return null;
    }

    public uint? GetActiveAccountId()
    {
        using var key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam\ActiveProcess");
        // Only an int value is accepted, and the unchecked cast keeps its bits, so a negative int
        // becomes a large uint; a missing key or value gives null.
        return key?.GetValue("ActiveUser") is int value ? (uint)value : null;
    }
}
