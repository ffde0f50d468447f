namespace EvsaNex.Core.Saves;

///<summary>Whether a save's files are ordinary game data or recognised opaque blobs.</summary>
public enum SaveContent
{ Text, Binary, Unknown }
