// A stand-in for the community's server: the rewards, counted from the play time the launcher's
// heartbeats and journal driving days report. Its chances are higher than a community's, so a
// prize can be seen.
using System.Security.Cryptography;
using System.Text;
using EvsaNex.Core.Community;

namespace CommunityServer;

public static class RewardRoutes
{
    private const string Question = "Combien font 7 × 8 + 15 − 6 ?";
    private const int Answer = 65;

    public static void Map(RouteGroupBuilder open, RouteGroupBuilder account, Community community)
    {
        open.MapGet("rewards/rules", () => Results.Ok(RulesOf(community)));
        account.MapGet("rewards/me", (HttpContext http) => Results.Ok(RewardsOf(community, http.Me(), DateTimeOffset.UtcNow)));
        account.MapPut("rewards/consent", (HttpContext http, RewardConsentRequest request) =>
        {
            var me = http.Me();
            if (request.Version == 0)
            {
                // Withdrawn: the play time goes with it.
                me.RewardsConsent = 0;
                me.PlaySeconds.Clear();
            }
            else if (request.Version != RewardRules.ConsentTextVersion)
                return Api.Invalid(RewardRules.LauncherUpdateRequired);
            else if (!request.Eligible)
                return Api.Invalid("eligibility_required");
            else
                me.RewardsConsent = request.Version;
            return Results.Ok(RewardsOf(community, me, DateTimeOffset.UtcNow));
        });
        account.MapPost("rewards/heartbeat", (HttpContext http, HeartbeatRequest heartbeat) =>
        {
            var me = http.Me();
            var now = DateTimeOffset.UtcNow;
            if (me.RewardsConsent < RewardRules.ConsentTextVersion)
                return Api.Forbidden("rewards_consent_required");
            var credited = heartbeat.Paused ? 0 : Math.Clamp(heartbeat.MovingSeconds, 0, 65);
            var today = RewardRules.Format(RewardRules.DayOf(now));
            me.PlaySeconds[today] = me.PlaySeconds.GetValueOrDefault(today) + credited;
            me.LastHeartbeatAt = now;
            me.LastReason = heartbeat.Paused ? "paused" : credited == 0 ? "not_moving" : "started";
            return Results.Ok(new HeartbeatResult(credited, Played(me, today), RulesOf(community).QualifyingSeconds,
                heartbeat.Seq + 1, me.LastReason));
        });
        account.MapPost("rewards/candy", (HttpContext http) => Draw(community, http.Me(), RewardKind.Candy));
        account.MapPost("rewards/caviar", (HttpContext http) => Draw(community, http.Me(), RewardKind.Caviar));
        account.MapGet("rewards/prizes/{seq:long}/question", (HttpContext http, long seq) =>
            http.Me().Draws.Any(draw => draw.Seq == seq && draw.Prize is not null)
                ? Results.Ok(new PrizeQuestion(seq, Question, http.Me().PassedQuestions.Contains(seq)))
                : Api.NotFound("prize_not_found"));
        account.MapPost("rewards/prizes/{seq:long}/key", (HttpContext http, long seq, PrizeAnswer answer) =>
        {
            var me = http.Me();
            var index = me.Draws.FindIndex(draw => draw.Seq == seq && draw.Prize is not null);
            if (index < 0)
                return Api.NotFound("prize_not_found");
            if (!me.PassedQuestions.Contains(seq) && answer.Answer != Answer)
                return Api.Invalid(answer.Answer is null ? "question_required" : "wrong_answer");
            me.PassedQuestions.Add(seq);
            var prize = me.Draws[index].Prize!;
            me.Draws[index] = me.Draws[index] with { Prize = prize with { Revealed = true } };
            // The key returned is built only from the draw's number in a fixed pattern, so it is
            // not a key for any game.
            return Results.Ok(new PrizeKey(seq, prize.GameName, prize.Platform, "DEMO-" + seq + "-CLE0-0000"));
        });
        account.MapPost("rewards/discord/code", (HttpContext http) => Results.Ok(AccountRoutes.LinkCode(http.Me())));
        account.MapDelete("rewards/discord", (HttpContext http) =>
        {
            http.Me().DiscordLinked = false;
            return Results.Ok(RewardsOf(community, http.Me(), DateTimeOffset.UtcNow));
        });
    }

    private static RewardRulesView RulesOf(Community community) => RewardRulesView.Fallback with
    {
        Enabled = true,
        CandyBasePpm = 250_000,
        CandyStepPpm = 50_000,
        CandyCapPpm = 500_000,
        CaviarPpm = 100_000,
        ServerId = Community.ServerId,
        CandyStock = community.CandyStock,
        CaviarStock = community.CaviarStock,
        ConsentVersion = RewardRules.ConsentTextVersion,
    };

    /// <summary>The time played on a game day: the heartbeats' count, or the driving day the journal reported when it says more.</summary>
    private static int Played(Driver driver, string day) => driver.RewardsConsent == 0 ? 0 : Math.Max(
        driver.PlaySeconds.GetValueOrDefault(day), (driver.DrivingDays.GetValueOrDefault(day)?.PlayMinutes ?? 0) * 60);

    private static int Streak(Driver driver, DateOnly today, int qualifying)
    {
        var streak = Played(driver, RewardRules.Format(today)) >= qualifying ? 1 : 0;
        for (var day = today.AddDays(-1); Played(driver, RewardRules.Format(day)) >= qualifying; day = day.AddDays(-1))
            streak++;
        return streak;
    }

    private static RewardsMe RewardsOf(Community community, Driver driver, DateTimeOffset now)
    {
        var rules = RulesOf(community);
        var day = RewardRules.DayOf(now);
        var today = RewardRules.Format(day);
        var seconds = Played(driver, today);
        var streak = Streak(driver, day, rules.QualifyingSeconds);
        RewardSlot Slot(string kind, int chance, int stock)
        {
            var drawn = driver.Draws.FirstOrDefault(draw => draw.Kind == kind && draw.Day == today);
            var state = drawn is not null ? "opened"
                : seconds < rules.QualifyingSeconds ? "paused"
                : stock <= 0 ? "no_stock"
                : "ready";
            return new RewardSlot(state, today, chance, drawn);
        }
        var calendar = Enumerable.Range(0, 7).Select(back => RewardRules.Format(day.AddDays(-back))).Select(label =>
            new RewardDayView(label, Played(driver, label), Played(driver, label) >= rules.QualifyingSeconds,
                driver.Draws.FirstOrDefault(draw => draw.Kind == RewardKind.Candy && draw.Day == label)?.Outcome ?? string.Empty));
        return new RewardsMe(true, driver.RewardsConsent, RewardRules.ConsentTextVersion, today, RewardRules.EndOf(day),
            seconds, rules.QualifyingSeconds, driver.LastReason, driver.LastHeartbeatAt, streak,
            Slot(RewardKind.Candy, Math.Min(rules.CandyCapPpm, rules.CandyBasePpm + rules.CandyStepPpm * Math.Max(0, streak - 1)), community.CandyStock),
            Slot(RewardKind.Caviar, rules.CaviarPpm, community.CaviarStock),
            new RewardDiscordView(driver.DiscordLinked, driver.DiscordLinked), community.CandyStock, community.CaviarStock,
            [.. calendar], [.. Enumerable.Reverse(driver.Draws)]);
    }

    private static IResult Draw(Community community, Driver driver, string kind)
    {
        var now = DateTimeOffset.UtcNow;
        var me = RewardsOf(community, driver, now);
        var slot = kind == RewardKind.Candy ? me.Candy : me.Caviar;
        if (me.ConsentVersion < me.RequiredConsentVersion)
            return Api.Forbidden("rewards_consent_required");
        if (!driver.DiscordLinked)
            return Api.Forbidden("discord_required");
        if (slot.State != "ready")
            return Api.Conflict(slot.State switch
            {
                "opened" => kind == RewardKind.Candy ? "already_opened" : "already_tried",
                "no_stock" => "no_stock",
                _ => "not_qualified",
            });
        var roll = RandomNumberGenerator.GetInt32(RewardRules.PpmScale);
        var won = roll < slot.ChancePpm;
        var seq = community.NextId();
        if (won && kind == RewardKind.Candy) community.CandyStock--;
        if (won && kind == RewardKind.Caviar) community.CaviarStock--;
        var salt = Api.Token();
        var draw = new RewardDrawView(seq, me.Today, me.Today, kind, slot.ChancePpm, roll,
            won ? RewardOutcome.Win : RewardOutcome.Lose,
            won ? new RewardPrizeView(seq, kind == RewardKind.Candy ? "Jeu de démonstration" : "Grand jeu de démonstration", "Steam", false) : null,
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(salt))), now, salt);
        driver.Draws.Add(draw);
        return Results.Ok(draw);
    }
}
