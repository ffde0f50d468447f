namespace EvsaNex.Core.IO;

/// <summary>
/// How a file read was settled.
/// </summary>
public enum FileReadOutcome
{
	/// <summary>Nothing read this time.</summary>
	NotRead,

	/// <summary>The file was read.</summary>
	Loaded,

	/// <summary>The file does not exist.</summary>
	Missing,

	/// <summary>The file was open in another program: it will be re-read once that program lets go.</summary>
	Locked,

	/// <summary>The file was set aside under another name.</summary>
	SetAside,

	/// <summary>The file already named a later version than this build.</summary>
	Newer,
}
