namespace EvsaNex.Core.Journal;

///<summary>Which kind of duty a sample logbook entry shows.</summary>
public enum SampleDutyKind
{
  /// <summary>
  /// Each value picks which kind of duty a sample entry is built to show.
  /// </summary>
  Road,
  Amber,
  Inspection,
  NextDay,
  StartNoGame,
  StartStopped,
  StartWithJob,
  ClosedDay,
  ArrivedNoJob,
  InspectedNoJob
}
