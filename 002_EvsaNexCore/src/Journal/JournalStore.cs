/*
 * Reads and writes the journal state as JSON under root/journal/account and upgrades whatever
 * comes back. It also keeps a per-day, per-profile ledger of deliveries, money, fines, refuels and
 * balances. Every booking method finds or creates its row through RowFor, which keeps rows in
 * ascending day order and caps their number. Prepare fills an empty ledger once from the journal's
 * lists. MoveUnnamed later gives rows booked without a profile to a named key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Journal;

public sealed class JournalStore
{
    /// <summary>
    /// Base for both the journal folder and the telemetry folder that Erase clears.
    /// </summary>
    string _root;

    public const string FileName = "journal.json";
    public const string FolderName = "journal";

    readonly GuardedJsonFile _file;

    public JournalStore(string root, string account)
    {
        _root = root;
        _file = new GuardedJsonFile(
            Path.Combine(_root, FolderName, account, FileName),
            null,
            null);
    }

    internal static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new TolerantEnumConverter() },
    };

    public string FilePath => _file.Path;
    public bool Exists => File.Exists(FilePath);
    public string TelemetryFolder => Path.Combine(_root, "telemetry");
    public FileRead LastRead => _file.LastRead;

    /// <summary>
    /// The first predicate flags a document newer than this code and the second accepts the current
    /// version. Any outcome other than Loaded, or a null result, yields a fresh state. Upgrade runs
    /// in both cases, so callers always get a state with DutyDay set and Format at least 1.
    /// </summary>
    public JournalState Load()
    {
        JournalState? loaded = _file.Read<JournalState>(
            JsonOptions,
            read => read.Version > JournalState.CurrentVersion,
            read => read.Version == JournalState.CurrentVersion);

        JournalState state = LastRead.Outcome is FileReadOutcome.Loaded && loaded is not null
            ? loaded
            : new JournalState();
        state.Upgrade();
        return state;
    }

    public bool Save(JournalState state) => _file.TryWrite(state, JsonOptions);

    /// <summary>
    /// Deletes only the files directly inside the telemetry folder, leaving any subfolders, and
    /// skips the loop when the folder is absent.
    /// </summary>
    public void Erase()
    {
        _file.Delete();
        if (!Directory.Exists(TelemetryFolder)) return;
        foreach (string path in Directory.EnumerateFiles(TelemetryFolder))
            AtomicFile.TryDelete(path);
    }
}

/// <summary>
/// One day's totals for one profile key, with Day as a yyyy-MM-dd string. Book subtracts cost
/// amounts, so a fine move of -500 shows here as Fines 500.
/// </summary>
public sealed class LedgerDay
{
    public string Day { get; set; } = string.Empty;
    public string? Profile { get; set; }

    public int Deliveries { get; set; }
    public int Cancelled { get; set; }
    public double DistanceKm { get; set; }
    public double Tonnes { get; set; }
    public long Revenue { get; set; }
    public long Fines { get; set; }
    public long Tolls { get; set; }
    public long Crossings { get; set; }
    public long Penalties { get; set; }
    public long OtherIncome { get; set; }
    public long OtherExpenses { get; set; }
    public Dictionary<string, long> FinesByOffence { get; set; } = [];

    public Dictionary<string, int> FineCountByOffence { get; set; } = [];
    public double RefuelLitres { get; set; }
    public long? ClosingBalance { get; set; }

    /// <summary>
    /// Merges another row into this one: numbers are summed and per-offence entries added key by
    /// key. This row's ClosingBalance wins when set, and the other's is used only to fill a null.
    /// </summary>
    public void Add(LedgerDay other)
    {
        Deliveries += other.Deliveries;
        Cancelled += other.Cancelled;
        DistanceKm += other.DistanceKm;
        Tonnes += other.Tonnes;
        Revenue += other.Revenue;
        Fines += other.Fines;
        Tolls += other.Tolls;
        Crossings += other.Crossings;
        Penalties += other.Penalties;
        OtherIncome += other.OtherIncome;
        OtherExpenses += other.OtherExpenses;
        RefuelLitres += other.RefuelLitres;
        ClosingBalance ??= other.ClosingBalance;
        foreach ((string earned, long amount) in other.FinesByOffence)
            FinesByOffence[earned] = FinesByOffence.GetValueOrDefault(earned) + amount;
        foreach ((string type, int count) in other.FineCountByOffence)
            FineCountByOffence[type] = FineCountByOffence.GetValueOrDefault(type) + count;
    }
}

// Daily totals per profile, kept as a record of their own because the journal's
// lists they are built from are pruned.
public static class Ledger
{
    /// <summary>
    /// Once exceeded, the oldest rows are dropped from the front of the list.
    /// </summary>
    public const int MaxRows = 6000;

    // The day of a fact in the offset the week rules use.
    public static string DayOf(DateTimeOffset at, WeekRules week) =>
        at.ToOffset(week.Offset).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// The inverse of DayOf: midnight of that day at the week rules' offset. ParseExact throws if
    /// the text is not in that exact format.
    /// </summary>
    public static DateTimeOffset StartOf(string day, WeekRules week) =>
        new(DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture), week.Offset);

    // Returns the row for a day and profile, creating it in day order when missing.
    public static LedgerDay RowFor(JournalState state, string day, string? profile)
    {
        List<LedgerDay> ledger = state.Ledger ??= [];
        // Rows store the normalised profile key, and a null profile stays null, giving an unnamed
        // row.
        string? key = profile is null ? null : ProfileLocator.KeyOf(profile);

        // Rows are kept in day order, so the search starts from the newest end.
        for (int i = ledger.Count - 1; i >= 0; i--)
        {
            LedgerDay row = ledger[i];
            if (row.Day == day && row.Profile == key) return row;
            if (string.CompareOrdinal(row.Day, day) < 0) break;
        }
        LedgerDay created = new() { Day = day, Profile = key };
        // The new row goes after the last row whose day is not later, so it follows same-day rows
        // of other profiles. With no such row, -1 + 1 puts it at the front.
        int insert = ledger.FindLastIndex(row => string.CompareOrdinal(row.Day, day) <= 0) + 1;
        ledger.Insert(insert, created);
        if (ledger.Count > MaxRows) ledger.RemoveRange(0, ledger.Count - MaxRows);
        return created;
    }

    public static void Book(JournalState state, WeekRules week, MoneyKind kind,
        DateTimeOffset at, long amount, string? profile)
    {
        LedgerDay day = RowFor(state, DayOf(at, week), profile);
        // Kinds without a case change nothing, although RowFor has already created the row.
        switch (kind)
        {
            case MoneyKind.Delivery: day.Revenue += amount; break;
            case MoneyKind.GameFine: day.Fines -= amount; break;
            case MoneyKind.Tollgate: day.Tolls -= amount; break;
            case MoneyKind.Ferry or MoneyKind.Train: day.Crossings -= amount; break;
            case MoneyKind.CancelPenalty: day.Penalties -= amount; break;
            case MoneyKind.Unexplained:
                // A positive amount is income; a negative one is stored as a positive expense.
                if (amount > 0) day.OtherIncome += amount; else day.OtherExpenses -= amount;
                break;
        }
    }

    public static void BookDelivery(JournalState state, WeekRules week, Trip trip)
    {
        LedgerDay day = RowFor(state, DayOf(trip.At, week), trip.Profile);
        day.Deliveries++;
        day.DistanceKm += trip.DistanceKm;
        day.Tonnes += trip.MassKg / 1000d;
    }

    public static void BookCancelled(JournalState state, WeekRules week, Trip trip) =>
        RowFor(state, DayOf(trip.At, week), trip.Profile).Cancelled++;

    // Only positive amounts are booked by offence type.
    public static void BookFineType(JournalState state, WeekRules week, DateTimeOffset at,
        string type, long amount, string? profile)
    {
        if (amount <= 0) return;
        LedgerDay day = RowFor(state, DayOf(at, week), profile);
        day.FinesByOffence[type] = day.FinesByOffence.GetValueOrDefault(type) + amount;
        // The count rises by one per booking, independent of the amount.
        day.FineCountByOffence[type] = day.FineCountByOffence.GetValueOrDefault(type) + 1;
    }

    public static void BookRefuel(JournalState state, WeekRules week, DateTimeOffset at,
        double litres, string? profile) =>
        RowFor(state, DayOf(at, week), profile).RefuelLitres += Math.Max(0, litres);

    public static void BookBalance(JournalState state, WeekRules week, BankReading reading)
    {
        LedgerDay day = RowFor(state, DayOf(reading.At, week), reading.Profile);
        // The last reading booked for a day overwrites earlier ones, which is why Prepare books
        // readings in time order.
        day.ClosingBalance = reading.Balance;
    }

    // Builds the ledger once from what the journal's lists still hold, when a
    // journal without one is opened. A journal already holding a ledger is left alone.
    public static bool Prepare(JournalState state, JournalRules rules,
        int maxTrips, int maxMoves)
    {
        if (state.Ledger is not null) return false;
        state.Ledger = [];
        WeekRules week = rules.Week;
        // Maps each offence Id that carried a positive game fine to its type; where an Id repeats,
        // the first offence's type is kept.
        Dictionary<string, string> earned = state.Offences
            .Where(offence => offence.GameFine > 0)
            .GroupBy(offence => offence.Id)
            .ToDictionary(group => group.Key, group => group.First().Type);
        foreach (MoneyMove move in state.Moves)
        {
            Book(state, week, move.Kind, move.At, move.Amount, move.Profile);
            // Fine moves are matched to offences by Id, and the amount is negated so a -300 move
            // is booked as 300 under its type. A move whose negation is not positive is dropped by
            // BookFineType.
            if (move.Kind is MoneyKind.GameFine && earned.TryGetValue(move.Id, out string? type))
                BookFineType(state, week, move.At, type, -move.Amount, move.Profile);
        }
        // Trips with any other outcome leave no trace in the ledger.
        foreach (Trip trip in state.Trips)
            if (trip.Outcome is TripOutcome.Delivered) BookDelivery(state, week, trip);
            else if (trip.Outcome is TripOutcome.Cancelled) BookCancelled(state, week, trip);
        foreach (BankReading reading in state.Bank.OrderBy(reading => reading.At))
            BookBalance(state, week, reading);

        // When either list is full it may have been pruned, so the ledger is only
        // complete from the later of their oldest entries.
        bool truncated = state.Moves.Count >= maxMoves || state.Trips.Count >= maxTrips;
        // Example: with moves full and their first entry on the 3rd while trips start on the 7th,
        // LedgerSince becomes the 7th.
        state.LedgerSince = truncated
            ? new[] { state.Moves.FirstOrDefault()?.At, state.Trips.FirstOrDefault()?.At }
                .Where(at => at is not null).Max()
            : null;
        return true;
    }

    // Hands rows booked under no profile to the given key, merging each into that
    // key's row for the same day where one already exists.
    public static bool MoveUnnamed(JournalState state, string key)
    {
        List<LedgerDay>? ledger = state.Ledger;
        // Returns false when there is nothing to move, so callers can tell whether the ledger
        // changed.
        if (ledger is null || !ledger.Any(row => row.Profile is null)) return false;
        // Iterates over a copy because merged rows are removed from the ledger inside the loop.
        foreach (LedgerDay unnamed in ledger.Where(row => row.Profile is null).ToList())
        {
            // The key is matched as given, without the ProfileLocator.KeyOf step that RowFor
            // applies.
            LedgerDay? existing = ledger.FirstOrDefault(row => row.Day == unnamed.Day && row.Profile == key);
            // Relabelling in place keeps the row where it sits, so day order holds.
            if (existing is null) unnamed.Profile = key;
            else
            {
                existing.Add(unnamed);
                ledger.Remove(unnamed);
            }
        }
        return true;
    }
}
