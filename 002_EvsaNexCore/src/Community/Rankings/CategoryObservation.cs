namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// One reading that implied the level.
/// </summary>
/// <remarks>
/// <see cref="IsDelivery"/> marks a reading taken from a delivery rather than
/// from a board row.
/// </remarks>
public sealed record CategoryObservation(
    DateTimeOffset At,
    Experience? Experience,
    bool? NonSync,
    bool IsDelivery)
{
    /// <summary>The observation a delivery's level string implies, or null when it was not one.</summary>
    public static CategoryObservation? OfDelivery(DateTimeOffset at, string levelObserved) =>
        RankingCategory.Parse(levelObserved) is { } category
            ? new CategoryObservation(at, category.Experience, category.NonSync, IsDelivery: true)
            : null;

    /// <summary>
    /// <para>
    /// The observation a board row's level string implies, or null when it
    /// carried no level at all.
    /// </para>
    /// <para>
    /// When the request it was read from offered the non-sync option, the
    /// flag is left null rather than guessed; otherwise it is false.
    /// </para>
    /// </summary>
    public static CategoryObservation? OfReading(DateTimeOffset at, string level, bool nonSyncOption) =>
        RankingCategory.Parse(level) is { } category
            ? new CategoryObservation(at, category.Experience,
                NonSync: nonSyncOption ? null : false, IsDelivery: false)
            : null;
}
