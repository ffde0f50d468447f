namespace EvsaNex.Core.Journal;

///<summary>Which span of time the ledger totals cover.</summary>
public enum LedgerPeriod
{ Week, Month, Career }
