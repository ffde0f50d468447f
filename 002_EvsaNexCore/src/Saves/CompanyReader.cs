/*
 * Builds a company snapshot from a flat list of units that refer to one another by name. Read
 * indexes units by name, follows the economy unit's bank and player references, and resolves loan,
 * driver and profit-log names through that index. Items lists an array's referenced names in index
 * order.
 */
using System.Globalization;
using System.Linq;

namespace EvsaNex.Core.Saves;

public static class CompanyReader
{
    public static CompanySnapshot Read(IReadOnlyList<SiiUnit> units, DateTimeOffset at, string profile)
    {
        // When names repeat, only the first unit is kept, so later units with that name are never
        // reached by reference.
        var byName = units.GroupBy(unit => unit.Name, StringComparer.Ordinal).ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);
        var economy = units.FirstOrDefault(unit => unit.Type == "economy");
        // The economy's named reference is used first; if it is absent or names no unit, the first
        // bank-typed unit is used, or null if none exists.
        var bank = economy?.Text("bank") is { } bankName && byName.GetValueOrDefault(bankName) is { } named ? named : units.FirstOrDefault(unit => unit.Type == "bank");
        var player = economy?.Text("player") is { } playerName && byName.GetValueOrDefault(playerName) is { } companyPlayer ? companyPlayer : units.FirstOrDefault(unit => unit.Type == "player");
        // Names that resolve to no unit or to another type are dropped; a missing original amount
        // falls back to the current amount.
        var loans = Items(bank, "loans")
            .Select(byName.GetValueOrDefault)
            .Where(unit => unit?.Type == "bank_loan")
            .Select(unit => new SaveLoan(unit.Whole("amount") ?? 0, unit.Whole("original_amount") ?? unit.Whole("amount") ?? 0, Float(unit.Text("interest_rate")) ?? 0, (int)Math.Clamp(unit.Whole("duration") ?? 0, 0, 100000)))
            .ToList();
        // Garages come from every garage-typed unit rather than through a reference; status is
        // clamped to 0–100.
        var garages = units.Where(unit => unit.Type == "garage")
            .Select(unit => new SaveGarage(CityOf(unit.Name), (int)Math.Clamp(unit.Whole("status") ?? 0, 0, 100)))
            .ToList();
        var drivers = Items(player, "drivers")
            .Select(byName.GetValueOrDefault)
            .Where(unit => unit?.Type == "driver_ai")
            .Select(unit => Driver(unit!, byName))
            .ToList();
        return new CompanySnapshot(at, profile, Count(player, "trucks"), Count(player, "trailers"), garages, loans, drivers);
    }

    /// <summary>
    /// Text of '&amp;' plus eight hex digits is read as a 32-bit float bit pattern, so
    /// &amp;3f800000 gives 1.0; other text is parsed as an invariant decimal, and NaN or infinity
    /// gives null.
    /// </summary>
    public static double? Float(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        if (text.Length == 9 && text[0] == '&' && uint.TryParse(text.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var bits))
        {
            var single = BitConverter.Int32BitsToSingle((int)bits);
            return float.IsFinite(single) ? single : null;
        }
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && double.IsFinite(value) ? value : null;
    }

    private static SaveDriver Driver(SiiUnit unit, IReadOnlyDictionary<string, SiiUnit> byName)
    {
        // Sums come from entries reached through the driver's log reference; with no log, every
        // sum and the count are 0.
        var log = unit.Text("profit_log") is { } name ? byName.GetValueOrDefault(name) : null;
        var entries = Items(log, "stats_data").Select(byName.GetValueOrDefault).Where(entry => entry?.Type == "profit_log_entry").ToList()!;
        return new SaveDriver(unit.Name, CityOf(unit.Text("hometown") ?? string.Empty), CityOf(unit.Text("current_city") ?? string.Empty), entries.Sum(entry => entry.Whole("revenue") ?? 0), entries.Sum(entry => entry.Whole("wage") ?? 0), entries.Sum(entry => entry.Whole("maintenance") ?? 0), entries.Sum(entry => entry.Whole("fuel") ?? 0), entries.Sum(entry => entry.Whole("distance") ?? 0), entries.Count);
    }

    private static IEnumerable<string> Items(SiiUnit? unit, string array)
    {
        if (unit is null) return Array.Empty<string>();
        // Keys such as loans[3] are sorted on the bracketed number, so loans[10] follows loans[2],
        // and an unparsable index sorts last.
        return unit.Attributes
            .Where(pair => pair.Key.StartsWith(array + "[", StringComparison.Ordinal) && pair.Value is { Length: > 0 } && pair.Value != "null")
            .OrderBy(pair => int.TryParse(pair.Key.AsSpan(array.Length + 1, pair.Key.Length - array.Length - 2), out var index) ? index : int.MaxValue)
            .Select(pair => pair.Value);
    }

    private static int? Count(SiiUnit? unit, string array)
    {
        // A whole-number attribute under the array's own name is used as the count and clamped;
        // otherwise elements are counted.
        if (unit?.Whole(array) is { } value) return (int)Math.Clamp(value, 0, 100000);
        return unit is null ? null : Items(unit, array).Count();
    }

    private static string CityOf(string name)
    {
        // Keeps the text after the last dot, so a.b.city gives city.
        return name.Contains('.', StringComparison.Ordinal) ? name[(name.LastIndexOf('.') + 1)..] : name;
    }
}
