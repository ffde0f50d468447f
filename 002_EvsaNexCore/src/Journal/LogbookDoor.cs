namespace EvsaNex.Core.Journal;

///<summary>What the logbook shows when opened.</summary>
public enum LogbookDoor
{ Pages, PrivacyScreen }
