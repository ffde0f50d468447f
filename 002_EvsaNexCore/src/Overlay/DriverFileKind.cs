namespace EvsaNex.Core.Overlay;

///<summary>Which list a row's share-file path points at — the three ride together.</summary>
public enum DriverFileKind
{ Roster, Mine, Hired }
