namespace EvsaNex.Core.Journal;

///<summary>A note attached to a fine ticket.</summary>
public enum TicketNote
{
  /// <summary>
  /// None means the ticket has no note attached.
  /// </summary>
  None,
  FirstOfKind,
  NoMeasure,
  UnderGrid,
  BeyondGrid,
  NotMapped,
  NotFromGame,
  Voided
}
