namespace EvsaNex.Core.Community
{
    /// <summary>
    /// What the Réseau must know about THE EVENT CURRENTLY IN PROGRESS — a community-wide
    /// goal, not a driver, so it is held apart from <see cref="MyEventStanding"/> (a caller's
    /// own rank).
    ///
    /// It exists so the Réseau can say a marathon benefits the association — and say it
    /// ONLY while one really is in progress, never in the silence between two. <c>Active</c>
    /// gates every sentence built on it.
    ///
    /// <c>Board</c> defaults to nothing: a Réseau that never asks, or a server answering
    /// before it knew the board, both mean the same — no board yet — and a default lets the
    /// board land without disturbing a single caller ahead of it.
    /// </summary>
    public sealed record EventView(
        bool Active,
        string? Id = null,
        string? Phase = null,
        EventText? Name = null,
        EventText? Lead = null,
        EventText? Rules = null,
        DateTimeOffset? StartsAt = null,
        DateTimeOffset? EndsAt = null,
        DateTimeOffset? FinalAt = null,
        IReadOnlyList<EventPrize>? Prizes = null,
        EventVideo? Video = null,
        int TopShown = 3,
        IReadOnlyList<EventBoardLine>? Board = null,
        int Ranked = 0,
        DateTimeOffset? BuiltAt = null,
        EventText? BoardSubtitle = null)
    {
        /// <summary>
        /// The single inactive value: every optional field stays null or at its default, so nothing
        /// about an event can be said from it. Board stays null and Ranked stays 0, meaning no
        /// board yet rather than an empty one. TopShown keeps 3 even here, so a caller reading it
        /// needs no special case for the inactive state.
        /// </summary>
        public static EventView None { get; } = new(false);
    }

    /// <summary>
    /// THE CALLER'S own place in the event in progress — the only marathon fact that is
    /// about a driver rather than about the community.
    ///
    /// <c>Rank</c> is deliberately null and not 0: None means "ranked nowhere" and must be
    /// distinguishable from first place.
    /// <c>Km</c> is in kilometres, as everywhere a km meets a human here.
    /// </summary>
    public sealed record MyEventStanding(
        bool Active,
        string? Id = null,
        string? Phase = null,
        int? Rank = null,
        double Km = 0,
        int Deliveries = 0,
        bool Verified = false);
}
