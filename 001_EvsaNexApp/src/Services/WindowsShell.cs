using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace EvsaNex.App.Services;

/// <summary>
/// The Windows shell: addresses and folders open in their default program, text goes to the
/// clipboard. A run started with <c>--no-clipboard</c> leaves the clipboard alone.
/// </summary>
public sealed class WindowsShell(bool noClipboard) : IShell
{
    public bool Open(string target)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            return true;
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException or FileNotFoundException)
        {
            return false;
        }
    }

    public bool CopyText(string text) => Copy(text, secret: false);

    public bool CopySecret(string text) => Copy(text, secret: true);

    /// <summary>Whether a window of the game has come up.</summary>
    public bool IsGameWindowOpen()
    {
        var processes = Process.GetProcessesByName("amtrucks");
        try
        {
            return processes.Any(process => process.MainWindowHandle != IntPtr.Zero);
        }
        finally
        {
            foreach (var process in processes)
                process.Dispose();
        }
    }

    private bool Copy(string text, bool secret)
    {
        // Nothing is written, as asked: the copy counts as done so the screen reads as usual.
        if (noClipboard)
            return true;

        var data = new DataObject();
        data.SetText(text);
        if (secret)
        {
            // Windows' clipboard formats that keep an entry out of the clipboard history, out of
            // the cloud clipboard and away from clipboard monitors.
            data.SetData("ExcludeClipboardContentFromMonitorProcessing", new MemoryStream([0, 0, 0, 0]));
            data.SetData("CanIncludeInClipboardHistory", new MemoryStream([0, 0, 0, 0]));
            data.SetData("CanUploadToCloudClipboard", new MemoryStream([0, 0, 0, 0]));
        }

        try
        {
            // WPF tries again for a moment when another program holds the clipboard; after that
            // the copy is given up.
            Clipboard.SetDataObject(data, copy: true);
            return true;
        }
        catch (ExternalException)
        {
            return false;
        }
    }
}
