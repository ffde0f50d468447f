namespace EvsaNex.Core.Game;

/// <summary>
/// Reads a module's product version - the string Windows shows under Details in the file's
/// Properties. Behind an interface so installation status, detection and variant logic can be
/// settled against fake version data everywhere else. Returns null when the file is missing or
/// carries no version resource, rather than throwing: the caller's fallback is not an error. The
/// Win32 call stays in the platform layer.
/// </summary>
public interface IFileVersionReader
{
	/// <summary>The module's product version, or null when it cannot be read.</summary>
	string? GetProductVersion(string exePath);
}
