/*
 * Five categories of expense, with Other as the catch-all beyond fines, tolls, crossings and
 * penalties.
 */
namespace EvsaNex.Core.Journal;

public enum ExpenseKind
{ Fines, Tolls, Crossings, Penalties, Other }
