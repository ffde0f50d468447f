/*
 * Asks the Windows shell for the Documents folder by its known-folder ID, frees the shell's buffer
 * whatever the outcome, and falls back on .NET's special-folder lookup when the call fails; null
 * only when neither gives a path.
 */
using System.Runtime.InteropServices;

namespace EvsaNex.Core.Game;

/// <summary>The real folders of Windows, asked of the operating system.</summary>
public sealed class WindowsKnownFolders : IKnownFolders
{
    private static readonly Guid DocumentsFolderId = new("FDD39AD0-238F-46AF-ADB4-6C85480369C7");

    [DllImport("shell32.dll")]
    private static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)] Guid folderId, uint flags, IntPtr token, out IntPtr path);

    public string? GetDocumentsPath()
    {
        int status = SHGetKnownFolderPath(DocumentsFolderId, 0, IntPtr.Zero, out IntPtr path);
        try
        {
            if (status == 0)
                return Marshal.PtrToStringUni(path);
        }
        finally
        {
            // The shell expects the caller to free this buffer even when the call fails, so it is
            // freed on every path.
            Marshal.FreeCoTaskMem(path);
        }

        // Fall back on .NET.
        string fallback = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return string.IsNullOrEmpty(fallback) ? null : fallback;
    }
}
