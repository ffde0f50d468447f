namespace EvsaNex.Core.Community.Rankings;

using EvsaNex.Core.Game;

/// <summary>
/// A ranking category : an experience level combined with a SYNC state. The public word is the
/// experience followed by "sync" or "nonsync" — "arcade/sync", "semi/nonsync", and so on.
/// </summary>
public readonly record struct RankingCategory(Experience Experience, bool NonSync)
{
    /// <summary>Every category, two per experience level : sync first, then nonsync.</summary>
    public static IReadOnlyList<RankingCategory> All { get; } = [..
        from experience in Enum.GetValues<Experience>()
        from nonSync in new bool[] { false, true }
        select new RankingCategory(experience, nonSync)];

    /// <summary>The public word for this category, e.g. "semi/nonsync".</summary>
    public string Word { get => WordOf(Experience) + "/" + (NonSync ? "nonsync" : "sync"); }

    /// <summary>
    /// Returning Word means string interpolation and logging produce the public word, which
    /// TryParse reads back.
    /// </summary>
    public override string ToString() => this.Word;

    /// <summary>True if this category is equal to or more stringent than <paramref name="other"/> : a
    /// stricter category qualifies for a looser one.</summary>
    public bool IsAtLeast(RankingCategory other)
        => this.Experience >= other.Experience && (this.NonSync || !other.NonSync);

    /// <summary>The looser of the two categories : the one a record in both is entered in.</summary>
    public RankingCategory Min(RankingCategory other) => new(
        this.Experience < other.Experience ? this.Experience : other.Experience,
        this.NonSync && other.NonSync);

    /// <summary>The public word of an experience level.</summary>
    public static string WordOf(Experience experience) => experience switch {
        Experience.Arcade => "arcade",
        Experience.Normal => "normal",
        Experience.Semi => "semi",
        _ => "realistic" };

    /// <summary>The experience level of a public word, if valid.</summary>
    public static Experience? ExperienceOf(string word) => word switch {
        "arcade" => Experience.Arcade,
        "normal" => Experience.Normal,
        "semi" => Experience.Semi,
        "realistic" => Experience.Realistic,
        _ => null };

    /// <summary>Maps the driving preset a player reports in a finish : the normal, semi-realistic and
    /// realistic presets map onto their own experience level, anything else (or no preset) counts as
    /// arcade.</summary>
    public static Experience ExperienceOf(DrivingPreset? preset) => preset switch {
        DrivingPreset.Normal => Experience.Normal,
        DrivingPreset.SemiRealistic => Experience.Semi,
        DrivingPreset.Realistic => Experience.Realistic,
        _ => Experience.Arcade };

    /// <summary>Parses a public word, e.g. "semi/nonsync".</summary>
    public static bool TryParse(string? word, out RankingCategory category)
    {
        // An out parameter must be set on every path, so failures leave the default value here.
        // Callers must rely on the return value, not on category.
        category = default;
        // A null word gives null parts and is rejected the same way as a malformed one. An empty
        // word gives a single part.
        var parts = word?.Split('/');
        // Matching is exact and case-sensitive, so "Arcade/sync" fails. A word with extra slashes,
        // like "semi/sync/x", splits into three parts and is rejected.
        if (parts == null || parts.Length != 2 || ExperienceOf(parts[0]) is not { } experience)
            return false;
        // Only the two exact lowercase suffixes are accepted. Anything else, including an empty
        // suffix as in "semi/", fails.
        if (parts[1] is not ("sync" or "nonsync"))
            return false;
        // This inverts Word, so TryParse(c.Word) gives back c for every entry of All.
        category = new RankingCategory(experience, parts[1] == "nonsync");
        return true;
    }

    /// <summary>Parses a public word, or null.</summary>
    public static RankingCategory? Parse(string? word) => TryParse(word, out var category) ? category : null;

    /// <summary>True for a word holding a valid category, e.g. "arcade/sync".</summary>
    public static bool IsCategoryWord(string word) => All.Any(category => category.Word == word);
}
