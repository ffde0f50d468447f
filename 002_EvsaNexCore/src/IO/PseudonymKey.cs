using System.Security.Cryptography;
using System.Text;

namespace EvsaNex.Core.IO;

/// <summary>
/// Turns names that say who plays (a profile, a plate) into pseudonyms: a keyed hash that gives
/// the same text for the same name under the same key, and cannot be turned back into the name.
/// </summary>
public sealed class PseudonymKey
{
    private readonly byte[] _key;

    private PseudonymKey(byte[] key) => _key = key;

    /// <summary>
    /// The key of this process, drawn at random when first used: the same name gives the same
    /// pseudonym until the launcher closes, and another one at the next start.
    /// </summary>
    public static PseudonymKey Process { get; } = new(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The pseudonym of a profile. Profiles are told apart ignoring case everywhere else, so the
    /// name is taken ignoring case here too.
    /// </summary>
    public string Profile(string profile) => Hash("profile", profile.ToUpperInvariant());

    /// <summary>The pseudonym of a plate, within its country.</summary>
    public string Plate(string country, string plate) => Hash("plate", country + "\n" + plate);

    private string Hash(string kind, string text) =>
        Convert.ToHexStringLower(HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(kind + "\n" + text)));
}
