using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Overlay;

/// <summary>The strip's fines cell: what the week owes, or a fine that has just landed.</summary>
/// <param name="IsFresh">Whether the cell is showing a fine just given rather than the week's ledger.</param>
/// <param name="Heading">What the cell says above its figure.</param>
/// <param name="Figure">The money itself.</param>
/// <param name="Detail">The supporting line beneath: the offence, or the record count.</param>
public sealed record StripFines(bool IsFresh, string Heading, string Figure, string Detail);

/// <summary>
/// The driving strip's pure shape—what the deck builds and the tests speak to without
/// binding anything. The strip shows the day's working facts at a glance (hours, limits,
/// fines owed) and earns an alert tint only when something needs attention—hours over,
/// a limit exceeded, a fine that has just been given, a suspension.
/// </summary>
public static class DrivingStrip
{
    /// <summary>
    /// The true minus sign, U+2212; the fresh fine uses the same character written inline.
    /// </summary>
    private const string Minus = "−";

    /// <summary>How long after a fine the strip keeps showing it; longer and the cell goes quiet.</summary>
    public static readonly TimeSpan FreshFor = TimeSpan.FromMinutes(2);

    /// <summary>The fines cell: the week's money, flipping to the offence for two minutes when one has just landed.</summary>
    /// <remarks>
    /// <paramref name="state"/> is one snapshot, so the week's figure and the fresh fine are read from the same data.
    /// </remarks>
    public static StripFines Fines(JournalState state, string profile, DateTimeOffset now, WeekRules week, int onRecordCount)
    {
        // The week's total comes from the accounts for the week that holds now, whatever the fresh
        // fine.
        LedgerRange range = Accounts.RangeOf(LedgerPeriod.Week, now, week);
        long weekFines = Accounts.FinesByOffence(state, profile, range, week).Sum(share => share.Amount);
        Offence? fresh = state.Offences
            .Where(offence => !offence.IsVoided && offence.IsFromGame && offence.GameFine > 0
                && Logbook.Shows(profile, offence.Profile) && offence.At <= now && now - offence.At <= FreshFor)
            .OrderByDescending(offence => offence.At)
            .FirstOrDefault();
        if (fresh is not null)
        {
            return new StripFines(true, "Amende à l'instant", "−" + Messages.FormatMoney(fresh.GameFine), $"{fresh.Label} · semaine {Messages.FormatMoney(weekFines)}");
        }
        // Without a fresh fine the detail line shows the record count; with one, the week's total
        // moves into the detail.
        return new StripFines(false, "Amendes · semaine", Messages.FormatMoney(weekFines), RecordLine(onRecordCount));
    }

    /// <summary>The driver's record as the strip words it.</summary>
    public static string RecordLine(int count) => count switch
    {
        <= 0 => "aucune infraction au dossier",
        1 => "1 infraction au dossier",
        _ => $"{count} infractions au dossier"
    };

    /// <summary>
    /// The stretch booked into the dispatcher's cell: "<c>cargo · reste <paramref name="remainingKm"/> · GPS <paramref name="eta"/></c>", each
    /// part only if known.
    /// </summary>
    /// <remarks>
    /// The distance and arrival arrive already formatted; a blank or "—" figure is left out.
    /// </remarks>
    public static string RouteLine(string cargo, string remainingKm, string eta)
    {
        List<string> parts = [];
        if (!string.IsNullOrWhiteSpace(cargo))
        {
            parts.Add(cargo.Trim());
        }
        if (IsGiven(remainingKm))
        {
            // The figure is appended untrimmed, unlike the cargo.
            parts.Add("reste " + remainingKm);
        }
        if (IsGiven(eta))
        {
            parts.Add("GPS " + eta);
        }
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Binds the words of each " · " part with non-breaking spaces, so a line wraps only between parts.
    /// </summary>
    public static string KeepPartsTogether(string line) =>
        string.Join(" · ", line.Split(" · ").Select(part => part.Replace(' ', '\u00A0')));

    /// <summary>
    /// The one sentence that closes the weeks page's driving summary, or the line that
    /// says nothing has been driven yet.
    /// </summary>
    public static string WeekDrivingLine(IEnumerable<WeekDay> week)
    {
        // Future days and days without data are left out of both the total and the day count.
        List<WeekDay> passed = week.Where(day => day.HasData && !day.IsFuture).ToList();
        long minutes = passed.Sum(day => day.DrivingMinutes);
        // Days passed but with no minutes driven still give the "nothing driven" line.
        return passed.Count > 0 && minutes > 0
            ? $"Cette semaine : {Messages.FormatGameDuration(minutes)} de conduite en {passed.Count} jour{(passed.Count > 1 ? "s" : string.Empty)}."
            : "Rien de conduit cette semaine pour l'instant.";
    }

    /// <summary>
    /// A dash placeholder counts as unknown, just like a blank.
    /// </summary>
    private static bool IsGiven(string figure) => !string.IsNullOrWhiteSpace(figure) && figure != "—";

    /// <summary>
    /// Whether the strip wears its alert tint: something needs the driver's eye right now.
    /// </summary>
    public static bool IsAlert(bool hoursAreOver, bool isOverLimit, bool hasFreshFine, bool isSuspended) =>
        hoursAreOver || isOverLimit || hasFreshFine || isSuspended;
}
