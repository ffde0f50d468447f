namespace EvsaNex.Core.Game;

/// <summary>
/// The user's Documents folder, through the shell that owns the location: wherever the user has
/// moved it, whatever language it is named in. The Win32 call stays in the platform layer; returning
/// null is not an error to surface.
/// </summary>
public interface IKnownFolders
{
	/// <summary>The Documents folder, or null when the shell does not know one.</summary>
	string? GetDocumentsPath();
}
