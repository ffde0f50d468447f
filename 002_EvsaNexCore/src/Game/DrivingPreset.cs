namespace EvsaNex.Core.Game;

/// <summary>
/// Which difficulty group the driver chose.
/// </summary>
public enum DrivingPreset
{
	/// <summary>Every help and every large warning off by default.</summary>
	Arcade,

	/// <summary>The stock settings.</summary>
	Normal,

	/// <summary>Some helps off by default; the dashboard warning lights stay.</summary>
	SemiRealistic,

	/// <summary>The strictest settings.</summary>
	Realistic,
}
