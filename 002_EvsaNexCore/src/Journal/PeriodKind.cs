namespace EvsaNex.Core.Journal;

///<summary>The length of a logbook period.</summary>
public enum PeriodKind
{ Week, Month }
