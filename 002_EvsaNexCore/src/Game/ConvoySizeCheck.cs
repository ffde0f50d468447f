namespace EvsaNex.Core.Game;

/// <param name="State">Where the convoy cvar stands.</param>
/// <param name="CurrentValue">Its value as read, when there is one.</param>
public sealed record ConvoySizeCheck(ConvoySizeState State, string? CurrentValue);
