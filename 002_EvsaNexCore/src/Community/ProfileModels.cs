/*
 * Immutable records hold reward consent, slot, draw, prize, question and answer data; a slot may
 * nest a draw view, and a draw view may nest a prize view.
 */
namespace EvsaNex.Core.Community;

/// <summary>
/// Eligible stays false unless the caller sets it.
/// </summary>
public sealed record RewardConsentRequest(
    int Version,
    bool Eligible = false);

public sealed record RewardSlot(
    string State,
    string Day,
    int ChancePpm,
    RewardDrawView? Result);

public sealed record RewardDrawView(
    long Seq,
    string DrawnOn,
    string Day,
    string Kind,
    int ChancePpm,
    int RollPpm,
    string Outcome,
    RewardPrizeView? Prize,
    string Commitment,
    DateTimeOffset At = default,
    string Salt = "");

/// <summary>
/// Review is "approved" and ReleaseAt is null unless a value is given.
/// </summary>
public sealed record RewardPrizeView(
    long DrawSeq,
    string GameName,
    string Platform,
    bool Revealed,
    string Review = "approved",
    DateTimeOffset? ReleaseAt = null);

public sealed record PrizeQuestion(long DrawSeq, string Question, bool Passed);

/// <summary>
/// Answer is nullable, so a request may carry no answer.
/// </summary>
public sealed record PrizeAnswer(int? Answer);
