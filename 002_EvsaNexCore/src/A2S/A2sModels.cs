namespace EvsaNex.Core.A2S;

/// <summary>The subset of A2S_INFO this client reads.</summary>
public sealed record A2sInfo(
    byte Protocol,
    string Name,
    string Map,
    string Folder,
    string Game,
    int Players,
    int MaxPlayers,
    int Bots,
    char ServerType,
    char Environment,
    bool IsPasswordProtected,
    bool IsVacSecured,
    string Version,

    /// <summary>0x80 EDF. Null when the server did not send that block.</summary>
    int? GamePort,

    /// <summary>Null when the server did not send that block.</summary>
    ulong? SteamId,

    string? Keywords,

    /// <summary>The app id of the game being served.</summary>
    ulong? GameId);

/// <summary>
/// Duration is taken from how long the player has been connected.
/// </summary>
public sealed record A2sPlayer(string Name, int Score, TimeSpan Duration);

/// <summary>
/// Value stays raw bytes, so any text decoding is left to the caller.
/// </summary>
public sealed record A2sRule(string Name, byte[] Value);
