/*
 * Turns already-read inputs (a server reading, a telemetry snapshot, journal state and a rewards
 * tally) into display records of strings, flags and progress values in the range 0 to 1. The
 * public methods are stateless and independent of each other. Callers pass in consent, the current
 * time and the speeding tolerance, so nothing here reads settings or the clock. Unknown or
 * non-positive numbers become the shared dash placeholder. Consent and missing data are checked
 * before anything else, and in those cases an explanatory line replaces the normal panel.
 */
using EvsaNex.Core.Community;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Overlay;

/// <summary>One game-server reading as the overlay shows it.</summary>
public sealed record OverlayServerReading(string Name, bool IsOnline, bool IsOffline, string Players, int MaxPlayers);

/// <summary>Pure view-data derivation for the screen overlay: no assets, no I/O, no clock.</summary>
public static class OverlayData
{
    /// <summary>
    /// Server compares player text against this value, so an empty player count turns into the
    /// placeholder and the server reads as not online.
    /// </summary>
    private const string None = "—";

    public static OverlayServerView Server(OverlayServerReading? reading)
    {
        if (reading is null)
            return new OverlayServerView("Serveur : —", false);

        // Zero or negative capacity shows the placeholder. Formatting uses the invariant culture,
        // so 64 always prints as "64".
        string max = reading.MaxPlayers > 0
            ? reading.MaxPlayers.ToString(System.Globalization.CultureInfo.InvariantCulture) : None;
        if (reading.IsOnline)
        {
            string players = string.IsNullOrEmpty(reading.Players) ? None : reading.Players;
            // The view's online flag is stricter than the reading's. For example, an online
            // reading with empty Players still prints a line, but with a dash and IsOnline false.
            return new OverlayServerView(Messages.OverlayServerLine(reading.Name, players, max), players != None);
        }
        // A reading that is neither online nor offline still prints the normal server line, with
        // the dash in place of the player count.
        return reading.IsOffline
            ? new OverlayServerView(Messages.OverlayServerOffline(reading.Name), false)
            : new OverlayServerView(Messages.OverlayServerLine(reading.Name, None, max), false);
    }

    /// <summary>The *En route* panel. With no telemetry, a pending contract still shows
    /// its goods and destination instead of the panel going blank.</summary>
    public static EnRouteView EnRoute(TelemetrySnapshot? live, bool hasConsent, ActiveJob? waitingJob, double speedingToleranceKmh)
    {
        if (!hasConsent)
            return Empty("Active ton Logbook dans le lanceur pour voir tes données ici.");
        // With no telemetry, a waiting job fills in cargo, destination and company on the "game
        // not running" view through a with-expression. Every other field stays a placeholder.
        if (live is null)
            return (waitingJob is { } job
                ? Empty("Le jeu n'est pas lancé.") with { Cargo = CargoText(job.Cargo, job.MassKg), Destination = Text(job.DestinationCity), DestinationCompany = job.DestinationCompany }
                : Empty("Le jeu n'est pas lancé."));

        JobSnapshot? contract = live.Job;
        // Pause is checked before the contract, so a paused game with a contract still reads "Jeu
        // en pause."
        string status = live.IsPaused ? "Jeu en pause."
            : contract is null ? "En attente d'un contrat."
            : "En route";

        // Trailer damage is shown only when the trailer switch is set. Otherwise it shows the
        // placeholder.
        bool hasTrailer = live.Has(TruckSwitches.Trailer);
        // Progress is 1 minus remaining km over planned km. For example, 100000 m left on a 500 km
        // job gives 0.8. It is clamped, so a route longer than planned gives 0. The ETA is in
        // whole minutes: 150 seconds becomes 2.
        return new EnRouteView(
            Status: status,
            Speed: Messages.OverlaySpeed(System.Math.Abs(live.SpeedKmh)),
            // A limit of 0 means no posted limit is known.
            SpeedLimit: live.SpeedLimitMs > 0 ? Messages.OverlaySpeed(live.SpeedLimitKmh) : None,
            // Speeding is judged against the limit plus the tolerance.
            IsOverLimit: live.SpeedLimitMs > 0
                && System.Math.Abs(live.SpeedKmh) > live.SpeedLimitKmh + speedingToleranceKmh,
            Cargo: contract is null ? None : CargoText(contract.Cargo, contract.MassKg),
            Destination: contract is null ? None : Text(contract.DestinationCity),
              DestinationCompany: contract?.DestinationCompany ?? string.Empty,
            Distance: live.NavigationMetres > 0 ? Messages.FormatKm(live.NavigationMetres / 1000.0) : None,
            Eta: live.NavigationSeconds > 0 ? Messages.FormatGameDuration((long)(live.NavigationSeconds / 60.0)) : None,
            Fuel: live.FuelLitres > 0 ? Messages.FormatLitres(live.FuelLitres) : None,
            FuelRange: live.FuelRangeKm > 0 ? Messages.OverlayRange(live.FuelRangeKm) : None,
            TruckDamage: Messages.FormatPercent(Clamp01(live.Wear.WorstTruck)),
            TrailerDamage: hasTrailer ? Messages.FormatPercent(Clamp01(live.Wear.WorstTrailer)) : None,
            CargoDamage: contract is not null && contract.IsCargoLoaded ? Messages.FormatPercent(Clamp01(live.Wear.Cargo)) : None,
            Progress: contract is not null && contract.PlannedKm > 0 && live.NavigationMetres > 0
                ? System.Math.Clamp(1.0 - (live.NavigationMetres / 1000.0) / contract.PlannedKm, 0, 1) : 0);
    }

    /// <summary>The *Logbook* panel: today's totals and latest trips, where today is the day
    /// on the community's week clock.</summary>
    public static JournalTodayView JournalToday(JournalState? state, WeekRules week, System.DateTimeOffset now, bool hasConsent, int tripsShown = 3)
    {
        // Missing consent and missing state produce the same prompt and empty trip list.
        if (!hasConsent || state is null)
            return new JournalTodayView(None, None, None, None, System.Array.Empty<OverlayTripLine>(),
                "Active ton Logbook dans le lanceur pour voir tes données ici.", string.Empty);

        // Ledger rows and trips are both matched against this day key, so "today" follows the
        // community week clock rather than the local date.
        string today = Ledger.DayOf(now, week);
        // A null ledger counts as empty, so every total reads 0.
        var rows = (state.Ledger ?? new System.Collections.Generic.List<LedgerDay>()).Where(row => row.Day == today).ToList();
        // Keeps only delivered or cancelled trips, newest first, up to tripsShown. A cancelled
        // trip shows "annulé" instead of distance and its revenue with a sign.
        var trips = state.Trips
            .Where(trip => trip.Outcome is TripOutcome.Delivered or TripOutcome.Cancelled)
            .Where(trip => Ledger.DayOf(trip.At, week) == today)
            .OrderByDescending(trip => trip.At).Take(tripsShown)
            .Select(trip => new OverlayTripLine(Messages.TripRoute(trip),
                trip.Outcome == TripOutcome.Delivered ? Messages.FormatKm(trip.DistanceKm) : "annulé",
                trip.Outcome == TripOutcome.Delivered ? Messages.FormatMoney(trip.Revenue) : Messages.FormatSignedMoney(trip.Revenue),
                trip.Outcome == TripOutcome.Cancelled))
            .ToList();
        // Charges add fines, tolls, crossings and penalties across all of today's rows.
        long costs = rows.Sum(row => row.Fines + row.Tolls + row.Crossings + row.Penalties);
        return new JournalTodayView(
            Deliveries: rows.Sum(row => row.Deliveries).ToString(System.Globalization.CultureInfo.InvariantCulture),
            DeliveredKm: Messages.FormatKm(rows.Sum(row => row.DistanceKm)),
            Revenue: Messages.FormatMoney(rows.Sum(row => row.Revenue)),
            Charges: Messages.FormatMoney(costs),
            Trips: trips,
            Note: "Aujourd'hui, sur l'horloge de la semaine de la communauté. Les km sont ceux de tes livraisons.",
            EmptyText: trips.Count == 0 ? "Pas encore de livraison aujourd'hui." : string.Empty);
    }

    /// <summary>The *Rewards* panel: the server's own running tally against its own threshold, or an
    /// honest "not open" state.</summary>
    public static RewardsTodayView RewardsToday(RewardsMe? me, bool hasConsent, string? unavailable)
    {
        // A missing or disabled tally is checked before consent. The caller's unavailable text,
        // when given, replaces the default message.
        if (me is null || !me.Enabled)
            return new RewardsTodayView(None, None, 0,
                unavailable ?? "Les récompenses ne sont pas encore ouvertes sur le serveur. Reviens bientôt!", false);
        // Without consent the goal is still shown, but played time stays a placeholder and
        // progress stays 0.
        if (!hasConsent)
            return new RewardsTodayView(None, Messages.FormatPlay(me.QualifyingSeconds), 0,
                "Accepte les règles des récompenses dans le lanceur pour compter ton temps.", false);
        // For example, 1800 s played against a 3600 s goal gives progress 0.5 and a line with 1800
        // s left. A goal of 0 makes progress 0 and qualifies any non-negative time.
        bool qualified = me.TodaySeconds >= me.QualifyingSeconds;
        return new RewardsTodayView(
            Played: Messages.FormatPlay(System.Math.Max(0, me.TodaySeconds)),
            Goal: Messages.FormatPlay(me.QualifyingSeconds),
            Progress: me.QualifyingSeconds > 0 ? System.Math.Clamp((double)me.TodaySeconds / me.QualifyingSeconds, 0, 1) : 0,
            Line: qualified ? "C'est ouvert : ton bonbon t'attend dans le lanceur!"
                : Messages.OverlayRewardsLeft(me.QualifyingSeconds - me.TodaySeconds),
            IsReached: qualified);
    }

    /// <summary>
    /// Arguments are positional and must follow EnRouteView's order: all text fields are the
    /// placeholder, company is empty, the over-limit flag is false and progress is 0.
    /// </summary>
    private static EnRouteView Empty(string status) => new(status, None, None, false, None, None, string.Empty, None, None, None, None, None, None, None, 0);

    /// <summary>
    /// Mass is converted to tonnes, so 18000 kg is formatted from 18. With no mass, only the cargo
    /// name is shown.
    /// </summary>
    private static string CargoText(string? cargo, double massKg)
        => string.IsNullOrEmpty(cargo) ? None : massKg > 0 ? $"{cargo}  ·  {Messages.FormatTonnes(massKg / 1000.0)}" : cargo;

    private static string Text(string? value) => string.IsNullOrEmpty(value) ? None : value;

    /// <summary>
    /// Wear that is NaN or infinite reads as 0. Any other value is clamped to 0 to 1 before percent
    /// formatting.
    /// </summary>
    private static double Clamp01(double value) => double.IsFinite(value) ? System.Math.Clamp(value, 0, 1) : 0;
}
