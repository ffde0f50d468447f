namespace EvsaNex.Core.Mods;

/// <param name="TotalBytes">0 when the total is not known.</param>
public readonly record struct DownloadProgress(long BytesReceived, long TotalBytes)
{
    /// <summary>
    /// A count beyond the total is clamped to 1; an unknown total gives 0.
    /// </summary>
    public double Fraction => TotalBytes > 0
        ? Math.Clamp((double)BytesReceived / TotalBytes, 0, 1)
        : 0;
}

public sealed class ModVerificationException(ModVerificationFailure failure, string message)
    : Exception(message)
{
    /// <summary>
    /// Lets callers tell the kind of failure apart without reading the message.
    /// </summary>
    public ModVerificationFailure Failure { get; } = failure;
}

public sealed class ModAccessDeniedException(string message, string code) : Exception(message)
{
    public string Code { get; } = code;

    /// <summary>The name of the file the access was refused for, once known.</summary>
    public string? WebName { get; set; }
}
