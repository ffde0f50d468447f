/*
 * Headline totals of one save; only Loans and LoanAmount are non-nullable.
 */
namespace EvsaNex.Core.Saves;

public sealed record SaveSummary(long? Money, long? Experience, long? GameMinutes, int? Trucks, int? Garages, int? Drivers, int Loans, long LoanAmount);
