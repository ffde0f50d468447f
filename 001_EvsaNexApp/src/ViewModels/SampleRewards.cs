using EvsaNex.Core.Community;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// What the prize board looks like, respelled for `--capture`.
///
/// Each frame here wears the result the board would show for one capture flag, so the screenshots
/// carry fixed, believable numbers instead of whatever the live API says.
/// </summary>
public static class SampleRewards
{
    /// <summary>
    /// The board in one state.
    ///
    /// The fortnight: today's time depends on the flag, the three days before it hold draws that were
    /// lost, day four is short of the window, day nine is empty, and the rest are counted.
    ///
    /// `kind` is the capture flag the Rewards tab reads: `closed`, `locked`, `link`, `consent`, `won`,
    /// `lost`, `held`.
    /// </summary>
    public static RewardsMe For(string kind, DateTimeOffset now)
    {
        // Only the calendar date of the caller's clock is kept; the days run backwards from it, so
        // day 0 is today and day 13 is thirteen days ago.
        var today = DateOnly.FromDateTime(now.Date);

        var days = Enumerable.Range(0, 14)
            .Select(back =>
            {
                var date = today.AddDays(-back);
                // 5400 seconds (90 min) is the counting threshold used throughout: 4380 is 73 min
                // and falls short, 7560 is 2.1h and counts. The flags that need a locked candy slot
                // get the short value.
                int seconds = back switch
                {
                    0 => kind is "locked" or "consent" or "link" ? 4380 : 7560, // 73 min does not count; 2.1h does
                    4 => 2100,                                                  // 35 min — does not count
                    9 => 0,                                                     // not observed
                    _ => 7200 + back * 311,                                     // 2.0h…3.1h — counted
                };
                // A won or lost frame puts its own outcome on today; days 1 to 3 always hold a
                // lost draw, and every other day has none.
                string? outcome = back switch
                {
                    0 when kind is "won" or "lost" => kind == "won" ? "win" : "lose",
                    > 0 and < 4 => "lose",
                    _ => null,
                };
                // The third argument marks the day as counted, so it must use the same 5400
                // threshold as QualifyingSeconds below.
                return new RewardDayView(RewardRules.Format(date), seconds, seconds >= 5400, outcome);
            })
            .ToList();

        // Rolling time is read from today's row, so the slot states follow the today value chosen
        // above.
        var rolling = days[0].RollingSeconds;

        // The candy slot has three states:
        // - "opened": a draw was made for this frame → reveal it.
        // - "ready": the rolling time reaches the window and nothing is drawn yet.
        // - "locked": the rolling time is short of the window.
        var draw = DrawFor(kind);
        // A frame that carries a draw is always shown opened, even when today's time would leave
        // it locked.
        var candyState = kind is "won" or "lost" or "held" ? "opened" : rolling >= 5400 ? "ready" : "locked";
        // The candy's chance is 20,000 ppm (2 %), the same chance every sample draw records.
        var candy = new RewardSlot(candyState, RewardRules.Format(today), 20_000, draw);
        var caviar = new RewardSlot(
            rolling >= 5400 ? "ready" : "locked",
            RewardRules.Format(today), 10_000, null);
        // The consent frame shows a prompt, so its streak is held at zero; every other frame shows
        // a streak of one.
        int streak = kind == "consent" ? 0 : 1;                        // a prompt is never a streak

        // Only the link frame shows an account that is not yet linked, so the link-code screen has
        // something to explain.
        var discord = kind switch
        {
            "link" => new RewardDiscordView(Linked: false, RoleOk: false),
            _ => new RewardDiscordView(Linked: true, RoleOk: true),
        };

        return new RewardsMe(
            Enabled: kind != "closed",
            // The consent frame has accepted no text yet, so the prompt shows; every other frame
            // has accepted the text this launcher presents.
            ConsentVersion: kind == "consent" ? 0 : RewardRules.ConsentTextVersion,
            RequiredConsentVersion: RewardRules.ConsentTextVersion,
            Today: RewardRules.Format(today),
            DayEndsAt: now.Date.AddDays(1),
            TodaySeconds: rolling,
            QualifyingSeconds: 5400,
            LastReason: kind is "locked" ? "not_on_server" : "started",
            LastHeartbeatAt: now,
            Streak: streak,
            Candy: candy,
            Caviar: caviar,
            Discord: discord,
            CandyStock: 9,
            CaviarStock: 9,
            Calendar: days,
            History: draw is { } done ? [done] : [],
            Fines: null);
    }

    // What the receipts list reads, respelled for `--capture`.
    //
    // `won` is a prize that was won and approved, `held` a prize that was won and not yet claimed,
    // and `lost` a draw that did not win.

    public static RewardDrawView? DrawFor(string kind) => kind switch
    {
        "won" => new RewardDrawView(
            Seq: 42,
            DrawnOn: "2026-10-31",
            Day: "2026-10-31",
            Kind: "candy",
            ChancePpm: 20_000,
            RollPpm: 7_315,
            Outcome: "win",
            Prize: new RewardPrizeView(42, "Jeu exemple", "steam", false, "approved", null),
            Commitment: "3f9a0c5e7d21b4a8c6e1f0d9b2a7c4e5f8d1a0b3c6e9f2a5d8b1c4e7f0a3d6b9",
            At: default,
            Salt: ""),

        "held" => new RewardDrawView(
            Seq: 43,
            DrawnOn: "2026-10-31",
            Day: "2026-10-31",
            Kind: "candy",
            ChancePpm: 20_000,
            RollPpm: 7_315,
            Outcome: "win",
            Prize: new RewardPrizeView(43, "Jeu exemple", "steam", false, "held", DateTimeOffset.Now.AddHours(20)),
            Commitment: "3f9a0c5e7d21b4a8c6e1f0d9b2a7c4e5f8d1a0b3c6e9f2a5d8b1c4e7f0a3d6b9",
            At: default,
            Salt: ""),

        "lost" => new RewardDrawView(
            Seq: 41,
            DrawnOn: "2026-10-31",
            Day: "2026-10-31",
            Kind: "candy",
            ChancePpm: 20_000,
            RollPpm: 618_204,
            Outcome: "lose",
            Prize: null,
            Commitment: "3f9a0c5e7d21b4a8c6e1f0d9b2a7c4e5f8d1a0b3c6e9f2a5d8b1c4e7f0a3d6b9",
            At: default,
            Salt: ""),

        _ => null,
    };

    /// <summary>
    /// Only the won frame carries a revealed key; the held frame stays without one until it is
    /// claimed.
    /// </summary>
    public static PrizeKey? PrizeFor(string kind) => kind switch
    {
        "won" => new PrizeKey(42, "Jeu exemple", "steam", "EXEMP-LE000-PASUN-EVRAI"),
        _ => null,
    };

    /// <summary>
    /// The expiry is computed at call time, so the code always shows ten minutes left when it is
    /// captured.
    /// </summary>
    public static DiscordLinkCode? CodeFor(string kind) => kind switch
    {
        "link" => new DiscordLinkCode("OD-K7M4P-X9QRT", ExpiresAt: DateTimeOffset.Now.AddMinutes(10)),
        _ => null,
    };
}
