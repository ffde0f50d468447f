using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Versioning;
using System.Text;

namespace EvsaNex.Core.Update;

/// <summary>
/// The Windows shortcut behind the desktop icon, read and written through the shell's own
/// <c>IShellLinkW</c> - the same object Windows uses when somebody pins the program, so every
/// image format the shell accepts for an icon works, not only a bare <c>.ico</c>.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsShortcutStore : IShortcutStore
{
    /// <summary>
    /// Capacity in characters for each StringBuilder passed to the shell; 32,768 covers long paths.
    /// </summary>
    private const int MaxPath = 32_768; // the shell's long-path capacity

    public ShortcutTarget? Read(string shortcutPath)
    {
        if (!File.Exists(shortcutPath))
            return null;

        // A new shell link COM object per call; it is always released in finally, so no instance
        // outlives the call.
        var link = (IShellLinkW)new ShellLink();
        try
        {
            ((IPersistFile)link).Load(shortcutPath, 0);
            var target = new StringBuilder(MaxPath);
            // Null find data and zero flags: only the raw target path is wanted.
            link.GetPath(target, target.Capacity, IntPtr.Zero, 0);

            var icon = new StringBuilder(MaxPath);
            link.GetIconLocation(icon, icon.Capacity, out _);

            return target.Length == 0
                ? null // a shortcut with nothing to launch is not ours to touch
                : new ShortcutTarget(target.ToString(), icon.Length == 0 ? null : icon.ToString());
        }
        catch (COMException)
        {
            return null; // unreadable: the caller leaves the shortcut alone rather than guessing
        }
        finally
        {
            Marshal.FinalReleaseComObject(link);
        }
    }

    public void Save(string shortcutPath, string target, string? iconPath)
    {
        var link = (IShellLinkW)new ShellLink();
        try
        {
            var file = (IPersistFile)link;
            // Loading an existing shortcut first keeps its other settings; only a new shortcut
            // gets the target's folder as working directory.
            if (File.Exists(shortcutPath))
                file.Load(shortcutPath, 0); // keep what the caller did not set: arguments, hotkey, window state
            else
                link.SetWorkingDirectory(Path.GetDirectoryName(target)!);

            link.SetPath(target);
            if (iconPath is not null)
            {
                // Keep the icon index of an existing shortcut with a custom icon.
                link.GetIconLocation(new StringBuilder(MaxPath), MaxPath, out var icon);
                link.SetIconLocation(iconPath, icon);
            }

            // fRemember makes the saved file the object's current file.
            file.Save(shortcutPath, fRemember: true);
        }
        finally
        {
            Marshal.FinalReleaseComObject(link);
        }
    }

    [ComImport]
    [Guid("00021401-0000-0000-C000-000000000046")]
    private class ShellLink;

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F9-0000-0000-C000-000000000046")]
    private interface IShellLinkW
    {
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int capacity,
            IntPtr findData, uint flags);

        void GetIDList(out IntPtr idList);
        void SetIDList(IntPtr idList);

        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int capacity);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);

        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder folder, int capacity);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string folder);

        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder arguments, int capacity);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string arguments);

        void GetHotkey(out short hotkey);
        void SetHotkey(short hotkey);

        void GetShowCmd(out int showCommand);
        void SetShowCmd(int showCommand);

        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder iconPath, int capacity,
            out int iconIndex);

        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string iconPath, int iconIndex);

        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string relativePath, uint reserved);

        void Resolve(IntPtr window, uint flags);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
    }
}
