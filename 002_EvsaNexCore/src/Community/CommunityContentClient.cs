/*
 * Fetches the community content file over HTTP, together with a detached signature when trusted
 * keys exist, and reports each result as an outcome value rather than an exception. LoadAsync
 * reads the body under the parser's size cap, verifies the signature if one is required, parses
 * the bytes and then compares the revision with the caller's kept revision. Network, cancellation
 * and IO failures become Unreachable. Signature failures and parse failures become Refused. A
 * signed but older revision becomes RolledBack.
 */
using System.Net.Http;
using System.Text;
using EvsaNex.Core.IO;
using EvsaNex.Core.Signing;

namespace EvsaNex.Core.Community;

public enum CommunityContentOutcome { Loaded, Unchanged, Unreachable, Refused, RolledBack }

public sealed record CommunityContentResult(
    CommunityContentOutcome Outcome,
    CommunityContent? Content,
    string? Reason = null);

public sealed class CommunityContentClient(HttpClient http, TrustedSignatures signatures)
{
    public const string SignatureSuffix = ".sig";

    public bool RequiresSignature => signatures.HasKeys;

    public async Task<CommunityContentResult> LoadAsync(Uri address, int keptRevision,
        CancellationToken cancellation)
    {
        string? signature = null;
        byte[] bytes;
        try
        {
            bytes = await ReadCappedAsync(address, CommunityContentParser.MaxBytes, cancellation)
                .ConfigureAwait(false);
            // The signature file is requested only when keys are configured. Without keys, signed
            // stays false and the content is parsed and returned as unsigned.
            if (RequiresSignature)
            {
                // The signature sits at the content address with ".sig" appended and is read with
                // its own 8192-byte cap.
                var raw = await ReadCappedAsync(new Uri(address.AbsoluteUri + SignatureSuffix),
                        8192, cancellation).ConfigureAwait(false);
                signature = Encoding.ASCII.GetString(raw);
            }
        }
        catch (Exception failure) when (failure is HttpRequestException
                                             or TaskCanceledException
                                             or IOException)
        {
            return new CommunityContentResult(CommunityContentOutcome.Unreachable, null,
                failure.Message);
        }
        var signed = RequiresSignature
                     && signatures.IsSignedByTrustedKey(bytes, signature);
        if (RequiresSignature && !signed)
            return new CommunityContentResult(CommunityContentOutcome.Refused, null,
                "signature missing or not by a pinned key");
        var (content, reason) = CommunityContentParser.Parse(bytes, signed);
        if (content is null)
            return new CommunityContentResult(CommunityContentOutcome.Refused, null, reason);
        // The rollback check applies only to signed content, so unsigned content with a lower
        // revision is still Loaded. For example, with keptRevision 5, a signed revision 4 gives
        // RolledBack with "revision 4 below 5", while a signed revision 5 is Loaded because equal
        // revisions pass.
        return signed && content.Revision < keptRevision
            ? new CommunityContentResult(CommunityContentOutcome.RolledBack, null,
                $"revision {content.Revision} below {keptRevision}")
            : new CommunityContentResult(CommunityContentOutcome.Loaded, content);
    }

    /// <summary>
    /// The body and the signature are both fetched through the same HttpClient and capped reader.
    /// </summary>
    private Task<byte[]> ReadCappedAsync(Uri address, int maxBytes,
        CancellationToken cancellation) =>
        CappedReadStream.ReadBodyAsync(http, address, maxBytes, cancellation);
}
