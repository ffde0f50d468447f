namespace EvsaNex.Core.Mods;

///<summary>Where one optional author file stands in the game's mods folder.</summary>
public enum OptionalModState
{ Absent, UpToDate, Different }
