/*
 * Each staff call sends one request with Access.Account, so none reaches the API without a session
 * token. Calls that only act expect an EmptyBody: on a success status the body is never read and a
 * fresh EmptyBody is returned. Player, streamer and day values are strings and pass through Part
 * before entering the path, while numeric ids are written as they are. A reason travels in the
 * body of each deciding call.
 */
using System.Net.Http;

namespace EvsaNex.Core.Community;

// The staff console. The API decides every right again; these calls only carry the request.
public sealed partial class CommunityApiClient
{
    public Task<CommunityResponse<IReadOnlyList<StaffStreamer>>> GetStaffStreamersAsync(CancellationToken cancellation = default) =>
        SendAsync<IReadOnlyList<StaffStreamer>>(HttpMethod.Get, "v1/staff/streamers", null, Access.Account, cancellation);

    /// <summary>
    /// The decision is not sent in the body: StaffStreamerRules.Route turns it into the last path
    /// segment, and only the reason goes as JSON.
    /// </summary>
    public Task<CommunityResponse<EmptyBody>> DecideStreamerAsync(string streamerId, StreamerDecision decision, string reason, CancellationToken cancellation = default) =>
        SendAsync<EmptyBody>(HttpMethod.Post, $"v1/staff/streamers/{Part(streamerId)}/{StaffStreamerRules.Route(decision)}",
            new StaffReasonRequest(reason), Access.Account, cancellation);

    public Task<CommunityResponse<StaffConvoyCalendar>> GetStaffConvoysAsync(CancellationToken cancellation = default) =>
        SendAsync<StaffConvoyCalendar>(HttpMethod.Get, "v1/staff/convoys", null, Access.Account, cancellation);

    public Task<CommunityResponse<List<ConvoyCity>>> GetConvoyCitiesAsync(CancellationToken cancellation = default) =>
        SendAsync<List<ConvoyCity>>(HttpMethod.Get, "v1/staff/convoys/cities", null, Access.Account, cancellation);

    /// <summary>
    /// Create answers with the convoy as stored, a StaffConvoyView, just as update and cancel do.
    /// </summary>
    public Task<CommunityResponse<StaffConvoyView>> CreateConvoyAsync(ConvoyRequest request, CancellationToken cancellation = default) =>
        SendAsync<StaffConvoyView>(HttpMethod.Post, "v1/staff/convoys", request, Access.Account, cancellation);

    /// <summary>
    /// Create and update send the same ConvoyRequest; only the method and the convoy id in the path
    /// differ.
    /// </summary>
    public Task<CommunityResponse<StaffConvoyView>> UpdateConvoyAsync(long convoyId, ConvoyRequest request, CancellationToken cancellation = default) =>
        SendAsync<StaffConvoyView>(HttpMethod.Put, $"v1/staff/convoys/{convoyId}", request, Access.Account, cancellation);

    /// <summary>
    /// The path names no convoy, so which one is cancelled rests on the request body alone.
    /// </summary>
    public Task<CommunityResponse<StaffConvoyView>> CancelConvoyAsync(ConvoyCancelRequest request, CancellationToken cancellation = default) =>
        SendAsync<StaffConvoyView>(HttpMethod.Post, "v1/staff/convoys/cancel", request, Access.Account, cancellation);

    /// <summary>The game fines of one day, <c>yyyy-MM-dd</c> (or <c>yesterday</c>).</summary>
    public Task<CommunityResponse<StaffOffenceDay>> GetOffenceStatsAsync(string day, CancellationToken cancellation = default) =>
        SendAsync<StaffOffenceDay>(HttpMethod.Get, $"v1/staff/offences/{Part(day)}", null, Access.Account, cancellation);

    /// <summary>
    /// The limit goes into the query as given. The answer is read under the same size cap as every
    /// other, so a declared length over MaxResponseBytes comes back as a ServerError outcome.
    /// </summary>
    public Task<CommunityResponse<IReadOnlyList<StaffAuditEntry>>> GetStaffAuditAsync(int limit, CancellationToken cancellation = default) =>
        SendAsync<IReadOnlyList<StaffAuditEntry>>(HttpMethod.Get, $"v1/staff/audit?limit={limit}", null, Access.Account, cancellation);

    /// <summary>Makes the company's manager rename it, and choose a new tag too when <paramref name="withTag"/>.</summary>
    public Task<CommunityResponse<EmptyBody>> RequireCompanyRenameAsync(long companyId, bool withTag, string reason, CancellationToken cancellation = default) =>
        SendAsync<EmptyBody>(HttpMethod.Post, $"v1/staff/companies/{companyId}/rename",
            new StaffCompanyRenameRequest(reason, withTag), Access.Account, cancellation);

    /// <summary>
    /// Part keeps the public id a single path segment, so a/b is sent as a%2Fb; the notes call
    /// below builds on the same escaped path.
    /// </summary>
    public Task<CommunityResponse<StaffPlayerRecord>> GetStaffRecordAsync(string publicId, CancellationToken cancellation = default) =>
        SendAsync<StaffPlayerRecord>(HttpMethod.Get, $"v1/staff/players/{Part(publicId)}", null, Access.Account, cancellation);

    /// <summary>
    /// This answers with the note as a StaffNoteView rather than an EmptyBody, so the caller gets
    /// the stored note back from the server.
    /// </summary>
    public Task<CommunityResponse<StaffNoteView>> AddStaffNoteAsync(string publicId, string text, CancellationToken cancellation = default) =>
        SendAsync<StaffNoteView>(HttpMethod.Post, $"v1/staff/players/{Part(publicId)}/notes", new StaffNoteRequest(text), Access.Account, cancellation);

    /// <summary>Voids a duty offence, or puts it back when <paramref name="voiding"/> is false.</summary>
    public Task<CommunityResponse<EmptyBody>> VoidDutyOffenceAsync(long offenceId, bool voiding, string reason, CancellationToken cancellation = default) =>
        SendAsync<EmptyBody>(HttpMethod.Post, $"v1/staff/duty-offences/{offenceId}/void",
            new StaffValueRequest(reason, voiding), Access.Account, cancellation);

    /// <summary>
    /// StaffVerificationRules.Value turns the decision into the value the body carries next to the
    /// reason.
    /// </summary>
    public Task<CommunityResponse<EmptyBody>> SetPlayerVerificationAsync(string publicId, VerificationDecision decision, string reason, CancellationToken cancellation = default) =>
        SendAsync<EmptyBody>(HttpMethod.Post, $"v1/staff/players/{Part(publicId)}/verification",
            new StaffVerificationRequest(reason, StaffVerificationRules.Value(decision)), Access.Account, cancellation);

    /// <summary>
    /// Two ids meet here: the player's public id goes in the path, escaped by Part, and the Discord
    /// id goes in the body as it is.
    /// </summary>
    public Task<CommunityResponse<EmptyBody>> UnblockPlayerDiscordAsync(string publicId, string discordId, string reason, CancellationToken cancellation = default) =>
        SendAsync<EmptyBody>(HttpMethod.Post, $"v1/staff/players/{Part(publicId)}/discord-unblock",
            new StaffDiscordUnblockRequest(reason, discordId), Access.Account, cancellation);
}
