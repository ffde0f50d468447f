/*
 * Holds an active mod's source, with optional id, name and version that default to null.
 */
namespace EvsaNex.Core.Mods;

/// <summary>
/// Record equality compares all four values, so equal mods need matching nulls too.
/// </summary>
public record ActiveMod(
    ActiveModSource Source,
    string? Id = null,
    string? Name = null,
    string? Version = null
);
