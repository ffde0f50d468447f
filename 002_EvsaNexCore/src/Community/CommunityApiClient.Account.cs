/*
 * Each community endpoint becomes one call to SendAsync with an HTTP verb, a path relative to the
 * API base, an optional request body and an access level, and the caller gets back a
 * CommunityResponse of the expected type. Most methods are one-liners; two add logic.
 * DeleteMyDataAsync clears local account state through Forget only after the server agrees.
 * ReportJournalAsync splits a large report into several requests sized by the caps in _options and
 * folds their counts into one result.
 */
using System.Net.Http;
using EvsaNex.Core.Api;
using EvsaNex.Core.Community.Boards;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;

namespace EvsaNex.Core.Community;

// The player's own account, what the launcher reports, and the community's public pages.
public sealed partial class CommunityApiClient
{
    /// <summary>
    /// This is the only request in this part sent with Access.Public. The others use Account, or
    /// Optional for pages that can be read without an account.
    /// </summary>
    public Task<CommunityResponse<CommunityStatus>> GetStatusAsync(CancellationToken cancellation = default) =>
        SendAsync<CommunityStatus>(HttpMethod.Get, "v1/status", null, Access.Public, cancellation);

    public Task<CommunityResponse<MeView>> GetMeAsync(CancellationToken cancellation = default) =>
        SendAsync<MeView>(HttpMethod.Get, "v1/me", null, Access.Account, cancellation);

    /// <summary>
    /// A null consentVersion is passed through unchanged inside the SharingRequest body.
    /// </summary>
    public Task<CommunityResponse<MeView>> SetSharingAsync(bool sharing, int? consentVersion, CancellationToken cancellation = default) =>
        SendAsync<MeView>(HttpMethod.Put, "v1/me/sharing", new SharingRequest(sharing, consentVersion), Access.Account, cancellation);

    /// <summary>
    /// The wording the player saw is sent alongside the answer.
    /// </summary>
    public Task<CommunityResponse<MeView>> SetDrivingConsentAsync(bool accepted, string wording, CancellationToken cancellation = default) =>
        SendAsync<MeView>(HttpMethod.Put, "v1/me/driving-consent", new DrivingConsentRequest(accepted, wording), Access.Account, cancellation);

    /// <summary>Erases the account on the server; its session ends with it.</summary>
    public async Task<CommunityResponse<EmptyBody>> DeleteMyDataAsync(CancellationToken cancellation = default)
    {
        // The delete always goes out with the account's access, before anything is cleared
        // locally.
        var answer = await SendAsync<EmptyBody>(HttpMethod.Delete, "v1/me", null, Access.Account, cancellation).ConfigureAwait(false);
        // Forget runs only on an OK answer, so a refused or failed delete leaves the local account
        // as it was.
        if (answer.IsOk)
            Forget();
        return answer;
    }

    /// <summary>
    /// Sends the delivered trips and offences, in as many requests as the API's caps
    /// (<see cref="CommunityClientOptions.MaxDeliveriesPerReport"/>, <see cref="CommunityClientOptions.MaxOffencesPerReport"/>)
    /// ask, adding up their counts; the first part refused ends the report.
    /// </summary>
    public async Task<CommunityResponse<ReportResult>> ReportJournalAsync(JournalReport report, CancellationToken cancellation = default)
    {
        // Both caps are divisors below, so they must be positive. They are read from _options on
        // each call.
        int deliveries = _options.MaxDeliveriesPerReport, offences = _options.MaxOffencesPerReport;
        // This is a ceiling division for each list, keeping the larger result. For example, 250
        // deliveries with a cap of 100 give (250+99)/100 = 3, and 30 offences with a cap of 50
        // give 1, so 3 parts are sent. Max(1, …) makes an empty report still send one request.
        var parts = Math.Max(1, Math.Max(
            (report.Deliveries.Count + deliveries - 1) / deliveries,
            (report.Offences.Count + offences - 1) / offences));
        // This stays null until the first part is answered, which tells the merge below to take
        // that answer as it is.
        CommunityResponse<ReportResult>? total = null;
        for (var part = 0; part < parts; part++)
        {
            // Part k takes items from k×cap onward from each list. A list that runs out earlier is
            // sent empty in the later parts. In the example above, part 2 carries deliveries
            // 200–249 and no offences.
            var answer = await SendAsync<ReportResult>(HttpMethod.Post, "v1/journal", new JournalReport(
                    [.. report.Deliveries.Skip(part * deliveries).Take(deliveries)],
                    [.. report.Offences.Skip(part * offences).Take(offences)]),
                Access.Account, cancellation).ConfigureAwait(false);
            // A refused part is returned as is. Parts already accepted stay sent, and their summed
            // counts are not returned.
            if (!answer.IsOk)
                return answer;
            // An OK answer is taken to carry a value.
            var done = answer.Value!;
            // On the first part total is null, so the pattern fails and the answer becomes the
            // total. Later parts add their Deliveries, Offences and Refused to the running sum;
            // every other field comes from the latest answer. For example, 100 + 100 + 50
            // deliveries add up to 250.
            total = total?.Value is not { } sum ? answer : answer with
            {
                Value = done with
                {
                    Deliveries = sum.Deliveries + done.Deliveries,
                    Offences = sum.Offences + done.Offences,
                    Refused = sum.Refused + done.Refused,
                },
            };
        }
        // This cannot be null: parts is at least 1, and every pass through the loop either returns
        // or sets total.
        return total!;
    }

    /// <summary>
    /// The driving report goes out in one request, with no splitting into parts.
    /// </summary>
    public Task<CommunityResponse<DrivingReportResult>> ReportDrivingAsync(DrivingReport report, CancellationToken cancellation = default) =>
        SendAsync<DrivingReportResult>(HttpMethod.Post, "v1/driving", report, Access.Account, cancellation);

    /// <summary>
    /// Duty days are sent in one request as well.
    /// </summary>
    public Task<CommunityResponse<DutyDaysResult>> ReportDutyDaysAsync(DutyDaysReport report, CancellationToken cancellation = default) =>
        SendAsync<DutyDaysResult>(HttpMethod.Post, "v1/duty-days", report, Access.Account, cancellation);

    /// <summary>
    /// Only success or failure matters here; the body is empty.
    /// </summary>
    public Task<CommunityResponse<EmptyBody>> SendPositionAsync(PositionReport position, CancellationToken cancellation = default) =>
        SendAsync<EmptyBody>(HttpMethod.Post, "v1/position", position, Access.Account, cancellation);

    /// <summary>
    /// These are the server's corrections to the player's logbook, read with the account's access.
    /// </summary>
    public Task<CommunityResponse<LogbookCorrections>> GetCorrectionsAsync(CancellationToken cancellation = default) =>
        SendAsync<LogbookCorrections>(HttpMethod.Get, "v1/journal/corrections", null, Access.Account, cancellation);

    /// <summary>
    /// The server id goes through Part before entering the path, as publicId and label do below.
    /// Numeric ids such as seq and companyId are put in the path directly.
    /// </summary>
    public Task<CommunityResponse<ServerPasswordView>> GetServerPasswordAsync(string serverId, CancellationToken cancellation = default) =>
        SendAsync<ServerPasswordView>(HttpMethod.Get, $"v1/servers/{Part(serverId)}/password", null, Access.Account, cancellation);

    // ---- Access: terms, file grants and the Discord link. ----

    public Task<CommunityResponse<AccessView>> GetAccessAsync(CancellationToken cancellation = default) =>
        SendAsync<AccessView>(HttpMethod.Get, "v1/access", null, Access.Account, cancellation);

    /// <summary>
    /// The accepted terms version and the age answer are sent together in one body.
    /// </summary>
    public Task<CommunityResponse<AccessView>> SetAccessTermsAsync(int version, bool sixteenOrOlder, CancellationToken cancellation = default) =>
        SendAsync<AccessView>(HttpMethod.Put, "v1/access/terms", new AccessTermsRequest(version, sixteenOrOlder), Access.Account, cancellation);

    /// <summary>
    /// This is a POST because the list of files travels in the body; the grants come back for those
    /// files.
    /// </summary>
    public Task<CommunityResponse<AccessGrants>> GetAccessGrantsAsync(IReadOnlyList<AccessGrantFile> files, CancellationToken cancellation = default) =>
        SendAsync<AccessGrants>(HttpMethod.Post, "v1/access/grants", new AccessGrantRequest(files), Access.Account, cancellation);

    /// <summary>
    /// This Discord code belongs to the access checklist and is requested with a POST that has no
    /// body. The rewards page uses its own endpoint.
    /// </summary>
    public Task<CommunityResponse<DiscordLinkCode>> GetAccessDiscordCodeAsync(CancellationToken cancellation = default) =>
        SendAsync<DiscordLinkCode>(HttpMethod.Post, "v1/access/discord/code", null, Access.Account, cancellation);

    /// <summary>
    /// Unlinking returns the refreshed AccessView.
    /// </summary>
    public Task<CommunityResponse<AccessView>> UnlinkAccessDiscordAsync(CancellationToken cancellation = default) =>
        SendAsync<AccessView>(HttpMethod.Delete, "v1/access/discord", null, Access.Account, cancellation);

    // ---- Rewards. ----

    public Task<CommunityResponse<RewardRulesView>> GetRewardRulesAsync(CancellationToken cancellation = default) =>
        SendAsync<RewardRulesView>(HttpMethod.Get, "v1/rewards/rules", null, Access.Optional, cancellation);

    /// <summary>
    /// The player's own reward state needs the account.
    /// </summary>
    public Task<CommunityResponse<RewardsMe>> GetRewardsAsync(CancellationToken cancellation = default) =>
        SendAsync<RewardsMe>(HttpMethod.Get, "v1/rewards/me", null, Access.Account, cancellation);

    /// <summary>
    /// Each heartbeat is a separate POST; its result comes back per call.
    /// </summary>
    public Task<CommunityResponse<HeartbeatResult>> SendHeartbeatAsync(HeartbeatRequest heartbeat, CancellationToken cancellation = default) =>
        SendAsync<HeartbeatResult>(HttpMethod.Post, "v1/rewards/heartbeat", heartbeat, Access.Account, cancellation);

    /// <summary>
    /// The consent version and the eligibility answer go together in one body.
    /// </summary>
    public Task<CommunityResponse<RewardsMe>> SetRewardsConsentAsync(int version, bool eligible, CancellationToken cancellation = default) =>
        SendAsync<RewardsMe>(HttpMethod.Put, "v1/rewards/consent", new RewardConsentRequest(version, eligible), Access.Account, cancellation);

    /// <summary>
    /// Opening the candy and trying the caviar are both body-less POSTs that return a draw.
    /// </summary>
    public Task<CommunityResponse<RewardDrawView>> OpenCandyAsync(CancellationToken cancellation = default) =>
        SendAsync<RewardDrawView>(HttpMethod.Post, "v1/rewards/candy", null, Access.Account, cancellation);

    public Task<CommunityResponse<RewardDrawView>> TryCaviarAsync(CancellationToken cancellation = default) =>
        SendAsync<RewardDrawView>(HttpMethod.Post, "v1/rewards/caviar", null, Access.Account, cancellation);

    /// <summary>
    /// seq picks the prize and is put in the path as a number.
    /// </summary>
    public Task<CommunityResponse<PrizeQuestion>> GetPrizeQuestionAsync(long seq, CancellationToken cancellation = default) =>
        SendAsync<PrizeQuestion>(HttpMethod.Get, $"v1/rewards/prizes/{seq}/question", null, Access.Account, cancellation);

    /// <summary>
    /// A null answer is passed through unchanged in the PrizeAnswer body.
    /// </summary>
    public Task<CommunityResponse<PrizeKey>> GetPrizeKeyAsync(long seq, int? answer, CancellationToken cancellation = default) =>
        SendAsync<PrizeKey>(HttpMethod.Post, $"v1/rewards/prizes/{seq}/key", new PrizeAnswer(answer), Access.Account, cancellation);

    /// <summary>
    /// This is the rewards counterpart of GetAccessDiscordCodeAsync, with a separate path.
    /// </summary>
    public Task<CommunityResponse<DiscordLinkCode>> GetDiscordLinkCodeAsync(CancellationToken cancellation = default) =>
        SendAsync<DiscordLinkCode>(HttpMethod.Post, "v1/rewards/discord/code", null, Access.Account, cancellation);

    /// <summary>
    /// This unlinks through the rewards path and returns RewardsMe rather than an AccessView.
    /// </summary>
    public Task<CommunityResponse<RewardsMe>> UnlinkDiscordAsync(CancellationToken cancellation = default) =>
        SendAsync<RewardsMe>(HttpMethod.Delete, "v1/rewards/discord", null, Access.Account, cancellation);

    // ---- Boards, rankings, cards, seasons, the event and the convoys. ----

    public Task<CommunityResponse<CommunityLeaderboard>> GetLeaderboardAsync(CancellationToken cancellation = default) =>
        GetLeaderboardAsync(BoardFilter.All, cancellation);

    /// <summary>
    /// filter.Query() is appended to the path. The overload without a filter passes
    /// BoardFilter.All.
    /// </summary>
    public Task<CommunityResponse<CommunityLeaderboard>> GetLeaderboardAsync(BoardFilter filter, CancellationToken cancellation = default) =>
        SendAsync<CommunityLeaderboard>(HttpMethod.Get, "v1/leaderboard" + filter.Query(), null, Access.Optional, cancellation);

    /// <summary>
    /// The month board takes the same filter query as the all-time board.
    /// </summary>
    public Task<CommunityResponse<PeriodBoard>> GetMonthBoardAsync(BoardFilter filter, CancellationToken cancellation = default) =>
        SendAsync<PeriodBoard>(HttpMethod.Get, "v1/leaderboard/month" + filter.Query(), null, Access.Optional, cancellation);

    /// <summary>
    /// The week's highlights can be read without an account.
    /// </summary>
    public Task<CommunityResponse<WeekHighlights>> GetHighlightsAsync(CancellationToken cancellation = default) =>
        SendAsync<WeekHighlights>(HttpMethod.Get, "v1/highlights", null, Access.Optional, cancellation);

    /// <summary>
    /// A driver's card can be read without an account.
    /// </summary>
    public Task<CommunityResponse<DriverCard>> GetDriverAsync(string publicId, CancellationToken cancellation = default) =>
        SendAsync<DriverCard>(HttpMethod.Get, $"v1/drivers/{Part(publicId)}", null, Access.Optional, cancellation);

    public Task<CommunityResponse<RankingsInfo>> GetRankingsInfoAsync(CancellationToken cancellation = default) =>
        SendAsync<RankingsInfo>(HttpMethod.Get, "v1/rankings/info", null, Access.Optional, cancellation);

    /// <summary>
    /// Rankings info is Optional, but the player's own ranking needs the account.
    /// </summary>
    public Task<CommunityResponse<RankingView>> GetRankingAsync(CancellationToken cancellation = default) =>
        SendAsync<RankingView>(HttpMethod.Get, "v1/rankings/me", null, Access.Account, cancellation);

    /// <summary>
    /// The fresh-start choice goes in a body and returns the updated ranking.
    /// </summary>
    public Task<CommunityResponse<RankingView>> SetFreshStartAsync(bool freshStart, CancellationToken cancellation = default) =>
        SendAsync<RankingView>(HttpMethod.Put, "v1/rankings/me/fresh-start", new FreshStartRequest(freshStart), Access.Account, cancellation);

    public Task<CommunityResponse<CardOptions>> GetCardOptionsAsync(CancellationToken cancellation = default) =>
        SendAsync<CardOptions>(HttpMethod.Get, "v1/cards/options", null, Access.Account, cancellation);

    /// <summary>
    /// The single option is sent in a CardOptionsRequest, and the options come back.
    /// </summary>
    public Task<CommunityResponse<CardOptions>> SetCardOptionsAsync(bool hideFromWorst, CancellationToken cancellation = default) =>
        SendAsync<CardOptions>(HttpMethod.Put, "v1/cards/options", new CardOptionsRequest(hideFromWorst), Access.Account, cancellation);

    /// <summary>
    /// companyId is a number, so it goes into the path without passing through Part.
    /// </summary>
    public Task<CommunityResponse<CompanyCard>> GetCompanyCardAsync(long companyId, CancellationToken cancellation = default) =>
        SendAsync<CompanyCard>(HttpMethod.Get, $"v1/companies/{companyId}/card", null, Access.Optional, cancellation);

    public Task<CommunityResponse<SeasonsView>> GetSeasonsAsync(CancellationToken cancellation = default) =>
        SendAsync<SeasonsView>(HttpMethod.Get, "v1/seasons", null, Access.Optional, cancellation);

    /// <summary>
    /// The season label goes through Part before it is put in the path.
    /// </summary>
    public Task<CommunityResponse<SeasonPodiums>> GetSeasonAsync(string label, CancellationToken cancellation = default) =>
        SendAsync<SeasonPodiums>(HttpMethod.Get, $"v1/seasons/{Part(label)}", null, Access.Optional, cancellation);

    public Task<CommunityResponse<EventView>> GetEventAsync(CancellationToken cancellation = default) =>
        SendAsync<EventView>(HttpMethod.Get, "v1/event", null, Access.Optional, cancellation);

    /// <summary>
    /// The player's own standing in the event needs the account, unlike the event page itself.
    /// </summary>
    public Task<CommunityResponse<MyEventStanding>> GetMyEventAsync(CancellationToken cancellation = default) =>
        SendAsync<MyEventStanding>(HttpMethod.Get, "v1/event/me", null, Access.Account, cancellation);

    /// <summary>
    /// The convoy calendar is read with Optional access.
    /// </summary>
    public Task<CommunityResponse<ConvoyCalendar>> GetConvoysAsync(CancellationToken cancellation = default) =>
        SendAsync<ConvoyCalendar>(HttpMethod.Get, "v1/convoys", null, Access.Optional, cancellation);
}
