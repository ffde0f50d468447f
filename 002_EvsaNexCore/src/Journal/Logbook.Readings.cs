using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Saves;

namespace EvsaNex.Core.Journal;

public sealed partial class Logbook
{
    #region Readings

    /// <summary>Takes one bank reading and books what the recorded moves since the previous one do not explain.</summary>
    public void ApplyBank(BankReading reading)
    {
        // Readings are compared only with the last one of the same profile, with exact string
        // equality.
        var previous = State.Bank.LastOrDefault(candidate => candidate.Profile == reading.Profile);
        if (previous is not null && reading.At <= previous.At)
        {
            return;
        }

        State.Bank.Add(reading);
        Trim(State.Bank, MaxBankReadings);
        Ledger.BookBalance(State, Rules.Week, reading);
        if (previous is null)
        {
            return;
        }

        // Moves strictly after the previous reading and up to this one, including unattributed
        // ones, explain the change; earlier Unexplained moves are left out so they are not counted
        // twice.
        var explained = State.Moves.Where(move => move.Kind != MoneyKind.Unexplained
                && move.At > previous.At && move.At <= reading.At
                && (move.Profile is null || ProfileTimeline.Same(move.Profile, reading.Profile)))
            .Sum(move => move.Amount);
        // For example, a balance going from 1000 to 1500 with 400 explained books 100 as
        // Unexplained.
        var unexplained = reading.Balance - previous.Balance - explained;
        // The id comes from the reading's second, so two profiles read in the same second would
        // share an id.
        AddMove($"bank-{reading.At.ToUnixTimeSeconds()}", reading.At, MoneyKind.Unexplained, unexplained,
            Messages.MoveUnexplained(unexplained), ProfileLocator.KeyOf(reading.Profile));
    }

    /// <summary>The company of one profile, or of all of them added together.</summary>
    public CompanySnapshot? CompanyOf(string? profile)
    {
        var companies = State.Companies.Where(pair => profile is null || ProfileTimeline.Same(pair.Key, profile))
            .Select(pair => pair.Value).ToList();
        // With one company or none there is nothing to add together, and the company is returned
        // as it is.
        if (companies.Count <= 1)
        {
            return companies.FirstOrDefault();
        }

        // A count is only known when at least one company knows it.
        int? Count(Func<CompanySnapshot, int?> count) => companies.All(company => count(company) is null)
            ? null : companies.Sum(company => count(company).GetValueOrDefault());

        return new(companies.Max(company => company.At), string.Empty,
            Count(company => company.Trucks), Count(company => company.Trailers),
            [.. companies.SelectMany(company => company.Garages)],
            [.. companies.SelectMany(company => company.Loans)],
            [.. companies.SelectMany(company => company.Drivers)]);
    }

    /// <summary>The newest bank reading of any profile.</summary>
    public BankReading? LatestBank => LatestBankOf(null);

    /// <summary>The newest bank reading of one profile, or of any when none is named.</summary>
    public BankReading? LatestBankOf(string? profile) =>
        State.Bank.Where(reading => profile is null || ProfileTimeline.Same(reading.Profile, profile))
            .MaxBy(reading => reading.At);
    #endregion
}
