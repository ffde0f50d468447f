/*
 * Exercises the community logic of the core library with small hand-built views. It covers the
 * weekly company list, which merges leaderboard rows with member cards and permits, and the convoy
 * form's checks and request building. It also covers the colour and emblem catalogue, the start
 * gate and access checklist that decide whether a run may start, and the pending-consent sender
 * with its retry pauses. Inputs come from local helpers such as Member, Entry, Day, Access, Me and
 * Pending, and results are compared as whole records or projected tuples, so one assertion pins
 * several fields at once.
 */
using System.Globalization;
using System.Net;
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Settings;

namespace EvsaNex.Core.Tests;

public sealed class CommunityTests
{
    private static readonly ConvoyCity Reno = new("reno", "Reno", "NV", "base");

    private static CompanyMemberView Member(string id) => new(id, "Nom " + id, DateTimeOffset.UnixEpoch, false);

    /// <summary>
    /// Leaderboard row with fixed counts of 4 deliveries and 812.5 km, where only the id and
    /// revenue vary; the CompanyWeek test reads those two counts back from its first line.
    /// </summary>
    private static BoardEntry Entry(string id, long revenue) => new(id, "Nom " + id, "EVS", 4, 812.5, revenue, 0, 0, 15, 0, 0, 0, 300, "Reno → Elko");

    /// <summary>
    /// Date as yyyy-MM-dd relative to today in the invariant culture, so the convoy rows stay
    /// inside the 365-day window whatever day they run.
    /// </summary>
    private static string Day(int daysAhead) => DateTime.Today.AddDays(daysAhead).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    [Fact]
    public void CompanyWeek_puts_the_board_rows_then_the_cards_with_each_member_s_permit()
    {
        string[] ids = ["p-1", "p-2", "p-3", "p-4", "p-5"];
        var members = ids.Select(Member).ToList();
        // The board holds only p-2, and its 900 revenue differs from p-2's card, which shows that
        // a board row wins over the member's card.
        var board = new CommunityLeaderboard("2026-W11", DateTimeOffset.UnixEpoch, [], [], [], [], [Entry("p-2", 900)], [], [], []);
        // Card totals; the third value is what the lines report as Revenue (300 for p-1, 500 for
        // p-3), and p-4 and p-5 have no card at all.
        var weeks = new Dictionary<string, DriverTotals> { ["p-1"] = new(2, 100, 300), ["p-2"] = new(1, 10, 1), ["p-3"] = new(3, 200, 500) };
        // Permit cases: plain, a zero second value, hidden (Shown: false) and inactive; p-1's
        // entry here is not used, because the caller's own permit is passed separately.
        var permits = new Dictionary<string, DriverPermit>
        {
            ["p-1"] = new(1, 15, true),
            ["p-2"] = new(10, 0, false),
            ["p-3"] = new(12, 15, false, Shown: false),
            ["p-4"] = new(3, 12, true),
            ["p-5"] = new(15, 15, false, Inactive: true),
        };
        var own = new MemberPermit(14, 15, false);

        // Besides members, the caller's id, the board, cards and permits, the call takes 15, which
        // fills a permit's zero second number, and the caller's own permit.
        var lines = CompanyWeek.Of(members, "p-1", board, weeks, permits, 15, own);

        // Board rows come first (p-2), then carded members by revenue from high to low (p-3 at 500
        // before p-1 at 300), then members with neither, in member order.
        Assert.Equal(["p-2", "p-3", "p-1", "p-4", "p-5"], lines.Select(line => line.Member.PublicId));
        Assert.Equal([true, true, true, false, false], lines.Select(line => line.HasCounts));
        // p-2 reports 900 from the board, not the 1 from its card; members without counts report
        // 0.
        Assert.Equal([900L, 500, 300, 0, 0], lines.Select(line => line.Revenue));
        Assert.Equal((4, 812.5), (lines[0].Deliveries, lines[0].DistanceKm));
        Assert.Equal([false, false, true, false, false], lines.Select(line => line.IsYou));
        // Traced: p-2's DriverPermit(10, 0, false) becomes MemberPermit(10, 15, false), with the
        // 15 taken from the call; hidden p-3 and inactive p-5 get null, and p-1 gets the caller's
        // own permit.
        Assert.Equal([new MemberPermit(10, 15, false), null, own, new MemberPermit(3, 12, true), null], lines.Select(line => line.Permit));
        // Cards are fetched for every member not on the board, in member order, and for everyone
        // when there is no board.
        Assert.Equal(["p-1", "p-3", "p-4", "p-5"], CompanyWeek.CardsToFetch(members, board));
        Assert.Equal(ids, CompanyWeek.CardsToFetch(members, null));
        // Permit cards go to everyone except the caller, whose permit is already known.
        Assert.Equal(["p-2", "p-3", "p-4", "p-5"], CompanyWeek.PermitCardsToFetch(members, "p-1"));
    }

    [Fact]
    public void ConvoyForm_lets_a_valid_form_through_and_sends_its_trimmed_texts_leaving_empty_ones_out()
    {
        var date = " " + Day(9) + " ";

        // A blank theme passes for a Welcome convoy, while the theory below shows that a Theme
        // convoy refuses one.
        Assert.Null(ConvoyForm.Problem(ConvoyKinds.Welcome, date, "20:30 ", " 90 ", Reno, " ", " I-80 ", " Zoé ", "", "", "  "));
        // Request trims every text and sends blank ones as null; 'vendredi' and Day(8) pass
        // through unchanged.
        var request = ConvoyForm.Request(ConvoyKinds.Welcome, date, "20:30 ", " 90 ", "vendredi", Day(8), Reno, " ", " I-80 ", " Zoé ", null, "", "  ", null);

        // Traced: the padded date and '20:30 ' are joined as date + 'T20:30', ' 90 ' becomes 90,
        // the blank theme becomes null and the city is sent by its id.
        Assert.Equal(new ConvoyRequest(ConvoyKinds.Welcome, Day(9) + "T20:30", 90, "vendredi", Day(8), null, "reno", "I-80", "Zoé", null, null, null), request);
        var theme = ConvoyForm.Request(ConvoyKinds.Theme, Day(1), "08:00", "30", null, null, Reno, "Nuit", "", "", " Léo ", "16", "", " météo ");
        // Number texts are parsed ('30' to 30, '16' to 16), and the mentor and reason are trimmed.
        Assert.Equal((30, "Nuit", "Léo", 16, "météo"), (theme.DurationMinutes, theme.Theme, theme.Mentor, theme.MaxPlayers, theme.Reason));
    }

    /// <summary>
    /// Each row replaces one field of an otherwise valid Theme form and expects either the message
    /// for the first broken rule or null. The rows for 365 days, 480 minutes and 128 players sit
    /// exactly on a limit that is still accepted.
    /// </summary>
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
        // '#N' stands for a text of N x characters, so '#81' is one character past the
        // 80-character theme limit.
        var text = value.StartsWith('#') ? new string('x', int.Parse(value[1..], CultureInfo.InvariantCulture)) : value;
        string Of(string name, string fallback) => field == name ? text : fallback;

        // The date is today plus the row's value for the 'days' rows and today plus 7 otherwise;
        // the city is null only in the 'city' row, and the eighth argument stays empty in every
        // row.
        Assert.Equal(problem, ConvoyForm.Problem(Of("kind", ConvoyKinds.Theme), Day(field == "days" ? int.Parse(value, CultureInfo.InvariantCulture) : 7),
            Of("time", "20:30"), Of("duration", ""), field == "city" ? null : Reno, Of("theme", "Route 66"), Of("route", ""),
            "", Of("mentor", ""), Of("players", ""), Of("notes", "")));
    }

    [Fact]
    public void CompanyIdentity_reads_the_colours_and_emblems_Core_carries()
    {
        // Lookups match ids exactly: 'teal' finds the colour with its hex and both labels, while
        // 'Teal' finds nothing and an emblem id is not found among the colours.
        Assert.Equal(("#2FA3A3", "Sarcelle", "Teal"), CompanyIdentity.ColourOf("teal") is { } teal ? (teal.Hex, teal.Fr, teal.En) : default);
        Assert.Equal("Écu", CompanyIdentity.EmblemOf("shield")?.Fr);
        Assert.Null(CompanyIdentity.ColourOf("Teal"));
        Assert.Null(CompanyIdentity.ColourOf("shield"));
        Assert.Null(CompanyIdentity.EmblemOf(null));
        // Palette ids must be unique, and every hex must be # followed by six uppercase hex
        // digits.
        Assert.Equal(CompanyIdentity.Palette.Count, CompanyIdentity.Palette.Select(colour => colour.Id).Distinct().Count());
        Assert.All(CompanyIdentity.Palette, colour => Assert.Matches("^#[0-9A-F]{6}$", colour.Hex));
        Assert.All(CompanyIdentity.Emblems, emblem => Assert.StartsWith("M", emblem.Path));
    }

    private const ulong SteamId = 76561198000000001;

    // "LRF 2/3 reason ok": Discord linked, role held, role fresh; terms accepted/required; the server's reason; allowed.
    private static AccessView? Access(string? spec)
    {
        if (spec is null) return null;
        var parts = spec.Split(' ');
        // The text '2/3' is read as accepted/required, but AccessTermsView takes the two the other
        // way round, required first.
        var terms = parts[1].Split('/').Select(int.Parse).ToArray();
        // Allowed comes from an 'ok' token anywhere in the spec, and the reason is the third token
        // unless that token is 'ok'. Each Discord flag tests for one letter of the first token, so
        // '-' sets none.
        return new AccessView(parts.Contains("ok"), parts.Length > 2 && parts[2] != "ok" ? parts[2] : "",
            new AccessSteamView("p-1", "Élodie"), new AccessDiscordView(parts[0].Contains('L'), parts[0].Contains('R'), null, parts[0].Contains('F')),
            new AccessTermsView(terms[1], terms[0], null), false);
    }

    [Fact]
    public void StartGate_waits_for_access_then_stops_at_changed_terms_that_the_checklist_names()
    {
        // Terms version 2 was accepted while 3 is required, which is the case of terms that
        // changed since the player last agreed.
        var changed = Access("LRF 2/3 access_terms_outdated")!;
        var waiting = new StartGateFacts(true, true, true, null, false, TimeSpan.FromSeconds(3));

        // With no access answer yet, the gate keeps checking and counts only Steam as done.
        Assert.Equal(new StartGate(StartGateState.Checking, null, true, false, false, false), StartGate.Evaluate(waiting, 3));
        var gate = StartGate.Evaluate(waiting with { Access = changed }, 3);
        // After the step come the Steam, Discord and terms done flags, then whether the terms
        // changed.
        Assert.Equal(new StartGate(StartGateState.Blocked, StartGateStep.Terms, true, true, false, true), gate);
        Assert.True(gate.Blocks);
        var checklist = AccessChecklist.For(changed, isSignedIn: true, isOffline: false);
        // The checklist has four steps and marks only the last one, the terms, as missing; its
        // hint carries the required version 3.
        Assert.Equal([true, true, true, false], checklist.Steps.Select(step => step.Done));
        Assert.Equal((AccessStepKind.Terms, Messages.AccessHintTermsOutdated(3)), (checklist.FirstMissing!.Kind, checklist.FirstMissing.Hint));
        Assert.False(StartGate.Evaluate(waiting with { Access = Access("LRF 3/3 ok") }, 3).Blocks);
    }

    /// <summary>
    /// Columns: community on, signed in, service state, access spec ('!' marks a failed fetch),
    /// seconds spent checking, then the expected state, step, done flags as S/D/T, and whether the
    /// terms changed. With no answer, 14 s still checks, but 15 s opens offline. 'L 0/3' blocks at
    /// the terms without counting as changed, while 'L 3/4' opens and only asks for an update.
    /// </summary>
    [Theory]
    [InlineData(false, false, "?", null, 0, StartGateState.Open, null, "", false)]
    [InlineData(true, false, "?", null, 0, StartGateState.Blocked, StartGateStep.Steam, "", false)]
    [InlineData(true, false, "down", null, 0, StartGateState.OpenOffline, null, "", false)]
    [InlineData(true, false, "outage", null, 0, StartGateState.OpenOffline, null, "", false)]
    [InlineData(true, true, "up", "!LRF 3/3", 0, StartGateState.OpenOffline, null, "SDT", false)]
    [InlineData(true, true, "up", null, 14, StartGateState.Checking, null, "S", false)]
    [InlineData(true, true, "up", null, 15, StartGateState.OpenOffline, null, "S", false)]
    [InlineData(true, true, "up", "- 2/3", 0, StartGateState.Blocked, StartGateStep.Discord, "S", true)]
    [InlineData(true, true, "up", "L 0/3", 0, StartGateState.Blocked, StartGateStep.Terms, "SD", false)]
    [InlineData(true, true, "up", "L 0/0", 0, StartGateState.Blocked, StartGateStep.Terms, "SD", false)]
    [InlineData(true, true, "up", "L 3/4", 0, StartGateState.OpenNeedsUpdate, null, "SD", true)]
    public void StartGate_blocks_only_at_a_step_the_community_would_refuse(bool community, bool signedIn, string api, string? access,
        int checkingSeconds, StartGateState state, StartGateStep? step, string done, bool termsChanged)
    {
        var failed = access?.StartsWith('!') == true;
        // 'outage' maps the service state to unknown and also sets the final outage flag; any text
        // other than 'up' or 'down' maps to unknown.
        var facts = new StartGateFacts(community, signedIn, api switch { "up" => true, "down" => false, _ => null },
            Access(failed ? access![1..] : access), failed, TimeSpan.FromSeconds(checkingSeconds), api == "outage");

        var gate = StartGate.Evaluate(facts, 3);

        var flags = (gate.SteamDone ? "S" : "") + (gate.DiscordDone ? "D" : "") + (gate.TermsDone ? "T" : "");
        Assert.Equal((state, step, done, termsChanged), (gate.State, gate.Step, flags, gate.TermsChanged));
    }

    /// <summary>
    /// In these rows, a refusal counts as our outage only on the challenge call and a server error
    /// only off it, while Ok and TooFast do not count.
    /// </summary>
    [Theory]
    [InlineData(CommunityOutcome.Ok, true, false)]
    [InlineData(CommunityOutcome.Refused, true, true)]
    [InlineData(CommunityOutcome.TooFast, true, false)]
    [InlineData(CommunityOutcome.Refused, false, false)]
    [InlineData(CommunityOutcome.ServerError, false, true)]
    public void Only_our_service_failing_counts_as_a_sign_in_outage(CommunityOutcome outcome, bool isChallenge, bool outage) =>
        Assert.Equal(outage, StartGate.IsOurSignInOutage(outcome, isChallenge));

    /// <summary>
    /// Arguments are split on '|'. The flag matches in any letter case, and only a screenshot flag
    /// followed by a non-empty file leaves the run ungated.
    /// </summary>
    [Theory]
    [InlineData("--SCREENSHOT|shot.png", false)]
    [InlineData("--screenshot|", true)]
    [InlineData("--game-dir|g|--screenshot", true)]
    public void A_screenshot_run_with_a_file_is_the_only_run_left_ungated(string arguments, bool gated) =>
        Assert.Equal(gated, StartGate.AppliesToRun(arguments.Split('|')));

    /// <summary>
    /// Done holds one digit per step, in order. A banned account fails the first step but keeps the
    /// rest, and an unlinked Discord fails the role step even when the role is held; the expected
    /// text is a fragment of the hint.
    /// </summary>
    [Theory]
    [InlineData(false, false, null, "0000", false, "Connecte-toi avec Steam")]
    [InlineData(true, true, null, "1000", false, "ne répond pas")]
    [InlineData(true, false, null, "1000", false, "Vérification de ton accès")]
    [InlineData(true, false, "LRF 3/3 ok", "1111", true, "arrivent toutes seules")]
    [InlineData(true, false, "LR 3/3 access_role_unverified", "1101", false, "pas pu vérifier ton rôle")]
    [InlineData(true, false, "L 3/3 access_role_required", "1101", false, "prends le rôle American Truck")]
    [InlineData(true, false, "RF 0/3 access_discord_required", "1000", false, "Lier mon Discord")]
    [InlineData(true, false, "LRF 3/3 access_banned", "0111", false, "est suspendu")]
    [InlineData(true, false, "LRF 0/3 access_terms_required", "1110", false, "(version 3) et accepte-les")]
    [InlineData(true, false, "LRF 3/4 access_terms_outdated", "1110", false, "dernière version du lanceur")]
    public void AccessChecklist_marks_each_step_and_tells_the_first_one_missing(bool signedIn, bool offline, string? access,
        string done, bool allowed, string hint)
    {
        var checklist = AccessChecklist.For(Access(access), signedIn, offline);

        Assert.Equal((done, allowed), (string.Concat(checklist.Steps.Select(step => step.Done ? '1' : '0')), checklist.IsAllowed));
        // The hint comes from the first missing step, or from the checklist itself when no step is
        // missing, as in the allowed row.
        Assert.Contains(hint, checklist.FirstMissing?.Hint ?? checklist.Hint);
    }

    /// <summary>
    /// Only DrivingWordings varies between calls; it decides whether a 404 on the withdrawal counts
    /// as done.
    /// </summary>
    private static MeView Me(IReadOnlyList<string>? wordings) =>
        new("7656", "p-1", null, true, "member", false, new ApiPermit(15, 15, false, []), null, null, [], DrivingWordings: wordings);

    /// <summary>
    /// Preferences for the test Steam id: a driving withdrawal is pending and, when sharing, a
    /// journal-sharing consent is still unsent at the TruckAndCompany version.
    /// </summary>
    private static AppSettings Pending(bool withdrawal, bool sharing) => new AppSettings().WithPreferences(SteamId, new AccountPreferences
    {
        DrivingWithdrawalPending = withdrawal, ShareJournal = sharing, SharingConsentUnsent = sharing, SharingConsentVersion = SharingConsent.TruckAndCompany,
    });

    [Fact]
    public async Task PendingConsents_sends_both_answers_once_and_keeps_what_the_server_confirmed()
    {
        var settings = Pending(withdrawal: true, sharing: true);
        var pending = new PendingConsents(() => settings, saved => settings = saved);
        var answer = new TaskCompletionSource<CommunityResponse<MeView>>();
        var sent = new List<string>();

        // The driving call waits on an unfinished task, which keeps this first send in flight
        // while the next call is made.
        var first = pending.SendDueAsync(DateTimeOffset.UnixEpoch, SteamId, Me(null),
            () => { sent.Add("conduite"); return answer.Task; },
            version => { sent.Add("partage " + version); return Task.FromResult(CommunityOutcome.Ok); });
        // A call made while a send is in flight returns null and calls nothing, so 'sent' still
        // holds one entry.
        Assert.Null(await pending.SendDueAsync(DateTimeOffset.UnixEpoch, SteamId, Me(null), () => answer.Task));
        answer.SetResult(new CommunityResponse<MeView>(CommunityOutcome.Ok, Me(null)));

        Assert.Equal(CommunityOutcome.Ok, await first);
        // The driving answer goes first, then the sharing consent with its version number, here 2.
        Assert.Equal(["conduite", "partage 2"], sent);
        Assert.False(PendingConsents.AnyFor(settings.PreferencesOf(SteamId)));
        Assert.Null(await pending.SendDueAsync(DateTimeOffset.UnixEpoch, SteamId, Me(null), () => answer.Task));
    }

    /// <summary>
    /// The driving answer is '404' (Refused with NotFound), 'offline', or '' for no withdrawal
    /// pending. A 404 counts as done only when the view has no driving wordings; with wordings it
    /// is a refusal that pauses for 5 minutes.
    /// </summary>
    [Theory]
    [InlineData("404", "none", CommunityOutcome.Ok, CommunityOutcome.Ok, 0)]
    [InlineData("404", "wordings", CommunityOutcome.Ok, CommunityOutcome.Refused, 5)]
    [InlineData("offline", "none", CommunityOutcome.TooFast, CommunityOutcome.Offline, 1)]
    [InlineData("", "none", CommunityOutcome.TooFast, CommunityOutcome.TooFast, 2)]
    public async Task PendingConsents_pauses_after_the_first_failure_for_as_long_as_it_asks(
        string driving, string me, CommunityOutcome sharing, CommunityOutcome expected, int pauseMinutes)
    {
        var settings = Pending(withdrawal: driving != "", sharing: true);
        var pending = new PendingConsents(() => settings, saved => settings = saved);
        var withdrawal = driving == "404"
            ? new CommunityResponse<MeView>(CommunityOutcome.Refused, null, Status: HttpStatusCode.NotFound)
            : new CommunityResponse<MeView>(CommunityOutcome.Offline, null);
        var view = me == "none" ? Me(null) : Me(["v5 RE"]);
        var start = DateTimeOffset.UnixEpoch;
        Task<CommunityOutcome?> Send(DateTimeOffset now) => pending.SendDueAsync(now, SteamId, view, () => Task.FromResult(withdrawal), _ => Task.FromResult(sharing));

        Assert.Equal(expected, await Send(start));
        // The withdrawal stays pending unless one existed and its 404 came with no wordings.
        Assert.Equal(driving != "" && !(driving == "404" && me == "none"), settings.PreferencesOf(SteamId).DrivingWithdrawalPending);
        if (pauseMinutes == 0) return;
        // One second before the pause ends nothing is sent; at its end, the same failure comes
        // back.
        Assert.Null(await Send(start.AddMinutes(pauseMinutes).AddSeconds(-1)));
        Assert.Equal(expected, await Send(start.AddMinutes(pauseMinutes)));
        // SendSoon lifts the pause that the failed send at pauseMinutes just started, so a call at
        // the same instant sends again.
        pending.SendSoon();
        Assert.Equal(expected, await Send(start.AddMinutes(pauseMinutes)));
    }
}
