using System.Globalization;
using EvsaNex.Core.Community;

namespace EvsaNex.Core.Tests;

public sealed class CommunityTests
{
    private static readonly ConvoyCity Reno = new("reno", "Reno", "NV", "base");

    private static CompanyMemberView Member(string id) => new(id, "Nom " + id, DateTimeOffset.UnixEpoch, false);

    private static BoardEntry Entry(string id, long revenue) => new(id, "Nom " + id, "EVS", 4, 812.5, revenue, 0, 0, 15, 0, 0, 0, 300, "Reno → Elko");

    private static string Day(int daysAhead) => DateTime.Today.AddDays(daysAhead).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    [Fact]
    public void CompanyWeek_puts_the_board_rows_then_the_cards_with_each_member_s_permit()
    {
        string[] ids = ["p-1", "p-2", "p-3", "p-4", "p-5"];
        var members = ids.Select(Member).ToList();
        var board = new CommunityLeaderboard("2026-W11", DateTimeOffset.UnixEpoch, [], [], [], [], [Entry("p-2", 900)], [], [], []);
        var weeks = new Dictionary<string, DriverTotals> { ["p-1"] = new(2, 100, 300), ["p-2"] = new(1, 10, 1), ["p-3"] = new(3, 200, 500) };
        var permits = new Dictionary<string, DriverPermit>
        {
            ["p-1"] = new(1, 15, true),
            ["p-2"] = new(10, 0, false),
            ["p-3"] = new(12, 15, false, Shown: false),
            ["p-4"] = new(3, 12, true),
            ["p-5"] = new(15, 15, false, Inactive: true),
        };
        var own = new MemberPermit(14, 15, false);

        var lines = CompanyWeek.Of(members, "p-1", board, weeks, permits, 15, own);

        Assert.Equal(["p-2", "p-3", "p-1", "p-4", "p-5"], lines.Select(line => line.Member.PublicId));
        Assert.Equal([true, true, true, false, false], lines.Select(line => line.HasCounts));
        Assert.Equal([900L, 500, 300, 0, 0], lines.Select(line => line.Revenue));
        Assert.Equal((4, 812.5), (lines[0].Deliveries, lines[0].DistanceKm));
        Assert.Equal([false, false, true, false, false], lines.Select(line => line.IsYou));
        Assert.Equal([new MemberPermit(10, 15, false), null, own, new MemberPermit(3, 12, true), null], lines.Select(line => line.Permit));
        Assert.Equal(["p-1", "p-3", "p-4", "p-5"], CompanyWeek.CardsToFetch(members, board));
        Assert.Equal(ids, CompanyWeek.CardsToFetch(members, null));
        Assert.Equal(["p-2", "p-3", "p-4", "p-5"], CompanyWeek.PermitCardsToFetch(members, "p-1"));
    }

    [Fact]
    public void ConvoyForm_lets_a_valid_form_through_and_sends_its_trimmed_texts_leaving_empty_ones_out()
    {
        var date = " " + Day(9) + " ";

        Assert.Null(ConvoyForm.Problem(ConvoyKinds.Welcome, date, "20:30 ", " 90 ", Reno, " ", " I-80 ", " Zoé ", "", "", "  "));
        var request = ConvoyForm.Request(ConvoyKinds.Welcome, date, "20:30 ", " 90 ", "vendredi", Day(8), Reno, " ", " I-80 ", " Zoé ", null, "", "  ", null);

        Assert.Equal(new ConvoyRequest(ConvoyKinds.Welcome, Day(9) + "T20:30", 90, "vendredi", Day(8), null, "reno", "I-80", "Zoé", null, null, null), request);
        var theme = ConvoyForm.Request(ConvoyKinds.Theme, Day(1), "08:00", "30", null, null, Reno, "Nuit", "", "", " Léo ", "16", "", " météo ");
        Assert.Equal((30, "Nuit", "Léo", 16, "météo"), (theme.DurationMinutes, theme.Theme, theme.Mentor, theme.MaxPlayers, theme.Reason));
    }

    [Theory]
    [InlineData("kind", "Theme", "Choisis le type de dorlavan.")]
    [InlineData("time", "8:30", "Écris la date (AAAA-MM-JJ) et l'heure (HH:MM) du départ.")]
    [InlineData("days", "366", "Le départ est à 365 jours au plus.")]
    [InlineData("days", "365", null)]
    [InlineData("duration", "29", "La durée va de 30 à 480 minutes.")]
    [InlineData("duration", "480", null)]
    [InlineData("duration", "1h30", "La durée va de 30 à 480 minutes.")]
    [InlineData("city", "", "Choisis la ville de départ.")]
    [InlineData("theme", " ", "Donne un thème au dorlavan.")]
    [InlineData("theme", "#81", "Le thème a 80 caractères au plus.")]
    [InlineData("route", "#161", "Le trajet a 160 caractères au plus.")]
    [InlineData("mentor", "#65", "Un nom a 64 caractères au plus.")]
    [InlineData("players", "0", "Le nombre de joueurs va de 1 à 128.")]
    [InlineData("players", "+5", "Le nombre de joueurs va de 1 à 128.")]
    [InlineData("players", "128", null)]
    [InlineData("notes", "#501", "Les notes ont 500 caractères au plus.")]
    public void ConvoyForm_names_the_first_value_outside_the_convoy_rules(string field, string value, string? problem)
    {
        var text = value.StartsWith('#') ? new string('x', int.Parse(value[1..], CultureInfo.InvariantCulture)) : value;
        string Of(string name, string fallback) => field == name ? text : fallback;

        Assert.Equal(problem, ConvoyForm.Problem(Of("kind", ConvoyKinds.Theme), Day(field == "days" ? int.Parse(value, CultureInfo.InvariantCulture) : 7),
            Of("time", "20:30"), Of("duration", ""), field == "city" ? null : Reno, Of("theme", "Route 66"), Of("route", ""),
            "", Of("mentor", ""), Of("players", ""), Of("notes", "")));
    }

    [Fact]
    public void CompanyIdentity_reads_the_colours_and_emblems_Core_carries()
    {
        Assert.Equal(("#2FA3A3", "Sarcelle", "Teal"), CompanyIdentity.ColourOf("teal") is { } teal ? (teal.Hex, teal.Fr, teal.En) : default);
        Assert.Equal("Écu", CompanyIdentity.EmblemOf("shield")?.Fr);
        Assert.Null(CompanyIdentity.ColourOf("Teal"));
        Assert.Null(CompanyIdentity.ColourOf("shield"));
        Assert.Null(CompanyIdentity.EmblemOf(null));
        Assert.Equal(CompanyIdentity.Palette.Count, CompanyIdentity.Palette.Select(colour => colour.Id).Distinct().Count());
        Assert.All(CompanyIdentity.Palette, colour => Assert.Matches("^#[0-9A-F]{6}$", colour.Hex));
        Assert.All(CompanyIdentity.Emblems, emblem => Assert.StartsWith("M", emblem.Path));
    }
}
