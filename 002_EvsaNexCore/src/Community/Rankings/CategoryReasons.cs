namespace EvsaNex.Core.Community.Rankings;

/// <summary>How a chosen rung was reached, worded once on both surfaces.</summary>
public static class CategoryReasons
{
	/// <summary>The first one.</summary>
	public const string First = "first";

	/// <summary>A class known to be gentler than one already tried.</summary>
	public const string Lower = "lower_settings";

	/// <summary>A promotion.</summary>
	public const string Promotion = "promotion";
}
