namespace EvsaNex.Core.Manifest;

using System;

/// <summary>
/// WHY THIS EXISTS: when a mod ships in the pack under a different local folder than the
/// legacy one, the previous copy is left behind on already-provisioned machines. Listing those
/// leftovers lets them be swept away.
/// </summary>
public sealed record RetiredMod(
    // A trailing `*` turns the package into a prefix: every package that starts with the rest
    // matches. Otherwise the name must match exactly, ignoring case.
    string Package,
    string Name,
    string Note,
    bool IsTest
)
{
    /// <summary>
    /// For a pattern "abc*" the slice drops only the final star, so "abcdef" and "abc" both match
    /// while "ab" does not. A bare "*" matches every package.
    /// </summary>
    public bool Matches(string package) =>
        Package.EndsWith('*')
            ? package.StartsWith(Package[..^1], StringComparison.OrdinalIgnoreCase)
            : string.Equals(package, Package, StringComparison.OrdinalIgnoreCase);
}
