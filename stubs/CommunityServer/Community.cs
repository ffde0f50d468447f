// A stand-in for the community's server: the community it holds, in memory only, seeded at start.
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Journal;

namespace CommunityServer;

public sealed class Driver(string steamId, string publicId, string name, DateTimeOffset memberSince)
{
    public string SteamId { get; } = steamId;
    public string PublicId { get; } = publicId;
    public string Name { get; } = name;
    public DateTimeOffset MemberSince { get; } = memberSince;
    public DateTimeOffset LastSeen { get; set; } = memberSince;
    public string Role { get; set; } = "user";
    public bool Banned { get; set; }
    public bool Hidden { get; set; }
    public bool Verified { get; set; }
    public string Category { get; set; } = "normal/sync";
    public bool Sharing { get; set; }
    public int? SharingConsentVersion { get; set; }
    public string? DrivingWording { get; set; }
    public long? CompanyId { get; set; }
    public string CompanyRole { get; set; } = CompanyRoles.Driver;
    public DateTimeOffset JoinedAt { get; set; }
    public Dictionary<string, DeliveryReport> Deliveries { get; } = new();
    public Dictionary<string, OffenceReport> Offences { get; } = new();
    public Dictionary<string, DrivingDayReport> DrivingDays { get; } = new();
    public Dictionary<DateTimeOffset, DutyDayReport> DutyDays { get; } = new();
    public List<StaffDutyOffence> DutyOffences { get; } = [];
    public PositionReport? Position { get; set; }
    public int TermsAccepted { get; set; }
    public DateTimeOffset? TermsAcceptedAt { get; set; }
    public bool DiscordLinked { get; set; } = true;
    public int RewardsConsent { get; set; }
    public Dictionary<string, int> PlaySeconds { get; } = new();
    public DateTimeOffset? LastHeartbeatAt { get; set; }
    public string LastReason { get; set; } = string.Empty;
    public List<RewardDrawView> Draws { get; } = [];
    public HashSet<long> PassedQuestions { get; } = [];
    public bool HideFromWorst { get; set; }
    public bool FreshStart { get; set; }
    public List<StaffNoteView> Notes { get; } = [];
}

/// <summary>A duty offence the launcher reported, under the number the staff acts on.</summary>
public sealed record StaffDutyOffence(long Id, DutyOffenceReport Report, DateTimeOffset? VoidedAt = null);

public sealed class Company(long id, string name, string tag, DateTimeOffset createdAt)
{
    public long Id { get; } = id;
    public string Name { get; set; } = name;
    public string Tag { get; set; } = tag;
    public DateTimeOffset CreatedAt { get; } = createdAt;
    public string? Colour { get; set; }
    public string? Emblem { get; set; }
    public bool RenameRequired { get; set; }
}

public sealed record Invitation(long Id, long CompanyId, string FromName, string ToPublicId, DateTimeOffset CreatedAt)
{
    public string Status { get; set; } = "pending";
}

public sealed record JoinRequest(long Id, long CompanyId, string PublicId, string? Message, DateTimeOffset CreatedAt)
{
    public string Status { get; set; } = "pending";
}

public sealed record Session(string SteamId, string Token, DateTimeOffset ExpiresAt, string InstallToken, DateTimeOffset InstallExpiresAt);

public sealed class Community
{
    public const int MaxMembers = 8;
    public const int MaxDeputies = 2;
    public const string ServerId = "srv-1";
    /// <summary>The zone of the convoys, the game days and the season: Core's own.</summary>
    public const string TimeZone = RewardRules.DayZoneId;
    public static readonly TimeSpan SessionLife = TimeSpan.FromHours(1);
    public static readonly TimeSpan InstallLife = TimeSpan.FromDays(30);
    public static readonly TimeSpan InactiveAfter = TimeSpan.FromDays(30);
    public static JournalRules Rules => JournalRules.BuiltIn;

    private long _nextId = 1000;

    public List<Driver> Drivers { get; } = [];
    public List<Company> Companies { get; } = [];
    public List<Invitation> Invitations { get; } = [];
    public List<JoinRequest> JoinRequests { get; } = [];
    public List<StaffConvoyView> Convoys { get; } = [];
    public List<ConvoyCity> Cities { get; } =
    [
        new("montreal", "Montréal", "QC", ""),
        new("quebec", "Québec", "QC", ""),
        new("toronto", "Toronto", "ON", ""),
    ];
    public List<StaffStreamer> Streamers { get; } = [];
    public List<StaffAuditEntry> Audit { get; } = [];
    public Dictionary<string, Session> Sessions { get; } = new();
    public Dictionary<string, DateTimeOffset> Challenges { get; } = new();
    public long ConvoyRevision { get; set; } = 1;
    public int CandyStock { get; set; } = 5;
    public int CaviarStock { get; set; } = 2;
    public DateTimeOffset EventStart { get; }
    public DateTimeOffset EventEnd { get; }

    public Community(DateTimeOffset now)
    {
        EventStart = now.AddDays(-1);
        EventEnd = now.AddDays(6);
        var fleuve = new Company(NextId(), "Transports du Fleuve", "TDF", now.AddDays(-90)) { Colour = "blue", Emblem = "shield" };
        Companies.Add(fleuve);
        // The manager has not been seen for a while, so a member may take the company over.
        var marc = Seed("76561190000000001", "Marc Tremblay", "semi/sync", now.AddDays(-120), now.AddDays(-60), fleuve, CompanyRoles.Manager);
        var julie = Seed("76561190000000002", "Julie Gagnon", "realistic/nonsync", now.AddDays(-80), now.AddHours(-3), fleuve, CompanyRoles.Deputy);
        var eric = Seed("76561190000000003", "Éric Roy", "arcade/sync", now.AddDays(-20), now.AddHours(-1), null, CompanyRoles.Driver);
        // The seeded trips fall in this week and in the event.
        var from = Rules.WeekStart(now) is var week && week > now.AddHours(-20) ? week : now.AddHours(-20);
        string[] cities = ["Montréal", "Québec", "Toronto", "Ottawa", "Sherbrooke"];
        var count = 0;
        foreach (var driver in new[] { marc, julie, eric })
            for (var trip = 0; trip < 3; trip++, count++)
            {
                var at = from + (now - from) * (count + 1) / 10;
                var delivery = new DeliveryReport($"seed-{count}", at, "Bois d'œuvre", 18_000, cities[count % 5],
                    cities[(count + 2) % 5], 180 + 45 * count, 9_000 + 1_500 * count, 0.01 * trip, 240, IsLate: trip == 2 && driver == eric);
                driver.Deliveries[delivery.Id] = delivery;
            }
        eric.Offences["seed-offence"] = new OffenceReport("seed-offence", from + (now - from) / 2, "red_signal", "Montréal");
        JoinRequests.Add(new JoinRequest(NextId(), fleuve.Id, eric.PublicId, "Je cherche une compagnie.", now.AddHours(-5)));
        Streamers.Add(new StaffStreamer("st-1", StaffStreamerStatus.Pending, julie.PublicId, julie.Name, false, "Julie en route",
            "twitch", new StaffStreamerChannels("https://www.twitch.tv/julieenroute", "", "", ""), ["fr"], "julie#0001",
            "julie@example.org", new StaffStreamerApplication("American Truck Simulator", "Le soir", "Petit public", false),
            new StaffStreamerConsent(true, true, true, "v1", now.AddDays(-2)), now.AddDays(-2), null, null, false));
        var local = TimeZoneInfo.ConvertTime(now, RewardRules.DayZone).Date.AddDays(2).AddHours(20);
        Convoys.Add(new StaffConvoyView(ConvoyOf(NextId(), new ConvoyRequest(ConvoyKinds.Theme,
                local.ToString(ConvoyRules.LocalFormat, System.Globalization.CultureInfo.InvariantCulture), 120, null, null,
                "Tour de la Gaspésie", "montreal", "Montréal → Gaspé", julie.Name, null, 32, null))!,
            null, julie.PublicId, now.AddDays(-1), null, null));
    }

    public long NextId() => ++_nextId;

    private Driver Seed(string steamId, string name, string category, DateTimeOffset since, DateTimeOffset seen, Company? company, string role)
    {
        var driver = new Driver(steamId, "p-" + NextId(), name, since)
        {
            LastSeen = seen, Category = category, Verified = company is not null, Sharing = true,
            SharingConsentVersion = SharingConsent.Current, TermsAccepted = ModAccess.TermsTextVersion,
            CompanyId = company?.Id, CompanyRole = role, JoinedAt = since,
        };
        Drivers.Add(driver);
        return driver;
    }

    /// <summary>The driver a Steam sign-in stands for, made on the first one: staff, so the staff screens open.</summary>
    public Driver SignIn(string steamId, DateTimeOffset now)
    {
        var driver = Drivers.FirstOrDefault(known => known.SteamId == steamId);
        if (driver is null)
        {
            driver = new Driver(steamId, "p-" + NextId(), "Camionneur " + steamId[^4..], now) { Role = "admin" };
            Drivers.Add(driver);
            if (Companies.FirstOrDefault() is { } company)
                Invitations.Add(new Invitation(NextId(), company.Id, "Julie Gagnon", driver.PublicId, now));
        }
        driver.LastSeen = now;
        return driver;
    }

    public Driver? Find(string publicId) => Drivers.FirstOrDefault(driver => driver.PublicId == publicId);

    public Company? CompanyOf(Driver driver) => Companies.FirstOrDefault(company => company.Id == driver.CompanyId);

    public IEnumerable<Driver> MembersOf(Company company) => Drivers.Where(driver => driver.CompanyId == company.Id);

    public string TagOf(Driver driver) => CompanyOf(driver)?.Tag ?? string.Empty;

    /// <summary>Drivers the public boards show: sharing, not hidden, not banned.</summary>
    public IEnumerable<Driver> Shown => Drivers.Where(driver => driver.Sharing && !driver.Hidden && !driver.Banned);

    public void Record(Driver moderator, string action, string? reason, Driver? target, DateTimeOffset now, string? targetName = null) =>
        Audit.Insert(0, new StaffAuditEntry(NextId(), now, action, reason, moderator.Name,
            target?.Name ?? targetName ?? string.Empty, target?.PublicId, null));

    /// <summary>
    /// Takes a driver out of its company. A manager hands it to the successor, else to a deputy or any
    /// member; with nobody left, the company is disbanded.
    /// </summary>
    public void Leave(Driver driver, Driver? successor)
    {
        if (CompanyOf(driver) is not { } company)
            return;
        if (driver.CompanyRole == CompanyRoles.Manager)
        {
            var next = successor ?? MembersOf(company).Where(member => member != driver)
                .OrderBy(member => member.CompanyRole == CompanyRoles.Deputy ? 0 : 1).FirstOrDefault();
            if (next is null)
            {
                Disband(company);
                return;
            }
            next.CompanyRole = CompanyRoles.Manager;
        }
        driver.CompanyId = null;
        driver.CompanyRole = CompanyRoles.Driver;
    }

    public void Disband(Company company)
    {
        foreach (var member in MembersOf(company).ToList())
            (member.CompanyId, member.CompanyRole) = (null, CompanyRoles.Driver);
        Close(Invitations.Where(invitation => invitation.CompanyId == company.Id), invitation => invitation.Status = "closed");
        Close(JoinRequests.Where(request => request.CompanyId == company.Id), request => request.Status = "closed");
        Companies.Remove(company);
    }

    /// <summary>Puts a driver in a company, out of the one it was in; its other open requests and invitations close.</summary>
    public void Join(Driver driver, Company company, DateTimeOffset now)
    {
        Leave(driver, null);
        (driver.CompanyId, driver.CompanyRole, driver.JoinedAt) = (company.Id, CompanyRoles.Driver, now);
        Close(Invitations.Where(invitation => invitation.ToPublicId == driver.PublicId), invitation => invitation.Status = "closed");
        Close(JoinRequests.Where(request => request.PublicId == driver.PublicId), request => request.Status = "closed");
    }

    private static void Close<T>(IEnumerable<T> items, Action<T> close) where T : class
    {
        foreach (var item in items.ToList())
            if (item is Invitation { Status: "pending" } or JoinRequest { Status: "pending" })
                close(item);
    }

    // ---- Views in the shapes the launcher reads. ----

    public static IReadOnlyList<string> DrivingWordings =>
        [DrivingConsent.Wording, .. DrivingConsent.OlderWordings.Keys];

    public MeView MeOf(Driver driver, DateTimeOffset now) => new(
        driver.SteamId, driver.PublicId, driver.Name, driver.Sharing, driver.Role, driver.Banned,
        PermitOf(driver, now), LineOf(driver, Rules.WeekStart(now), now),
        CompanyOf(driver) is { } company ? CompanyViewOf(company, driver, now) : null,
        [.. Invitations.Where(invitation => invitation.ToPublicId == driver.PublicId && invitation.Status == "pending").Select(ViewOf)],
        [.. JoinRequests.Where(request => request.PublicId == driver.PublicId && request.Status == "pending").Select(ViewOf)],
        driver.SharingConsentVersion, driver.DrivingWording, DrivingWordings);

    public ApiPermit PermitOf(Driver driver, DateTimeOffset now)
    {
        var onRecord = driver.Offences.Values
            .Where(offence => offence.At >= now.AddDays(-Rules.Permit.OffenceLifetimeDays))
            .OrderByDescending(offence => offence.At)
            .Select(offence =>
            {
                var rule = Rules.OffenceFor(offence.Type);
                return new ApiOffence(offence.Type, rule.Label, rule.Points, rule.Fine, offence.At, offence.Detail);
            })
            .ToList();
        var points = Math.Max(0, Rules.Permit.MaxPoints - onRecord.Sum(offence => offence.Points));
        return new ApiPermit(points, Rules.Permit.MaxPoints, points == 0, onRecord);
    }

    public IReadOnlyList<DeliveryReport> TripsOf(Driver driver, DateTimeOffset from, DateTimeOffset? to = null) =>
        [.. driver.Deliveries.Values.Where(trip => trip.At >= from && (to is null || trip.At < to))];

    /// <summary>A driver's line over a period, as the week boards and the account show it.</summary>
    public EvsaNex.Core.Community.BoardEntry LineOf(Driver driver, DateTimeOffset from, DateTimeOffset now)
    {
        var trips = TripsOf(driver, from);
        var offences = driver.Offences.Values.Where(offence => offence.At >= from).ToList();
        var km = trips.Sum(trip => trip.DistanceKm);
        var longest = trips.MaxBy(trip => trip.DistanceKm);
        var permit = PermitOf(driver, now);
        return new(driver.PublicId, driver.Name, TagOf(driver), trips.Count, Math.Round(km, 1), trips.Sum(trip => trip.Revenue),
            offences.Count, offences.Sum(offence => Rules.OffenceFor(offence.Type).Points), permit.Points,
            Per1000(offences.Count, km), 0, 0, longest?.DistanceKm ?? 0,
            longest is null ? string.Empty : longest.SourceCity + " → " + longest.DestinationCity,
            driver.Category, driver.Verified, permit.Suspended ? "suspended" : "ok", "green");
    }

    public static double Per1000(int offences, double km) => km > 0 ? Math.Round(offences * 1000 / km, 2) : 0;

    public CompanyView CompanyViewOf(Company company, Driver viewer, DateTimeOffset now)
    {
        var members = MembersOf(company).ToList();
        var manager = members.FirstOrDefault(member => member.CompanyRole == CompanyRoles.Manager);
        var leads = viewer.CompanyId == company.Id && viewer.CompanyRole is CompanyRoles.Manager or CompanyRoles.Deputy;
        return new CompanyView(company.Id, company.Name, company.Tag, manager?.PublicId ?? string.Empty, company.CreatedAt,
            MaxMembers,
            [.. members.Select(member => new CompanyMemberView(member.PublicId, member.Name, member.JoinedAt,
                member == manager, IsInactive(member, now), member.CompanyRole))],
            [.. Invitations.Where(invitation => invitation.CompanyId == company.Id && invitation.Status == "pending").Select(ViewOf)],
            leads ? [.. JoinRequests.Where(request => request.CompanyId == company.Id && request.Status == "pending").Select(ViewOf)] : [],
            manager is not null && IsInactive(manager, now), company.Colour, company.Emblem,
            company.RenameRequired ? true : null, MaxDeputies);
    }

    public static bool IsInactive(Driver driver, DateTimeOffset now) => now - driver.LastSeen > InactiveAfter;

    public CompanySummary SummaryOf(Company company, DateTimeOffset now)
    {
        var members = MembersOf(company).ToList();
        return new(company.Id, company.Name, company.Tag, members.Count, MaxMembers, company.CreatedAt,
            members.All(member => IsInactive(member, now)), company.Colour, company.Emblem);
    }

    public InvitationView ViewOf(Invitation invitation)
    {
        var company = Companies.FirstOrDefault(known => known.Id == invitation.CompanyId);
        return new(invitation.Id, invitation.CompanyId, company?.Name ?? string.Empty, company?.Tag ?? string.Empty,
            invitation.FromName, Find(invitation.ToPublicId)?.Name ?? string.Empty, invitation.Status,
            invitation.CreatedAt, invitation.CreatedAt.AddDays(CommunityFacts.CompanyInvitationDays));
    }

    public JoinRequestView ViewOf(JoinRequest request)
    {
        var company = Companies.FirstOrDefault(known => known.Id == request.CompanyId);
        return new(request.Id, request.CompanyId, company?.Name ?? string.Empty, company?.Tag ?? string.Empty,
            request.PublicId, Find(request.PublicId)?.Name ?? string.Empty, request.Message, request.Status,
            request.CreatedAt, request.CreatedAt.AddDays(7));
    }

    /// <summary>A convoy from the staff's request, or null when its start or kind cannot be read.</summary>
    public ConvoyView? ConvoyOf(long id, ConvoyRequest request, string status = ConvoyStatus.Scheduled)
    {
        if (!ConvoyKinds.IsKnown(request.Kind) || ConvoyRules.ParseLocal(request.LocalStart) is not { } local)
            return null;
        var starts = new DateTimeOffset(local, RewardRules.DayZone.GetUtcOffset(local));
        var minutes = request.DurationMinutes ?? ConvoyRules.DefaultDuration(request.Kind);
        var city = Cities.FirstOrDefault(known => known.Id == request.DepartureCity || known.Name == request.DepartureCity);
        return new ConvoyView(id, request.Kind, status, starts, starts.AddMinutes(minutes), TimeZone,
            local.ToString(ConvoyRules.LocalFormat, System.Globalization.CultureInfo.InvariantCulture), minutes,
            request.Slot, ConvoyRules.WeekdayName(local.DayOfWeek), request.Theme, city, request.Route,
            request.Host ?? string.Empty, request.Mentor, request.MaxPlayers, request.Notes);
    }
}
