namespace EvsaNex.Core.Community.Rankings;

public sealed partial record RankingReason
{
    /// <summary>
    /// Only needs waiting: the setting is already right and its delay has not run out yet. Every
    /// other reason asks something of the member.
    /// </summary>
    public bool IsWait => Code is RankingReasonCodes.FinesWaiting or RankingReasonCodes.MainWaiting;
}
