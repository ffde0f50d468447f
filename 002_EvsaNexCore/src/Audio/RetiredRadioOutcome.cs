namespace EvsaNex.Core.Audio;

/// <summary>
/// What removing the retired radio's copy of the custom song came to in the game's music folder.
/// </summary>
public enum RetiredRadioOutcome
{
	/// <summary>The copy sat in the library's own folder and is gone now.</summary>
	Removed,

	/// <summary>There was no copy there.</summary>
	NotThere,

	/// <summary>The game is running: the copy is left until it closes.</summary>
	GameRunning,

	/// <summary>A file is there whose header is not MP3: the game's own track, not the copy.</summary>
	NoFile,

	/// <summary>A file is there whose header is MP3 but whose tags say otherwise: left in place.</summary>
	UnexpectedFormat,

	/// <summary>The copy could not be removed from its folder (open in another program, permissions): left in place.</summary>
	Failed,
}
