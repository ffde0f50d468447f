// A stand-in for the community's server: the staff console. Every call checks again that the
// account is staff; each action is written to the audit the console reads back.
using System.Globalization;
using EvsaNex.Core.Community;
using EvsaNex.Core.Journal;

namespace CommunityServer;

public static class StaffRoutes
{
    public static void Map(RouteGroupBuilder account, Community community)
    {
        var staff = account.MapGroup("staff").AddEndpointFilter((context, next) =>
            context.HttpContext.Me() is { Banned: false, Role: "admin" or "moderator" }
                ? next(context)
                : ValueTask.FromResult<object?>(Api.Forbidden("permission_denied", StaffStreamerRules.NotStaff)));

        staff.MapGet("streamers", () => Results.Ok(community.Streamers));
        staff.MapPost("streamers/{streamerId}/{decision}", (HttpContext http, string streamerId, string decision, StaffReasonRequest request) =>
        {
            var me = http.Me();
            var now = DateTimeOffset.UtcNow;
            if (Reason(request.Reason) is not { } reason)
                return Api.Invalid("reason_required");
            var index = community.Streamers.FindIndex(streamer => streamer.Id == streamerId);
            if (index < 0)
                return Api.NotFound("streamer_not_found");
            var streamer = community.Streamers[index];
            if (streamer.PlayerPublicId == me.PublicId)
                return Api.Forbidden("not_on_yourself");
            if (streamer.Status == StaffStreamerStatus.Withdrawn)
                return Api.Conflict("streamer_withdrawn");
            var reviewed = streamer with { ReviewedAt = now, ReviewNote = reason, UpdatedAt = now };
            StaffStreamer? next = decision switch
            {
                "approve" => reviewed with { Status = StaffStreamerStatus.Approved },
                "approve-in-game" when streamer is { Status: StaffStreamerStatus.Approved, Consent.InGame: true } => reviewed with { InGameApproved = true },
                "approve-in-game" => null,
                "decline" => reviewed with { Status = StaffStreamerStatus.Declined, InGameApproved = false },
                "remove-in-game" => reviewed with { InGameApproved = false },
                _ => streamer,
            };
            if (ReferenceEquals(next, streamer))
                return Results.NotFound();
            if (next is null)
                return Api.Conflict("no_in_game_consent");
            community.Streamers[index] = next;
            community.Record(me, "streamer_" + decision.Replace('-', '_'), reason, community.Find(streamer.PlayerPublicId), now, streamer.PlayerName);
            return Results.Ok();
        });

        staff.MapGet("convoys", () => Results.Ok(new StaffConvoyCalendar(Community.TimeZone, BoardRoutes.Slots,
            [.. community.Convoys.OrderBy(convoy => convoy.Convoy.StartsAt)])));
        staff.MapGet("convoys/cities", () => Results.Ok(community.Cities));
        staff.MapPost("convoys", (HttpContext http, ConvoyRequest request) =>
        {
            var now = DateTimeOffset.UtcNow;
            if (community.ConvoyOf(community.NextId(), request) is not { } convoy)
                return Api.Invalid("invalid_convoy");
            var view = new StaffConvoyView(convoy, null, http.Me().PublicId, now, null, null);
            community.Convoys.Add(view);
            community.ConvoyRevision++;
            community.Record(http.Me(), "convoy_created", null, null, now, convoy.Theme ?? convoy.LocalStart);
            return Results.Ok(view);
        });
        staff.MapPut("convoys/{convoyId:long}", (HttpContext http, long convoyId, ConvoyRequest request) =>
        {
            var now = DateTimeOffset.UtcNow;
            var index = community.Convoys.FindIndex(known => known.Convoy.Id == convoyId);
            if (index < 0)
                return Api.NotFound("convoy_not_found");
            var restored = community.Convoys[index].Convoy.Status == ConvoyStatus.Cancelled;
            if (community.ConvoyOf(convoyId, request) is not { } convoy)
                return Api.Invalid("invalid_convoy");
            var view = community.Convoys[index] with
            {
                Convoy = convoy, CancelReason = null, UpdatedBy = http.Me().PublicId, UpdatedAt = now,
            };
            community.Convoys[index] = view;
            community.ConvoyRevision++;
            community.Record(http.Me(), restored ? "convoy_restored" : "convoy_updated", request.Reason, null, now, convoy.Theme ?? convoy.LocalStart);
            return Results.Ok(view);
        });
        staff.MapPost("convoys/cancel", (HttpContext http, ConvoyCancelRequest request) =>
        {
            var now = DateTimeOffset.UtcNow;
            if (Reason(request.Reason) is not { } reason)
                return Api.Invalid("reason_required");
            var index = community.Convoys.FindIndex(known => known.Convoy.Id == request.Id);
            if (index < 0 && request.Slot is not null)
                index = community.Convoys.FindIndex(known => known.Convoy.Slot == request.Slot
                    && request.SlotDay is not null && known.Convoy.LocalStart.StartsWith(request.SlotDay, StringComparison.Ordinal));
            if (index < 0)
                return Api.NotFound("convoy_not_found");
            var view = community.Convoys[index] with
            {
                Convoy = community.Convoys[index].Convoy with { Status = ConvoyStatus.Cancelled },
                CancelReason = reason, UpdatedBy = http.Me().PublicId, UpdatedAt = now,
            };
            community.Convoys[index] = view;
            community.ConvoyRevision++;
            community.Record(http.Me(), "convoy_cancelled", reason, null, now, view.Convoy.Theme ?? view.Convoy.LocalStart);
            return Results.Ok(view);
        });

        staff.MapGet("offences/{day}", (string day) =>
        {
            var now = DateTimeOffset.UtcNow;
            DateOnly date;
            if (day == "yesterday")
                date = RewardRules.DayOf(now).AddDays(-1);
            else if (!RewardRules.TryParseDay(day, out date))
                return Api.Invalid("invalid_day");
            return Results.Ok(OffenceDay(community, date));
        });
        staff.MapGet("audit", (int? limit) => Results.Ok(community.Audit.Take(Math.Clamp(limit ?? 50, 1, 200)).ToList()));
        staff.MapPost("companies/{companyId:long}/rename", (HttpContext http, long companyId, StaffCompanyRenameRequest request) =>
        {
            if (Reason(request.Reason) is not { } reason)
                return Api.Invalid("reason_required");
            if (community.Companies.FirstOrDefault(known => known.Id == companyId) is not { } company)
                return Api.NotFound("company_not_found");
            // Both kinds of request only set the same rename flag; whether a tag is wanted changes
            // nothing but the action name written to the audit.
            company.RenameRequired = true;
            community.Record(http.Me(), request.Value == true ? "company_rename_tag_required" : "company_rename_required", reason,
                null, DateTimeOffset.UtcNow, company.Name);
            return Results.Ok();
        });
        staff.MapGet("players/{publicId}", (string publicId) => community.Find(publicId) is { } driver
            ? Results.Ok(new StaffPlayerRecord(new StaffPlayerHead(driver.PublicId, driver.Name, driver.Role, driver.Hidden, driver.Banned),
                [.. driver.DutyOffences.Select(offence => new StaffDutyOffenceView(offence.Id, offence.Report.At, offence.Report.Type,
                    offence.Report.Reason, offence.VoidedAt))],
                driver.Notes, [.. community.Audit.Where(entry => entry.TargetPublicId == driver.PublicId)]))
            : Api.NotFound("player_not_found"));
        staff.MapPost("players/{publicId}/notes", (HttpContext http, string publicId, StaffNoteRequest request) =>
        {
            if (community.Find(publicId) is not { } driver)
                return Api.NotFound("player_not_found");
            if (StaffNoteRules.Problem(request.Text) is { } problem)
                return Api.Invalid("invalid_note", problem);
            var now = DateTimeOffset.UtcNow;
            var note = new StaffNoteView(community.NextId(), now, http.Me().Name, StaffStreamerRules.CleanReason(request.Text));
            driver.Notes.Insert(0, note);
            community.Record(http.Me(), "staff_note_added", null, driver, now);
            return Results.Ok(note);
        });
        staff.MapPost("duty-offences/{offenceId:long}/void", (HttpContext http, long offenceId, StaffValueRequest request) =>
        {
            if (Reason(request.Reason) is not { } reason)
                return Api.Invalid("reason_required");
            var now = DateTimeOffset.UtcNow;
            foreach (var driver in community.Drivers)
            {
                var index = driver.DutyOffences.FindIndex(offence => offence.Id == offenceId);
                if (index < 0)
                    continue;
                driver.DutyOffences[index] = driver.DutyOffences[index] with { VoidedAt = request.Value ? now : null };
                community.Record(http.Me(), request.Value ? "duty_offence_voided" : "duty_offence_restored", reason, driver, now);
                return Results.Ok();
            }
            return Api.NotFound("offence_not_found");
        });
        staff.MapPost("players/{publicId}/verification", (HttpContext http, string publicId, StaffVerificationRequest request) =>
        {
            if (Reason(request.Reason) is not { } reason)
                return Api.Invalid("reason_required");
            if (community.Find(publicId) is not { } driver)
                return Api.NotFound("player_not_found");
            if (driver == http.Me())
                return Api.Forbidden("not_on_yourself", StaffVerificationRules.OwnProfile);
            if (driver.Verified == request.Value)
                return Api.Conflict("verification_unchanged");
            driver.Verified = request.Value;
            community.Record(http.Me(), request.Value ? "verification_restored" : "verification_removed", reason, driver, DateTimeOffset.UtcNow);
            return Results.Ok();
        });
        staff.MapPost("players/{publicId}/discord-unblock", (HttpContext http, string publicId, StaffDiscordUnblockRequest request) =>
        {
            if (Reason(request.Reason) is not { } reason)
                return Api.Invalid("reason_required");
            if (community.Find(publicId) is not { } driver)
                return Api.NotFound("player_not_found");
            if (StaffDiscordUnblockRules.IdIssue(request.DiscordId) is { } problem)
                return Api.Invalid("invalid_discord_id", problem);
            // Nothing is lifted here: once the reason and the Discord id pass their checks, the
            // only effect is the audit entry.
            community.Record(http.Me(), "discord_unblocked", reason, driver, DateTimeOffset.UtcNow);
            return Results.Ok();
        });
    }

    /// <summary>The reason of a staff action, cleaned, or null when it is shorter than 3 characters.</summary>
    private static string? Reason(string? text) =>
        StaffStreamerRules.CleanReason(text ?? string.Empty) is { Length: >= 3 } reason ? reason : null;

    /// <summary>The game fines of one day (midnight to midnight in the day zone), as the launcher reported them.</summary>
    private static StaffOffenceDay OffenceDay(Community community, DateOnly date)
    {
        var (from, to) = (RewardRules.StartOf(date), RewardRules.EndOf(date));
        var days = community.Drivers.Select(driver => (Driver: driver,
                Fines: driver.Offences.Values.Where(offence => offence.At >= from && offence.At < to).ToList(),
                Km: community.TripsOf(driver, from, to).Sum(trip => trip.DistanceKm)))
            .Where(day => day.Fines.Count > 0 || day.Km > 0).ToList();
        var fines = days.SelectMany(day => day.Fines).ToList();
        var km = days.Sum(day => day.Km);
        double? Per100(int count, double distance) => distance > 0 ? Math.Round(count * 100 / distance, 2) : null;
        return new StaffOffenceDay(RewardRules.Format(date),
            new StaffDayTotals(fines.Count, days.Count(day => day.Fines.Count > 0), days.Count,
                days.Count > 0 ? Math.Round(fines.Count / (double)days.Count, 2) : null, Math.Round(km, 1), Per100(fines.Count, km),
                fines.Count, 0),
            [.. fines.GroupBy(offence => offence.Type).Select(group => new StaffKindCount(group.Key,
                JournalRules.BuiltIn.OffenceFor(group.Key).Label, group.Count(),
                days.Count(day => day.Fines.Any(offence => offence.Type == group.Key))))],
            [.. days.Where(day => day.Fines.Count > 0).OrderByDescending(day => day.Fines.Count).Take(10).Select(day =>
                new StaffPlayerDay(day.Driver.PublicId, day.Driver.Name, day.Driver.Hidden, day.Driver.Banned, day.Fines.Count,
                    day.Fines.GroupBy(offence => offence.Type).ToDictionary(group => group.Key, group => group.Count()),
                    Math.Round(day.Km, 1), Per100(day.Fines.Count, day.Km)))],
            [], new StaffFinesOffList(24, [], 0));
    }
}
