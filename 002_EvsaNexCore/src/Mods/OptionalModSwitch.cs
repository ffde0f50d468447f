/*
 * Enables or disables an optional mod by renaming its live file to or from the same path plus a
 * .disabled suffix. Apply first checks whether the files already match the wanted state, then
 * declines to rename while a process named amtrucks runs. HasSetAsideCopy only reports whether the
 * suffixed copy exists.
 */
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Mods;

/// <summary>
/// Moves an optional mod between its live file and its set-aside copy
/// <see cref="ModInstaller"/> leaves beside it.
/// </summary>
public static class OptionalModSwitch
{
    public const string DisabledSuffix = ".disabled";

    public static ModSwitchResult Apply(string modFolder, ModEntry mod, bool wanted,
                                        IProcessProbe processes)
    {
        // Required mods, mods not installed by default, nameless entries and a missing folder are
        // never switched.
        if (modFolder is null || mod.FileName is null || mod.Required
            || !mod.InstallByDefault || !Directory.Exists(modFolder))
            return ModSwitchResult.Unchanged;

        try
        {
            string live = ModPaths.ResolveTarget(modFolder, mod.FileName);
            string copy = live + DisabledSuffix;

            // Enabling counts as done when the live file exists or there is no copy to restore;
            // disabling is done once the live file is absent.
            bool converged = wanted ? File.Exists(live) || !File.Exists(copy)
                                    : !File.Exists(live);
            if (converged)
                return ModSwitchResult.Unchanged;

            if (processes.IsRunning("amtrucks"))
                return ModSwitchResult.WaitsForGameToClose;

            if (wanted)
            {
                File.Move(copy, live);
                return ModSwitchResult.Enabled;
            }

            // Overwrite a stale copy left by an interrupted earlier disable.
            File.Move(live, copy, overwrite: true);
            return ModSwitchResult.Disabled;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // File and path errors are reported as no change instead of being thrown.
            return ModSwitchResult.Unchanged;
        }
    }

    public static bool HasSetAsideCopy(string modFolder, ModEntry mod)
    {
        try
        {
            return modFolder is not null && mod.FileName is not null
                && File.Exists(ModPaths.ResolveTarget(modFolder, mod.FileName) + DisabledSuffix);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
