namespace EvsaNex.Core.Journal;

/// <summary>The coloured square's own three-way end, decided by which kind of reason asked it.</summary>
public enum DutyLevel
{
	/// <summary>This action can be done now: imposes nothing.</summary>
	Good,

	/// <summary>The same day can still correct this: could not hold now, no penalty yet.</summary>
	Watch,

	/// <summary>The kind that closes the working day whatever the driver does next.</summary>
	Bad,
}
