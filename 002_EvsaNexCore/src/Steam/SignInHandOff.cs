using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaNex.Core.Steam;

/// <summary>
/// <para>
/// Hand-off returned when the user returns from Steam, carrying the state value
/// and the callback that confirms the sign-in.
/// </para>
/// </summary>
public sealed record SignInHandOff(
    string State,
    Func<IReadOnlyDictionary<string, string>, CancellationToken, Task> Confirm)
{
    /// <summary>
    /// Gets the value for whether the handoff has the expected cryptographic state shape.
    /// </summary>
    public bool HasUsableState =>
        State.Length == 32 && State.All(character =>
            char.IsAsciiDigit(character) || character is >= 'a' and <= 'f');
}
