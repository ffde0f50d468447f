/*
 * Checks the reward rules that turn play sessions into game days, streaks, a chance in parts per
 * million and a reproducible draw, plus the hash chain that records each outcome. Play time is
 * split at each game midnight, days with enough seconds qualify, and the streak counts back over
 * qualifying days. The streak sets the chance that an HMAC-based roll must stay under. All rolls
 * use one seed, so the same identifier, day and kind always give the same number.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using EvsaNex.Core.Community;

namespace EvsaNex.Core.Tests;

public sealed class RewardsTests
{
    private static readonly byte[] Seed = Encoding.UTF8.GetBytes("graine-du-tirage-de-test-32octet");

    private static DateTimeOffset Utc(string text) => DateTimeOffset.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

    private static DateOnly Date(string text) => DateOnly.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void A_made_play_history_gives_the_days_streak_chance_and_a_verifiable_draw()
    {
        (string From, string To)[] sessions =
        [
            ("2026-06-27T23:00:00Z", "2026-06-28T01:00:00Z"),
            ("2026-06-29T01:00:00Z", "2026-06-29T03:30:00Z"),
            ("2026-06-30T01:00:00Z", "2026-06-30T05:00:00Z"),
            ("2026-06-30T15:00:00Z", "2026-06-30T15:20:00Z"),
            ("2026-07-01T14:00:00Z", "2026-07-01T16:00:00Z"),
        ];
        // Sessions are split into per-day portions before summing, so a session crossing game
        // midnight credits both days.
        var seconds = sessions.SelectMany(session => RewardRules.Split(Utc(session.From), Utc(session.To)))
            .GroupBy(portion => portion.Day).ToDictionary(group => group.Key, group => group.Sum(portion => portion.Seconds));
        var qualifying = seconds.Where(pair => pair.Value >= RewardRules.DefaultQualifyingSeconds).Select(pair => pair.Key).ToHashSet();
        var today = RewardRules.DayOf(Utc("2026-07-01T16:00:00Z"));

        Assert.Equal(7200, seconds[Date("2026-06-27")]);
        Assert.Equal(9000, seconds[Date("2026-06-28")]);
        // The third session runs from 21:00 to 01:00 local time, giving three hours to one day and
        // one to the next; with the 20-minute session that next day totals 4800 seconds.
        Assert.Equal(10_800, seconds[Date("2026-06-29")]);
        Assert.Equal(4800, seconds[Date("2026-06-30")]);
        Assert.Equal(Date("2026-07-01"), today);

        var lookBack = RewardRules.LookBackFor(RewardRules.DefaultBaseChancePpm, RewardRules.DefaultStepPpm, RewardRules.DefaultCapPpm);
        // The day with 7200, 9000 and 10800 seconds behind it gives a streak of 3. Today gets 1
        // because the 4800-second day before it falls short of the qualifying threshold.
        var streakBeforeGap = RewardRules.Streak(Date("2026-06-29"), qualifying, new HashSet<DateOnly>(), lookBack);
        var chance = RewardRules.CandyChancePpm(streakBeforeGap);
        var roll = RewardRules.RollPpm(Seed, "pub-42", Date("2026-06-29"), RewardKind.Candy);

        Assert.Equal(3, streakBeforeGap);
        Assert.Equal(1, RewardRules.Streak(today, qualifying, new HashSet<DateOnly>(), lookBack));
        // A streak of 3 on the default curve gives 20 000 ppm, shown as 2 %.
        Assert.Equal(20_000, chance);
        Assert.Equal("2 %", RewardRules.PercentText(chance));
        Assert.Equal(roll < chance, RewardRules.IsWin(roll, chance));
        // Repeating the roll with the same inputs gives the same value, which is what lets a draw
        // be checked afterwards.
        Assert.Equal(roll, RewardRules.RollPpm(Seed, "pub-42", Date("2026-06-29"), RewardKind.Candy));
    }

    /// <summary>
    /// Game days end at midnight in the Montreal time zone: 05:00 UTC under standard time and 04:00
    /// UTC under daylight time, including the days the clocks change. StartOf must map back into
    /// the same day.
    /// </summary>
    [Theory]
    [InlineData("2026-03-08T04:59:59Z", "2026-03-07")]
    [InlineData("2026-03-08T05:00:00Z", "2026-03-08")]
    [InlineData("2026-07-01T03:59:59Z", "2026-06-30")]
    [InlineData("2026-07-01T04:00:00Z", "2026-07-01")]
    [InlineData("2026-11-01T04:30:00Z", "2026-11-01")]
    public void The_game_day_turns_at_midnight_in_montreal_in_every_season(string moment, string day)
    {
        Assert.Equal(Date(day), RewardRules.DayOf(Utc(moment)));
        Assert.Equal(Date(day), RewardRules.DayOf(RewardRules.StartOf(Date(day))));
    }

    /// <summary>
    /// A 03:30–04:30 UTC summer session gives 1800 seconds to each side of 04:00. A span of 26
    /// hours gives 3600, a full 86400, then 3600. Under a second, or an end before the start, gives
    /// no portion.
    /// </summary>
    [Theory]
    [InlineData("2026-07-01T03:30:00Z", "2026-07-01T04:30:00Z", "2026-06-30:1800 2026-07-01:1800")]
    [InlineData("2026-07-01T03:00:00Z", "2026-07-02T05:00:00Z", "2026-06-30:3600 2026-07-01:86400 2026-07-02:3600")]
    [InlineData("2026-07-01T04:00:00Z", "2026-07-01T04:00:00.4Z", "")]
    [InlineData("2026-07-01T05:00:00Z", "2026-07-01T04:00:00Z", "")]
    public void Play_time_is_split_at_each_game_midnight(string from, string to, string expected)
    {
        var portions = RewardRules.Split(Utc(from), Utc(to)).Select(portion => $"{RewardRules.Format(portion.Day)}:{portion.Seconds}");

        Assert.Equal(expected, string.Join(" ", portions));
    }

    /// <summary>
    /// The streak is the day itself plus consecutive earlier played days. Three before it give 4
    /// and a gap stops at 2. A won day breaks the run, a look-back of 1 caps it at 2, and nothing
    /// played gives 1.
    /// </summary>
    [Theory]
    [InlineData("2026-07-10", "2026-07-09 2026-07-08 2026-07-07", "", 18, 4)]
    [InlineData("2026-07-10", "2026-07-09 2026-07-07", "", 18, 2)]
    [InlineData("2026-07-10", "2026-07-09 2026-07-08 2026-07-07", "2026-07-08", 18, 2)]
    [InlineData("2026-07-10", "2026-07-09 2026-07-08 2026-07-07", "", 1, 2)]
    [InlineData("2026-07-10", "", "", 18, 1)]
    public void The_streak_counts_back_over_played_days_without_a_win(string day, string played, string won, int lookBack, int streak)
    {
        HashSet<DateOnly> Days(string list) => list.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Date).ToHashSet();

        Assert.Equal(streak, RewardRules.Streak(Date(day), Days(played), Days(won), lookBack));
    }

    /// <summary>
    /// The chance is base plus one step per day past the first, then clamped: streak 2 gives 10 000
    /// + 5 000 = 15 000. Streak 0 counts like 1, and a negative step bottoms out at 0. The result
    /// never exceeds the cap or 1 000 000 ppm, even when the cap is larger.
    /// </summary>
    [Theory]
    [InlineData(1, 10_000, 5_000, 100_000, 10_000)]
    [InlineData(2, 10_000, 5_000, 100_000, 15_000)]
    [InlineData(19, 10_000, 5_000, 100_000, 100_000)]
    [InlineData(40, 10_000, 5_000, 100_000, 100_000)]
    [InlineData(0, 10_000, 5_000, 100_000, 10_000)]
    [InlineData(5, 10_000, -5_000, 100_000, 0)]
    [InlineData(3, 10_000, 5_000, 2_000_000, 20_000)]
    [InlineData(400, 10_000, 5_000, 2_000_000, 1_000_000)]
    public void The_chance_climbs_a_step_a_day_up_to_its_cap(int streak, int basePpm, int stepPpm, int capPpm, int expected)
    {
        Assert.Equal(expected, RewardRules.CandyChancePpm(streak, basePpm, stepPpm, capPpm));
    }

    /// <summary>
    /// The roll must be strictly below the chance, so a chance of 0 never wins and a roll equal to
    /// the chance loses.
    /// </summary>
    [Theory]
    [InlineData(0, 0, false)]
    [InlineData(0, 1, true)]
    [InlineData(19_999, 20_000, true)]
    [InlineData(20_000, 20_000, false)]
    [InlineData(999_999, 1_000_000, true)]
    public void A_draw_wins_strictly_under_the_chance(int roll, int chance, bool wins)
    {
        Assert.Equal(wins, RewardRules.IsWin(roll, chance));
    }

    [Theory]
    [InlineData("pub-42", "2026-07-01", RewardKind.Candy)]
    [InlineData("pub-42", "2026-07-01", RewardKind.Caviar)]
    [InlineData("pub-43", "2026-12-31", RewardKind.Candy)]
    public void The_draw_is_the_big_endian_hmac_of_the_signed_message(string publicId, string day, string kind)
    {
        var message = $"overdrive-rewards-v1|{publicId}|{day}|{kind}";
        // The roll is the first eight bytes of HMAC-SHA256 over the message, read big-endian and
        // reduced modulo one million.
        var tag = HMACSHA256.HashData(Seed, Encoding.UTF8.GetBytes(message));

        Assert.Equal(message, RewardRules.RollMessage(publicId, Date(day), kind));
        Assert.Equal((int)(BinaryPrimitives.ReadUInt64BigEndian(tag) % 1_000_000), RewardRules.RollPpm(Seed, publicId, Date(day), kind));
    }

    [Fact]
    public void Each_chain_link_hashes_the_previous_hash_with_its_line_digest()
    {
        // The -4 offset and extra ticks check that the line writes UTC with six fraction digits,
        // the seventh dropped.
        var at = new DateTimeOffset(2026, 7, 1, 10, 15, 30, TimeSpan.FromHours(-4)).AddTicks(1234567);
        var line = RewardRules.ChainLine(7, Date("2026-07-02"), Date("2026-07-01"), RewardKind.Candy, 20_000, 12_345,
            RewardOutcome.Win, null, RewardRules.Commitment(Seed), at, "sel");
        static string Hex(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

        // A null field becomes empty between bars, and the commitment is the lowercase hex SHA-256
        // of the seed.
        Assert.Equal($"overdrive-rewards-v1|7|2026-07-02|2026-07-01|candy|20000|12345|win||{Convert.ToHexStringLower(SHA256.HashData(Seed))}|2026-07-01T14:15:30.123456Z|sel", line);
        // Each link is the hex SHA-256 of the previous hash, a newline and the hex SHA-256 of the
        // line; 64 is the hex length of such a hash.
        Assert.Equal(Hex(RewardRules.GenesisHash + "\n" + Hex(line)), RewardRules.ChainHash(RewardRules.GenesisHash, line));
        Assert.Equal(64, RewardRules.GenesisHash.Length);
        Assert.Equal(32, RewardRules.NewSalt().Length);
    }
}
