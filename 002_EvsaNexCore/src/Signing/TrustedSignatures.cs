using System.Linq;
using System.Reflection;
using System.Text;

namespace EvsaNex.Core.Signing;

/// <summary>
/// Decides whether signed bytes carry a signature that a publishing key of this build made.
/// </summary>
/// <remarks>
/// Each list is built from the keys this assembly carries in its metadata, with a development
/// fallback for a build that embedded none.
/// </remarks>
public sealed class TrustedSignatures
{
    /// <summary>
    /// The extension between a file's path and a detached signature covering it.
    /// </summary>
    public const string LegacySuffix = ".sig";

    /// <summary>
    /// The suffix of a signature bound to a purpose.
    /// </summary>
    /// <remarks>
    /// Binding the intent into the signature is what stops a key used for one file being spent on an
    /// unrelated one.
    /// </remarks>
    public const string PurposeSuffix = ".v2.sig";

    /// <summary>
    /// How many signatures a signature file may carry.
    /// </summary>
    /// <remarks>
    /// A legitimate file carries one signature, or two while a key rollover is in flight.
    /// </remarks>
    public const int MaxSignatureLines = 8;

    private const string LegacyKeyName = "LauncherPublicKey";
    private const string UpdateKeysName = "UpdatePublicKeys";
    private const string ContentKeysName = "ContentPublicKeys";
    private const string CommunityContentKeysName = "CommunityContentPublicKeys";

    private readonly IReadOnlyList<byte[]> _publicKeys;

    /// <summary>
    /// Builds a trust list from base64 public keys.
    /// </summary>
    /// <param name="base64PublicKeys">The keys to trust; keys that are not 32 bytes are ignored.</param>
    /// <param name="purpose">
    /// The file's intent. When set, a signature counts only if it covers that intent's domain prefix;
    /// when null, it verifies against the bare bytes.
    /// </param>
    /// <param name="isFromBuild">Whether the keys came out of this assembly's own metadata.</param>
    public TrustedSignatures(
        IEnumerable<string> base64PublicKeys,
        SigningPurpose? purpose = null,
        bool isFromBuild = false)
    {
        // Entries that do not decode to exactly 32 bytes are dropped silently; a list can end up
        // empty even when input was given.
        _publicKeys = base64PublicKeys
            .Select(text => TryDecodeKey(text, out var key) ? key : null)
            .Where(key => key is not null)
            .Select(key => key!)
            .ToList();

        Purpose = purpose;

        // An empty list is not a build; it is the development shape.
        IsFromBuild = isFromBuild && _publicKeys.Count > 0;
    }

    /// <summary>
    /// Whether the list holds at least one usable public key.
    /// </summary>
    public bool HasKeys => _publicKeys.Count > 0;

    /// <summary>
    /// Whether the keys came out of this assembly's own metadata.
    /// </summary>
    public bool IsFromBuild { get; }

    /// <summary>
    /// Whether a document fetched from <paramref name="url"/> must carry a signature by these keys:
    /// always with keys from the build, and with other keys everywhere but loopback.
    /// </summary>
    public bool RequiredFor(Uri url) => HasKeys && (IsFromBuild || !url.IsLoopback);

    /// <summary>
    /// The intent signatures for this list are bound to, or null for a plain signature.
    /// </summary>
    public SigningPurpose? Purpose { get; }

    /// <summary>
    /// The suffix a signature covering this list's files carries.
    /// </summary>
    public string SignatureSuffix => Purpose is null ? LegacySuffix : PurposeSuffix;

    /// <summary>
    /// Whether this build embedded at least one launcher, update or content public key.
    /// </summary>
    public static bool BuildHasKeys =>
        BuildKeys(LegacyKeyName).Count > 0 ||
        BuildKeys(UpdateKeysName).Count > 0 ||
        BuildKeys(ContentKeysName).Count > 0;

    /// <summary>
    /// The list for the launcher's own update, built from this assembly's metadata.
    /// </summary>
    public static TrustedSignatures ForUpdates(params string[] developmentKeys) =>
        ForPurpose(SigningPurpose.Update, UpdateKeysName, developmentKeys);

    /// <summary>
    /// The list for the content updater, built from this assembly's metadata.
    /// </summary>
    public static TrustedSignatures ForContent(params string[] developmentKeys) =>
        ForPurpose(SigningPurpose.Manifest, ContentKeysName, developmentKeys);

    /// <summary>
    /// The list for community-authored content, built from this build's own carrier only.
    /// </summary>
    /// <remarks>
    /// An empty carrier falls back to neither the legacy key nor a development key, so the list has no
    /// keys until a build embeds some.
    /// </remarks>
    public static TrustedSignatures ForCommunityContent() =>
        new(BuildKeys(CommunityContentKeysName), SigningPurpose.CommunityContent, isFromBuild: true);

    private static TrustedSignatures ForPurpose(
        SigningPurpose purpose,
        string keysName,
        string[] developmentKeys)
    {
        var builtKeys = BuildKeys(keysName);

        if (builtKeys.Count > 0)
        {
            // Keys embedded for this purpose win and are bound to it, so signatures must carry the
            // purpose's domain prefix.
            return new(builtKeys, purpose, isFromBuild: true);
        }

        // A build that carries other keys but none for this purpose falls back to the legacy key.
        if (BuildHasKeys)
        {
            // Built without a purpose, so this list verifies bare bytes and looks for the .sig
            // suffix, not .v2.sig.
            return new(BuildKeys(LegacyKeyName), isFromBuild: true);
        }

        // Development keys are never marked as from the build, whatever they hold.
        return new(developmentKeys.Where(key => key is not null));
    }

    /// <summary>
    /// Every key a build generation embedded, as listed in one assembly metadata value.
    /// </summary>
    private static List<string> BuildKeys(string name)
    {
        // Several metadata entries with the same name are merged, each a comma-separated list;
        // entries that do not decode are left out.
        return typeof(TrustedSignatures).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .Where(attribute => attribute.Key == name)
            .SelectMany(attribute => (attribute.Value ?? string.Empty).Split(
                ',',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .Where(key => TryDecodeKey(key, out _))
            .ToList();
    }

    /// <summary>
    /// Whether the signature text is a signature made with one of this list's keys over this content.
    /// </summary>
    /// <remarks>
    /// For a purpose-bound list several signature lines are accepted, which is what makes signing with
    /// a second key possible during a rollover. The <see cref="MaxSignatureLines"/> check runs before
    /// anything is decoded.
    /// </remarks>
    /// <param name="content">The exact bytes that were signed.</param>
    /// <param name="signatureText">The signature file's text, possibly several lines.</param>
    public bool IsSignedByTrustedKey(ReadOnlySpan<byte> content, string? signatureText)
    {
        // No keys means nothing can be trusted, so the answer is false before any decoding.
        if (string.IsNullOrWhiteSpace(signatureText) || _publicKeys.Count == 0)
        {
            return false;
        }

        var purpose = Purpose;

        if (purpose is null)
        {
            // A plain signature is one base64 value, so several lines would fail to decode and
            // return false.
            return TryDecodeSignature(signatureText, out var bare) && Verifies(content, bare);
        }

        // Splitting on '\n' with trimming also strips the '\r' of Windows line endings.
        var lines = signatureText.Split(
            '\n',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // With MaxSignatureLines 8 a file of nine lines is refused outright, even if one of them
        // would verify.
        if (lines.Length > MaxSignatureLines)
        {
            return false;
        }

        // The domain-prefixed message is built once and reused for every line.
        var bound = Bound(content, purpose.Value);

        foreach (var line in lines)
        {
            // A malformed or failing line is skipped rather than taken as a verdict on the whole file.
            if (TryDecodeSignature(line, out var signature) && Verifies(bound, signature))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The signature text a private seed makes for these bytes.
    /// </summary>
    /// <remarks>
    /// The base64 form is what goes into a .sig file. Keeping creation next to verification keeps the
    /// two honest against one another.
    /// </remarks>
    public static string CreateSignatureText(ReadOnlySpan<byte> content, ReadOnlySpan<byte> privateSeed) =>
        Convert.ToBase64String(Ed25519.Sign(content, privateSeed));

    /// <summary>
    /// The signature text for a file, bound to that file's intent.
    /// </summary>
    public static string CreateSignatureText(
        ReadOnlySpan<byte> content,
        ReadOnlySpan<byte> privateSeed,
        SigningPurpose purpose) =>
        Convert.ToBase64String(Ed25519.Sign(Bound(content, purpose), privateSeed));

    /// <summary>
    /// The ASCII label that starts a message of one intent, before the file.
    /// </summary>
    /// <remarks>
    /// These bytes are part of the signed message, not framing around it: a byte off here and nothing
    /// verifies. A different label per intent keeps a signature made for one intent from counting for
    /// another.
    /// </remarks>
    public static string Domain(SigningPurpose purpose) =>
        purpose switch
        {
            SigningPurpose.Update => "OVQ-UPDATE-v1\n",
            SigningPurpose.Manifest => "OVQ-MANIFEST-v1\n",
            SigningPurpose.CommunityContent => "OVQ-COMMUNITY-v1\n",
            _ => throw new ArgumentOutOfRangeException(nameof(purpose))
        };

    /// <summary>
    /// The intent a file of the launcher's own record signs for, or null for one that is not.
    /// </summary>
    /// <remarks>
    /// By name rather than by a parameter that each call site would have to remember to set.
    /// </remarks>
    public static SigningPurpose? PurposeOf(string fileName) =>
        Path.GetFileName(fileName) switch
        {
            "update.json" => SigningPurpose.Update,
            "manifest.json" => SigningPurpose.Manifest,
            _ => null
        };

    /// <summary>
    /// Decodes a base64 public key, which must be exactly one Ed25519 key.
    /// </summary>
    public static bool TryDecodeKey(string? base64, out byte[] key)
    {
        // A 32-byte buffer means any base64 that decodes longer fails to fit and is refused, and
        // shorter fails the count check.
        key = new byte[Ed25519.PublicKeyLength];

        return !string.IsNullOrWhiteSpace(base64)
            && Convert.TryFromBase64String(base64.Trim(), key, out var bytesWritten)
            && bytesWritten == key.Length;
    }

    /// <summary>
    /// Whether any of this list's keys makes the signature over the message.
    /// </summary>
    /// <remarks>
    /// Every key is tried, so a signature made by any of them counts whatever the order of the list.
    /// </remarks>
    private bool Verifies(ReadOnlySpan<byte> message, byte[] signature)
    {
        foreach (var publicKey in _publicKeys)
        {
            if (Ed25519.Verify(message, signature, publicKey))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The message a purpose-bound signature covers: its domain prefix, then the file.
    /// </summary>
    private static byte[] Bound(ReadOnlySpan<byte> content, SigningPurpose purpose)
    {
        // For Update the prefix is the 14 ASCII bytes of "OVQ-UPDATE-v1\n", so a 100-byte file
        // gives a 114-byte message.
        var prefix = Encoding.ASCII.GetBytes(Domain(purpose));
        var message = new byte[prefix.Length + content.Length];

        prefix.CopyTo(message, 0);
        content.CopyTo(message.AsSpan(prefix.Length));

        return message;
    }

    private static bool TryDecodeSignature(string text, out byte[] signature)
    {
        signature = new byte[Ed25519.SignatureLength];

        // Only exactly 64 decoded bytes count; a longer value does not fit and fails.
        return Convert.TryFromBase64String(text.Trim(), signature, out var bytesWritten)
            && bytesWritten == signature.Length;
    }
}
