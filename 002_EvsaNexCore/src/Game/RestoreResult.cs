/*
 * Holds the outcome of setting cvars back from a kept copy: which were restored, which were kept
 * as the player's or unproven, and which copies remain.
 */
namespace EvsaNex.Core.Game;

public sealed record RestoreResult(
    bool HadCopy,
    IReadOnlyList<string> Restored,
    IReadOnlyList<string> ChangedByPlayer,
    IReadOnlyList<string> Unproven,
    IReadOnlyList<string> CopiesKept)
{
    /// <summary>
    /// Used when no kept copy exists, so every list is empty.
    /// </summary>
    public static readonly RestoreResult NoCopy = new(false, [], [], [], []);

    public string LogText => $"had copy {HadCopy}; restored [{string.Join(", ", Restored)}]; kept as changed by the player [{string.Join(", ", ChangedByPlayer)}];"
        + $" kept as unproven [{string.Join(", ", Unproven)}]; copies kept [{string.Join(", ", CopiesKept)}]";

    /// <summary>
    /// HadCopy is true if any result had one; lists are joined in order and duplicates stay. An
    /// empty collection gives false and empty lists.
    /// </summary>
    public static RestoreResult Combine(IReadOnlyCollection<RestoreResult> results) => new(
        results.Any(static result => result.HadCopy),
        [.. results.SelectMany(static result => result.Restored)],
        [.. results.SelectMany(static result => result.ChangedByPlayer)],
        [.. results.SelectMany(static result => result.Unproven)],
        [.. results.SelectMany(static result => result.CopiesKept)]);
}
