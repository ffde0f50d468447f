// A stand-in for the community's server: the companies, and every move of the driver's own, each
// answered with the account as it now stands.
using System.Text.RegularExpressions;
using EvsaNex.Core.Community;

namespace CommunityServer;

public static partial class CompanyRoutes
{
    public static void Map(RouteGroupBuilder open, RouteGroupBuilder account, Community community)
    {
        IResult Me(Driver me) => Results.Ok(community.MeOf(me, DateTimeOffset.UtcNow));

        open.MapGet("companies", (int? limit, int? offset) => Results.Ok(community.Companies
            .Skip(offset ?? 0).Take(limit ?? 50).Select(company => community.SummaryOf(company, DateTimeOffset.UtcNow)).ToList()));
        account.MapPost("companies", (HttpContext http, CreateCompanyRequest request) =>
        {
            var me = http.Me();
            if (me.CompanyId is not null)
                return Api.Conflict("already_in_company");
            if (Problem(community, null, request.Name, request.Tag) is { } problem)
                return problem;
            var company = new Company(community.NextId(), request.Name.Trim(), request.Tag.Trim().ToUpperInvariant(), DateTimeOffset.UtcNow);
            community.Companies.Add(company);
            community.Join(me, company, DateTimeOffset.UtcNow);
            me.CompanyRole = CompanyRoles.Manager;
            return Me(me);
        });
        account.MapPost("companies/{companyId:long}/join-requests", (HttpContext http, long companyId, JoinCompanyRequest request) =>
        {
            var me = http.Me();
            var now = DateTimeOffset.UtcNow;
            if (community.Companies.FirstOrDefault(known => known.Id == companyId) is not { } company)
                return Api.NotFound("company_not_found");
            if (me.CompanyId == companyId || me.CompanyId is not null && !request.LeaveCurrent)
                return Api.Conflict("already_in_company");
            if (me.CompanyRole == CompanyRoles.Manager && me.CompanyId is not null)
                return Api.Conflict("manager_must_hand_over");
            if (request.Message.Length > 280)
                return Api.Invalid("message_too_long");
            if (community.Invitations.Any(invitation => invitation.CompanyId == companyId && invitation.ToPublicId == me.PublicId && invitation.Status == "pending"))
                return Api.Conflict("invitation_waiting");
            if (community.JoinRequests.Any(known => known.CompanyId == companyId && known.PublicId == me.PublicId && known.Status == "pending"))
                return Api.Conflict("already_requested");
            if (community.MembersOf(company).All(member => Community.IsInactive(member, now)))
                return Api.Conflict("company_inactive");
            community.JoinRequests.Add(new JoinRequest(community.NextId(), companyId, me.PublicId, request.Message, now));
            return Me(me);
        });
        account.MapDelete("join-requests/{requestId:long}", (HttpContext http, long requestId) =>
        {
            var me = http.Me();
            if (community.JoinRequests.FirstOrDefault(known => known.Id == requestId && known.PublicId == me.PublicId) is not { } request)
                return Api.NotFound("request_not_found");
            if (request.Status != "pending")
                return Api.Conflict("request_closed");
            request.Status = "cancelled";
            return Me(me);
        });
        account.MapPost("invitations/{invitationId:long}/accept", (HttpContext http, long invitationId, AcceptInvitationRequest request) =>
        {
            var me = http.Me();
            if (community.Invitations.FirstOrDefault(known => known.Id == invitationId && known.ToPublicId == me.PublicId) is not { } invitation)
                return Api.NotFound("invitation_not_found");
            if (invitation.Status != "pending")
                return Api.Conflict("invitation_closed");
            if (community.Companies.FirstOrDefault(known => known.Id == invitation.CompanyId) is not { } company)
                return Api.Conflict("company_disbanded");
            if (me.CompanyId is not null && !request.LeaveCurrent)
                return Api.Conflict("already_in_company");
            if (me.CompanyId is not null && me.CompanyRole == CompanyRoles.Manager)
                return Api.Conflict("manager_must_hand_over");
            if (community.MembersOf(company).Count() >= Community.MaxMembers)
                return Api.Conflict("company_full");
            invitation.Status = "accepted";
            community.Join(me, company, DateTimeOffset.UtcNow);
            return Me(me);
        });
        account.MapPost("invitations/{invitationId:long}/decline", (HttpContext http, long invitationId) =>
        {
            var me = http.Me();
            if (community.Invitations.FirstOrDefault(known => known.Id == invitationId && known.ToPublicId == me.PublicId) is not { } invitation)
                return Api.NotFound("invitation_not_found");
            if (invitation.Status != "pending")
                return Api.Conflict("invitation_closed");
            invitation.Status = "declined";
            return Me(me);
        });

        // ---- The driver's own company: its manager (and deputies, where the role allows). ----

        account.MapPost("companies/mine/invitations", (HttpContext http, InviteRequest request) =>
        {
            var me = http.Me();
            if (Lead(community, me, deputyToo: true) is { } refused)
                return refused;
            var named = request.PublicId is { Length: > 0 } publicId
                ? community.Drivers.Where(driver => driver.PublicId == publicId).ToList()
                : community.Drivers.Where(driver => string.Equals(driver.Name, request.DisplayName?.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (named.Count > 1)
                return Results.Json(new ApiErrorBody("ambiguous_name", null,
                    [.. named.Select(driver => new PlayerCandidate(driver.PublicId, driver.Name, community.TagOf(driver)))]),
                    statusCode: StatusCodes.Status409Conflict);
            if (named.Count == 0)
                return Api.NotFound("player_not_found");
            var target = named[0];
            if (target == me)
                return Api.Invalid("cannot_invite_yourself");
            if (target.CompanyId is not null)
                return Api.Conflict("target_in_company");
            if (community.Invitations.Any(invitation => invitation.ToPublicId == target.PublicId && invitation.CompanyId == me.CompanyId && invitation.Status == "pending"))
                return Api.Conflict("already_invited");
            community.Invitations.Add(new Invitation(community.NextId(), me.CompanyId!.Value, me.Name, target.PublicId, DateTimeOffset.UtcNow));
            return Me(me);
        });
        account.MapDelete("companies/mine/invitations/{invitationId:long}", (HttpContext http, long invitationId) =>
        {
            var me = http.Me();
            if (Lead(community, me, deputyToo: true) is { } refused)
                return refused;
            if (community.Invitations.FirstOrDefault(known => known.Id == invitationId && known.CompanyId == me.CompanyId && known.Status == "pending") is not { } invitation)
                return Api.NotFound("invitation_not_found");
            invitation.Status = "cancelled";
            return Me(me);
        });
        account.MapPost("companies/mine/join-requests/{requestId:long}/{answer}", (HttpContext http, long requestId, string answer) =>
        {
            var me = http.Me();
            if (answer is not ("accept" or "decline"))
                return Results.NotFound();
            if (Lead(community, me, deputyToo: true) is { } refused)
                return refused;
            if (community.JoinRequests.FirstOrDefault(known => known.Id == requestId && known.CompanyId == me.CompanyId) is not { } request)
                return Api.NotFound("request_not_found");
            if (request.Status != "pending")
                return Api.Conflict("request_closed");
            if (answer == "decline")
            {
                request.Status = "declined";
                return Me(me);
            }
            var company = community.CompanyOf(me)!;
            if (community.Find(request.PublicId) is not { } driver)
                return Api.NotFound("player_not_found");
            if (driver.Banned)
                return Api.Conflict("player_banned");
            if (driver.CompanyRole == CompanyRoles.Manager && driver.CompanyId is not null)
                return Api.Conflict("target_in_company");
            if (community.MembersOf(company).Count() >= Community.MaxMembers)
                return Api.Conflict("company_full");
            request.Status = "accepted";
            community.Join(driver, company, DateTimeOffset.UtcNow);
            return Me(me);
        });
        account.MapPost("companies/mine/kick", (HttpContext http, KickRequest request) =>
        {
            var me = http.Me();
            if (Lead(community, me, deputyToo: true) is { } refused)
                return refused;
            if (community.Find(request.PublicId) is not { } target || target.CompanyId != me.CompanyId || target == me)
                return Api.NotFound("member_not_found");
            if (target.CompanyRole != CompanyRoles.Driver && me.CompanyRole != CompanyRoles.Manager)
                return Api.Forbidden("not_creator");
            community.Leave(target, null);
            return Me(me);
        });
        account.MapPut("companies/mine/members/{publicId}/role", (HttpContext http, string publicId, CompanyRoleRequest request) =>
        {
            var me = http.Me();
            if (Lead(community, me) is { } refused)
                return refused;
            if (community.Find(publicId) is not { } target || target.CompanyId != me.CompanyId || target == me)
                return Api.NotFound("member_not_found");
            if (request.Role is not (CompanyRoles.Deputy or CompanyRoles.Driver))
                return Api.Invalid("invalid_role");
            if (request.Role == CompanyRoles.Deputy && target.CompanyRole != CompanyRoles.Deputy
                && community.MembersOf(community.CompanyOf(me)!).Count(member => member.CompanyRole == CompanyRoles.Deputy) >= Community.MaxDeputies)
                return Api.Conflict("too_many_deputies");
            target.CompanyRole = request.Role;
            return Me(me);
        });
        account.MapPost("companies/mine/transfer", (HttpContext http, TransferRequest request) =>
        {
            var me = http.Me();
            if (Lead(community, me) is { } refused)
                return refused;
            if (community.Find(request.PublicId) is not { } target || target.CompanyId != me.CompanyId || target == me)
                return Api.NotFound("member_not_found");
            if (target.Banned)
                return Api.Conflict("member_banned");
            (target.CompanyRole, me.CompanyRole) = (CompanyRoles.Manager, CompanyRoles.Driver);
            return Me(me);
        });
        account.MapPost("companies/mine/leave", (HttpContext http, LeaveCompanyRequest request) =>
        {
            var me = http.Me();
            if (community.CompanyOf(me) is not { } company)
                return Api.NotFound("no_company");
            Driver? successor = null;
            if (me.CompanyRole == CompanyRoles.Manager)
            {
                var others = community.MembersOf(company).Where(member => member != me).ToList();
                if (request.SuccessorPublicId is { } publicId)
                    successor = others.FirstOrDefault(member => member.PublicId == publicId);
                if (request.SuccessorPublicId is not null && successor is null)
                    return Api.NotFound("member_not_found");
                if (others.Count == 0 && !request.DisbandIfAlone)
                    return Api.Conflict("last_member_must_disband");
                if (others.Count > 0 && successor is null)
                    return Api.Conflict("creator_must_disband");
            }
            community.Leave(me, successor);
            return Me(me);
        });
        account.MapPost("companies/mine/claim", (HttpContext http) =>
        {
            var me = http.Me();
            var now = DateTimeOffset.UtcNow;
            if (community.CompanyOf(me) is not { } company)
                return Api.NotFound("no_company");
            if (me.CompanyRole == CompanyRoles.Manager)
                return Api.Conflict("already_manager");
            var manager = community.MembersOf(company).FirstOrDefault(member => member.CompanyRole == CompanyRoles.Manager);
            if (manager is not null && !Community.IsInactive(manager, now))
                return Api.Conflict("manager_active");
            if (manager is not null)
                manager.CompanyRole = CompanyRoles.Driver;
            me.CompanyRole = CompanyRoles.Manager;
            return Me(me);
        });
        account.MapDelete("companies/mine", (HttpContext http) =>
        {
            var me = http.Me();
            if (Lead(community, me) is { } refused)
                return refused;
            community.Disband(community.CompanyOf(me)!);
            return Me(me);
        });
        account.MapPut("companies/mine/identity", (HttpContext http, CompanyIdentityRequest request) =>
        {
            var me = http.Me();
            if (Lead(community, me) is { } refused)
                return refused;
            // The ids Core's company-identity.json lists, the same list the launcher offers.
            if (request.Colour is not null && CompanyIdentity.ColourOf(request.Colour) is null)
                return Api.Invalid("invalid_colour");
            if (request.Emblem is not null && CompanyIdentity.EmblemOf(request.Emblem) is null)
                return Api.Invalid("invalid_emblem");
            var company = community.CompanyOf(me)!;
            (company.Colour, company.Emblem) = (request.Colour, request.Emblem);
            return Me(me);
        });
        account.MapPut("companies/mine/name", (HttpContext http, CompanyRenameRequest request) =>
        {
            var me = http.Me();
            if (Lead(community, me) is { } refused)
                return refused;
            var company = community.CompanyOf(me)!;
            if (Problem(community, company, request.Name, request.Tag) is { } problem)
                return problem;
            (company.Name, company.Tag, company.RenameRequired) = (request.Name.Trim(), request.Tag.Trim().ToUpperInvariant(), false);
            return Me(me);
        });
    }

    /// <summary>A refusal unless the driver runs a company: its manager, or a deputy where <paramref name="deputyToo"/>.</summary>
    private static IResult? Lead(Community community, Driver me, bool deputyToo = false) =>
        community.CompanyOf(me) is null ? Api.NotFound("no_company")
        : me.CompanyRole == CompanyRoles.Manager || deputyToo && me.CompanyRole == CompanyRoles.Deputy ? null
        : Api.Forbidden("not_creator");

    /// <summary>The name and tag rules of the refusals the launcher words (3 to 32 characters, 2 to 5 letters or digits).</summary>
    private static IResult? Problem(Community community, Company? self, string? name, string? tag)
    {
        name = name?.Trim();
        tag = tag?.Trim();
        if (name is not { Length: >= CommunityFacts.CompanyNameMinLength and <= CommunityFacts.CompanyNameMaxLength })
            return Api.Invalid("invalid_name");
        if (tag is null || !TagPattern().IsMatch(tag))
            return Api.Invalid("invalid_tag");
        if (community.Companies.Any(company => company != self && string.Equals(company.Name, name, StringComparison.OrdinalIgnoreCase)))
            return Api.Conflict("name_taken");
        if (community.Companies.Any(company => company != self && string.Equals(company.Tag, tag, StringComparison.OrdinalIgnoreCase)))
            return Api.Conflict("tag_taken");
        return null;
    }

    [GeneratedRegex("^[A-Za-z0-9]{2,5}$")]
    private static partial Regex TagPattern();
}
