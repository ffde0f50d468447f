namespace EvsaNex.Core.IO;

/// <summary>
/// Content longer than the cap it is read under.
/// </summary>
public sealed class TooLargeException(long maxBytes)
    : IOException($"The content is larger than {maxBytes} bytes.")
{
    /// <summary>The cap that was passed.</summary>
    public long MaxBytes { get; } = maxBytes;
}
