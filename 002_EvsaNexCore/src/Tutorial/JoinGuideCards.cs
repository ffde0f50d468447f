namespace EvsaNex.Core.Tutorial;

/// <summary>
/// The facts behind the "check the practical details" cards (<see cref="JoinGuideStep"/>).
/// </summary>
public sealed record JoinGuideFacts(bool ChecksReady, int ModsMissing, int OtherBlocking, int Progress);

/// <summary>
/// PointsAt and its label are both optional: a card may point at nothing on screen.
/// </summary>
public sealed record JoinGuideCard(
    JoinGuideStep Step,
    string Kicker,
    string Title,
    string Text,
    IReadOnlyList<string> Lines,
    string? PointsAt,
    string? PointsAtLabel);
