using System.IO.Compression;
using System.Text.Json;

namespace EvsaNex.Core.Update;

/// <summary>
/// The launcher published as a whole folder: a zip whose top level holds the program, its files
/// and a marker listing those top-level entries. The marker is what makes a folder the
/// launcher's own, and its list is what tells the package's files from anything else.
/// </summary>
public static class LauncherPackage
{
    /// <summary>The marker at the top of a package folder.</summary>
    public const string MarkerFileName = Branding.AppName + ".package.json";

    /// <summary>A marker is a short list; anything larger is not one.</summary>
    private const long MaxMarkerBytes = 64 * 1024;

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>What the marker says: the package's top-level names, the marker's own included.</summary>
    public sealed record Marker(IReadOnlyList<string> Entries);

    public static bool IsPackageFolder(string folder) => ReadMarker(folder) is not null;

    /// <summary>The folder's marker, or null when it has none or it cannot be read.</summary>
    public static Marker? ReadMarker(string folder)
    {
        var path = Path.Combine(folder, MarkerFileName);
        try
        {
            if (!File.Exists(path) || new FileInfo(path).Length > MaxMarkerBytes)
                return null;

            var marker = JsonSerializer.Deserialize<Marker>(File.ReadAllBytes(path), JsonOptions);
            if (marker?.Entries is not { } entries || entries.Any(string.IsNullOrWhiteSpace))
                return null;

            return entries.Contains(MarkerFileName, StringComparer.OrdinalIgnoreCase)
                ? marker
                : new Marker([.. entries, MarkerFileName]);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// <summary>The zip's file name for a release, by its three-part version.</summary>
    public static string NameOf(string version) => $"{Branding.AppName}-{version}.zip";

    /// <summary>
    /// Unpacks the package into <paramref name="folder"/>; an entry that would land outside it
    /// stops the extraction with an <see cref="IOException"/>.
    /// </summary>
    public static void Extract(Stream zip, string folder) => ZipFile.ExtractToDirectory(zip, folder);
}
