namespace EvsaNex.Core.Game;

public enum ProfileStorage
{
    Plain,
    Googled
}

public enum ProfileSiiFormat
{
    Text,
    Binary
}

public sealed record AtsProfile(
    string Name,
    string FolderName,
    string Path,
    ProfileStorage Storage,
    ProfileSiiFormat Format);
