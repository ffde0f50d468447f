namespace EvsaNex.Core.Game;

/// <summary>State of a configuration's convoy cvar, from a caller's point of view.</summary>
public enum ConvoySizeState
{
    /// <summary>The configuration does not name the cvar at all.</summary>
    Absent,

    /// <summary>The cvar is present but the value is not a number.</summary>
    Unreadable,

    /// <summary>The value is below the minimum this game run supports.</summary>
    BelowMinimum,

    /// <summary>The value is within the supported range.</summary>
    Ok,
}

/// <param name="State">Where the convoy cvar stands.</param>
/// <param name="CurrentValue">Its value as read, when there is one.</param>
public sealed record ConvoySizeCheck(ConvoySizeState State, string? CurrentValue);
