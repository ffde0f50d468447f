namespace EvsaNex.Core.Game;

/// <summary>
/// The file formats the game uses for its own .sii data files, told apart by their first bytes.
/// </summary>
public enum ProfileSiiFormat
{
	/// <summary>The file does not exist.</summary>
	Missing,

	/// <summary>The encrypted .sii format.</summary>
	Encrypted,

	/// <summary>The binary .sii format.</summary>
	Binary,

	/// <summary>The plain text .sii format.</summary>
	Text,

	/// <summary>Anything else: not one of the formats listed here (an empty file is the commonest case).</summary>
	Unknown,
}
