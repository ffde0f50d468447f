using System.Text.Json;
using EvsaNex.Core.Api;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// The boards a store sampled, in the shape they live on disk: standing.json
/// plus every leaderboard file.
/// </summary>
/// <param name="Ranking">The snapshot's standing for this player.</param>
/// <param name="You">The player's uuid.</param>
/// <param name="Boards">Every leaderboard page, keyed by file name.</param>
public sealed record BoardSample(
    RankingView Ranking,
    string You,
    IReadOnlyDictionary<string, CommunityLeaderboard> Boards)
{
    /// <summary>
    /// Mirrors standing.json's shape, so the file deserializes straight into it before its fields
    /// are spread onto the sample.
    /// </summary>
    private sealed record Standing(
        string You,
        RankingView Ranking);

    /// <summary>The file-name convention the boards folder uses for a filter's page.</summary>
    public static string FileName(BoardFilter filter) => filter.IsAll
        ? "leaderboard.json"
        : $"leaderboard_{filter.Category?.Replace('/', '-') ?? "all"}_{filter.Verified ?? "all"}.json";

    /// <summary>The page sampled for the filter, or null when this sample never kept it.</summary>
    public CommunityLeaderboard? Board(BoardFilter filter) =>
        Boards.GetValueOrDefault(FileName(filter));

    /// <summary>
    /// Reads a folder back. standing.json is required; every leaderboard file
    /// the folder holds becomes a page.
    /// </summary>
    public static BoardSample Load(string folder)
    {
        // A missing standing.json throws from File.ReadAllText, and a file holding JSON null
        // throws here, so a sample is never built without a standing.
        var standing = JsonSerializer.Deserialize<Standing>(
            File.ReadAllText(Path.Combine(folder, "standing.json")), ApiJson.Options)
            ?? throw new InvalidDataException("standing.json is empty.");

        // The pattern also matches the unfiltered "leaderboard.json". Keys are bare file names
        // compared ordinally, so Board finds a page only when FileName produces exactly the same
        // name, case included.
        var boards = Directory.EnumerateFiles(folder, "leaderboard*.json")
            .ToDictionary(
                Path.GetFileName,
                path => JsonSerializer.Deserialize<CommunityLeaderboard>(
                           File.ReadAllText(path), ApiJson.Options)
                       ?? throw new InvalidDataException(Path.GetFileName(path) + " is empty."),
                StringComparer.Ordinal);

        // Ranking and You come from standing.json alone; no leaderboard page feeds them.
        return new BoardSample(standing.Ranking, standing.You, boards);
    }
}
