using System.Security.Cryptography;

namespace EvsaNex.Core.Signing;

/// <summary>
/// Ed25519 (RFC 8032) signatures, computed by a pure-managed implementation.
/// </summary>
/// <remarks>
/// BouncyCastle.Cryptography supplies the curve arithmetic, so the results are the same on every
/// platform. Only the detached operations the launcher actually needs are exposed, which keeps the
/// surface small.
/// </remarks>
public static class Ed25519
{
    /// <summary>
    /// The size of the public key, in bytes.
    /// </summary>
    public const int PublicKeyLength = 32;

    /// <summary>
    /// The size of the private seed, in bytes.
    /// </summary>
    public const int PrivateSeedLength = 32;

    /// <summary>
    /// The size of a detached signature, in bytes.
    /// </summary>
    public const int SignatureLength = 64;

    /// <summary>
    /// Generates a new key pair from operating-system randomness.
    /// </summary>
    /// <returns>The 32-byte private seed and its 32-byte public key.</returns>
    /// <remarks>
    /// Ed25519 is deterministic: one 32-byte seed determines the public key and every signature made
    /// with it, so the seed alone is the private key and nothing else needs storing.
    /// </remarks>
    public static (byte[] PrivateSeed, byte[] PublicKey) GenerateKeyPair()
    {
        // The seed comes from the cryptographic generator; Ed25519 needs nothing more than 32
        // uniform random bytes.
        var privateSeed = RandomNumberGenerator.GetBytes(PrivateSeedLength);

        return (privateSeed, GetPublicKey(privateSeed));
    }

    /// <summary>
    /// The public key for a private seed.
    /// </summary>
    /// <param name="privateSeed">A seed made by <see cref="GenerateKeyPair"/>; must be 32 bytes.</param>
    /// <returns>The corresponding 32-byte public key.</returns>
    /// <exception cref="ArgumentException">The seed is not <see cref="PrivateSeedLength"/> bytes.</exception>
    public static byte[] GetPublicKey(ReadOnlySpan<byte> privateSeed)
    {
        // The 32-byte output buffer is sized here; the library writes into it from offset 0.
        var publicKey = new byte[PublicKeyLength];

        Org.BouncyCastle.Math.EC.Rfc8032.Ed25519.GeneratePublicKey(
            CheckedSeed(privateSeed),
            0,
            publicKey,
            0);

        return publicKey;
    }

    /// <summary>
    /// Signs a message with a private seed, producing a detached 64-byte signature.
    /// </summary>
    /// <param name="message">The bytes to sign; none of the structure is interpreted.</param>
    /// <param name="privateSeed">The 32-byte seed behind the publishing key.</param>
    /// <exception cref="ArgumentException">The seed is not <see cref="PrivateSeedLength"/> bytes.</exception>
    public static byte[] Sign(ReadOnlySpan<byte> message, ReadOnlySpan<byte> privateSeed)
    {
        var signature = new byte[SignatureLength];
        // The library takes arrays with offsets, so the span is copied; a message of zero bytes is
        // still signed.
        var signingMessage = message.ToArray();

        Org.BouncyCastle.Math.EC.Rfc8032.Ed25519.Sign(
            CheckedSeed(privateSeed),
            0,
            signingMessage,
            0,
            signingMessage.Length,
            signature,
            0);

        return signature;
    }

    /// <summary>
    /// Whether a detached signature proves the message was signed by the holder of the matching private
    /// seed.
    /// </summary>
    /// <param name="message">The exact bytes that were signed; any change, even one bit, fails.</param>
    /// <param name="signature">The 64-byte signature to test.</param>
    /// <param name="publicKey">The 32-byte key the signer's public half is known by.</param>
    /// <remarks>
    /// A signature or key of the wrong size answers false rather than throwing: it is the same answer
    /// as a message that does not verify, "not trusted".
    /// </remarks>
    public static bool Verify(
        ReadOnlySpan<byte> message,
        ReadOnlySpan<byte> signature,
        ReadOnlySpan<byte> publicKey)
    {
        // Wrong sizes are rejected before the library is reached, so a truncated base64 value
        // reads as "not trusted".
        if (signature.Length != SignatureLength || publicKey.Length != PublicKeyLength)
        {
            return false;
        }

        // Copied into arrays because the library takes arrays and offsets, not spans.
        var verifyingMessage = message.ToArray();

        return Org.BouncyCastle.Math.EC.Rfc8032.Ed25519.Verify(
            signature.ToArray(),
            0,
            publicKey.ToArray(),
            0,
            verifyingMessage,
            0,
            verifyingMessage.Length);
    }

    /// <summary>
    /// Copies a caller span into an array, refusing anything that is not a seed.
    /// </summary>
    /// <remarks>
    /// BouncyCastle takes arrays and offsets rather than spans, and checking the length here means every
    /// caller gets one predictable failure for a wrong-size input instead of whatever the library
    /// happens to do with it.
    /// </remarks>
    private static byte[] CheckedSeed(ReadOnlySpan<byte> privateSeed)
    {
        if (privateSeed.Length != PrivateSeedLength)
        {
            throw new ArgumentException(
                $"An Ed25519 private seed is {PrivateSeedLength} bytes.",
                nameof(privateSeed));
        }

        // A copy is handed to the library, so the caller's span is never touched.
        return privateSeed.ToArray();
    }
}
