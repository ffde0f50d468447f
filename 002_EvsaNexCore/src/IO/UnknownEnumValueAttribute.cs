namespace EvsaNex.Core.IO;

/// <summary>
/// Names the member that a value this build does not know is read as, through
/// <see cref="TolerantEnumConverter"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
public sealed class UnknownEnumValueAttribute(object value) : Attribute
{
    /// <summary>The member an unknown value becomes.</summary>
    public object Value { get; } = value;
}
