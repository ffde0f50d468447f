// A stand-in for the community's server: the driver's own account, its consents, the journal the
// launcher reports, and the access to the members' files.
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;

namespace CommunityServer;

public static class AccountRoutes
{
    public static void Map(RouteGroupBuilder account, Community community)
    {
        account.MapGet("me", (HttpContext http) => Results.Ok(community.MeOf(http.Me(), DateTimeOffset.UtcNow)));
        account.MapPut("me/sharing", (HttpContext http, SharingRequest request) =>
        {
            var me = http.Me();
            me.Sharing = request.Sharing;
            me.SharingConsentVersion = request.Sharing ? request.ConsentVersion ?? me.SharingConsentVersion : null;
            return Results.Ok(community.MeOf(me, DateTimeOffset.UtcNow));
        });
        // The consent is accepted by the SHA-256 of its text: the texts Core ships, the one in force or an older one.
        account.MapPut("me/driving-consent", (HttpContext http, DrivingConsentRequest request) =>
        {
            var me = http.Me();
            if (request.Accepted && !Community.DrivingWordings.Contains(request.Wording))
                return Api.Invalid("unknown_wording");
            me.DrivingWording = request.Accepted ? request.Wording : null;
            return Results.Ok(community.MeOf(me, DateTimeOffset.UtcNow));
        });
        account.MapDelete("me", (HttpContext http) =>
        {
            var me = http.Me();
            var now = DateTimeOffset.UtcNow;
            community.Leave(me, null);
            community.Invitations.RemoveAll(invitation => invitation.ToPublicId == me.PublicId);
            community.JoinRequests.RemoveAll(request => request.PublicId == me.PublicId);
            foreach (var session in community.Sessions.Values.Where(session => session.SteamId == me.SteamId).ToList())
                community.Sessions.Remove(session.Token);
            community.Record(me, "player_erased_own_data", null, me, now);
            community.Drivers.Remove(me);
            return Results.Ok();
        });

        account.MapPost("journal", (HttpContext http, JournalReport report) =>
        {
            var me = http.Me();
            var now = DateTimeOffset.UtcNow;
            if (!me.Sharing)
                return Api.Forbidden("sharing_off");
            if (report.Deliveries.Count > 10 || report.Offences.Count > 50)
                return Api.Invalid("too_many_reports");
            int deliveries = 0, offences = 0, refused = 0;
            foreach (var trip in report.Deliveries)
                if (trip.DistanceKm < 0 || trip.At > now.AddMinutes(5)) refused++;
                else { me.Deliveries[trip.Id] = trip; deliveries++; }
            foreach (var offence in report.Offences)
                if (offence.At > now.AddMinutes(5)) refused++;
                else { me.Offences[offence.Id] = offence; offences++; }
            return Results.Ok(new ReportResult(deliveries, offences, refused, community.PermitOf(me, now)));
        });
        account.MapPost("driving", (HttpContext http, DrivingReport report) =>
        {
            var me = http.Me();
            if (me.DrivingWording is null || !Community.DrivingWordings.Contains(report.Wording))
                return Api.Forbidden("driving_consent_off");
            foreach (var day in report.Days)
                me.DrivingDays[day.Day] = day;
            return Results.Ok(new DrivingReportResult(report.Days.Count, report.Sessions.Count, 0, report.Fines?.Count ?? 0));
        });
        account.MapPost("duty-days", (HttpContext http, DutyDaysReport report) =>
        {
            var me = http.Me();
            if (me.DrivingWording is null || !Community.DrivingWordings.Contains(report.Wording))
                return Api.Forbidden("driving_consent_off");
            foreach (var day in report.Days)
                me.DutyDays[day.Start] = day;
            foreach (var offence in report.Offences.Where(offence => me.DutyOffences.All(known => known.Report.Id != offence.Id)))
                me.DutyOffences.Add(new StaffDutyOffence(community.NextId(), offence));
            return Results.Ok(new DutyDaysResult(report.Days.Count, report.Offences.Count, 0));
        });
        account.MapPost("position", (HttpContext http, PositionReport position) =>
        {
            http.Me().Position = position;
            return Results.Ok();
        });
        account.MapGet("journal/corrections", (HttpContext http) =>
        {
            var me = http.Me();
            return Results.Ok(new LogbookCorrections(me.MemberSince, [],
                [.. me.DutyOffences.Where(offence => offence.VoidedAt is not null).Select(offence => offence.Report.Id)]));
        });
        account.MapGet("servers/{serverId}/password", (string serverId) => serverId == Community.ServerId
            ? Results.Ok(new ServerPasswordView(serverId, "convoi"))
            : Api.NotFound("no_password"));

        account.MapGet("access", (HttpContext http) => Results.Ok(AccessOf(http.Me(), DateTimeOffset.UtcNow)));
        account.MapPut("access/terms", (HttpContext http, AccessTermsRequest request) =>
        {
            var me = http.Me();
            if (!request.SixteenOrOlder)
                return Api.Invalid("age_required");
            if (request.Version != ModAccess.TermsTextVersion)
                return Api.Invalid(AccessReasons.TermsOutdated);
            me.TermsAccepted = request.Version;
            me.TermsAcceptedAt = DateTimeOffset.UtcNow;
            return Results.Ok(AccessOf(me, DateTimeOffset.UtcNow));
        });
        account.MapPost("access/grants", (HttpContext http, AccessGrantRequest request) =>
        {
            var now = DateTimeOffset.UtcNow;
            var access = AccessOf(http.Me(), now);
            return access.Allowed
                ? Results.Ok(new AccessGrants([.. request.Files.Select(file =>
                    new AccessGrant(file.Name, file.Sha256, ModAccess.GrantPrefix + Api.Token(), now.AddHours(1)))]))
                : Api.Forbidden(access.Reason);
        });
        account.MapPost("access/discord/code", (HttpContext http) => Results.Ok(LinkCode(http.Me())));
        account.MapDelete("access/discord", (HttpContext http) =>
        {
            http.Me().DiscordLinked = false;
            return Results.Ok(AccessOf(http.Me(), DateTimeOffset.UtcNow));
        });
    }

    /// <summary>
    /// A code for the Discord link. No Discord bot stands behind the stand-in: the code counts as
    /// given to it at once, and the account is linked with the driver's role.
    /// </summary>
    public static DiscordLinkCode LinkCode(Driver driver)
    {
        driver.DiscordLinked = true;
        return new DiscordLinkCode(Api.Token()[..8].ToUpperInvariant(), DateTimeOffset.UtcNow.AddMinutes(CommunityFacts.LinkCodeMinutes));
    }

    private static AccessView AccessOf(Driver driver, DateTimeOffset now)
    {
        var reason = driver.Banned ? AccessReasons.Banned
            : driver.TermsAccepted == 0 ? AccessReasons.TermsRequired
            : driver.TermsAccepted < ModAccess.TermsTextVersion ? AccessReasons.TermsOutdated
            : !driver.DiscordLinked ? AccessReasons.DiscordRequired
            : string.Empty;
        return new AccessView(reason.Length == 0, reason, new AccessSteamView(driver.PublicId, driver.Name),
            new AccessDiscordView(driver.DiscordLinked, driver.DiscordLinked, driver.DiscordLinked ? now : null, driver.DiscordLinked),
            new AccessTermsView(ModAccess.TermsTextVersion, driver.TermsAccepted, driver.TermsAcceptedAt), true);
    }
}
