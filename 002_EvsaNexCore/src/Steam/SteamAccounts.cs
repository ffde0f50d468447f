/*
 * Lists the Steam accounts recorded in the local loginusers.vdf file and picks the one that is
 * signed in. Read parses the file's users block into SteamAccount records. FindCurrent calls Read
 * and prefers the account matching the active account id, falling back to the most recent or
 * latest login.
 */
namespace EvsaNex.Core.Steam;

using EvsaNex.Core.Settings;

public sealed record SteamAccount(
    ulong SteamId64,
    string PersonaName,
    bool IsMostRecent,
    long LastLogin);

public static class SteamAccounts
{
    /// <summary>
    /// Added to a 32-bit account id to form the 64-bit id, as FindCurrent does; e.g. account id 1
    /// maps to 76561197960265729.
    /// </summary>
    public const ulong IndividualAccountBase = 76_561_197_960_265_728UL;

    public static IReadOnlyList<SteamAccount> Read(string steamPath, ILog? log = null)
    {
        var path = Path.Combine(steamPath, "config", "loginusers.vdf");
        var users = VdfParser.TryParseFile(path, log)?.Child("users");
        var accounts = new List<SteamAccount>();
        foreach (var node in users?.Children ?? new List<VdfNode>())
        {
            ulong steamId64;
            // Skips non-block entries, non-numeric keys and ids at or below the base.
            if (!node.IsBlock || !ulong.TryParse(node.Key, out steamId64) || steamId64 <= IndividualAccountBase)
                continue;

            // A missing or non-numeric Timestamp leaves lastLogin at 0, so such accounts sort last
            // in FindCurrent.
            long.TryParse(node.GetString("Timestamp"), out var lastLogin);
            var personaName = node.GetString("PersonaName");
            accounts.Add(new SteamAccount(
                steamId64,
                string.IsNullOrWhiteSpace(personaName) ? node.Key : personaName,
                node.GetString("MostRecent") == "1",
                lastLogin));
        }

        return accounts;
    }

    public static SteamAccount? FindCurrent(string steamPath, uint? activeAccountId, ILog? log = null)
    {
        var accounts = Read(steamPath, log);
        // Null and 0 are both treated as no active id, and the fallback ordering is used.
        if (activeAccountId is { } accountId and not 0)
        {
            var active = accounts.FirstOrDefault(account => account.SteamId64 == IndividualAccountBase + accountId);
            if (active is not null)
                return active;
        }

        // MostRecent entries sort first because true orders above false, then newer logins; an
        // empty list yields null.
        return accounts.OrderByDescending(account => account.IsMostRecent).ThenByDescending(account => account.LastLogin).FirstOrDefault();
    }
}
