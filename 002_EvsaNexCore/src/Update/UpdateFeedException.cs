namespace EvsaNex.Core.Update;

/// <summary>Raised when the update feed cannot be read or is refused.</summary>
public sealed class UpdateFeedException(string reason, Exception? inner = null) : Exception(reason, inner)
{
    /// <summary>Why, in words shown to the member after a manual check.</summary>
    public string Reason { get; } = reason;
}
