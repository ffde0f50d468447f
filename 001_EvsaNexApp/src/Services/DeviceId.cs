using Microsoft.Win32;

namespace EvsaNex.App.Services;

using System;

/// <summary>
/// The identifier of the machine: the Windows one, which stays the same for as long as the
/// installation lasts.
/// </summary>
public static class DeviceId
{
    /// <summary>The Windows machine identifier, or its name when the registry does not answer.</summary>
    public static string Read()
    {
        try
        {
            using RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A missing key, a missing value, a non-string value or an empty string all fall
            // through to the machine name.
            if (key?.GetValue("MachineGuid") is string guid && guid.Length > 0)
                return guid;
        }
        catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or System.IO.IOException)
        {
            // No registry right: the machine name is a substitute.
        }

        // The prefix keeps this fallback apart from a real machine identifier.
        return "name:" + Environment.MachineName;
    }
}
