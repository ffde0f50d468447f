namespace EvsaNex.Core.IO;

/// <summary>
/// Where the key in use came from, for whoever reads the file after the run.
/// </summary>
public enum PseudonymKeyOrigin
{
	/// <summary>The file had a key and gave it back.</summary>
	Loaded,

	/// <summary>No key, and one was created and written.</summary>
	Created,

	/// <summary>The saved one was replaced by a fresh one.</summary>
	Replaced,

	/// <summary>The key holds for this run only.</summary>
	ThisRunOnly,
}
