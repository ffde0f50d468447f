using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>What the driver card window draws: a driver's standing, on their own or on a colleague — the place reached
/// and where the permit's weeks stand, on the first screen; the tones hauled away and the logbook below, caught up on
/// opening, or, for a colleague whose card only the manager opens, just what his calling card unveils. The skills go
/// unspoken: a driver's record is what weighs, the truck no more than a line in it.</summary>
public sealed class FicheView
{
    private FicheView(RankingsText text)
    {
        T = text;
    }

    /// <summary>Texts of the fiche, for the window's tooltips.</summary>
    public RankingsText T { get; }

    public string Name { get; private init; } = string.Empty;

    public string Initial { get; private init; } = "?";

    /// <summary>The company under the name, when the card carries one.</summary>
    public string? Company { get; private init; }

    public bool HasCompany => Company is not null;

    /// <summary>Offers the jump to the driver card window — the answer to «in which windows» is who holds this fiche: the
    /// manager opens the member's card, the member opens hers. At whoever views a colleague, who is read-only from her own
    /// window, the name stays text.</summary>
    public bool CanOpenCompanyCard { get; private init; }

    /// <summary>The company under the name, shown as plain text when the jump to its card is not offered.</summary>
    public bool ShowsSeeCompany => HasCompany && !CanOpenCompanyCard;

    /// <summary>Whether the card carries the month's totals.</summary>
    public bool HasMonthTotals { get; private init; }

    public string Subtitle { get; private init; } = string.Empty;

    public bool IsStreamer { get; private init; }

    /// <summary>Logbook section — caught up the same day, or the mark of what has stepped out — and the closed shelf
    /// for the rider who chose not to be listed.</summary>
    public BookState Book { get; private init; }

    public string BookTitle { get; private init; } = string.Empty;

    public string BookBody { get; private init; } = string.Empty;

    public bool HasBook { get; private init; }

    /// <summary>Whether the driver chose the minimal card.</summary>
    public bool IsMinimal { get; private init; }

    /// <summary>The mark of the logbook beside the driver's name, in the plate window's every listing (<see
    /// cref="RankingMarks"/>): an absence of mark is the upright driver, on the common feed of the logbook.</summary>
    public string? BookKey => RankingMarks.BookKey(Book);

    // Driver's permit: status under the name, bar under the totals, value + range in the section.

    public bool HasPermit { get; private init; }

    public bool IsSuspended { get; private init; }

    /// <summary>
    /// Whether the driver has a permit is checked first, so a suspended flag on a card with no
    /// permit still shows no permit.
    /// </summary>
    public string PermitKey => RankingMarks.PermitKey(
        !HasPermit ? PermitState.None : IsSuspended ? PermitState.Suspended : PermitState.Valid);

    public string PermitTitle { get; private init; } = string.Empty;

    public double PermitFraction { get; private init; }

    public string PermitPoints { get; private init; } = string.Empty;

    public string PermitSub { get; private init; } = string.Empty;

    /// <summary>Permit box's secondary line.</summary>
    public bool HasPermitSub => PermitSub.Length > 0;

    /// <summary>«Category · side» sub-line of the standing — null when the driver has no standing.</summary>
    public string? Standing { get; private init; }

    public bool HasStanding => Standing is not null;

    /// <summary>Place boards of the current week and month.</summary>
    public bool HasPlaces => WeekPlaces.Count > 0 || MonthPlaces.Count > 0;

    /// <summary>Standing header shown when there is a standing or a place.</summary>
    public bool ShowsPlaces => HasStanding || HasPlaces;

    /// <summary>Standing header shown, but none of the boards are.</summary>
    public bool HasNoPlaces => HasStanding && !HasPlaces;

    /// <summary>No badges, and he hasn't chosen the minimal: the section says so, instead of saying nothing.</summary>
    public bool HasNoBadges => !IsMinimal && Badges.Count == 0;

    public IReadOnlyList<FicheTotals> Totals { get; private init; } = Array.Empty<FicheTotals>();

    public IReadOnlyList<RankChip> WeekPlaces { get; private init; } = Array.Empty<RankChip>();

    public IReadOnlyList<RankChip> MonthPlaces { get; private init; } = Array.Empty<RankChip>();

    /// <summary>Season-by-season places.</summary>
    public bool HasSeasonPlaces => SeasonPlaces.Count > 0;

    public IReadOnlyList<RankChip> SeasonPlaces { get; private init; } = Array.Empty<RankChip>();

    public bool HasTrend => Trend.Count > 0;

    public IReadOnlyList<TrendBar> Trend { get; private init; } = Array.Empty<TrendBar>();

    public bool HasRoad => Road.Count > 0;

    public IReadOnlyList<StatRow> Road { get; private init; } = Array.Empty<StatRow>();

    public bool HasBest => Best.Count > 0;

    public IReadOnlyList<StatRow> Best { get; private init; } = Array.Empty<StatRow>();

    /// <summary>The declared truck, section on its own — a line in the record, not a skill to weigh.</summary>
    public bool HasTrucks => Trucks.Count > 0;

    public IReadOnlyList<StatRow> Trucks { get; private init; } = Array.Empty<StatRow>();

    public bool HasBadges => Badges.Count > 0;

    public IReadOnlyList<BadgeRow> Badges { get; private init; } = Array.Empty<BadgeRow>();

    /// <summary>Builds the fiche of a driver's card — the member's sign-off check on his own, or a driver's as the manager
    /// opens it. «Since joining» is omitted from the totals of a minimal card; the month's totals come when the card
    /// carries them. Without a standing, the week's places are read off the card's ranks and the logbook off the
    /// board line.</summary>
    public static FicheView Of(DriverCard card, RankingsText t, bool canOpenCompanyCard = false,
        BoardEntry? line = null)
    {
        var standing = card.Standing;
        // The standing's logbook wins over the board line's; with neither, Book is read from null.
        var book = RankingMarks.Book(standing is not null ? standing.Logbook : line?.Logbook);
        var hasPermit = Messages.DriverPermitShown(card.Permit);
        var minimal = card.Minimal ?? false;
        var totals = new List<FicheTotals>
        {
            new(t.CardThisWeek, t.Deliveries(card.Week.Deliveries), t.Km(card.Week.DistanceKm),
                t.Money(card.Week.Revenue)),
        };
        if (card.Month is { } month)
        {
            totals.Add(new FicheTotals(t.CardThisMonth, t.Deliveries(month.Deliveries), t.Km(month.DistanceKm),
                t.Money(month.Revenue)));
        }
        // A minimal card leaves out the totals since joining; the week's totals are always first
        // and the month's follow only when the card has them.
        if (!minimal)
        {
            totals.Add(new FicheTotals(t.CardSinceJoining, t.Deliveries(card.AllTime.Deliveries),
                t.Km(card.AllTime.DistanceKm), t.Money(card.AllTime.Revenue)));
        }
        var subtitle = new List<string>();
        // The company's own joining date is listed right after the company line, ahead of the
        // driver's own date.
        if (card.Company is { } company)
        {
            subtitle.Add(t.CompanyLine(company));
            if (company.MemberSince is { } sinceC)
            {
                subtitle.Add(t.CompanySince(sinceC));
            }
        }
        if (card.MemberSince is { } since)
        {
            subtitle.Add(t.MemberSince(since));
        }

        var recentWeeks = card.RecentWeeks ?? Array.Empty<DriverWeek>();
        // An empty list gives a best week of zero rather than letting Max throw on an empty
        // sequence.
        var bestWeek = recentWeeks.Count == 0 ? 0d : recentWeeks.Max(week => week.DistanceKm);

        return new FicheView(t)
        {
            Name = card.DisplayName,
            Initial = card.DisplayName.Length > 0 ? char.ToUpperInvariant(card.DisplayName[0]).ToString() : "?",
            Subtitle = string.Join(" · ", subtitle),
            Company = card.Company is { } presented ? t.CompanyLine(presented) : null,
            CanOpenCompanyCard = canOpenCompanyCard && card.Company is not null,
            IsStreamer = card.Streamer ?? false,
            IsMinimal = minimal,
            Book = book,
            HasBook = standing is not null || line is not null,
            BookTitle = t.BookBoxTitle(book),
            BookBody = t.BookBoxBody(book),
            HasPermit = hasPermit,
            IsSuspended = card.Permit.Suspended,
            PermitTitle = t.PermitBoxTitle(card.Permit.Suspended),
            PermitPoints = t.PermitPoints(card.Permit),
            PermitSub = string.Join(" · ", new[] { t.PermitUntil(card.Permit), t.PermitWeek(card.Permit) }.Where(part => part.Length > 0)),
            PermitFraction = card.Permit.MaxPoints > 0
                ? Math.Clamp(card.Permit.Points / (double)card.Permit.MaxPoints, 0, 1)
                : 0,
            Standing = standing is null ? null : $"{t.CategoryShort(standing.Category)} · {t.Side(standing.Verified)}",
            Totals = totals,
            HasMonthTotals = card.Month is not null,
            WeekPlaces = standing is not null ? Places(standing.Week, t, t.PlaceWeek) : (card.Ranks ?? Array.Empty<DriverRank>())
                .OrderBy(rank => rank.Rank)
                .Select(rank => new RankChip(t.Place(rank.Rank), $"{t.RankBoard(rank.Board)} · {t.PlaceWeek}"))
                .ToList(),
            MonthPlaces = Places(standing?.Month, t, t.PlaceMonth),
            SeasonPlaces = new List<RankChip>(
                (card.Seasons ?? Array.Empty<DriverSeasonPlace>())
                    .Select(place => new RankChip(t.Place(place.Place), t.SeasonPlace(place)))),
            Trend = new List<TrendBar>(recentWeeks.Select((week, index) => new TrendBar(
                t.WeekLabel(week.Week, index == recentWeeks.Count - 1), t.Km(week.DistanceKm), t.Deliveries(week.Deliveries),
                bestWeek > 0 ? 3 + 51 * week.DistanceKm / bestWeek : 3,
                index == recentWeeks.Count - 1))),
            Road = card.Habits is { } habits ? RoadOf(habits, t) : new List<StatRow>(),
            Best = new List<StatRow>((card.BestDeliveries ?? Array.Empty<DriverBestDelivery>())
                .Select(trip => new StatRow(
                    "M5,19 A1.6,1.6 0 1 1 4.99,19 Z M5,17.5 C5,12.5 18,15 18,9 M18,9 V2.5 L22,4 L18,5.5",
                    t.Km(trip.DistanceKm), t.BestDelivery(trip)))),
            Trucks = card.Truck is { } rig
                ? new List<StatRow>(t.TruckLines(rig).Select(a => new StatRow(
                    "M2.5,17 V11.5 L4.5,10.5 H9 V5.5 H13.5 L15,9 V17 M15,11 H21.5 V17 M2.5,17 H21.5 M10.5,7 H13 L13.8,9 H10.5 Z M17,11 V9.5 H20 V11 M6,17 A1.9,1.9 0 1 1 5.99,17 Z M18,17 A1.9,1.9 0 1 1 17.99,17 Z",
                    a.Item1, a.Item2)))
                : Array.Empty<StatRow>(),
            Badges = new List<BadgeRow>(card.Badges.Select(badge => new BadgeRow(
                CommunityViewModel.BadgeIconOf(badge.Kind), t.BadgeTitle(badge), t.BadgeDetail(badge, card.Company)))),
        };
    }

    /// <summary>
    /// A null list gives no chips, so a driver without a standing has empty month places.
    /// </summary>
    private static List<RankChip> Places(IReadOnlyList<PeriodRank>? places, RankingsText t, string period)
        => (places ?? Array.Empty<PeriodRank>())
            .OrderBy(place => place.Rank)
            .Select(place => new RankChip(t.Place(place.Rank), $"{t.PeriodBoard(place.Board)} · {period}"))
            .ToList();

    /// <summary>The Road boards, four first: average distance, on-time rate, damage, tonnage hauled. The other readings
    /// follow, as they stood on the card — longest leg, the most hauled cargo and the most travelled route or
    /// destination. A reading on nothing keeps out of the section.</summary>
    private static List<StatRow> RoadOf(DriverHabits habits, RankingsText t)
    {
        // These four rows are always present, whatever the values; only the readings added below
        // are skipped when missing.
        var rows = new List<StatRow>
        {
            new("M3,18 A9,9 0 0 1 21,18 M12,18 L16.5,11 M5.2,13.8 L6.9,14.8 M12,9 V11 M18.8,13.8 L17.1,14.8",
                t.Km(habits.AverageKm), t.AverageKm),
            new("M12,3 A9,9 0 1 1 11.99,3 Z M12,7 V12 L15.5,14.5",
                t.Number(habits.OnTimeRate * 100, "0") + " %", t.OnTime),
            new("M7,3 H17 L16,10 A4,4 0 0 1 8,10 Z M12,14 V20 M8.5,20.5 H15.5 M10.5,4.5 L12.5,7 L11,9",
                t.Number(habits.AverageDamage * 100, "0.0") + " %", t.Damage),
            new("M8.5,8 A3.5,3.5 0 0 1 15.5,8 M4.5,8 H19.5 L21,20.5 H3 Z M9,15 H15",
                t.Number(habits.TonnesHauled, "0.0") + " t", t.Tonnes(habits.HeaviestTonnes)),
        };
        // Each optional reading is added only when present, in this fixed order after the four
        // boards.
        if (habits.LongestHaul is { } haul)
        {
            rows.Add(new StatRow("M5,19 A1.6,1.6 0 1 1 4.99,19 Z M5,17.5 C5,12.5 18,15 18,9 M18,9 V2.5 L22,4 L18,5.5",
                t.Km(haul.DistanceKm), t.LongestHaul(haul)));
        }
        if (habits.FavouriteCargo is { } cargo)
        {
            rows.Add(new StatRow("M3.5,8.5 H20.5 V20 H3.5 Z M3.5,8.5 L6,4.5 H18 L20.5,8.5 M9.5,12.5 H14.5",
                cargo.Name, t.FavouriteCargo(cargo, habits.CargoTypes)));
        }
        if (habits.FavouriteRoute is { } route)
        {
            rows.Add(new StatRow("M6,3 A2.4,2.4 0 1 1 5.99,3 Z M18,14.5 A2.4,2.4 0 1 1 17.99,14.5 Z M6,8 C6,13 18,8.5 18,14.5",
                route.Name, t.FavouriteRoute(route)));
        }
        if (habits.FavouriteDestination is { } destination)
        {
            rows.Add(new StatRow("M12,21.5 C12,21.5 5,14.5 5,9.5 A7,7 0 0 1 19,9.5 C19,14.5 12,21.5 12,21.5 Z M12,7 A2.5,2.5 0 1 1 11.99,7 Z",
                destination.Name, t.FavouriteDestination(destination)));
        }
        return rows;
    }
}
