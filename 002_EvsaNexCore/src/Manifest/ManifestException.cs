using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Manifest;

/// <summary>Raised when a meet manifest cannot be obtained or is unusable.</summary>
public sealed class ManifestException : Exception
{
    public ManifestException(IReadOnlyList<string> errors)
        : base(string.Join(Environment.NewLine, errors)) => Errors = errors;

    /// <summary>
    /// The messages shown to the user, one per problem; parse errors arrive here as a list.
    /// </summary>
    public IReadOnlyList<string> Errors { get; }

    /// <summary>
    /// Set when the server could not be reached, as opposed to a manifest that was refused or
    /// invalid.
    /// </summary>
    public bool IsUnreachable { get; init; }
}
