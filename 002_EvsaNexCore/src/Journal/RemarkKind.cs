namespace EvsaNex.Core.Journal;

///<summary>What a logbook line says happened.</summary>
public enum RemarkKind
{
  /// <summary>
  /// Always the first line of a trip; the lines after it follow from it.
  /// </summary>
  JobStarted,
  Delivered,
  Cancelled,
  Fine,
  Refuel,
  Toll,
  Ferry,
  Train,
  Sleep
}
