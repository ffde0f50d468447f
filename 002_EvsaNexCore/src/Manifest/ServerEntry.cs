namespace EvsaNex.Core.Manifest;

// One entry of the manifest's server list.
public sealed record ServerEntry(
    string Name,
    string Host,
    int QueryPort,
    string SearchId,
    int QueryVirtualPort,
    string PasswordHint,
    int MaxPlayers,
    string Description)
{
    // Optional mod-set tag of the server.
    public string? ModSet { get; init; }

    // Optional server password; kept out of ToString.
    public string? Password { get; init; }

    // True when the entry carries a host.
    public bool IsWatched => Host is not null;

    public override string ToString()
    {
        // Only Name, Host and QueryPort are printed, so the record's generated ToString, which
        // would list every property including Password, is never used.
        return $"{nameof(ServerEntry)} {{ Name = {Name}, Host = {Host}, QueryPort = {QueryPort} }}";
    }
}
