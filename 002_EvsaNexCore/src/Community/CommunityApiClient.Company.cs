/*
 * Each company move is one request answered with the caller's account as a MeView, and each goes
 * through Company, which uses Access.Account. Without a session no request is sent at all. When
 * renewal fails, the call returns that outcome with a null value and the move itself is never
 * sent. The company list alone uses Access.Optional: it carries the token when one can be had and
 * goes anonymous otherwise. Paths under companies/mine carry no company id, so the bearer token is
 * all that ties them to one.
 */
using System.Net.Http;

namespace EvsaNex.Core.Community;

// Companies: the list, and every move of the player's own, each answered with the account as it now stands.
public sealed partial class CommunityApiClient
{
    /// <summary>
    /// Cancellation comes first here and has no default. Limit and offset go into the query as
    /// given: for example, 20 and 40 ask for the third page of twenty.
    /// </summary>
    public Task<CommunityResponse<IReadOnlyList<CompanySummary>>> GetCompaniesAsync(CancellationToken cancellation, int limit, int offset) =>
        SendAsync<IReadOnlyList<CompanySummary>>(HttpMethod.Get, $"v1/companies?limit={limit}&offset={offset}", null, Access.Optional, cancellation);

    public Task<CommunityResponse<MeView>> CreateCompanyAsync(string name, string tag, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, "v1/companies", new CreateCompanyRequest(name, tag), cancellation);

    public Task<CommunityResponse<MeView>> RequestJoinAsync(long companyId, string message = "", bool leaveCurrent = false, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, $"v1/companies/{companyId}/join-requests", new JoinCompanyRequest(message, leaveCurrent), cancellation);

    /// <summary>
    /// Request and invitation ids are longs, so they enter the path as plain digits with no
    /// escaping; string ids such as public ids go through Part instead.
    /// </summary>
    public Task<CommunityResponse<MeView>> CancelJoinRequestAsync(long requestId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Delete, $"v1/join-requests/{requestId}", null, cancellation);

    /// <summary>
    /// Cancellation sits before leaveCurrent and neither has a default, so every caller must state
    /// whether to leave a current company.
    /// </summary>
    public Task<CommunityResponse<MeView>> AcceptInvitationAsync(long invitationId, CancellationToken cancellation, bool leaveCurrent) =>
        Company(HttpMethod.Post, $"v1/invitations/{invitationId}/accept", new AcceptInvitationRequest(leaveCurrent), cancellation);

    public Task<CommunityResponse<MeView>> DeclineInvitationAsync(long invitationId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, $"v1/invitations/{invitationId}/decline", null, cancellation);

    /// <summary>Invites by name, or by public id once the API named several drivers alike (<see cref="ApiErrorBody.Candidates"/>).</summary>
    public Task<CommunityResponse<MeView>> InviteAsync(string? displayName, string? publicId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, "v1/companies/mine/invitations", new InviteRequest(displayName!, publicId!), cancellation);

    public Task<CommunityResponse<MeView>> CancelInvitationAsync(long invitationId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Delete, $"v1/companies/mine/invitations/{invitationId}", null, cancellation);

    public Task<CommunityResponse<MeView>> AcceptJoinRequestAsync(long requestId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, $"v1/companies/mine/join-requests/{requestId}/accept", null, cancellation);

    public Task<CommunityResponse<MeView>> DeclineJoinRequestAsync(long requestId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, $"v1/companies/mine/join-requests/{requestId}/decline", null, cancellation);

    public Task<CommunityResponse<MeView>> KickAsync(string publicId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, "v1/companies/mine/kick", new KickRequest(publicId), cancellation);

    /// <summary>
    /// Part escapes the public id with Uri.EscapeDataString, so a value like a/b becomes a%2Fb and
    /// stays a single path segment.
    /// </summary>
    public Task<CommunityResponse<MeView>> SetMemberRoleAsync(string publicId, string role, CancellationToken cancellation = default) =>
        Company(HttpMethod.Put, $"v1/companies/mine/members/{Part(publicId)}/role", new CompanyRoleRequest(role), cancellation);

    public Task<CommunityResponse<MeView>> TransferCompanyAsync(string publicId, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, "v1/companies/mine/transfer", new TransferRequest(publicId), cancellation);

    /// <summary>
    /// This uses the same path as StepDownAsync. An empty LeaveCompanyRequest is sent rather than
    /// no body, so the request still carries JSON content.
    /// </summary>
    public Task<CommunityResponse<MeView>> LeaveCompanyAsync(CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, "v1/companies/mine/leave", new LeaveCompanyRequest(), cancellation);

    /// <summary>The manager leaves: the company goes to the successor, or is disbanded when nobody is left to take it.</summary>
    public Task<CommunityResponse<MeView>> StepDownAsync(string? successorPublicId, bool disbandIfAlone, CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, "v1/companies/mine/leave", new LeaveCompanyRequest(successorPublicId, disbandIfAlone), cancellation);

    /// <summary>
    /// No body is sent, so which company is claimed follows from the session alone.
    /// </summary>
    public Task<CommunityResponse<MeView>> ClaimCompanyAsync(CancellationToken cancellation = default) =>
        Company(HttpMethod.Post, "v1/companies/mine/claim", null, cancellation);

    public Task<CommunityResponse<MeView>> DisbandCompanyAsync(CancellationToken cancellation = default) =>
        Company(HttpMethod.Delete, "v1/companies/mine", null, cancellation);

    /// <summary>
    /// Either value may be null and goes into the body as it is; CompanyIdentity.ColourOf and
    /// EmblemOf turn these ids back into entries of the bundled list.
    /// </summary>
    public Task<CommunityResponse<MeView>> SetCompanyIdentityAsync(string? colour, string? emblem, CancellationToken cancellation = default) =>
        Company(HttpMethod.Put, "v1/companies/mine/identity", new CompanyIdentityRequest(colour!, emblem!), cancellation);

    public Task<CommunityResponse<MeView>> RenameCompanyAsync(string name, string tag, CancellationToken cancellation = default) =>
        Company(HttpMethod.Put, "v1/companies/mine/name", new CompanyRenameRequest(name, tag), cancellation);

    /// <summary>
    /// Every company move funnels through here, so the account requirement, token renewal and
    /// retrying after an outage or a 5xx apply to all of them alike.
    /// </summary>
    private Task<CommunityResponse<MeView>> Company(HttpMethod method, string path, object? body, CancellationToken cancellation) =>
        SendAsync<MeView>(method, path, body, Access.Account, cancellation);
}
