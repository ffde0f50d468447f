using System.Runtime.InteropServices;
using System.Text;

namespace EvsaNex.Core.IO;

// A secret kept in the settings file, sealed to the Windows account that wrote it (DPAPI, current
// user): the file can be copied to another account or another PC, the secret does not go with it.
// The text form is base64. Off Windows nothing can be sealed, so nothing is kept.
public static class LocalSecret
{
    /// <summary>
    /// The sealed form of <paramref name="secret"/>, or null when it cannot be sealed: the caller
    /// then keeps nothing rather than the plain text.
    /// </summary>
    public static string? Protect(string secret)
    {
        if (!OperatingSystem.IsWindows())
            return null;
        return Transform(Encoding.UTF8.GetBytes(secret), protect: true) is { } sealedBytes
            ? Convert.ToBase64String(sealedBytes)
            : null;
    }

    /// <summary>
    /// The secret behind <paramref name="sealedText"/>; null when there is none, or when it was
    /// sealed by another account or on another PC.
    /// </summary>
    public static string? Unprotect(string? sealedText)
    {
        if (string.IsNullOrEmpty(sealedText) || !OperatingSystem.IsWindows())
            return null;
        byte[] sealedBytes;
        try
        {
            sealedBytes = Convert.FromBase64String(sealedText);
        }
        catch (FormatException)
        {
            return null;
        }
        return Transform(sealedBytes, protect: false) is { } plain ? Encoding.UTF8.GetString(plain) : null;
    }

    private static byte[]? Transform(byte[] input, bool protect)
    {
        var handle = GCHandle.Alloc(input, GCHandleType.Pinned);
        var output = default(DataBlob);
        try
        {
            var data = new DataBlob { Size = input.Length, Data = handle.AddrOfPinnedObject() };
            bool done = protect
                ? CryptProtectData(ref data, null, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, UiForbidden, ref output)
                : CryptUnprotectData(ref data, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, UiForbidden, ref output);
            if (!done || output.Data == IntPtr.Zero)
                return null;
            var result = new byte[output.Size];
            Marshal.Copy(output.Data, result, 0, output.Size);
            return result;
        }
        finally
        {
            handle.Free();
            // The output buffer is the system's; it goes back through LocalFree.
            if (output.Data != IntPtr.Zero)
                LocalFree(output.Data);
        }
    }

    /// <summary>CRYPTPROTECT_UI_FORBIDDEN: never show a prompt.</summary>
    private const int UiForbidden = 0x1;

    [StructLayout(LayoutKind.Sequential)]
    private struct DataBlob
    {
        public int Size;
        public IntPtr Data;
    }

    [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CryptProtectData(ref DataBlob data, string? description, IntPtr entropy,
        IntPtr reserved, IntPtr prompt, int flags, ref DataBlob output);

    [DllImport("crypt32.dll", SetLastError = true)]
    private static extern bool CryptUnprotectData(ref DataBlob data, IntPtr description, IntPtr entropy,
        IntPtr reserved, IntPtr prompt, int flags, ref DataBlob output);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr memory);
}
