// A stand-in for the community's server: the boards, rankings, cards, season, event and convoys,
// all counted from the deliveries the drivers' launchers reported.
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Journal;
using PeriodEntry = EvsaNex.Core.Community.Boards.BoardEntry;

namespace CommunityServer;

public static class BoardRoutes
{
    private const string EventId = "marathon-fleuve";

    public static void Map(RouteGroupBuilder open, RouteGroupBuilder account, Community community)
    {
        open.MapGet("leaderboard", (string? category, string? verified) =>
        {
            if (BoardFilter.Parse(category, verified) is not { } filter)
                return Api.Invalid("invalid_filter");
            var now = DateTimeOffset.UtcNow;
            var lines = Lines(community, filter, Community.Rules.WeekStart(now), now);
            var entries = lines.Select(line => line.Line).ToList();
            var companies = community.Companies.Select(company => CompanyLine(company, lines)).Where(line => line.Members > 0).ToList();
            return Results.Ok(new CommunityLeaderboard(Community.Rules.WeekOf(now), now,
                [.. entries.OrderBy(entry => entry.OffencesPer1000Km).ThenByDescending(entry => entry.DistanceKm)],
                [.. lines.Where(line => !line.Driver.HideFromWorst && line.Line.Offences > 0).Select(line => line.Line)
                    .OrderByDescending(entry => entry.OffencesPer1000Km)],
                [.. entries.OrderByDescending(entry => entry.Revenue)],
                [.. entries.OrderByDescending(entry => entry.DistanceKm)],
                [.. entries.OrderByDescending(entry => entry.LongestKm)],
                [.. companies.OrderBy(line => line.OffencesPer1000Km)],
                [.. companies.OrderByDescending(line => line.Revenue)],
                [.. companies.OrderByDescending(line => line.DistanceKm)]));
        });
        open.MapGet("leaderboard/month", (string? category, string? verified) =>
        {
            if (BoardFilter.Parse(category, verified) is not { } filter)
                return Api.Invalid("invalid_filter");
            var now = DateTimeOffset.UtcNow;
            var month = PeriodRules.MonthOf(now, Community.Rules.Week);
            var drivers = Lines(community, filter, month.Start, now).Select(line => line.Driver).ToList();
            EvsaNex.Core.Community.Boards.BoardCategory Board(string id, Func<Driver, IReadOnlyList<DeliveryReport>, decimal> value) =>
                new(id, [.. drivers.Select(driver => (Driver: driver, Value: value(driver, community.TripsOf(driver, month.Start))))
                    .OrderByDescending(pair => pair.Value)
                    .Select((pair, index) => new PeriodEntry(index + 1, pair.Driver.PublicId, pair.Driver.Name, pair.Value,
                        pair.Driver.Category, pair.Driver.Verified, community.PermitOf(pair.Driver, now).Suspended ? "suspended" : "ok", "green"))]);
            return Results.Ok(new EvsaNex.Core.Community.Boards.PeriodBoard(month.Label, month.Label, month.Start, month.End, now,
            [
                Board("distance", (_, trips) => (decimal)Math.Round(trips.Sum(trip => trip.DistanceKm), 1)),
                Board("deliveries", (_, trips) => trips.Count),
                Board("on_time", (_, trips) => trips.Count(trip => !trip.IsLate)),
                Board("clean", (_, trips) => trips.Count(trip => trip.CargoDamage < 0.05)),
                Board("permit_kept", (driver, _) => community.PermitOf(driver, now).Points),
            ]));
        });
        open.MapGet("highlights", () =>
        {
            var now = DateTimeOffset.UtcNow;
            var week = PeriodRules.WeekOf(now, Community.Rules.Week);
            return Results.Ok(new WeekHighlights(week.Label, week.Start, week.End, now, false, 0,
                [.. Categories(community, week.Start, now)
                    .Where(group => group.Lines.Any(line => !line.Driver.HideFromWorst))
                    .Select(group => new CategoryHighlights(group.Category, group.Verified,
                        [.. group.Lines.OrderBy(line => line.Line.OffencesPer1000Km).Take(3).Select((line, index) => Highlight(line.Line, index + 1))],
                        Highlight(group.Lines.Where(line => !line.Driver.HideFromWorst).MaxBy(line => line.Line.OffencesPer1000Km).Line,
                            group.Lines.Count)))]));
        });
        open.MapGet("drivers/{publicId}", (string publicId) => community.Find(publicId) is { Banned: false } driver
            ? Results.Ok(Card(community, driver, DateTimeOffset.UtcNow))
            : Api.NotFound("driver_not_found"));
        open.MapGet("rankings/info", () => Results.Ok(new RankingsInfo(true, community.EventStart.AddDays(-30),
            Community.Rules.Rankings.PromotionHours, Community.Rules.Rankings.ChangeDelayHours, true, true, true)));
        account.MapGet("rankings/me", (HttpContext http) => Results.Ok(Ranking(http.Me())));
        account.MapPut("rankings/me/fresh-start", (HttpContext http, FreshStartRequest request) =>
        {
            http.Me().FreshStart = request.FreshStart;
            return Results.Ok(Ranking(http.Me()));
        });
        account.MapGet("cards/options", (HttpContext http) => Results.Ok(new CardOptions(http.Me().HideFromWorst)));
        account.MapPut("cards/options", (HttpContext http, CardOptionsRequest request) =>
        {
            http.Me().HideFromWorst = request.HideFromWorst;
            return Results.Ok(new CardOptions(request.HideFromWorst));
        });
        open.MapGet("companies/{companyId:long}/card", (long companyId) =>
        {
            if (community.Companies.FirstOrDefault(company => company.Id == companyId) is not { } company)
                return Api.NotFound("company_not_found");
            var now = DateTimeOffset.UtcNow;
            var members = community.MembersOf(company).ToList();
            CompanyTotals Totals(DateTimeOffset from)
            {
                var trips = members.SelectMany(member => community.TripsOf(member, from)).ToList();
                var km = trips.Sum(trip => trip.DistanceKm);
                return new CompanyTotals(trips.Count, Math.Round(km, 1), trips.Sum(trip => trip.Revenue),
                    members.Sum(member => member.Offences.Values.Count(offence => offence.At >= from)),
                    km > 0 ? Math.Round(trips.Sum(trip => trip.Revenue) / km, 2) : null);
            }
            return Results.Ok(new CompanyCard(company.Id, company.Name, company.Tag, company.CreatedAt, members.Count,
                [.. members.Select(member => new CompanyCardDriver(member.PublicId, member.Name, member.CompanyRole == CompanyRoles.Manager, member.Category))],
                Totals(Community.Rules.WeekStart(now)), Totals(PeriodRules.MonthOf(now, Community.Rules.Week).Start),
                Totals(DateTimeOffset.MinValue), [], []));
        });
        open.MapGet("seasons", () => Results.Ok(new SeasonsView(PeriodRules.SeasonZoneId, Season(DateTimeOffset.UtcNow), [], 3, 0, false)));
        open.MapGet("seasons/{label}", (string label) =>
        {
            var now = DateTimeOffset.UtcNow;
            var season = Season(now);
            if (label != season.Label)
                return Api.NotFound("season_not_found");
            var lines = Lines(community, BoardFilter.All, season.Start, now);
            var companies = community.Companies.Select(company => CompanyLine(company, lines)).Where(line => line.Members > 0).ToList();
            SeasonCompanyPodium Podium(string list, IEnumerable<CompanyBoardEntry> ordered) => new(list,
                [.. ordered.Take(3).Select((line, index) => new SeasonCompanyLine(index + 1, line.CompanyId, line.Name, line.Tag,
                    community.Companies.FirstOrDefault(company => company.Id == line.CompanyId)?.Colour,
                    community.Companies.FirstOrDefault(company => company.Id == line.CompanyId)?.Emblem,
                    line.Members, line.Deliveries, line.DistanceKm, line.Revenue, line.Offences, line.OffencesPer1000Km))]);
            return Results.Ok(new SeasonPodiums(season, now, 3, 0, false,
                [.. Categories(community, season.Start, now).Select(group => new SeasonPodium(group.Category, group.Verified,
                    [.. group.Lines.OrderByDescending(line => line.Line.DistanceKm).Take(3).Select((line, index) => Highlight(line.Line, index + 1))]))],
                [
                    Podium(SeasonCompanyLists.BestHabits, companies.OrderBy(line => line.OffencesPer1000Km)),
                    Podium(SeasonCompanyLists.TopEarners, companies.OrderByDescending(line => line.Revenue)),
                    Podium(SeasonCompanyLists.TopDistance, companies.OrderByDescending(line => line.DistanceKm)),
                ]));
        });

        open.MapGet("event", () => Results.Ok(Event(community, DateTimeOffset.UtcNow)));
        account.MapGet("event/me", (HttpContext http) =>
        {
            var view = Event(community, DateTimeOffset.UtcNow);
            var line = view.Board?.FirstOrDefault(known => known.PublicId == http.Me().PublicId);
            return Results.Ok(new MyEventStanding(view.Active, view.Id, view.Phase, line?.Rank, line?.Km ?? 0,
                line?.Deliveries ?? 0, http.Me().Verified));
        });
        open.MapGet("convoys", () =>
        {
            var now = DateTimeOffset.UtcNow;
            return Results.Ok(new ConvoyCalendar(Community.TimeZone, Slots,
                [.. community.Convoys.Select(convoy => convoy.Convoy).Where(convoy => convoy.EndsAt > now).OrderBy(convoy => convoy.StartsAt)],
                community.ConvoyRevision));
        });
    }

    /// <summary>The weekly slot of the calendar: the theme convoy, Saturday evening.</summary>
    public static IReadOnlyList<ConvoySlotView> Slots { get; } =
        [new("saturday-20", ConvoyKinds.Theme, ConvoyRules.WeekdayName(DayOfWeek.Saturday), "20:00", 180)];

    private static List<(Driver Driver, EvsaNex.Core.Community.BoardEntry Line)> Lines(Community community, BoardFilter filter,
        DateTimeOffset from, DateTimeOffset now) =>
        [.. community.Shown
            .Where(driver => (filter.Category is null || filter.Category == driver.Category) && filter.AllowsVerified(driver.Verified))
            .Select(driver => (driver, community.LineOf(driver, from, now)))
            .Where(pair => pair.Item2.Deliveries > 0)];

    private static CompanyBoardEntry CompanyLine(Company company, List<(Driver Driver, EvsaNex.Core.Community.BoardEntry Line)> lines)
    {
        var own = lines.Where(line => line.Driver.CompanyId == company.Id).Select(line => line.Line).ToList();
        var km = own.Sum(line => line.DistanceKm);
        return new CompanyBoardEntry(company.Id, company.Name, company.Tag, own.Count, own.Sum(line => line.Deliveries),
            Math.Round(km, 1), own.Sum(line => line.Revenue), own.Sum(line => line.Offences), own.Sum(line => line.PointsLost),
            Community.Per1000(own.Sum(line => line.Offences), km));
    }

    /// <summary>The period's lines by category and verification, the lists the podiums are drawn from.</summary>
    private static IEnumerable<(string Category, bool Verified, List<(Driver Driver, EvsaNex.Core.Community.BoardEntry Line)> Lines)> Categories(
        Community community, DateTimeOffset from, DateTimeOffset now) =>
        Lines(community, BoardFilter.All, from, now)
            .GroupBy(line => (line.Driver.Category, line.Driver.Verified))
            .Select(group => (group.Key.Category, group.Key.Verified, group.ToList()));

    private static HighlightEntry Highlight(EvsaNex.Core.Community.BoardEntry line, int rank) => new(rank, line.PublicId, line.Name,
        line.CompanyTag, line.Deliveries, line.DistanceKm, line.Offences, line.PointsLost, line.OffencesPer1000Km, line.Permit, line.Logbook);

    private static SeasonInfo Season(DateTimeOffset now)
    {
        var month = PeriodRules.MonthOf(now, Community.Rules.Week);
        return new SeasonInfo(month.Label, month.Start, month.End, month.Start, false);
    }

    private static RankingView Ranking(Driver driver) => new(true, driver.Category, driver.MemberSince,
        Verification: driver.Verified ? "given" : "unanswered", ShownFrom: driver.Sharing ? driver.MemberSince : null,
        Shown: driver.Sharing && !driver.Hidden, PromotionDays: Community.Rules.Rankings.PromotionHours / 24,
        PromotionHours: Community.Rules.Rankings.PromotionHours, ChangeDelayHours: Community.Rules.Rankings.ChangeDelayHours);

    private static DriverCard Card(Community community, Driver driver, DateTimeOffset now)
    {
        var company = community.CompanyOf(driver);
        var permit = community.PermitOf(driver, now);
        var week = Community.Rules.WeekStart(now);
        var trips = driver.Deliveries.Values.ToList();
        DriverTotals Totals(DateTimeOffset from)
        {
            var counted = community.TripsOf(driver, from);
            return new DriverTotals(counted.Count, Math.Round(counted.Sum(trip => trip.DistanceKm), 1), counted.Sum(trip => trip.Revenue));
        }
        DriverCount Favourite(Func<DeliveryReport, string> key) => trips.GroupBy(key).OrderByDescending(group => group.Count())
            .Select(group => new DriverCount(group.Key, group.Count())).First();
        var longest = trips.MaxBy(trip => trip.DistanceKm);
        var weekLine = community.LineOf(driver, week, now);
        return new DriverCard(driver.PublicId, driver.Name, driver.MemberSince,
            company is null ? null : new DriverCompany(company.Id, company.Name, company.Tag, driver.CompanyRole == CompanyRoles.Manager, driver.JoinedAt),
            new DriverPermit(permit.Points, permit.MaxPoints, permit.Suspended, weekLine.Offences, weekLine.PointsLost),
            Totals(week), Totals(DateTimeOffset.MinValue),
            driver.CompanyRole == CompanyRoles.Manager && company is not null ? [new DriverBadge(DriverBadgeKinds.Manager, 1)] : [],
            longest is null ? null : new DriverHabits(Math.Round(trips.Average(trip => trip.DistanceKm), 1),
                Math.Round(trips.Count(trip => !trip.IsLate) / (double)trips.Count, 2), Math.Round(trips.Average(trip => trip.CargoDamage), 3),
                Math.Round(trips.Sum(trip => trip.MassKg) / 1000, 1), Math.Round(trips.Max(trip => trip.MassKg) / 1000, 1),
                new DriverHaul(longest.DistanceKm, longest.SourceCity, longest.DestinationCity, longest.Cargo),
                Favourite(trip => trip.Cargo), trips.Select(trip => trip.Cargo).Distinct().Count(),
                Favourite(trip => trip.SourceCity + " → " + trip.DestinationCity), Favourite(trip => trip.DestinationCity)),
            [new DriverWeek(Community.Rules.WeekOf(now), weekLine.Deliveries, weekLine.DistanceKm, weekLine.Revenue)],
            [], new DriverTruck(null, trips.OrderBy(trip => trip.At).LastOrDefault(trip => trip.Truck is not null)?.Truck),
            Month: Totals(PeriodRules.MonthOf(now, Community.Rules.Week).Start));
    }

    private static EventView Event(Community community, DateTimeOffset now)
    {
        var final = community.EventEnd.AddDays(1);
        var phase = now < community.EventStart ? EventPhases.Announce
            : now < community.EventEnd ? EventPhases.Live
            : now < final ? EventPhases.Closing
            : EventPhases.Final;
        var board = community.Shown
            .Select(driver => (Driver: driver, Trips: community.TripsOf(driver, community.EventStart, community.EventEnd)))
            .Where(pair => pair.Trips.Count > 0)
            .OrderByDescending(pair => pair.Trips.Sum(trip => trip.DistanceKm))
            .Select((pair, index) => new EventBoardLine(index + 1, pair.Driver.PublicId, pair.Driver.Name,
                Math.Round(pair.Trips.Sum(trip => trip.DistanceKm), 1), pair.Trips.Count, pair.Driver.Verified))
            .ToList();
        return new EventView(true, EventId, phase, new EventText("Marathon du Fleuve", "River Marathon"),
            new EventText("Une semaine de livraisons le long du fleuve, au profit de l'association."),
            new EventText("Chaque kilomètre livré pendant le marathon compte."),
            community.EventStart, community.EventEnd, final, [new EventPrize(1, new EventText("Un jeu offert"))], null, 3,
            board, board.Count, now);
    }
}
