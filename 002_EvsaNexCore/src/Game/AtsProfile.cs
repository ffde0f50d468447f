/*
 * Holds one profile's name, folder, path, storage kind and file format together.
 */
namespace EvsaNex.Core.Game;

public sealed record AtsProfile(
    string Name,
    string FolderName,
    string Path,
    ProfileStorage Storage,
    ProfileSiiFormat Format);
