namespace EvsaNex.Core.Steam;

/// <summary>
/// One node of a Valve key-values (VDF) document: a key with either a string
/// value (a leaf) or a block of child nodes.
/// </summary>
public sealed class VdfNode
{
    /// <summary>
    /// A null value makes this node a block; once built, a node cannot change between leaf and
    /// block.
    /// </summary>
    public VdfNode(string key, string? value = null)
    {
        Key = key;
        Value = value;
        Children = [];
    }

    public string Key { get; }

    /// <summary>The string value for a leaf node; null for a block.</summary>
    public string? Value { get; }

    /// <summary>The nodes of a block; empty for a leaf node.</summary>
    public List<VdfNode> Children { get; }

    public bool IsBlock => Value is null;

    /// <summary>
    /// Keys match case-insensitively and the first match wins when a key repeats.
    /// </summary>
    public VdfNode? Child(string key) =>
        Children.FirstOrDefault(child => string.Equals(child.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Returns null both for a missing key and for a block.
    /// </summary>
    public string? GetString(string key) => Child(key)?.Value;
}
