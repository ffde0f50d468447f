namespace EvsaNex.Core.Community;

/// <summary>
/// One row of an event's board, whatever columns the ruleset ranks its drivers on.
/// </summary>
/// <param name="Rank">The row's position in the ranking.</param>
/// <param name="Place">The rank in its own terms, as the ruleset phrases it.</param>
/// <param name="Name">The pilot.</param>
/// <param name="Detail">The line of supporting information.</param>
/// <param name="Mark">The score the drivers rank on.</param>
/// <param name="Prize">The prize this place holds, empty when none does.</param>
/// <param name="IsYou">Whether the row is the reader's own.</param>
public sealed record EventBoardRow(
    int Rank, string Place, string Name, string Detail, string Mark, string Prize, bool IsYou);
