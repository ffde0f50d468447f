namespace EvsaNex.Core.Graphics;

/// <summary>What the platform port allowed the measurement to start with, decided before a capture is attempted.</summary>
public enum MeasureRights
{
	/// <summary>Clear: a capture may start.</summary>
	Granted,

	/// <summary>Elevation is needed before a capture may start.</summary>
	NeedsRights,
}
