namespace EvsaNex.Core.IO;

/// <summary>
/// What a reading of a guarded file found, and where the file is kept when it was not loaded.
/// </summary>
/// <param name="Outcome">How the read was settled.</param>
/// <param name="KeptAt">Where the file is now: the file itself, or the name it was set aside under; null when there is none.</param>
public sealed record FileRead(FileReadOutcome Outcome, string? KeptAt = null)
{
    /// <summary>
    /// False while the file on disk must not be written over: it is locked by another program,
    /// or it comes from a newer build.
    /// </summary>
    public bool MaySave => Outcome is not (FileReadOutcome.Locked or FileReadOutcome.Newer);
}
