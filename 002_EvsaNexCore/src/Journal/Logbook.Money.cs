using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Saves;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Journal;

public sealed partial class Logbook
{
    #region Permit

    /// <summary>Recharges every offence once under the current permit model.</summary>
    private static void ChargeUnderRealisticPermit(JournalState state, JournalRules rules)
    {
        // Runs once per file; the stored model number makes later loads skip it.
        if (state.PermitModel >= PermitModel)
        {
            return;
        }

        var tickets = PermitCalculator.Tickets(state.Offences, rules);

        // Voided offences keep the points they would carry, so restoring one gives them back.
        var unvoided = state.Offences.Any(offence => offence.IsVoided)
            ? PermitCalculator.Tickets(state.Offences.Select(offence => offence.IsVoided ? Unvoided(offence) : offence), rules)
            : tickets;
        foreach (var offence in state.Offences)
        {
            if (offence.IsVoided)
            {
                offence.PointsBeforeVoid = unvoided[offence.Id].Points;
                offence.Points = 0;
                offence.Charged = 0;
            }
            else
            {
                offence.Points = tickets[offence.Id].Points;
                offence.Charged = offence.Points;
            }
        }

        state.PermitModel = PermitModel;
    }

    /// <summary>The permit as it stands at the given instant.</summary>
    public PermitStatus Permit(DateTimeOffset now, string? profile = null) =>
        PermitCalculator.Compute(State.Offences, Rules, now, FinesOf(profile), DeliveriesOfPermit(State));

    /// <summary>Every delivery the permit counts, with the fines setting the game showed at the time.</summary>
    public static IEnumerable<PermitDelivery> DeliveriesOfPermit(JournalState state) =>
        state.Trips.Where(trip => trip.Outcome == TripOutcome.Delivered)
            .Select(trip => new PermitDelivery(trip.At, trip.DistanceKm,
                GameFines.AtDelivery(state.Fines, trip.Profile, trip.At)?.State ?? FinesState.Unknown));

    /// <summary>The fines setting the game shows for a profile, or for the latest one.</summary>
    public FinesState FinesOf(string? profile) =>
        GameFines.Shown(State.Fines, profile ?? LatestProfile)?.State ?? FinesState.Unknown;

    /// <summary>Voids and restores offences as corrected, and reports whether anything changed.</summary>
    public bool ApplyCorrections(IReadOnlyCollection<string> voidedIds, DateTimeOffset since,
        IReadOnlyCollection<string>? voidedDutyIds = null, IReadOnlyCollection<string>? beforeOpeningIds = null)
    {
        // Ordinal sets, so ids only match exactly.
        var voided = voidedIds.ToHashSet(StringComparer.Ordinal);
        var beforeOpening = beforeOpeningIds?.ToHashSet(StringComparer.Ordinal) ?? new HashSet<string>();
        var voidedDuty = voidedDutyIds?.ToHashSet(StringComparer.Ordinal);
        var any = false;
        if (voidedDuty is not null && State.DutyDay is { } dutyDay)
        {
            // A duty offence voided before the corrections' period stays voided.
            foreach (var offence in dutyDay.Offences)
            {
                // A duty offence stays voided if it was voided before since; from since on, the
                // given list decides.
                var isVoided = voidedDuty.Contains(offence.Id) || offence.IsVoided && offence.At < since;
                if (isVoided != offence.IsVoided)
                {
                    offence.IsVoided = isVoided;
                    any = true;
                }
            }

            // Duty offence ids are voided in the driving offences too, so their copies follow.
            voided.UnionWith(voidedDuty);
        }

        foreach (var offence in State.Offences)
        {
            // Without duty corrections the copies of duty offences are left as they are.
            if (voidedDuty is null && DutyOffences.IsDutyCopy(offence))
            {
                continue;
            }

            if (voided.Contains(offence.Id) && !offence.IsVoided)
            {
                offence.PointsBeforeVoid = offence.Points;
                offence.Points = 0;
                offence.IsVoided = true;
                offence.IsBeforeOpening = beforeOpening.Contains(offence.Id);
                any = true;
            }
            else if (offence.IsVoided && offence.At >= since && !voided.Contains(offence.Id))
            {
                // A voided offence with no stored points comes back with zero.
                offence.Points = offence.PointsBeforeVoid.GetValueOrDefault();
                if (offence.Charged == 0)
                {
                    offence.Charged = offence.Points;
                }

                offence.PointsBeforeVoid = null;
                offence.IsVoided = false;
                offence.IsBeforeOpening = false;
                any = true;
            }
            else if (offence.IsVoided && voided.Contains(offence.Id)
                && offence.IsBeforeOpening != beforeOpening.Contains(offence.Id))
            {
                offence.IsBeforeOpening = beforeOpening.Contains(offence.Id);
                any = true;
            }
        }

        return any;
    }

    /// <summary>A copy of an offence as it was before it was voided.</summary>
    internal static Offence Unvoided(Offence offence)
    {
        var copy = offence.Copy();
        copy.IsVoided = false;
        return copy;
    }
    #endregion

    /// <summary>The summary of the week containing the given instant, for one profile or for all of them.</summary>
    public WeekSummary Week(DateTimeOffset now, string? profile = null)
    {
        var start = Rules.WeekStart(now);
        var end = start.AddDays(7);
        bool Within(DateTimeOffset at) => at >= start && at < end;
        bool Shows(string? recordProfile) => Logbook.Shows(profile, recordProfile);

        var trips = State.Trips.Where(trip => trip.Outcome == TripOutcome.Delivered && Within(trip.At)
            && Shows(trip.Profile)).ToList();
        var moves = State.Moves.Where(move => Within(move.At) && Shows(move.Profile)).OrderByDescending(move => move.At).ToList();
        var offences = State.Offences.Where(offence => Within(offence.At) && Shows(offence.Profile)).ToList();
        long Net(params MoneyKind[] kinds) => moves.Where(move => kinds.Contains(move.Kind)).Sum(move => move.Amount);

        // The permit as it stood at the end of the week, or now while the week is still running.
        var permit = Permit(end < now ? end : now);
        var permitCharges = offences.Sum(offence => offence.IsVoided
            ? 0 : PermitCalculator.IsGameFine(offence) ? permit.ChargedOf(offence.Id) : Charged(offence));

        // The clean-week bonus looks at every profile's offences in the week.
        var charged = State.Offences.Where(offence => Within(offence.At)).Sum(Charged);
        var bonus = trips.Count > 0 && charged == 0 ? Rules.Permit.CleanWeekBonus : 0;
        return new(
            start, trips.Count, trips.Sum(trip => trip.DistanceKm), trips.Sum(trip => trip.MassKg) / 1000.0,
            Net(MoneyKind.Delivery), -Net(MoneyKind.GameFine),
            -Net(MoneyKind.Tollgate, MoneyKind.Ferry, MoneyKind.Train), -Net(MoneyKind.CancelPenalty),
            Net(MoneyKind.Unexplained),
            offences.Sum(offence => offence.Fine), bonus,
            offences.Count(offence => !offence.IsVoided && (offence.Points > 0 || Charged(offence) > 0)),
            permitCharges, moves);
    }

    /// <summary>Points one offence puts on the permit side, reading its prefilled points first and only then the rules.</summary>
    private int Charged(Offence offence) => offence.IsVoided ? 0
        : offence.Charged ?? (offence.IsFromGame && offence.Type is "speeding" or "speeding_camera"
            ? offence.Points : Rules.OffenceFor(offence.Type).Points);

    #region Choosing a profile

    /// <summary>Whether an item recorded under <paramref name="recordProfile"/> belongs in a view of <paramref name="view"/>.</summary>
    /// <remarks>
    /// <c>null</c> is every profile; the unattributed view takes only what was recorded with no profile.
    /// </remarks>
    public static bool Shows(string? view, string? recordProfile) =>
        view is null ? true : view == "?" ? recordProfile is null : ProfileTimeline.Same(view, recordProfile);

    /// <summary>One profile's running totals, still known after a restart.</summary>
    public LifetimeTotals TotalsOf(string? profile) => profile is null ? State.Totals
        : State.ProfileTotals.FirstOrDefault(pair => pair.Key == profile
            || (profile != "?" && ProfileTimeline.Same(pair.Key, profile))).Value ?? new();

    /// <summary>Points one profile is carrying right now, under the loaded rules.</summary>
    public int PointsHeldBy(string? profile, DateTimeOffset now) =>
        Permit(now).OnRecord.Where(entry => Shows(profile, entry.Offence.Profile)).Sum(entry => entry.Remaining);

    /// <summary>Every profile there is a record of, named ones first and unattributed last.</summary>
    /// <remarks>Named the way the game spells it, so case and accents never split one driver's rows between two entries.</remarks>
    public IReadOnlyList<string> KnownProfiles()
    {
        var keys = State.Trips.Select(trip => trip.Profile)
            .Concat(State.Offences.Select(offence => offence.Profile))
            .Concat(State.Moves.Select(move => move.Profile))
            .Concat(State.Bank.Select(reading => ProfileLocator.KeyOf(reading.Profile)))
            .Concat(State.ProfileDays.Keys)
            .Concat(State.ProfileRuns.SelectMany(run => run.Switches).Select(change => change.Profile))
            .Where(key => key is { Length: > 0 } and not "?")
            .Select(key => ProfileLocator.KeyOf(key!))
            .Distinct()
            .ToList();
        // The "?" entry always comes last, and only when some record has no profile.
        return HasUnattributed ? [.. keys, "?"] : keys;
    }

    /// <summary>Whether anything was recorded with no profile at all.</summary>
    public bool HasUnattributed => State.Trips.Any(trip => trip.Profile is null)
        || State.Moves.Any(move => move.Profile is null) || State.Offences.Any(offence => offence.Profile is null);

    /// <summary>The most likely profile behind data recorded with no profile, from the newest record that has one.</summary>
    public string? LatestProfile => State.ActiveProfile
        ?? State.ProfileRuns.SelectMany(run => run.Switches).MaxBy(change => change.At)?.Profile
        ?? (LatestBank is { } bank ? ProfileLocator.KeyOf(bank.Profile) : null);

    /// <summary>Files data recorded with no profile under the named one.</summary>
    public bool AssignUnattributed(string profile)
    {
        // An empty name or "?" would file the data back as unattributed, so both are refused.
        if (profile.Length == 0 || profile == "?")
        {
            return false;
        }

        // Stored as the game spells it, so one driver's rows cannot split on case or accents.
        var target = ProfileLocator.KeyOf(profile);
        var any = false;
        foreach (var trip in State.Trips.Where(trip => trip.Profile is null))
        {
            trip.Profile = target;
            any = true;
        }

        foreach (var offence in State.Offences.Where(offence => offence.Profile is null))
        {
            offence.Profile = target;
            any = true;
        }

        foreach (var move in State.Moves.Where(move => move.Profile is null))
        {
            move.Profile = target;
            any = true;
        }

        // The unnamed totals are added to the target's totals rather than replacing them, and "?"
        // is removed so nothing is counted twice.
        if (State.ProfileTotals.Remove("?", out var unknownTotals))
        {
            TotalsOfKey(target).Add(unknownTotals);
            any = true;
        }

        if (State.ActiveProfile is null && State.Active is not null)
        {
            State.ActiveProfile = target;
        }

        // The non-short-circuiting | makes sure the day pages and the ledger move their unnamed
        // data too.
        return any | DayRecorder.MoveUnnamedPages(State, target) | Ledger.MoveUnnamed(State, target);
    }

    /// <summary>The key's lifetime totals, created on first use so deliveries are never dropped when the driver is unnamed.</summary>
    private LifetimeTotals TotalsOfKey(string key)
    {
        if (!State.ProfileTotals.TryGetValue(key, out var totals))
        {
            State.ProfileTotals[key] = totals = new();
        }

        return totals;
    }
    #endregion
}
