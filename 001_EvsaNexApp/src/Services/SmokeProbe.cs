using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Threading;
using EvsaNex.App.ViewModels;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.Services;

/// <summary>
/// Drives the real pages the way a driver does, on top of the real community
/// API, and writes the result where <c>smoke.ps1</c> can read it.
/// It exists so an unattended program verifies the product — every tab of the
/// rankings, every category, every filter — instead of trusting that the build
/// compiles. Opt-in through <c>--smoke-report &lt;path&gt;</c>: a normal launch
/// never touches it.
/// </summary>
public sealed class SmokeProbe
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(12);
    private readonly Dispatcher _dispatcher;
    private readonly string _path;
    private readonly ILog _log;
    private readonly List<SmokeCheck> _checks = [];

    private SmokeProbe(Dispatcher dispatcher, string path, ILog log)
    {
        _dispatcher = dispatcher;
        _path = path;
        _log = log;
    }

    /// <summary>
    /// Walks the driver's path — the home page, then every rankings tab, every
    /// category, every filter — and writes the result. An exception anywhere
    /// stops the walk: what the report must say is which screen the product
    /// stopped on, not « 0 checks ran ».
    /// </summary>
    public static async Task RunAsync(MainViewModel main, Dispatcher dispatcher, string path, ILog log)
    {
        SmokeProbe probe = new(dispatcher, path, log);
        try
        {
            await probe.WalkAsync(main);
            probe._checks.Add(new SmokeCheck("walk", true, "the walk went to its end"));
        }
        catch (Exception ex)
        {
            // A failure is recorded under the same "walk" name as success, so the report always
            // ends with one walk line either way.
            probe.Check("walk", false, $"the walk stopped: {ex.GetType().Name}: {ex.Message}");
        }

        probe.Write();
        log.Info($"Smoke report written: {probe._checks.Count(c => c.Ok)}/{probe._checks.Count} checks ok.");
    }

    private void Check(string name, bool ok, string detail)
    {
        _checks.Add(new SmokeCheck(name, ok, detail));
        _log.Info($"Smoke {(ok ? "ok" : "FAILED")}: {name}: {detail}");
        // The report is rewritten after every check, so if the process dies mid-walk the file
        // still shows the last screen reached.
        Write();
    }

    private void Write()
    {
        SmokeReport report = new(
            typeof(SmokeProbe).Assembly.GetName().Version?.ToString() ?? "?",
            _checks.All(c => c.Ok) && _checks.Any(c => c.Name == "walk"),
            _checks
        );
        // GetFullPath lets a bare file name resolve to the working folder, which gives
        // GetDirectoryName a non-null result for CreateDirectory.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true }));
    }

    private async Task WalkAsync(MainViewModel main)
    {
        CommunityViewModel community = main.Community;
        RankingsViewModel rankings = main.Rankings;
        Core.Manifest.CommunityManifest? manifest = main.LoadedManifest;
        Check("manifest", manifest is not null && main.ManifestError is null,
            manifest is null
                ? $"no manifest: {main.ManifestError}"
                : $"{main.CommunityName}, API {manifest.ApiUrl}, {manifest.Servers.Count} server(s), {manifest.News.Count} news item(s)");
        if (manifest?.ApiUrl is null)
        {
            Check("api", false, "the manifest names no community API: nothing else can be checked");
            return;
        }

        Check("home-servers", main.Servers.Count == manifest.Servers.Count && main.Servers.Count > 0,
            $"{main.Servers.Count} server card(s) for {manifest.Servers.Count} in the manifest");
        Check("home-news", main.News.Count > 0, $"{main.News.Count} news item(s) on the home page");

        bool attached = await UntilAsync(() => community.HasApi);
        Check("api-attached", attached, community.HasApi
            ? "the community API is attached"
            : "the community API never attached");
        CommunityResponse<Core.Community.CommunityStatus> status = await community.GetApiStatusAsync();
        Check("api-status", status.IsOk, status.IsOk
            ? $"GET /v1/status: {status.Value!.Servers.Count} server(s)"
            : $"GET /v1/status failed: {status.Outcome} {status.ErrorCode}");

        // Two probes (one per period) so the first rankings view already knows
        // what to expect: an empty page is only a failure when the forum has a line.
        CommunityResponse<Core.Community.CommunityLeaderboard> weekAll =
            await community.GetWeekBoardAsync(BoardFilter.All);
        CommunityResponse<Core.Community.Boards.PeriodBoard> monthProbe =
            await community.GetMonthBoardAsync(BoardFilter.All);
        // A failed probe counts as "no lines" here, so an unreachable API relaxes the first-view
        // check instead of failing it twice.
        bool anyLines = (weekAll.IsOk && !BoardOpening.IsEmpty(weekAll.Value!))
                        || (monthProbe.IsOk && !BoardOpening.IsEmpty(monthProbe.Value!));

        // What « Open rankings » shows first is the screen a driver lands on.
        rankings.OpenCommand.Execute(null);
        bool opened = await UntilAsync(
            () => !rankings.ShowsLoading && (Lines(rankings) > 0 || (!anyLines && rankings.IsEmpty)));
        // When neither period has a line, an empty first page is a pass; otherwise at least one
        // line must be shown.
        Check("rankings-first-view", opened && (!anyLines || Lines(rankings) > 0),
            $"{(rankings.IsMonth ? "month" : "week")} · {Describe(community.ShownFilter)} · {Lines(rankings)} line(s)"
            + (rankings.WeekEmptyNote is { } wanted ? $" · « {wanted} »" : string.Empty)
            + (anyLines ? string.Empty : " (the API has no line this week nor this month)"));

        // Every tab, every category on that tab, every verification filter
        // (which keeps the category): each one opens the rankings on its own
        // and compares the lines on the page to the lines the forum sent.
        foreach ((PageChoice tab, bool month) in new[] { (rankings.PeriodTabs[0], false), (rankings.PeriodTabs[1], true) })
        {
            Execute(rankings.ChoosePeriodCommand, tab);
            // The choices are copied with ToList because choosing a filter may rebuild these
            // collections while they are being walked.
            foreach (FilterChoice category in community.CategoryChoices.ToList())
            {
                Execute(community.ChooseFilterCommand, category);
                foreach (FilterChoice verified in community.VerifiedChoices.ToList())
                {
                    Execute(community.ChooseFilterCommand, verified);
                    // The filter is built from both choices because choosing a verification filter
                    // keeps the category; the page must show exactly this pair before its lines
                    // are compared.
                    BoardFilter filter = new(category.Value, verified.Value);

                    // These probes are the forum's side of the comparison.
                    await Task.Delay(1500);
                    (int expected, string why) = await ExpectedAsync(community, filter, month);
                    // When the API gave no count, the page is not waited on at all and the check
                    // fails at once with the reason.
                    bool ok = expected >= 0 && await UntilAsync(
                        () => community.ShownFilter == filter && !rankings.ShowsLoading && Lines(rankings) == expected
                              && (expected > 0 || rankings.IsEmpty), settle: true);

                    // One retry when the page offers « Réessayer »; the report
                    // says when the lines only matched after it.
                    bool retried = false;
                    // The retry happens only when the page itself offers one, and only once, so a
                    // page that keeps failing is still reported as a failure.
                    if (expected >= 0 && !ok && rankings.CanRetry)
                    {
                        retried = true;
                        rankings.RetryCommand.Execute(null);
                        ok = await UntilAsync(
                            () => community.ShownFilter == filter && !rankings.ShowsLoading && Lines(rankings) == expected
                                  && (expected > 0 || rankings.IsEmpty), settle: true);
                    }

                    Check($"rankings-{(month ? "month" : "week")}-{Describe(filter)}", ok, expected >= 0
                        ? $"{Lines(rankings)} line(s) on the page, {expected} from the API"
                          + (retried ? " (after « Réessayer »)" : string.Empty)
                          + (rankings.Notice is { } said ? $" · notice « {said} »" : string.Empty)
                        : $"the API did not answer for this filter ({why})");
                }
            }
        }

        // Leave the filters the driver starts with, whatever the tab walk left behind.
        Execute(community.ChooseFilterCommand, community.CategoryChoices[0]);
        Execute(community.ChooseFilterCommand, community.VerifiedChoices[^1]);
        // These choices set the state the driver starts with: first category, last verification
        // choice, second period tab. The wait below lets the page finish loading before the card
        // checks read its rows.
        Execute(rankings.ChoosePeriodCommand, rankings.PeriodTabs[1]);
        await UntilAsync(() => community.ShownFilter.IsAll && !rankings.ShowsLoading && Lines(rankings) > 0);

        // The driver's own card: one GET /v1/drivers, opened on their record.
        rankings.OpenMyCardCommand.Execute(null);
        bool myCard = await UntilAsync(() => community.IsDriverOpen
            && (community.HasFiche || (community.FicheNotice?.Length > 0)));
        Check("my-card", myCard, community.HasFiche
            ? "his card is open"
            : $"the panel opened with « {community.FicheNotice} »");
        community.CloseDriverCommand.Execute(null);

        // A line's card.
        RankRow? first = rankings.Cards.Concat(rankings.TableRows).FirstOrDefault(row => row.PublicId.Length > 0);
        if (first is not null)
        {
            rankings.OpenRowCommand.Execute(first);
            // The panel gets 60 s, much longer than the default wait, because this is judged as a
            // page miss, not a slow network.
            bool cardOpened = await UntilAsync(() => community.HasFiche, wait: TimeSpan.FromSeconds(60));
            string missNote = string.Empty;
            if (!cardOpened)
            {
                // A card that never arrives is a miss of the page, not of the network:
                // the answer of the same request gives its outcome.
                CommunityResponse<Core.Community.DriverCard> cardAnswer = await community.GetCardAsync(first.PublicId);
                missNote = $" (panel open {community.IsDriverOpen}, notice « {community.FicheNotice} » ; GET /v1/drivers: {cardAnswer.Outcome} {cardAnswer.Status} {cardAnswer.ErrorCode})";
            }
            Check("driver-card", cardOpened,
                cardOpened ? $"the card of « {first.Name} » is open" : $"no card for « {first.Name} »{missNote}");
            community.CloseDriverCommand.Execute(null);
        }
        else
        {
            // With no line anywhere, the missing row is a pass; if the API had lines, no row to
            // open from is a failure.
            Check("driver-card", !anyLines, "no line to open a card from");
        }

        // Close the rankings and page through the logbook.
        rankings.CloseCommand.Execute(null);
        JournalViewModel journal = main.Journal;
        journal.IsOpen = true;
        List<int> pages = [];
        for (int tab = 0; tab < 8; tab++)
        {
            journal.NextTabCommand.Execute(null);
            await IdleAsync();
            pages.Add(journal.Tab);
        }

        // Eight Next presses must land on eight different tabs; a logbook with fewer pages wraps
        // around, repeats a tab and fails.
        Check("logbook", journal.IsOpen && pages.Distinct().Count() == 8,
            $"{pages.Distinct().Count()} of 8 pages opened");
        journal.IsOpen = false;
        // Reopening the rankings at the end leaves the launcher on the screen a driver would see.
        rankings.OpenCommand.Execute(null);
        await UntilAsync(() => !rankings.ShowsLoading && Lines(rankings) > 0);
    }

    private static int Lines(RankingsViewModel rankings) => rankings.Cards.Count + rankings.TableRows.Count;

    // The forum's own count for a filter, so the page is verified against what
    // was asked and not against its own call. A one-off miss is retried; a
    // « TooFast » answer waits for the coming minute instead of failing the whole
    // walk, and a count under zero means the forum did not answer even once.
    private static async Task<(int Entries, string Why)> ExpectedAsync(
        CommunityViewModel community, BoardFilter filter, bool month)
    {
        string why = string.Empty;
        for (int attempt = 0; attempt < 3; attempt++)
        {
            if (attempt > 0)
            {
                // A « TooFast » answer waits 61 s so the next try falls in a fresh minute; any
                // other miss waits 2 s and then 4 s, so three failed attempts cost at most about 6
                // s, or about 2 minutes after rate limiting.
                await Task.Delay(why.StartsWith("TooFast", StringComparison.Ordinal)
                    ? TimeSpan.FromSeconds(61)
                    : TimeSpan.FromSeconds(2 * attempt));
            }

            if (month)
            {
                CommunityResponse<Core.Community.Boards.PeriodBoard> probe = await community.GetMonthBoardAsync(filter);
                if (probe.IsOk)
                {
                    // Only the "distance" category is counted, matching the week side, which
                    // counts TopDistance; a month board without that category counts as 0 lines
                    // expected, so the page must then show its empty state.
                    return (probe.Value!.Categories.FirstOrDefault(list => list.Id == "distance")?.Entries.Count ?? 0, string.Empty);
                }
                why = $"{probe.Outcome} {probe.Status} {probe.ErrorCode}".Trim();
            }
            else
            {
                CommunityResponse<Core.Community.CommunityLeaderboard> probe = await community.GetWeekBoardAsync(filter);
                if (probe.IsOk)
                {
                    return (probe.Value!.TopDistance.Count, string.Empty);
                }
                why = $"{probe.Outcome} {probe.Status} {probe.ErrorCode}".Trim();
            }
        }

        // Minus one is the "never answered" sign: the caller skips the page comparison and reports
        // the last outcome, status and error code instead.
        return (-1, why);
    }

    private static string Describe(BoardFilter filter) =>
        $"{(filter.Category ?? "all").Replace('/', '-')}_{filter.Verified ?? "both"}";

    private static void Execute(System.Windows.Input.ICommand command, object parameter)
    {
        if (!command.CanExecute(parameter))
        {
            // A command that refuses a choice it offers itself means the page would ignore a
            // click, so the walk stops here instead of comparing stale lines.
            throw new InvalidOperationException($"a command refused its own choice ({parameter}): the page would not answer a click");
        }

        command.Execute(parameter);
    }

    private Task IdleAsync() => _dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle).Task;

    private async Task<bool> UntilAsync(Func<bool> condition, bool settle = false, TimeSpan? wait = null)
    {
        // The deadline is absolute: a condition polled every 150 ms gets about 80 looks in the
        // default 12 s, and one that turns true at the end still has to survive the settle pause,
        // so a slow page can run past the deadline by up to about a second.
        DateTime until = DateTime.UtcNow + (wait ?? Wait);
        while (DateTime.UtcNow < until)
        {
            // Letting the dispatcher reach idle first lets bindings and queued work from the last
            // command run before the condition reads the view models.
            await IdleAsync();
            if (condition())
            {
                if (!settle)
                {
                    return true;
                }

                // Settling means the condition must still hold after 700 ms and another idle pass,
                // so a line count that matches only for a moment during a reload does not count as
                // a pass.
                await Task.Delay(700);
                await IdleAsync();
                if (condition())
                {
                    return true;
                }
            }

            await Task.Delay(150);
        }

        return false;
    }
}
