using System.Linq;

using EvsaNex.Core.Game;

namespace EvsaNex.Core.Journal;

/// <summary>
/// Turns an offence journal into the player's fine sheet and permit status.
///
/// It replays the journal rather than keeping a running balance, so the figures
/// can never drift: edit an offence and everything downstream is recomputed.
/// </summary>
public static class PermitCalculator
{
    /// <summary>
    /// Ids with these prefixes never count as game fines, whatever their type or source.
    /// </summary>
    public static bool IsGameFine(Offence offence) =>
        !offence.Id.StartsWith("spd-", StringComparison.Ordinal) &&
        !offence.Id.StartsWith("brk-", StringComparison.Ordinal) &&
        (offence.IsFromGame || GradedSpeeding.Contains(offence.Type));

    /// <summary>
    /// The game type a fine counts as, which is what groups the fine with its SAAQ
    /// offence and what decides whether it counts as a repeat.
    /// </summary>
    public static string GameType(Offence offence) =>
        GradedSpeeding.Contains(offence.Type) ? "speeding" : offence.Type;

    public static IReadOnlyDictionary<string, Ticket> Tickets(
        IEnumerable<Offence> offences,
        JournalRules rules)
    {
        var saaq = rules.Saaq;
        var tickets = new Dictionary<string, Ticket>(StringComparer.Ordinal);
        // The game fines already judged, with the type each counts as and whether each
        // was over the great-excess line. Voided fines and fines not from the game stay
        // out of it.
        var before = new List<(DateTimeOffset At, string Type, bool Excess)>();
        // Judged in the order they happened, ties broken the same way every rank in the
        // game is, so a fine put in the journal already dated stands after the ones before
        // its instant and the chain does not change with the order the file lists them in.
        foreach (var offence in offences.OrderBy(offence => offence.At).ThenBy(offence => offence.Id, StringComparer.Ordinal))
        {
            if (offence.IsVoided)
            {
                // A voided fine carries no amount and no points, and sits out of the
                // repeat chain above.
                tickets[offence.Id] = Ticket.Nothing(TicketNote.Voided);
            }
            else if (!IsGameFine(offence))
            {
                tickets[offence.Id] = Ticket.Nothing(TicketNote.NotFromGame);
            }
            else
            {
                // Graded speeding types share "speeding", so the rule lookup and the repeat match
                // use that one key.
                var type = GameType(offence);
                var sheet = TicketFor(offence, type, saaq.RuleFor(type), saaq, before);
                tickets[offence.Id] = sheet;
                // A fine is added only after its own ticket is priced, so it never counts as its
                // own repeat or earlier excess.
                before.Add((offence.At, type, sheet.IsGreatExcess));
            }
        }
        return tickets;
    }

    private static Ticket TicketFor(
        Offence offence, string type, SaaqOffenceRule rule, SaaqRules saaq,
        List<(DateTimeOffset At, string Type, bool Excess)> before)
    {
        switch (rule.Rule)
        {
            case "speedGrid" or "speedGridFineOnly":
                if (!SpeedDetail.TryParse(offence.Detail, out var posted, out var measured))
                    return Ticket.Nothing(TicketNote.NoMeasure);

                var excess = posted - measured;
                var zone = saaq.ZoneFor(measured);
                if (zone == null || excess < zone.Rows[0].From)
                    return Ticket.Nothing(TicketNote.UnderGrid) with { ExcessKmh = excess };

                // This relies on the zone's rows being in ascending From order, so Last picks the
                // highest bracket the excess reaches. Rows[0] above is taken as the entry bracket.
                var row = zone.Rows.Last(candidate => candidate.From <= excess);
                var greatExcess = excess >= zone.GreatExcessFrom;
                // This counts earlier great-excess fines strictly inside the repeat window, plus
                // this one. With GreatExcessFourthFrom 2, a single earlier great excess in the
                // window is enough to use the Fourth amount.
                var followsExcess = greatExcess && row.Fourth.HasValue &&
                    before.Count(item => item.Excess && item.At > offence.At.AddMonths(-saaq.GreatExcessRepeatMonths)) + 1 >= saaq.GreatExcessFourthFrom;
                // Fourth is only used when it is set; otherwise the ordinary fine applies.
                var fine = followsExcess ? row.Fourth ?? row.Fine : row.Fine;
                // Only "speedGrid" carries points; "speedGridFineOnly" prices the fine with zero
                // points.
                return new Ticket(rule.Rule == "speedGrid" ? row.Points : 0, fine, fine, excess > zone.UpToExcessKmh ? TicketNote.BeyondGrid : TicketNote.None, greatExcess, followsExcess, excess);

            case "always":
                return new Ticket(rule.Points, rule.FineMin, rule.FineMax, TicketNote.None, false, false, null);

            case "repeat":
                var windowStart = offence.At.AddMonths(-saaq.RepeatWindowMonths);
                // The window is open at its start: a fine exactly RepeatWindowMonths earlier no
                // longer counts.
                var repeat = before.Any(item => item.Type == type && item.At > windowStart);
                return new Ticket(repeat ? rule.Points : 0, rule.FineMin, rule.FineMax, repeat ? TicketNote.None : TicketNote.FirstOfKind, false, false, null);

            default:
                return Ticket.Nothing(TicketNote.NotMapped);
        }
    }
    /// <summary>
    /// Monday morning, the instant the weekly recovery is worked out on: the first one after
    /// this moment's week starts.
    /// </summary>
    public static DateTimeOffset NextMonday(JournalRules rules, DateTimeOffset moment) =>
        rules.WeekStart(moment).AddDays(7);

    /// <summary>
    /// The fine sheet under the optional scaling-down ruleset.
    ///
    /// Unlike the Saaq one, the points held recover in steps every Monday and with a streak
    /// of clean deliveries, and a suspension may run in days rather than months. The
    /// suspension writes to the same <see cref="PermitStatus.CurrentRevocation"/> the notice
    /// banners read, so a suspension started either way shows up the same everywhere.
    /// </summary>
    private static PermitStatus ComputeGameScale(
        IEnumerable<Offence> offences, JournalRules rules, GameScaleRules scale,
        DateTimeOffset now, FinesState fines, IEnumerable<PermitDelivery> deliveries)
    {
        var saaq = rules.Saaq;

        // Everything up to now, in the order it happened.
        var game = offences.Where(offence => offence.At <= now)
            .OrderBy(offence => offence.At).ThenBy(offence => offence.Id, StringComparer.Ordinal)
            .ToList();
        var tickets = Tickets(game, rules);
        // Only fines with points enter the event list, and the first of them starts the Mondays.
        var charged = game.Where(offence => tickets[offence.Id].Points > 0).ToList();
        // Any game fine that is not voided breaks the streak, even one with no points or no
        // measure.
        var paid = game.Where(offence => tickets[offence.Id].Note is not (TicketNote.NotFromGame or TicketNote.Voided)).Select(offence => offence.At).ToList();
        var points = deliveries.Where(delivery => delivery.At <= now).OrderBy(delivery => delivery.At).ToList();

        // The deliveries made with no fine since the one before, with fines on and long
        // enough to count towards the clean streak.
        var bonusWeeks = new List<DateTimeOffset>();
        // MinValue makes every paid fine up to the first delivery count against that delivery.
        var previous = DateTimeOffset.MinValue;
        foreach (var delivery in points)
        {
            // The window is (previous, delivery]: a fine at the exact instant of a delivery counts
            // against that delivery, not the next one.
            var paidOnTheRoad = paid.Any(at => at > previous && at <= delivery.At);
            previous = delivery.At;
            if (!paidOnTheRoad && delivery.Fines == FinesState.On && delivery.DistanceKm > scale.Bonus.MinDistanceKm)
                bonusWeeks.Add(delivery.At);
        }

        var events = new List<(DateTimeOffset At, int Kind, Offence? Offence)>();
        events.AddRange(charged.Select(offence => (offence.At, 1, (Offence?)offence)));
        events.AddRange(bonusWeeks.Select(at => (at, 2, (Offence?)null)));
        // Every Monday up to now too, for the weekly recovery and for a suspension to run
        // out on.
        if (charged.Count > 0)
            for (var monday = NextMonday(rules, charged[0].At); monday <= now; monday = monday.AddDays(7))
                events.Add((monday, 0, null));
        // Kind breaks ties at one instant: the Monday recovery (0) runs before a fine (1), and a
        // fine before a clean delivery (2). A delivery logged at the same instant as a fine is
        // therefore judged with that fine's points already held.
        events = events.OrderBy(item => item.At).ThenBy(item => item.Kind).ToList();

        var held = 0;
        var slots = new List<(PermitEntry Entry, int Unspent)>();
        var revocations = new List<Revocation>();
        var perfect = 0;
        Revocation? current = null;
        // What each fine actually took off the licence, per offence.
        var charges = new Dictionary<string, int>(StringComparer.Ordinal);

        // The loss is written down as it happens and presented as the sheet afterwards.
        // `charges` is the same amount written down the other way round, per offence, for
        // tickets and the ledger to read.
        var losses = new List<PermitLoss>();

        // Ends the current revocation once its end is reached, and takes back the points
        // a revocation removes.
        void Advance(DateTimeOffset moment)
        {
            if (current != null && moment >= current.End)
            {
                current = null;
                // Only reached when a revocation was started, which needs saaq.Revocation to be
                // set.
                Recover(saaq.Revocation!.PointsRemoved);
            }
        }

        // Takes points back off the open entries, oldest first.
        void Recover(int points)
        {
            // The request is clamped to between 0 and what is held, so a negative or oversized
            // recovery can never drive held below zero.
            var amount = Math.Min(Math.Max(0, points), held);
            held -= amount;
            // The oldest slots are drained first. A slot whose Unspent reaches 0 stays in the list
            // but is skipped when the entries are built.
            for (var index = 0; index < slots.Count && amount > 0; index++)
            {
                var take = Math.Min(amount, slots[index].Unspent);
                slots[index] = (slots[index].Entry, slots[index].Unspent - take);
                amount -= take;
            }
            // Once the licence is clear, the clean streak starts over.
            if (held == 0) perfect = 0;
        }

        foreach (var (at, kind, offence) in events)
        {
            Advance(at);
            if (kind == 0)
            {
                if (current == null) Recover(scale.WeeklyRecoveryPoints);
                continue;
            }
            if (kind == 2)
            {
                // Under a suspension or with nothing held, a clean delivery adds nothing
                // to the streak.
                if (held > 0 && current == null)
                {
                    perfect++;
                    // This fires on every PerfectDeliveries-th clean delivery. With 5, that is the
                    // 5th, 10th and so on. A zero there would throw on the modulo.
                    if (perfect % scale.Bonus.PerfectDeliveries == 0) Recover(scale.Bonus.PointsBack);
                }
                continue;
            }

            var ticket = tickets[offence!.Id];
            // Under a suspension a fine takes nothing more off; otherwise it takes at most
            // what is left down to the threshold.
            var charge = current == null ? Math.Min(ticket.Points, Math.Max(0, saaq.Threshold - held)) : 0;
            charges[offence.Id] = charge;
            losses.Add(new PermitLoss(offence.Id, at, charge));
            // The slot records the charge actually taken, not the ticket's points, so recovery
            // only ever gives back what was taken.
            slots.Add((new PermitEntry(offence, ticket, now), charge));
            held += charge;

            if (saaq.Revocation is { } revocationRules &&
                current == null && charge > 0 && held >= saaq.Threshold)
            {
                // When suspensions run in days, PreviousWindowMonths is read as a number of days.
                DateTimeOffset windowStart = scale.SuspensionInDays ? at.AddDays(-revocationRules.PreviousWindowMonths) : at.AddMonths(-revocationRules.PreviousWindowMonths);
                // Take the months of the last revocation whose start falls after that
                // line. An earlier revocation drops out of that window instead of its
                // months counting towards the new suspension, which is what makes the
                // multiplier fall away over time.
                var last = revocations.LastOrDefault(revocation => revocation.Start > windowStart);
                var previousMonths = last?.Months ?? 0;
                var months = revocationRules.MonthsFor(held, previousMonths);
                current = new Revocation(at, scale.SuspensionInDays ? at.AddDays(months) : at.AddMonths(months), months, held) { InDays = scale.SuspensionInDays };
                revocations.Add(current);
            }
        }

        // This ends a suspension whose end fell after the last event but not after now, so the
        // figures below see it as over.
        Advance(now);
        var nextMonday = NextMonday(rules, now);
        var entries = new List<PermitEntry>();
        var remaining = 0;
        foreach (var (entry, unspent) in slots)
        {
            if (unspent <= 0) continue;
            remaining += unspent;
            // Ceiling division gives the Mondays needed to recover everything up to and including
            // this entry. With 7 points remaining and a rate of 3, that is (7+3-1)/3 = 3 Mondays.
            var answerIn = scale.WeeklyRecoveryPoints > 0
                ? (remaining + scale.WeeklyRecoveryPoints - 1) / scale.WeeklyRecoveryPoints
                : 0;
            // Under a suspension every entry shows the suspension's end. With no weekly rate,
            // answerIn is 0 and the entry never clears by date.
            var by = current != null ? current.End
                : answerIn > 0 ? nextMonday.AddDays(7 * (answerIn - 1))
                : DateTimeOffset.MaxValue;
            // Each entry shows what it still holds and when the recovery clears it.
            entries.Add(entry with { ExpiresAt = by, Left = unspent });
        }

        DateTimeOffset? carriedUntil;
        int carried;
        if (current == null)
        {
            // Without a suspension, the next Monday takes back at most the weekly rate.
            (carriedUntil, carried) = held > 0 && scale.WeeklyRecoveryPoints > 0
                ? ((DateTimeOffset?)nextMonday, Math.Min(held, scale.WeeklyRecoveryPoints))
                : ((DateTimeOffset?)null, 0);
        }
        else
        {
            // Under a suspension, its end takes back up to what the revocation removes.
            carriedUntil = current.End;
            // At most PointsRemoved comes back when the suspension ends, never more than is held.
            carried = Math.Min(held, saaq.Revocation!.PointsRemoved);
        }
        return new PermitStatus(held, saaq.Threshold, fines != FinesState.On,
            entries, carried > 0 ? carriedUntil : null, carried)
        {
            Fines = fines,
            HasRevocationRules = saaq.Revocation != null,
            Revocations = revocations,
            CurrentRevocation = current,
            IsGameScale = true,
            PerfectDeliveries = perfect,
            PerfectUntilBonus = scale.Bonus.PerfectDeliveries - perfect % scale.Bonus.PerfectDeliveries,
            Charged = charges,
            Losses = losses
        };
    }

    /// <summary>
    /// When a fine's points lapse: its date plus the points lifetime.
    /// </summary>
    public static DateTimeOffset ExpiryOf(Offence offence, JournalRules rules) =>
        offence.At.AddMonths(rules.Saaq.PointsLifetimeMonths);

    public static PermitStatus Compute(
        IEnumerable<Offence> offences, JournalRules rules, DateTimeOffset now, FinesState fines,
        IEnumerable<PermitDelivery>? deliveries = null)
    {
        var scale = rules.Saaq.GameScale;
        if (scale != null && scale.Enabled)
            return ComputeGameScale(offences, rules, scale, now, fines, deliveries ?? [ ]);
        // Not sorted here, because Tickets orders the journal itself, and the entries are sorted
        // below.
        var game = offences.Where(offence => offence.At <= now).ToList();
        // Tickets are evaluated once per offence and passed down to every consumer:
        // re-running them per offence is quadratic in the journal length because the
        // repeat lookup walks every fine that came before it. Every consumer has to
        // see the same tickets anyway. Voided fines are in the map too, carrying a
        // note and nothing else.
        var tickets = Tickets(game, rules);
        var entries = game
            .Select(offence => new PermitEntry(offence, tickets[offence.Id], ExpiryOf(offence, rules)))
            .OrderBy(entry => entry.Offence.At).ThenBy(entry => entry.Offence.Id, StringComparer.Ordinal)
            .ToList();

        var (live, revocations, carried, carriedUntil) = Replay(entries, saaq: rules.Saaq);
        // An entry counts until the instant strictly before its expiry; at ExpiresAt it is gone.
        var credited = live.Where(entry => now < entry.ExpiresAt).ToList();

        // The carried points keep counting against the threshold only until their own
        // lapse date; after that the licence is back to the game rule alone.
        var carriedNow = carriedUntil is { } ends && now < ends ? carried : 0;
        var held = credited.Sum(entry => entry.Points) + carriedNow;
        // Entries are in time order and share one lifetime, so the first with points is the
        // soonest to lapse.
        var next = credited.FirstOrDefault(entry => entry.Points > 0);
        DateTimeOffset? nextExpiry;
        int nextPoints;
        if (next != null)
        {
            nextExpiry = next.ExpiresAt;
            // Fines lapsing at the same instant are reported together.
            nextPoints = credited.Where(entry => entry.ExpiresAt == next.ExpiresAt).Sum(entry => entry.Points);
        }
        else { nextExpiry = null; nextPoints = 0; }
        // The carried points lapse together on their own date: they come first when that is
        // sooner than the next fine, and add to it when both fall on the same instant.
        if (carriedNow > 0)
        {
            // The comparison only runs with both set here: carriedNow > 0 implies carriedUntil has
            // a value.
            if (nextExpiry == null || carriedUntil < nextExpiry) { nextPoints = carriedNow; nextExpiry = carriedUntil; }
            else if (carriedUntil == nextExpiry) nextPoints += carriedNow;
        }

        return new PermitStatus(held, rules.Saaq.Threshold, fines != FinesState.On, credited, nextExpiry, nextPoints)
        {
            Fines = fines,
            HasRevocationRules = rules.Saaq.Revocation != null,
            Revocations = revocations,
            CurrentRevocation = revocations.LastOrDefault(revocation => revocation.Start <= now && now < revocation.End),
            Carried = carriedNow,
            CarriedUntil = carriedNow > 0 ? carriedUntil : null,
            // Every fine's full points, whether or not a revocation later cleared them.
            Charged = tickets.Where(pair => pair.Value.Points > 0).ToDictionary(pair => pair.Key, pair => pair.Value.Points, StringComparer.Ordinal),
            Losses = [.. entries.Where(entry => entry.Ticket.Points > 0).Select(entry => new PermitLoss(entry.Offence.Id, entry.Offence.At, entry.Ticket.Points))]
        };
    }

    /// <summary>
    /// Walks the fines in the order they happened and starts a revocation each time the
    /// points standing reach the threshold while none is running.
    ///
    /// A revocation clears the fines standing; what it does not remove is carried on as
    /// points still owing, until their own lapse date.
    ///
    /// Returns the fines still standing, the revocations, and the carried points with the
    /// date they lapse on.
    /// </summary>
    private static (List<PermitEntry> Entries, List<Revocation> Revocations, int Carried, DateTimeOffset? CarriedUntil) Replay(
        List<PermitEntry> entries, SaaqRules saaq)
    {
        var revocations = new List<Revocation>();
        // Without revocation rules every entry stays live and points only ever lapse by date.
        if (saaq.Revocation is not { } revocationRules)
            return (entries, revocations, 0, null);

        var live = new List<PermitEntry>();
        var carried = 0;
        DateTimeOffset? carriedUntil = null;

        foreach (var entry in entries)
        {
            live.Add(entry);
            var moment = entry.Offence.At;
            if (entry.Points <= 0) continue;

            var standing = revocations.LastOrDefault();
            // While a revocation runs, further fines stay live but cannot start another.
            if (standing != null && moment < standing.End) continue;

            // Every fine still standing, plus whatever a previous revocation carried over.
            var total = live.Where(kept => moment < kept.ExpiresAt).Sum(kept => kept.Points)
                + (carriedUntil is { } ends && moment < ends ? carried : 0);
            if (total < saaq.Threshold) continue;
            var windowStart = moment.AddMonths(-revocationRules.PreviousWindowMonths);
            // Take the months of the last revocation whose start falls after that
            // line. An earlier revocation drops out of that window instead of its
            // months counting towards the new suspension, which is what makes the
            // multiplier fall away over time.
            var last = revocations.LastOrDefault(revocation => revocation.Start > windowStart);
            var previousMonths = last?.Months ?? 0;
            var months = revocationRules.MonthsFor(total, previousMonths);
            revocations.Add(new Revocation(moment, moment.AddMonths(months), months, total));
            // The revocation removes its share of the total; the rest is carried on until
            // its own lapse date.
            carried = Math.Max(0, total - revocationRules.PointsRemoved);
            carriedUntil = carried > 0 ? moment.AddMonths(revocationRules.RemainingLifetimeMonths) : null;
            // The fines that made up the total are all consumed by the revocation, so later totals
            // start from the carried points alone.
            live.Clear();
        }

        return (live, revocations, carried, carriedUntil);
    }

    private static readonly IReadOnlySet<string> GradedSpeeding = new HashSet<string>(StringComparer.Ordinal)
    {
        "speeding_minor", "speeding_major", "speeding_excessive"
    };
}
