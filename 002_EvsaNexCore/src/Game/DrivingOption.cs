namespace EvsaNex.Core.Game;

/// <summary>The driving options the game can require.</summary>
public enum DrivingOption
{
	/// <summary>A steering wheel.</summary>
	SteeringWheel,

	/// <summary>A non-synchronized gearbox.</summary>
	NonSynchronizedGearbox,
}
